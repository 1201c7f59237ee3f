/*
 * Checks the job lists the service returns for each job state, and the signed URLs it gives for
 * job files. Each test creates a job through the API. JobInState then sets the job's state, data
 * file path, creation time and deleted counts directly in the database. Listed picks that job out
 * of the list by Id. The expected site and vendor names rely on the sample rows for site 1 and
 * vendor 1.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace MelraDex.InternalApi.Tests;

public class JobListsTests
{
    /// <summary>
    /// Stores the data file as "&lt;id&gt;/Data/feed.csv" and the creation time as 14:30, so the
    /// lists can be checked for showing only "feed.csv" and a 12-hour "02:30 PM". Every task of the
    /// job gets deleted_records = 4.
    /// </summary>
    static async Task<int> JobInState(int state, int vendor = 1)
    {
        var id = await Api.NewJob(vendor);
        Api.Db("UPDATE rapid_jobs SET state = $2, data_file_name = $1 || '/Data/feed.csv', created = '2026-03-05 14:30' WHERE id = $1", id, state);
        Api.Db("UPDATE rapid_tasks SET deleted_records = 4 WHERE rapid_job_id = $1", id);
        return id;
    }

    /// <summary>
    /// Gives null when the job is missing from the list, and throws if it appears more than once.
    /// </summary>
    static async Task<JsonNode> Listed(string path, int id) =>
        (await Api.Get(path).Json()).AsArray().SingleOrDefault(x => (int)x["Id"] == id);

    [Fact]
    public async Task ReportListShowsNamesFileAndTasks()
    {
        var id = await JobInState(2);
        var job = await Listed("jobs/report", id);
        Assert.Equal(("Melra Home", "Northwind (NW-01)", "feed.csv", "05-Mar-2026 02:30 PM"),
                     ((string)job["SiteName"], (string)job["VendorName"], (string)job["DataFileName"], (string)job["CreatedOn"]));
        Assert.Equal(1, (int)job["Tasks"][0]["TaskType"]);
        // A job in state 3 is left out of the report list.
        Assert.Null(await Listed("jobs/report", await JobInState(3)));
    }

    [Fact]
    public async Task ProductionPushListHasCountsAndModifiedTime()
    {
        var job = await Listed("jobs/productionpush", await JobInState(3));
        Assert.Equal(4, (int)job["Tasks"][0]["DeletedRecords"]);
        Assert.NotNull((string)job["ModifiedTime"]);
    }

    [Fact]
    public async Task CleanUpListHasCounts()
    {
        var job = await Listed("jobs/cleanup", await JobInState(4));
        Assert.Equal(4, (int)job["Tasks"][0]["DeletedRecords"]);
    }

    [Fact]
    public async Task CompletedJobsArePagedAndFiltered()
    {
        var vendor = Api.NewVendor("rules");
        var older = await JobInState(5, vendor);
        var newer = await JobInState(5, vendor);
        Api.Db("UPDATE rapid_jobs SET created = '2026-03-07 09:00' WHERE id = $1", newer);
        Api.Db("UPDATE rapid_tasks SET status = 4, start_time = '2026-03-07 09:00', end_time = '2026-03-07 10:00' WHERE rapid_job_id = $1", newer);
        Api.NewTask(newer, 5, 4, ", start_time, end_time", ", '2026-03-08 10:00', '2026-03-08 11:05'");

        // With start=1 and end=1 only one row comes back, the newer job, while TotalCount still
        // counts both jobs. "2H 5M" equals the sum of the two task durations, 1H 0M plus 1H 5M,
        // not the 26 hours from the first start to the last end.
        var page = await Api.Get($"jobs/completed?start=1&end=1&vendor={vendor}").Json();
        var job = page["Data"].AsArray().Single();
        Assert.Equal((2, newer), ((int)page["TotalCount"], (int)job["Id"]));
        Assert.Equal(("07-Mar-2026 09:00 AM", "08-Mar-2026 11:05 AM", "2H 5M"),
                     ((string)job["StartTime"], (string)job["EndTime"], (string)job["TotalDuration"]));

        // Only the older job was created on 5 March, so a one-day range returns it alone.
        page = await Api.Get($"jobs/completed?start=1&end=5&vendor={vendor}&fromDate=2026-03-05&toDate=2026-03-05").Json();
        Assert.Equal(older, (int)page["Data"][0]["Id"]);
        Assert.Equal(1, (int)page["TotalCount"]);
        // NewJob files the job under site 1 while the vendor belongs to site 2. The site filter
        // therefore goes by the job's own site and matches nothing.
        page = await Api.Get($"jobs/completed?start=1&end=5&vendor={vendor}&site=2").Json();
        Assert.Equal(0, (int)page["TotalCount"]);
    }

    [Fact]
    public async Task UploadUrlIsForTheJobsDataFolder()
    {
        var upload = await Api.Post("jobs/upload", new { Id = 42, DataFileName = "feed.csv" }).Json();
        Assert.Equal("42/Data/feed.csv", (string)upload["FilePath"]);
        Assert.StartsWith("https://melradex-data.s3.amazonaws.com/42/Data/feed.csv?", (string)upload["Url"]);
    }

    [Fact]
    public async Task DownloadUrlIsForTheTasksReport()
    {
        // The URL follows the stored report_path as it is, not the id of the task's job.
        var task = Api.NewTask(await Api.NewJob(), 7, 4, ", report_path", ", '7/Reports/inserted.csv'");
        var url = (string)await Api.Get($"jobs/download/{task}").Json();
        Assert.StartsWith("https://melradex-data.s3.amazonaws.com/7/Reports/inserted.csv?", url);
        await Api.Get("jobs/download/999999").Expect(HttpStatusCode.NotFound);
    }
}
