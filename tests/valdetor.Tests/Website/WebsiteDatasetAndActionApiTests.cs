using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Types;

namespace valdetor.Tests.Website;

/// <summary>
/// The dataset upload API and the action execute API, reached over HTTP as the start joins them (behind the licence check).
/// </summary>
// One at a time: these set the static connection string and storage folder.
[Collection("DatasetPipelineStatics")]
public class WebsiteDatasetAndActionApiTests
{
    private static async Task<JsonElement> Json(HttpResponseMessage response)
        => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    internal static MultipartFormDataContent CsvForm(string fileName, string text)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in new[] { ("datasetName", "Orders"), ("caseIdColumn", "Case"), ("activityNameColumn", "Activity"), ("activityTimeColumn", "Time"), ("resourceColumn", "Resource"), ("startTimeColumn", "Start") })
        {
            form.Add(new StringContent(value), name);
        }
        var file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(text));
        file.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
        form.Add(file, "file", fileName);
        return form;
    }

    [Fact]
    public async Task TheDatasetApiTakesACsvLogAndListsItAndRefusesAFileOfAnotherTypeOrAnUpdateItCannotLoad()
    {
        var dir = Directory.CreateTempSubdirectory("w128csv").FullName;
        var storage = CyraNexStaticInfo.LocalStorageDirectory;
        await using var host = await WebsiteHost.StartAsync();
        try
        {
            CyraNexStaticInfo.LocalStorageDirectory = dir;
            valdetor.Engine.Storage.ValdetorStorageHelper.Initialize(valdetor.Engine.Storage.StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
            // As the start does with the vault's FileUpload:UploadedFileDumpDir.
            valdetor.Studio.Shared.Services.DatasetUploadService.Initialize(Path.Combine(dir, "upload"));
            var project = host.Db.AsSystem().Projects.AddProject(host.TenantId, "Process", "");
            var client = host.Authorized();
            var csv = "Case,Activity,Start,Time,Resource\nA1,Create,2024-04-03 07:00,2024-04-03 08:00,Ann\nA1,Approve,2024-04-05 09:00,2024-04-05 09:30,Bob\nB2,Create,2024-04-13 09:00,2024-04-13 10:00,Ann\n";

            var refused = await client.PostAsync($"api/{host.TenantId}/{project.ProjectId}/Dataset/csv", CsvForm("orders.txt", csv));
            var created = await client.PostAsync($"api/{host.TenantId}/{project.ProjectId}/Dataset/csv", CsvForm("orders.csv", csv));

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("Only CSV files are accepted", await refused.Content.ReadAsStringAsync());
            Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
            var load = await Json(created);
            Assert.Equal((2, 3), (load.GetProperty("caseCount").GetInt32(), load.GetProperty("eventCount").GetInt32()));
            var listed = await Json(await client.GetAsync($"api/{host.TenantId}/{project.ProjectId}/Dataset"));
            var items = listed.GetProperty("items").EnumerateArray().ToList();
            // The upload's dataset and the one its enrichment pipeline made from it.
            Assert.Equal(new[] { "Orders", "Orders - Enriched" }, items.Select(i => i.GetProperty("datasetName").GetString()).OrderBy(n => n));
            Assert.Equal("Orders", items.Single(i => i.GetProperty("datasetId").GetGuid() == load.GetProperty("datasetId").GetGuid()).GetProperty("datasetName").GetString());

            // An update whose file lacks the dataset's case column cannot be loaded.
            var updated = await client.PutAsync($"api/{host.TenantId}/{project.ProjectId}/Dataset/{load.GetProperty("datasetId").GetGuid()}/csv",
                CsvForm("orders.csv", "Order,Activity,Start,Time,Resource\nA1,Create,2024-04-03 07:00,2024-04-03 08:00,Ann\n"));
            Assert.Equal(HttpStatusCode.UnprocessableEntity, updated.StatusCode);
        }
        finally
        {
            CyraNexStaticInfo.LocalStorageDirectory = storage;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task TheActionExecuteApiQueuesTheActionAndItsExecutionsListTheRun()
    {
        await using var host = await WebsiteHost.StartAsync();
        var database = host.Db.AsSystem();
        var project = database.Projects.AddProject(host.TenantId, "Process", "");
        var other = database.Projects.AddProject(host.TenantId, "Other", "");
        var actionId = database.Actions.Add(new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Nightly", DateCreated = DateTime.UtcNow });
        var client = host.Authorized();

        var run = await Json(await client.PostAsync($"api/{host.TenantId}/{project.ProjectId}/Action/{actionId}/execute", null));
        var runs = await Json(await client.GetAsync($"api/{host.TenantId}/{project.ProjectId}/ActionExecution/action/{actionId}"));
        var last = await Json(await client.GetAsync($"api/{host.TenantId}/{project.ProjectId}/ActionExecution/lastaction/{actionId}"));

        Assert.Equal(actionId, run.GetProperty("actionId").GetGuid());
        var listed = Assert.Single(runs.GetProperty("items").EnumerateArray());
        Assert.Equal(run.GetProperty("actionExecutionId").GetGuid(), listed.GetProperty("actionExecutionId").GetGuid());
        Assert.Equal(run.GetProperty("actionExecutionId").GetGuid(), last.GetProperty("actionExecutionId").GetGuid());
        // An action of another project is not run through this project's route.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"api/{host.TenantId}/{other.ProjectId}/Action/{actionId}/execute", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/{host.TenantId}/{project.ProjectId}/ActionExecution/lastaction/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task TheActionExecutionApiDoesNotShowTheRunsOfAnotherProjectsAction()
    {
        await using var host = await WebsiteHost.StartAsync();
        var database = host.Db.AsSystem();
        var project = database.Projects.AddProject(host.TenantId, "Process", "");
        var other = database.Projects.AddProject(host.TenantId, "Other", "");
        var actionId = database.Actions.Add(new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "Nightly", DateCreated = DateTime.UtcNow });
        var client = host.Authorized();
        var run = await Json(await client.PostAsync($"api/{host.TenantId}/{project.ProjectId}/Action/{actionId}/execute", null));
        var api = $"api/{host.TenantId}/{other.ProjectId}/ActionExecution";

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{api}/action/{actionId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{api}/lastaction/{actionId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{api}/{run.GetProperty("actionExecutionId").GetGuid()}")).StatusCode);
        // Through its own project's route the run is found.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"api/{host.TenantId}/{project.ProjectId}/ActionExecution/{run.GetProperty("actionExecutionId").GetGuid()}")).StatusCode);
    }

    [Fact]
    public async Task AnActionUpdateOfATriggerWithoutTypeOrStartDateKeepsBoth()
    {
        await using var host = await WebsiteHost.StartAsync();
        var project = host.Db.AsSystem().Projects.AddProject(host.TenantId, "Process", "");
        var client = host.Authorized();
        var api = $"api/{host.TenantId}/{project.ProjectId}/Action";
        var created = await Json(await client.PostAsJsonAsync(api, new
        {
            name = "Nightly",
            steps = new[] { new { stepType = "Python", settings = "{}" } },
            triggers = new[] { new { triggerType = "MinuteScheduler", frequency = "Minutely", settings = "{\"IntervalMinutes\":5}", startDate = "2024-03-01" } }
        }));
        var triggerId = created.GetProperty("triggers")[0].GetProperty("triggerId").GetGuid();

        var updated = await client.PutAsJsonAsync($"{api}/{created.GetProperty("actionId").GetGuid()}",
            new { triggers = new[] { new { triggerId, frequency = "Minutely", settings = "{\"IntervalMinutes\":10}" } } });

        Assert.True(updated.IsSuccessStatusCode, await updated.Content.ReadAsStringAsync());
        var trigger = Assert.Single((await Json(updated)).GetProperty("triggers").EnumerateArray());
        Assert.Equal(("MinuteScheduler", "2024-03-01"), (trigger.GetProperty("triggerType").GetString(), trigger.GetProperty("startDate").GetString()));
    }
}
