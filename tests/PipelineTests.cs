/*
 * Checks what the service does around its controllers: the sample site and vendor listings, host
 * and token checks, how an unhandled error is returned, and which API versions are served.
 */
using System.Net;
using System.Net.Http.Json;

namespace MelraDex.InternalApi.Tests;

public class PipelineTests
{
    [Fact]
    public async Task SitesAreListedByName()
    {
        var sites = (await Api.Get("jobs/Sites").Json()).AsArray();
        // Sites come back sorted by name, so "Melra Home", Id 1, sits at index 1.
        Assert.Equal(["Melra Garden", "Melra Home"], sites.Select(x => (string)x["Name"]));
        Assert.Equal(1, (int)sites[1]["Id"]);
    }

    [Fact]
    public async Task VendorsShowTheirInternalNames()
    {
        var vendors = (await Api.Get("jobs/Vendors/1").Json()).AsArray();
        // Each vendor is shown as "Name (internal name)", sorted by name.
        Assert.Equal(["Contoso (CT-02)", "Northwind (NW-01)"], vendors.Select(x => (string)x["Name"]));
    }

    [Fact]
    public async Task UnknownHostIsForbidden()
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "sample-token");
        var response = await client.GetAsync("http://127.0.0.1:8080/api/v1.0/jobs/Sites");
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Theory]
    [InlineData(null, HttpStatusCode.ExpectationFailed)]
    [InlineData("wrong-token", HttpStatusCode.Forbidden)]
    [InlineData("disabled-token", HttpStatusCode.Forbidden)]
    public async Task TokenIsChecked(string token, HttpStatusCode expected)
    {
        var response = await Api.NewClient(token).GetAsync("jobs/Sites");
        Assert.Equal(expected, response.StatusCode);
    }

    [Fact]
    public async Task UnhandledErrorGives500WithItsMessage()
    {
        // A "../x" file name makes the upload fail, and the 500 body is the error's message as
        // plain text.
        var response = await Api.Post("jobs/upload", new { Id = 42, DataFileName = "../x" });
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("Invalid data file name", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task OnlyVersionOneIsServed()
    {
        var response = await Api.Get("jobs/Sites");
        // The header lists only 1.0. "v1" reads as 1.0 and is served, while 2.0 is refused with
        // 400.
        Assert.Equal("1.0", response.Headers.GetValues("api-supported-versions").Single());
        Assert.Equal(HttpStatusCode.OK, (await Api.Client.GetAsync(Api.Root + "v1/jobs/Sites")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Api.Client.GetAsync(Api.Root + "v2.0/jobs/Sites")).StatusCode);
    }
}
