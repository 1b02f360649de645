using System.Net;
using System.Text.Json;
using valdetor.Engine.StudioApi;
using valdetor.Engine.StudioApi.Models.Dataset;
using Dto = valdetor.Studio.Api.Dto.Dataset;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// DatasetClient (097) as TransformProjectHelper uses it to push an event log to a studio: a CSV
/// upload to the dataset route, answered by a local server.
/// </summary>
public class DatasetClientTests : IDisposable
{
    private readonly string csv = Path.Combine(Path.GetTempPath(), $"orders-{Guid.NewGuid():N}.csv");
    private readonly Guid tenant = Guid.NewGuid(), project = Guid.NewGuid();

    public DatasetClientTests() => File.WriteAllText(csv, "Case,Activity,Time\nA1,Create,2024-04-03 08:00\nA1,Approve,not a date\n");

    public void Dispose() => File.Delete(csv);

    private CreateDatasetFromCsvReturn Upload(LocalApi api) =>
        new DatasetClient(api.BaseUrl.TrimEnd('/'), "mz_key").CreateFromCsv(tenant, project, csv, "Orders", "Case", "Activity", "Time", startTimeColumn: "Start", cultureInfo: "en-GB");

    [Fact]
    public void ACsvUploadPostsTheFileAndColumnsAndMapsTheAnswerWithItsRowIssues()
    {
        var datasetId = Guid.NewGuid();
        // The answer as 128's DatasetController writes it: 108's DTO in the web's JSON defaults.
        using var api = new LocalApi((200, JsonSerializer.Serialize(new Dto.CreateDatasetFromCsvReturn([],
            [new Dto.RowIssue { RowIndex = 2, ColumnName = "Time", ErrorType = "WrongDataType", Message = "not a date", Outcome = "Skip row" }])
        {
            StatusCode = HttpStatusCode.OK, DatasetId = datasetId, CaseCount = 1, EventCount = 1, SkippedRowsCount = 1
        }, JsonSerializerOptions.Web)));

        var result = Upload(api);

        var (method, path, auth, body) = Assert.Single(api.Requests);
        Assert.Equal(("POST", $"/api/{tenant}/{project}/Dataset/csv", "Bearer mz_key"), (method, path, auth));
        foreach (var field in new[] { "datasetName", "caseIdColumn", "activityNameColumn", "activityTimeColumn", "startTimeColumn", "cultureInfo", "file" })
        {
            Assert.Contains($"name=\"{field}\"", body);
        }
        // A null resource column is left out of the form.
        Assert.DoesNotContain("resourceColumn", body);
        Assert.Contains("A1,Approve,not a date", body);
        Assert.Contains("en-GB", body);
        Assert.True(result.Success);
        Assert.Equal((datasetId, 1, 1, 1), (result.DatasetId, result.CaseCount, result.EventCount, result.SkippedRowsCount));
        Assert.True(result.HasRowIssues);
        var issue = Assert.Single(result.RowIssues);
        Assert.Equal((2, "Time", RowIssueErrorTypes.WrongDataType, RowIssueOutcome.SkipRow), (issue.RowIndex, issue.ColumnName, issue.ErrorType, issue.Outcome));
    }

    [Fact]
    public void AnUnprocessableCsvIsReadAsAFailedResultAndAnyOtherErrorStatusOrABlankAddressThrows()
    {
        using var refused = new LocalApi((422, JsonSerializer.Serialize(new Dto.CreateDatasetFromCsvReturn(["Column 'Case' not found"], null!)
        {
            StatusCode = HttpStatusCode.UnprocessableEntity
        }, JsonSerializerOptions.Web)));
        using var broken = new LocalApi((500, "An internal server error occurred."));

        var result = Upload(refused);
        var error = Assert.Throws<HttpRequestException>(() => Upload(broken));

        Assert.False(result.Success);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, result.StatusCode);
        Assert.Equal(["Column 'Case' not found"], result.Errors);
        Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
        Assert.Contains("An internal server error occurred.", error.Message);
        Assert.Throws<ArgumentException>(() => new DatasetClient("   ", "mz_key"));
    }
}
