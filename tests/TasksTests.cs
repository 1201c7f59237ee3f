/*
 * Covers the task endpoints: adding a task of a given type to a job, listing a job's tasks with
 * their counts and formatted times, and status changes that stamp start and end times.
 */
using System.Net;
using System.Net.Http.Json;

namespace MelraDex.InternalApi.Tests;

public class TasksTests
{
    [Fact]
    public async Task AddTaskOncePerType()
    {
        var job = await Api.NewJob();
        await Api.Post("tasks", new { JobId = job, TaskType = 2 }).Expect(HttpStatusCode.OK);
        // A task added this way starts as NotStarted (0).
        Assert.Equal(0, Api.Db("SELECT status FROM rapid_tasks WHERE rapid_job_id = $1 AND task_type = 2", job));

        // Root + "tasks" has no version segment, yet the request still reaches the controller. It
        // gets "Task exists" because type 2 was added just before.
        var unversioned = Api.Client.PostAsJsonAsync(Api.Root + "tasks", new { JobId = job, TaskType = 2 });
        Assert.Contains("Task exists", await unversioned.Expect(HttpStatusCode.BadRequest));
        await Api.Post("tasks", new { JobId = 999999, TaskType = 2 }).Expect(HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task TasksOfAJobCarryCountsAndDuration()
    {
        var job = await Api.NewJob();
        Api.NewTask(job, 2, 4, ", start_time, end_time, inserted_records, ignored_in_rapid_product_count",
                    ", '2026-01-01 10:00', '2026-01-01 11:30', 7, 2");
        // Index 1 is used because the job's own DataModal task is listed first. From 10:00 to
        // 11:30 the duration gives "1H 30M".
        var task = (await Api.Get($"tasks/job/{job}").Json()).AsArray()[1];
        Assert.Equal((7, 2, "1H 30M", "01-Jan-2026 10:00 AM"),
                     ((int)task["InsertedRecords"], (int)task["IgnoredInRapidProductCount"], (string)task["TaskDuration"], (string)task["StartTime"]));

        Api.Db("DELETE FROM rapid_tasks WHERE rapid_job_id = $1", job);
        // A job with no tasks gives 404 rather than an empty list.
        await Api.Get($"tasks/job/{job}").Expect(HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task StatusChangesStampStartAndEnd()
    {
        var job = await Api.NewJob();
        var task = (int)Api.Db("SELECT id FROM rapid_tasks WHERE rapid_job_id = $1", job);
        await Api.Post("tasks/status", new { Id = task, Status = 3 }).Expect(HttpStatusCode.OK);
        // Status InProgress (3) stamps start_time only. "t" and "f" are PostgreSQL's text for
        // booleans.
        Assert.Equal("3 t f", Api.Db("SELECT concat_ws(' ', status, start_time IS NOT NULL, end_time IS NOT NULL) FROM rapid_tasks WHERE id = $1", task));
        await Api.Post("tasks/status", new { Id = task, Status = 4 }).Expect(HttpStatusCode.OK);
        // The end time is stamped right after the start time, so the duration reads "0H 0M".
        Assert.Equal("0H 0M", (string)(await Api.Get($"tasks/job/{job}").Json())[0]["TaskDuration"]);
        Assert.Equal("4 t t", Api.Db("SELECT concat_ws(' ', status, start_time IS NOT NULL, end_time IS NOT NULL) FROM rapid_tasks WHERE id = $1", task));
    }
}
