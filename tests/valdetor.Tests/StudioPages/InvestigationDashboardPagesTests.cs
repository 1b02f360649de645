using System.Runtime.CompilerServices;
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.Authorization;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.Admin.Users;
using valdetor.Studio.Shared.Pages.Dashboards;
using valdetor.Studio.Shared.Pages.Investigations;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The investigations and dashboards pages over the services the web site's start registers, on a
/// SQLite database from the shipped schema, with a small log loaded for the project's dataset.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class InvestigationDashboardPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly List<string> errors = new();
    private readonly ValdetorApplicationState state;
    private readonly TblProject project;
    private readonly TblDataset dataset;

    public InvestigationDashboardPagesTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var tenant = database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false).GetAwaiter().GetResult();
        project = database.Projects.AddProject(tenant.TenantId, "Purchasing", "");
        dataset = database.Datasets.Add(new TblDataset { DatasetId = Guid.NewGuid(), DatasetName = "orders", ProjectId = project.ProjectId, DateCreated = DateTime.UtcNow });
        ValdetorCache.ReplaceLog(SmallLogs.ThreeCases(), dataset.DatasetId);

        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        Services.AddScoped<DashboardService>(); // as the web site's Program adds it
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization().SetAuthorized("Ann Analyst").SetPolicies("InvestigationManagePolicy", "DashboardManagePolicy");
        var messages = Services.GetRequiredService<MessageService>();
        messages.OnShowError = e => errors.Add(e.text);
        messages.OnShowErrors = errors.AddRange;
        messages.OnShowWarning = errors.Add;
        state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        state.ApplicationStateContainer.SetCurrentUser(database.Users.AddUser(Guid.NewGuid(), 1, "Ann Analyst", "ann@example.test"));
        state.ApplicationStateContainer.SetProject(new ValdetorProject("acme") { ProjectId = project.ProjectId });
        // As the application state does once the user has signed in.
        state.DbService = Services.GetRequiredService<ValdetorDbService>();
        state.DbService.InitFullPermissions(db.ConnectionString);
        state.MessageService = messages;
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.SessionBus = Services.GetRequiredService<ISessionBus>();
        // Its constructor opens the server's secret vault, which the test does not set up; the
        // copilot level it is asked for comes from the server settings table.
        state.ServerSettingsHelper = (ServerSettingsHelper)RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        ValdetorCache.RemoveDatasetFromMemory(dataset.DatasetId);
        db.Dispose();
    }

    [Fact]
    public async Task The_investigations_page_starts_an_investigation_on_the_chosen_dataset_and_asks_for_a_name_first()
    {
        var cut = Render<CreateInvestigationDialog>(p => p.AddCascadingValue(state).Add(x => x.ShowNewInvestigationDialog, true));
        cut.Instance.DatasetName = "orders";
        await cut.InvokeAsync(cut.Instance.HandleFormSubmit);
        Assert.Equal(["An investigation name is required."], errors);

        cut.Instance.InvestigationName = "Late payments";
        await cut.InvokeAsync(cut.Instance.HandleFormSubmit);

        Assert.Equal(["An investigation name is required."], errors);
        var saved = db.AsSystem().Investigations.FindByName(project.ProjectId, "Late payments");
        Assert.Equal(dataset.DatasetId, saved.DatasetId);
        Assert.EndsWith($"/investigations/{saved.InvestigationId}", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Same(ValdetorCache.GetLoadedLog(dataset.DatasetId), state.GetCurrentProject().Investigations.Single().Log);
    }

    [Fact]
    public async Task The_dashboards_page_creates_a_dashboard_and_refuses_a_second_of_the_same_name()
    {
        var closed = 0;
        var cut = Render<AddNewDashboardComponent>(p => p.AddCascadingValue(state)
            .Add(x => x.ShowNewDashboardDialog, true).Add(x => x.OnCloseDialog, _ => closed++));
        cut.Instance.DashboardName = "Operations";
        await cut.InvokeAsync(cut.Instance.HandleFormSubmit);

        var saved = Assert.Single(db.AsSystem().Dashboards.GetDashboardsWithPanels(project.ProjectId));
        Assert.Equal("Operations", saved.Name);
        Assert.Equal(saved.DashboardId, Assert.Single(state.GetCurrentProjectDashboardsOrdered()).DashboardId);
        Assert.Equal(1, closed);
        Assert.Empty(errors);

        cut.Instance.DashboardName = "operations";
        await cut.InvokeAsync(cut.Instance.HandleFormSubmit);
        Assert.Single(db.AsSystem().Dashboards.GetDashboardsWithPanels(project.ProjectId));
        Assert.Equal(1, closed);
    }

    private static byte[] Zip(string entryName)
    {
        var bytes = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(bytes, System.IO.Compression.ZipArchiveMode.Create, true))
        {
            using var writer = new StreamWriter(zip.CreateEntry(entryName).Open());
            writer.Write("<html><body>Throughput</body></html>");
        }
        return bytes.ToArray();
    }

    [Fact]
    public async Task The_dashboards_page_adds_an_ai_dashboard_from_a_zip_with_an_index_page_only()
    {
        var cut = Render<AddAiDashboardComponent>(p => p.AddCascadingValue(state).Add(x => x.ShowDialog, true));
        cut.Instance.DashboardName = "Throughput";
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Zip("site/page.html"), "dashboard.zip"));
        await cut.InvokeAsync(cut.Instance.HandleFormSubmit);
        Assert.Equal(["The zip must contain an 'index.html' entry at the root."], errors);
        Assert.Empty(db.AsSystem().Dashboards.GetDashboardsWithPanels(project.ProjectId));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Zip("index.html"), "dashboard.zip"));
        await cut.InvokeAsync(cut.Instance.HandleFormSubmit);

        var saved = Assert.Single(db.AsSystem().Dashboards.GetDashboardsWithPanels(project.ProjectId));
        Assert.Equal(("Throughput", 2), (saved.Name, saved.DashboardType));
        Assert.Single(errors);
    }
}

/// <summary>
/// The admin users page as the router opens it: the studio's policies registered by name as the
/// start registers them, and the page's own [Authorize] policy deciding who sees it.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class AdminUsersPageTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Theory]
    [InlineData(Policies.TenantAdminRole, true)]
    [InlineData(Policies.AnalystRole, false)]
    public void The_admin_users_page_lists_the_users_for_an_administrator_and_refuses_anyone_else(string role, bool allowed)
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        db.AsSystem().Users.AddUser(Guid.NewGuid(), 1, "Bob Builder", "bob@example.test");
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        Services.AddAuthorizationCore(config =>
        {
            foreach (var policy in Policies.GetAllPolicies())
            {
                config.AddPolicy(policy.Key, policy.Value);
            }
        });
        // bUnit puts placeholders in front of these; the real ones decide here.
        Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        Services.AddSingleton<IAuthorizationPolicyProvider, DefaultAuthorizationPolicyProvider>();
        Services.GetRequiredService<ValdetorDbService>().InitFullPermissions(db.ConnectionString);
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The layout is LayoutTests' subject; here it only carries the page.
        ComponentFactories.AddStub<ValdetorLayout>(layout => layout.Get(x => x.Body));
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "Ann"), new Claim(ClaimTypes.Role, role)], "test"));
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));

        var cut = Render<AuthorizeRouteView>(p => p
            .AddCascadingValue(state)
            .AddCascadingValue(Task.FromResult(new AuthenticationState(user)))
            .Add(x => x.RouteData, new RouteData(typeof(ManageAllUsers), new Dictionary<string, object?>()))
            .Add(x => x.NotAuthorized, _ => b => b.AddMarkupContent(0, "<p id='refused'>not allowed</p>")));

        if (allowed)
        {
            cut.WaitForAssertion(() => Assert.Contains("bob@example.test", cut.Markup));
        }
        else
        {
            Assert.NotNull(cut.Find("#refused"));
            Assert.DoesNotContain("bob@example.test", cut.Markup);
        }
    }
}

/// <summary>The lookups under the admin pipeline-queue page: a tenant's newest runs and the datasets each run reads and writes.</summary>
public class PipelineQueuePageTests
{
    [Fact]
    public async Task The_queue_page_gets_the_tenants_newest_runs_with_their_source_and_target_datasets()
    {
        using var db = new SqliteTestDatabase();
        var database = db.AsSystem();
        async Task<(Guid Pipeline, TblDataset Source, TblDataset Target)> Pipeline(string tenantName)
        {
            var tenant = await database.Tenants.AddTenantAsync(tenantName, tenantName, "", new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
            var project = database.Projects.AddProject(tenant.TenantId, "Purchasing", "");
            var source = database.Datasets.Add(new TblDataset { DatasetId = Guid.NewGuid(), DatasetName = "raw", ProjectId = project.ProjectId, DateCreated = DateTime.UtcNow });
            var target = database.Datasets.Add(new TblDataset { DatasetId = Guid.NewGuid(), DatasetName = "enriched", ProjectId = project.ProjectId, DateCreated = DateTime.UtcNow });
            var pipeline = Guid.NewGuid();
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection(db.ConnectionString);
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO tbl_dataset_selector(dataset_selector_id, dataset_id, created_date) VALUES ($s, $d, '2026-01-01');" +
                "INSERT INTO tbl_dataset_pipeline(dataset_pipeline_id, name, tenant_id, selector_id, enrichment_id, target_dataset_id, created_date) VALUES ($p, 'p', $t, $s, $s, $g, '2026-01-01');";
            var selector = Guid.NewGuid();
            command.Parameters.AddWithValue("$s", selector.ToString().ToUpperInvariant());
            command.Parameters.AddWithValue("$d", source.DatasetId.ToString().ToUpperInvariant());
            command.Parameters.AddWithValue("$p", pipeline.ToString().ToUpperInvariant());
            command.Parameters.AddWithValue("$t", tenant.TenantId.ToString().ToUpperInvariant());
            command.Parameters.AddWithValue("$g", target.DatasetId.ToString().ToUpperInvariant());
            command.ExecuteNonQuery();
            return (pipeline, source, target);
        }

        var acme = await Pipeline("acme");
        var other = await Pipeline("other");
        var queue = database.DatasetPipelineQueue;
        var runs = new[] { acme.Pipeline, other.Pipeline, acme.Pipeline, acme.Pipeline }.Select(p => queue.AddPipelineToQueue(p, null, "m")).ToArray();

        var latest = queue.GetLatestQueueItems("ACME", 2);

        Assert.Equal([runs[3].DatasetPipelineQueueId, runs[2].DatasetPipelineQueueId], latest.Select(q => q.DatasetPipelineQueueId));
        var datasets = database.Datasets.GetDatasetsByQueueIds([runs[0].DatasetPipelineQueueId, runs[1].DatasetPipelineQueueId]);
        Assert.Equal((acme.Source.DatasetId, acme.Target.DatasetId), (datasets[runs[0].DatasetPipelineQueueId].SourceDataset.DatasetId, datasets[runs[0].DatasetPipelineQueueId].TargetDataset.DatasetId));
        Assert.Equal(other.Target.DatasetId, datasets[runs[1].DatasetPipelineQueueId].TargetDataset.DatasetId);
    }
}
