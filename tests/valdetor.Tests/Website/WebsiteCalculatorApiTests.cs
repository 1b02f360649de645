using System.Net;
using Bunit;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Studio.Website.Pages.Render;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;

namespace valdetor.Tests.Website;

/// <summary>
/// The notebooks' calculator API over HTTP, as the start joins it: a CSV log uploaded, an investigation and a notebook on it,
/// then a calculator block created and executed on that log.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class WebsiteCalculatorApiTests
{
    private static async Task<JsonElement> Json(HttpResponseMessage response)
        => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task ACaseCountBlockIsComputedFromTheNotebooksLogAndItsRenderPageShowsIt()
    {
        var dir = Directory.CreateTempSubdirectory("w128calc").FullName;
        var storage = CyraNexStaticInfo.LocalStorageDirectory;
        // As Program registers them for the notebook and calculator controllers and the render page.
        await using var host = await WebsiteHost.StartAsync(services => services.AddScoped<NotebookService>().AddScoped<BlockService>()
            .AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.CalculatorViews.ValdetorViewMapperList>().AddSingleton<valdetor.BlockViews.ValdetorViewFactory>());
        try
        {
            CyraNexStaticInfo.LocalStorageDirectory = dir;
            valdetor.Engine.Storage.ValdetorStorageHelper.Initialize(valdetor.Engine.Storage.StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
            valdetor.Studio.Shared.Services.DatasetUploadService.Initialize(Path.Combine(dir, "upload"));
            var project = host.Db.AsSystem().Projects.AddProject(host.TenantId, "Process", "");
            var client = host.Authorized();
            var api = $"api/{host.TenantId}/{project.ProjectId}";
            var csv = "Case,Activity,Start,Time,Resource\nA1,Create,2024-04-03 07:00,2024-04-03 08:00,Ann\nA1,Approve,2024-04-05 09:00,2024-04-05 09:30,Bob\nB2,Create,2024-04-13 09:00,2024-04-13 10:00,Ann\n";
            var dataset = await Json(await client.PostAsync($"{api}/Dataset/csv", WebsiteDatasetAndActionApiTests.CsvForm("orders.csv", csv)));

            var enriched = (await Json(await client.GetAsync($"{api}/Dataset"))).GetProperty("items").EnumerateArray()
                .Single(i => i.GetProperty("datasetName").GetString() == "Orders - Enriched").GetProperty("datasetId").GetGuid();

            // Investigations sit on the enriched dataset that the upload's pipeline made, not on the upload itself.
            var onOriginal = await client.PostAsJsonAsync($"{api}/Investigation", new { investigationName = "Orders", datasetId = dataset.GetProperty("datasetId").GetGuid() });
            Assert.Equal(HttpStatusCode.BadRequest, onOriginal.StatusCode);
            var investigation = await Json(await client.PostAsJsonAsync($"{api}/Investigation", new { investigationName = "Orders", datasetId = enriched }));
            var notebook = await Json(await client.PostAsJsonAsync($"{api}/notebook/investigation/{investigation.GetProperty("investigationId").GetGuid()}",
                new { name = "Counts" }));
            var notebookId = notebook.GetProperty("notebookId").GetGuid();
            var created = await client.PostAsJsonAsync($"{api}/notebooks/{notebookId}/calculators/case-count", new { blockTitle = "Cases" });

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var block = await Json(created);
            var blockId = block.GetProperty("blockId").GetGuid();
            Assert.True(block.GetProperty("outputAvailable").GetBoolean(), block.ToString());
            Assert.False(block.GetProperty("hasError").GetBoolean());
            var results = await Json(await client.GetAsync($"{api}/Execution/notebook/{notebookId}/results"));
            var output = results.GetProperty("blocks").EnumerateArray().Single(b => b.GetProperty("blockId").GetGuid() == blockId);
            Assert.Equal(JsonValueKind.Number, output.GetProperty("singleValue").ValueKind);
            Assert.Equal(2, output.GetProperty("singleValue").GetInt32());

            // The block render page (the capture side of block images) shows that block's view on the log, and only to this machine.
            using var page = new BunitContext();
            page.JSInterop.Mode = JSRuntimeMode.Loose;
            // The page takes the services the start registered.
            page.Services.AddFallbackServiceProvider(host.Services.CreateScope().ServiceProvider);
            // The page runs interactively, so it reads the request through the accessor the start registers.
            var request = new HttpContextAccessor();
            page.Services.AddSingleton<IHttpContextAccessor>(request);
            IRenderedComponent<NotebookRender> Render(string ip)
            {
                request.HttpContext = new DefaultHttpContext { Connection = { RemoteIpAddress = System.Net.IPAddress.Parse(ip) } };
                return page.Render<NotebookRender>(p => p.Add(x => x.TenantId, host.TenantId).Add(x => x.ProjectId, project.ProjectId).Add(x => x.NotebookId, notebookId));
            }
            var rendered = Render("127.0.0.1");
            var shown = rendered.WaitForElement($"#block-display-{blockId}", TimeSpan.FromSeconds(30));
            Assert.Equal("1", rendered.Find("#notebookRenderContainer").GetAttribute("data-block-count"));
            Assert.Equal("2", shown.TextContent.Trim());
            // Without size values in the address, a block takes the page's default size.
            Assert.StartsWith("width: 800px; height: 600px;", rendered.Find(".block-wrapper").GetAttribute("style"));
            // The capture waits for this mark, also when the project and log came from the cache at once.
            rendered.WaitForAssertion(() => Assert.Equal("true", rendered.Find("#notebookRenderContainer").GetAttribute("data-render-complete")), TimeSpan.FromSeconds(30));
            Assert.Contains("This endpoint is only accessible from localhost", Render("10.1.2.3").Markup);

            // A notebook of another project is not reached through this project's route.
            var other = host.Db.AsSystem().Projects.AddProject(host.TenantId, "Other", "");
            var refused = await client.PostAsJsonAsync($"api/{host.TenantId}/{other.ProjectId}/notebooks/{notebookId}/calculators/case-count", new { });
            Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
        }
        finally
        {
            CyraNexStaticInfo.LocalStorageDirectory = storage;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ARateOverTimeFilterOnAListOfValuesKeepsThemWhenItsConfigurationIsReadBack()
    {
        var configuration = new RateOverTimeDto
        {
            AttributeFilter = new FilterAttributeDto { ColumnName = "Region", CompareMethod = CompareMethodEnum.IsOneOf, CompareArray = new object[] { "North", "South" } }
        }.ToRateOverTimeConfiguration();

        var read = CalculatorMappers.FromRateOverTimeConfiguration(configuration);

        Assert.Equal(new object[] { "North", "South" }, read.AttributeFilter!.CompareArray);
    }

    [Fact]
    public void ATimeBetweenPairsResultLeavesThe95thPercentileEmptyRatherThanGivingTheMaximum()
    {
        var table = new System.Data.DataTable();
        table.Columns.Add("Median Duration", typeof(TimeSpan));
        table.Columns.Add("Max Duration", typeof(TimeSpan));
        table.Rows.Add(TimeSpan.FromHours(1), TimeSpan.FromDays(30));

        var pair = Assert.Single(CalculatorOutputMappers.ToMainDurationPairsOutput(
            new valdetor.Engine.FilterAndCalculator.Calculator.Performance.CalculatorMainDurationPairsOutput { Tables = new[] { table } },
            new CalculatorOutputMappers.OutputEnvelope(Guid.NewGuid(), DateTime.UtcNow, false, null, false, null)).Pairs);

        Assert.NotNull(pair.MedianDuration);
        Assert.Null(pair.P95Duration);
    }
}
