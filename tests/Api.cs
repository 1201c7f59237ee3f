using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Npgsql;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelraDex.InternalApi.Tests;

/// <summary>
/// Calls the running service at localhost:8080 with the sample token, and reads or prepares rows
/// in its database where the outside worker would.
/// </summary>
static class Api
{
    public const string Root = "http://localhost:8080/api/";
    public static readonly HttpClient Client = NewClient("sample-token");

    public static HttpClient NewClient(string token)
    {
        var client = new HttpClient { BaseAddress = new Uri(Root + "v1.0/") };
        if (token != null) client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
        return client;
    }

    public static Task<HttpResponseMessage> Get(string path) => Client.GetAsync(path);

    public static Task<HttpResponseMessage> Post(string path, object body) => Client.PostAsJsonAsync(path, body);

    public static async Task<JsonNode> Json(this Task<HttpResponseMessage> call)
    {
        var response = await call;
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }

    public static async Task<string> Expect(this Task<HttpResponseMessage> call, System.Net.HttpStatusCode expected)
    {
        var response = await call;
        Assert.Equal(expected, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    public static async Task<int> NewJob(int vendorId = 1) =>
        (int)(await Post("jobs", new { SiteId = 1, VendorId = vendorId }).Json())["Id"];

    /// <summary>A vendor of the second site, so the first site's sample vendors stay as they are.</summary>
    public static int NewVendor(string ruleFile = null)
    {
        var id = (int)Db("INSERT INTO vendors (site_id, name, internal_name) VALUES (2, 'Test vendor', 'TV') RETURNING id");
        if (ruleFile != null) Db("INSERT INTO vendor_parameters (vendor_id, parameter_type, parameter_value) VALUES ($1, 1, $2)", id, ruleFile);
        return id;
    }

    public static int NewTask(int jobId, int taskType, int status, string extraColumns = "", string extraValues = "") =>
        (int)Db($"INSERT INTO rapid_tasks (rapid_job_id, task_type, status{extraColumns}) VALUES ($1, $2, $3{extraValues}) RETURNING id",
                jobId, taskType, status);

    /// <summary>Runs SQL with the values as $1, $2, ... and gives the first column of the first row.</summary>
    public static object Db(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection("Host=127.0.0.1;Port=5433;Database=melradex;Username=postgres");
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var value in values) command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
        return command.ExecuteScalar();
    }
}
