using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.Dashboard;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Pages.Dashboards;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Studio.Website.Pages.Render;
using valdetor.Tests.Database;
using valdetor.Tests.Website;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The dashboards page adds a block panel from its empty dashboard, a dashboard block keeps its
/// panel type when saved, and the dashboard render page draws a panel's block.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class DashboardsPageTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public async Task The_dashboards_page_opens_its_block_list_when_the_empty_dashboard_is_clicked()
    {
        var errors = new List<string>();
        var state = StartOnProject(errors);
        await AddDashboard(state, "Operations");
        var dashboard = Assert.Single(state.GetCurrentProjectDashboardsOrdered());

        var page = Render<Dashboard>(p => p.AddCascadingValue(state).Add(x => x.DashboardId, dashboard.DashboardId));
        page.WaitForAssertion(() => page.FindComponent<EmptyDashbaordComponent>());
        // Found and clicked on the renderer's thread, so a render in between cannot take the handler.
        await page.InvokeAsync(() => page.FindComponent<EmptyDashbaordComponent>().Find("div").Click());

        page.WaitForAssertion(() => page.FindComponent<AddDashboardPanelDialogComponent>());
        Assert.Empty(errors);
    }

    /// <summary>The services and application state of the dashboard tests, on a new tenant and project.</summary>
    private ValdetorApplicationState StartOnProject(List<string> errors)
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var tenant = database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false).GetAwaiter().GetResult();
        var project = database.Projects.AddProject(tenant.TenantId, "Purchasing", "");
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        Services.AddScoped<DashboardService>();
        Services.AddSingleton<valdetor.BlockViews.ValdetorViewFactory>();
        Services.AddScoped<ICopilotModelService, CopilotModelService>(); // the dashboard's copilot panel, as Program registers it
        Services.AddScoped<ICopilotServiceFactory, CopilotServiceFactory>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization().SetAuthorized("Ann Analyst").SetPolicies("DashboardViewPolicy", "DashboardManagePolicy");
        var messages = Services.GetRequiredService<MessageService>();
        messages.OnShowError = e => errors.Add(e.text);
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        state.ApplicationStateContainer.SetCurrentUser(database.Users.AddUser(Guid.NewGuid(), 1, "Ann Analyst", "ann@example.test"));
        state.ApplicationStateContainer.SetProject(new ValdetorProject("acme") { ProjectId = project.ProjectId });
        state.DbService = Services.GetRequiredService<ValdetorDbService>();
        state.DbService.InitFullPermissions(db.ConnectionString);
        state.MessageService = messages;
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.SessionBus = Services.GetRequiredService<ISessionBus>();
        state.ServerSettingsHelper = (ServerSettingsHelper)RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper));
        return state;
    }

    private async Task AddDashboard(ValdetorApplicationState state, string name)
    {
        var add = Render<AddNewDashboardComponent>(p => p.AddCascadingValue(state).Add(x => x.ShowNewDashboardDialog, true));
        add.Instance.DashboardName = name;
        await add.InvokeAsync(add.Instance.HandleFormSubmit);
    }

    [Fact]
    public async Task A_new_dashboard_is_added_after_dashboards_that_share_one_order_value()
    {
        var errors = new List<string>();
        var state = StartOnProject(errors);
        await AddDashboard(state, "Operations");
        await AddDashboard(state, "Finance");
        foreach (var dashboard in state.GetCurrentProjectDashboardsOrdered())
        {
            dashboard.DashboardOrder = 0;
        }

        await AddDashboard(state, "Sales");

        Assert.Empty(errors);
        var orders = state.GetCurrentProjectDashboardsOrdered().Select(d => d.DashboardOrder).ToList();
        Assert.Equal(3, orders.Distinct().Count());
        Assert.Equal("Sales", state.GetCurrentProjectDashboardsOrdered().Last().Name);
    }

    [Fact]
    public async Task The_dashboard_page_becomes_ready_while_it_keeps_checking_its_datasets()
    {
        var errors = new List<string>();
        var state = StartOnProject(errors);
        await AddDashboard(state, "Operations");
        var dashboard = Assert.Single(state.GetCurrentProjectDashboardsOrdered());

        var page = Render<Dashboard>(p => p.AddCascadingValue(state).Add(x => x.DashboardId, dashboard.DashboardId));

        page.WaitForAssertion(() => Assert.True(page.Instance.Ready));
        Assert.Empty(errors);
    }

    [Fact]
    public void A_single_value_dashboard_block_keeps_its_panel_type_when_its_settings_are_saved_and_loaded()
    {
        var saved = new SelectorSingleValue { FormatText = "A", DefaultPanelType = "DashboardPanelSingleValue" };
        var loaded = new SelectorSingleValue();

        loaded.LoadSettingsFromText(saved.SaveSettingsToString());

        Assert.Equal("DashboardPanelSingleValue", loaded.DefaultPanelType);
    }

    [Fact]
    public async Task A_panel_is_not_made_on_a_calculator_of_another_project()
    {
        await using var host = await WebsiteHost.StartAsync(services => services.AddScoped<NotebookService>().AddScoped<DashboardService>());
        var database = host.Db.AsSystem();
        var project = database.Projects.AddProject(host.TenantId, "Shipping", "");
        var other = database.Projects.AddProject(host.TenantId, "Billing", "");
        var dataset = database.Datasets.Add(new DatabaseRepository.Models.TblDataset { DatasetId = Guid.NewGuid(), ProjectId = other.ProjectId, DatasetName = "D",
            DateCreated = DateTime.UtcNow, CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", Source = "Csv" });
        var investigation = database.Investigations.Add(new DatabaseRepository.Models.TblInvestigation { InvestigationId = Guid.NewGuid(), ProjectId = other.ProjectId,
            DatasetId = dataset.DatasetId, InvestigationName = "Bills", InvestigationDescription = "" });
        var notebook = database.Notebooks.Add(new DatabaseRepository.Models.TblNotebook { NotebookId = Guid.NewGuid(), InvestigationId = investigation.InvestigationId,
            Name = "Counts", NotebookOrder = 1, LastViewTime = DateTime.UtcNow });
        var block = database.Blocks.Add(new DatabaseRepository.Models.TblBlock { BlockId = Guid.NewGuid(), NotebookId = notebook.NotebookId, ParentId = investigation.InvestigationId,
            BlocktypeId = DatabaseRepository.Models.TblBlock.Calculator, BlockTitle = "Bills", BlockDescription = "", BlockOperatorName = "CalculatorCaseCount", BlockSettings = "{}" })!;
        var client = host.Authorized();
        var api = $"api/{host.TenantId}/{project.ProjectId}";
        var dashboardId = JsonDocument.Parse(await (await client.PostAsJsonAsync($"{api}/Dashboard", new { name = "Ops" })).Content.ReadAsStringAsync())
            .RootElement.GetProperty("dashboardId").GetGuid();

        var refused = await client.PostAsJsonAsync($"{api}/Dashboard/{dashboardId}/panels", new { title = "Bills", panelType = "DashboardPanelCalculator", blockId = block.BlockId });

        Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.StatusCode);
        // No selector block is made in the other project's notebook.
        Assert.Single(host.Db.AsSystem().Blocks.GetNotebookBlocks(notebook.NotebookId));
    }

    [Fact]
    public async Task The_dashboard_render_page_draws_a_panel_made_on_a_calculator()
    {
        var dir = Directory.CreateTempSubdirectory("w41dash").FullName;
        var storage = CyraNexStaticInfo.LocalStorageDirectory;
        await using var host = await WebsiteHost.StartAsync(services => services.AddScoped<NotebookService>().AddScoped<BlockService>().AddScoped<DashboardService>()
            .AddSingleton<valdetor.BlockViews.IValdetorViewMapperList, valdetor.CalculatorViews.ValdetorViewMapperList>().AddSingleton<valdetor.BlockViews.ValdetorViewFactory>());
        try
        {
            CyraNexStaticInfo.LocalStorageDirectory = dir;
            valdetor.Engine.Storage.ValdetorStorageHelper.Initialize(valdetor.Engine.Storage.StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
            DatasetUploadService.Initialize(Path.Combine(dir, "upload"));
            var project = host.Db.AsSystem().Projects.AddProject(host.TenantId, "Shipping", "");
            var client = host.Authorized();
            var api = $"api/{host.TenantId}/{project.ProjectId}";
            async Task<JsonElement> Post(string url, object body) => JsonDocument.Parse(await (await client.PostAsJsonAsync(url, body)).Content.ReadAsStringAsync()).RootElement;
            var csv = "Case,Activity,Start,Time,Resource\nK1,Receive,2024-03-01 07:00,2024-03-01 08:00,Eve\nK1,Ship,2024-03-01 13:00,2024-03-01 14:00,Dan\nK2,Receive,2024-03-02 07:00,2024-03-02 08:00,Dan\nK3,Receive,2024-03-03 08:00,2024-03-03 09:00,Fay\n";
            await client.PostAsync($"{api}/Dataset/csv", WebsiteDatasetAndActionApiTests.CsvForm("shipping.csv", csv));
            var enriched = JsonDocument.Parse(await client.GetStringAsync($"{api}/Dataset")).RootElement.GetProperty("items").EnumerateArray()
                .Single(i => i.GetProperty("datasetName").GetString()!.EndsWith(" - Enriched")).GetProperty("datasetId").GetGuid();
            var investigation = await Post($"{api}/Investigation", new { investigationName = "Shipping", datasetId = enriched });
            var notebookId = (await Post($"{api}/notebook/investigation/{investigation.GetProperty("investigationId").GetGuid()}", new { name = "Counts" })).GetProperty("notebookId").GetGuid();
            var blockId = (await Post($"{api}/notebooks/{notebookId}/calculators/case-count", new { blockTitle = "Cases" })).GetProperty("blockId").GetGuid();
            var dashboardId = (await Post($"{api}/Dashboard", new { name = "Ops" })).GetProperty("dashboardId").GetGuid();
            // The panel's stored block is the dashboard block the API makes over the calculator.
            await Post($"{api}/Dashboard/{dashboardId}/panels", new { title = "Cases", panelType = "DashboardPanelCalculator", blockId });

            using var page = new BunitContext();
            page.JSInterop.Mode = JSRuntimeMode.Loose;
            page.Services.AddFallbackServiceProvider(host.Services.CreateScope().ServiceProvider);
            page.Services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = new DefaultHttpContext { Connection = { RemoteIpAddress = System.Net.IPAddress.Loopback } } });
            var rendered = page.Render<DashboardRender>(p => p
                .Add(x => x.TenantId, host.TenantId).Add(x => x.ProjectId, project.ProjectId).Add(x => x.DashboardId, dashboardId));

            rendered.WaitForAssertion(() => Assert.Equal("1", rendered.Find("#dashboardRenderContainer").GetAttribute("data-panel-count")), TimeSpan.FromSeconds(30));
            Assert.Equal(blockId.ToString(), rendered.Find(".panel-wrapper").GetAttribute("data-block-id"));
            Assert.Equal("3", rendered.Find(".panel-wrapper").TextContent.Trim());
        }
        finally
        {
            CyraNexStaticInfo.LocalStorageDirectory = storage;
            Directory.Delete(dir, true);
        }
    }
}
