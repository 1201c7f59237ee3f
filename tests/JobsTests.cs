/*
 * Exercises the endpoints that change jobs: create, update, status, clean-up, cancel, unschedule,
 * reorder, vendor status, rule file upload and report requeue. Each test builds its rows through
 * the API or Api.Db, calls one endpoint, then reads columns back with Job and task statuses with
 * TaskTypes. Tests in the assembly are not run in parallel. The job_order checks depend on that,
 * because they read the table-wide highest order and expect consecutive orders.
 */
using System.Net;
using System.Net.Http.Json;

namespace MelraDex.InternalApi.Tests;

// Status: 0 NotStarted, 1 Scheduled, 2 Pending, 3 InProgress, 4 Completed, 5 Cancelled.
// State: 0 Pending, 1 Processing, 2 Report, 3 ProductionPush, 4 CleanUp, 5 Completed, 6 Cancelled.
// Task types: 1 DataModal, 2 DataImport, 3 RecordUpdate, 5 CleanUp, 6 DeletedReport, 7 InsertedReport,
// 9 ErrorReport, 12 RecordUpdateReport, 13 SummaryReport.
public class JobsTests
{
    /// <summary>
    /// The column text is pasted into the SQL, so callers can pass expressions such as
    /// concat_ws(...) and get back a single joined string.
    /// </summary>
    static object Job(int id, string column) => Api.Db($"SELECT {column} FROM rapid_jobs WHERE id = $1", id);

    /// <summary>
    /// Runs one count query per task type from 1 to 16 and keeps, in ascending order, the types
    /// with at least one task in the given status. count(*) comes back as a bigint, hence the cast
    /// to long.
    /// </summary>
    static int[] TaskTypes(int jobId, int status) =>
        Enumerable.Range(1, 16).Where(t => (long)Api.Db("SELECT count(*) FROM rapid_tasks WHERE rapid_job_id = $1 AND task_type = $2 AND status = $3", jobId, t, status) > 0).ToArray();

    [Fact]
    public async Task CreateTakesTheNextOrderAndTheRuleFile()
    {
        var vendor = Api.NewVendor("rule text A");
        // COALESCE gives 0 on an empty table, so the first job ever created would get order 1.
        var highest = (int)Api.Db("SELECT COALESCE(MAX(job_order), 0) FROM rapid_jobs");
        var job = await Api.Post("jobs", new { SiteId = 2, VendorId = vendor, Emails = "ops@example.com" }).Json();
        var id = (int)job["Id"];
        // A new job is Scheduled (1) in state Pending (0), and its vendor's rule text is copied
        // onto the job row.
        Assert.Equal((highest + 1, 1, 0), ((int)job["Order"], (int)job["Status"], (int)job["State"]));
        Assert.Equal("rule text A", Job(id, "rule_file"));
        // Creation adds exactly one task, a DataModal (type 1), in status Scheduled.
        Assert.Equal([1], TaskTypes(id, 1));

        // A vendor with no rule file row gets a 404 instead of a job.
        var text = await Api.Post("jobs", new { SiteId = 2, VendorId = Api.NewVendor() }).Expect(HttpStatusCode.NotFound);
        Assert.Contains("No Rule File Found for Vendor", text);
    }

    [Fact]
    public async Task UpdateStoresTheSentFields()
    {
        var id = await Api.NewJob();
        var update = new { Id = id, VendorId = 1, Status = 3, State = 1, DataFilePath = $"{id}/Data/feed.csv", Emails = "a@example.com",
                           IsError = true, ErrorMessage = "bad row", IsWarning = true, WarningMessage = "slow" };
        Assert.Equal("Success: Job Updated", await Api.Client.PutAsJsonAsync("jobs", update).Expect(HttpStatusCode.OK));
        // concat_ws joins the columns with spaces, and ::text renders the booleans as "true".
        Assert.Equal($"3 1 {id}/Data/feed.csv a@example.com true bad row true slow",
                     Job(id, "concat_ws(' ', status, state, data_file_name, emails, is_error::text, error_message, is_warning::text, warning_message)"));
        await Api.Client.PutAsJsonAsync("jobs", new { Id = 999999, VendorId = 1 }).Expect(HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task StatusIsStored()
    {
        var id = await Api.NewJob();
        await Api.Post("jobs/status", new { Id = id, Status = 3 }).Expect(HttpStatusCode.OK);
        Assert.Equal(3, Job(id, "status"));
    }

    [Fact]
    public async Task CleanUpQueuesTheReportsThatTheCountsCallFor()
    {
        var id = await Api.NewJob();
        // The job's first task is given 3 inserted, 0 deleted and 2 error records, and a
        // RecordUpdate task adds 5 updated records.
        Api.Db("UPDATE rapid_tasks SET status = 4, inserted_records = 3, deleted_records = 0, error_records = 2 WHERE rapid_job_id = $1", id);
        Api.NewTask(id, 3, 4, ", updated_records, error_records", ", 5, 1");

        await Api.Get($"jobs/cleanup/{id}").Expect(HttpStatusCode.OK);
        // From those counts clean-up queues InsertedReport 7, ErrorReport 9, RecordUpdateReport 12
        // and SummaryReport 13 as Scheduled. DeletedReport 6 is missing because deleted_records is
        // 0.
        Assert.Equal([7, 9, 12, 13], TaskTypes(id, 1));
        // The CleanUp task itself is added as Pending, and the job moves to state CleanUp (4) with
        // status Pending (2).
        Assert.Equal([5], TaskTypes(id, 2));
        Assert.Equal(("4", "2"), (Job(id, "state").ToString(), Job(id, "status").ToString()));

        await Api.Get($"jobs/cleanup/{id}").Expect(HttpStatusCode.OK);
        // A second clean-up adds no further report tasks. The range 6 to 16 leaves out the CleanUp
        // type 5.
        Assert.Equal(4L, Api.Db("SELECT count(*) FROM rapid_tasks WHERE rapid_job_id = $1 AND task_type BETWEEN 6 AND 16", id));
        await Api.Get("jobs/cleanup/999999").Expect(HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task CancelLeavesCompletedTasksAlone()
    {
        var id = await Api.NewJob();
        var done = Api.NewTask(id, 2, 4);
        await Api.Get($"jobs/cancel/{id}").Expect(HttpStatusCode.OK);
        // Cancelling sets the job to status Cancelled (5) and state Cancelled (6). The unfinished
        // DataModal task becomes Cancelled, while the Completed DataImport task keeps status 4.
        Assert.Equal((5, 6), ((int)Job(id, "status"), (int)Job(id, "state")));
        Assert.Equal([1], TaskTypes(id, 5));
        Assert.Equal(4, Api.Db("SELECT status FROM rapid_tasks WHERE id = $1", done));
        await Api.Get("jobs/cancel/999999").Expect(HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task UnscheduleOnlyWhilePending()
    {
        var id = await Api.NewJob();
        // Unscheduling sets both the job and its DataModal task to NotStarted (0).
        await Api.Get($"jobs/unschedule/{id}").Expect(HttpStatusCode.OK);
        Assert.Equal(0, Job(id, "status"));
        Assert.Equal([1], TaskTypes(id, 0));

        Api.Db("UPDATE rapid_jobs SET state = 1 WHERE id = $1", id);
        // Once the job is in state Processing (1) the service answers 406.
        Assert.Contains("already moved to the processing state", await Api.Get($"jobs/unschedule/{id}").Expect(HttpStatusCode.NotAcceptable));
    }

    [Fact]
    public async Task ReorderShiftsTheJobsBetween()
    {
        // The three jobs get consecutive orders, for example 10, 11 and 12.
        int[] ids = [await Api.NewJob(), await Api.NewJob(), await Api.NewJob()];
        var first = (int)Job(ids[0], "job_order");
        await Api.Post("jobs/reorder", new { Id = ids[2], Order = first }).Expect(HttpStatusCode.OK);
        // Moving the third job to the first one's order pushes the jobs in between down by one,
        // for example 10, 11, 12 becoming 11, 12, 10.
        Assert.Equal([first + 1, first + 2, first], ids.Select(id => (int)Job(id, "job_order")));
    }

    [Fact]
    public async Task VendorStatusTellsWhetherANewJobCanStart()
    {
        var busy = Api.NewVendor("rules");
        await Api.NewJob(busy);
        var status = await Api.Get($"jobs/status/{busy}").Json();
        // A vendor with an unfinished job is not free to start another one.
        Assert.Equal((false, "Incomplete job for vendor exists"), ((bool)status["isVendorOk"], (string)status["Message"]));

        status = await Api.Get($"jobs/status/{Api.NewVendor()}").Json();
        // A vendor with no rule file is free to start, but ruleFileStatus reports false.
        Assert.Equal((true, false), ((bool)status["isVendorOk"], (bool)status["ruleFileStatus"]));

        status = await Api.Get($"jobs/status/{Api.NewVendor("rules")}").Json();
        Assert.True((bool)status["ruleFileStatus"]);
        Assert.StartsWith("Rule file last modified on ", (string)status["Message"]);
    }

    [Fact]
    public async Task RuleFileUploadStoresTheBody()
    {
        var vendor = Api.NewVendor();
        // Sends the body as a multipart form part named "file", with the file name rules.txt.
        static MultipartFormDataContent File(string text) => new() { { new StringContent(text), "file", "rules.txt" } };
        await Api.Client.PutAsync($"jobs/rulefile/{vendor}/upload", File("first rules")).Expect(HttpStatusCode.OK);
        await Api.Client.PutAsync($"jobs/rulefile/{vendor}/upload", File("second rules")).Expect(HttpStatusCode.OK);
        // string_agg over all of the vendor's rows shows only the second text, so an upload
        // replaces the rule file rather than adding a row.
        Assert.Equal("second rules", Api.Db("SELECT string_agg(parameter_value, '|') FROM vendor_parameters WHERE vendor_id = $1", vendor));

        // A body that is not multipart gives 400, and an unknown vendor gives 404.
        await Api.Client.PutAsync($"jobs/rulefile/{vendor}/upload", new StringContent("plain")).Expect(HttpStatusCode.BadRequest);
        await Api.Client.PutAsync("jobs/rulefile/999999/upload", File("rules")).Expect(HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task RequeueReportsStartsAgainFromTheDataModal()
    {
        var vendor = Api.NewVendor("old rules");
        var id = await Api.NewJob(vendor);
        Api.Db("UPDATE rapid_jobs SET status = 5, is_error = true, error_message = 'x' WHERE id = $1", id);
        Api.Db("UPDATE rapid_tasks SET status = 4, is_error = true, error_message = 'x' WHERE rapid_job_id = $1", id);
        // The vendor's rule text is changed after the job was created, to show that a requeue
        // copies it again.
        Api.Db("UPDATE vendor_parameters SET parameter_value = 'new rules' WHERE vendor_id = $1", vendor);

        await Api.Post($"jobs/requeuereports/{id}", null).Expect(HttpStatusCode.OK);
        // concat_ws skips NULLs, so the two spaces show that error_message became an empty string,
        // not NULL. Status returns to Pending (2) and rule_file holds the new text.
        Assert.Equal("2 false  new rules", Job(id, "concat_ws(' ', status, is_error::text, error_message, rule_file)"));
        Assert.Equal("2 false ", Api.Db("SELECT concat_ws(' ', status, is_error::text, error_message) FROM rapid_tasks WHERE rapid_job_id = $1", id));
        // An unknown job gives 400 here, not 404.
        await Api.Post("jobs/requeuereports/999999", null).Expect(HttpStatusCode.BadRequest);
    }
}
