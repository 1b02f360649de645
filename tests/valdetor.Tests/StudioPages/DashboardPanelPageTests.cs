using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using valdetor.Actions;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Dashboard.Panels.Note;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components.Dashboard;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Pages.Dashboards;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// A dashboard made on the dashboards page gets a note panel through the dashboard's own note
/// dialog, over the services the web site's start registers, on a SQLite database from the shipped schema.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class DashboardPanelPageTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly List<string> errors = new();
    private readonly ValdetorApplicationState state;
    private readonly TblProject project;

    public DashboardPanelPageTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var tenant = database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false).GetAwaiter().GetResult();
        project = database.Projects.AddProject(tenant.TenantId, "Purchasing", "");

        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        Services.AddLogging();
        Services.AddScoped<DashboardService>(); // these two as the web site's Program adds them
        Services.AddSingleton<valdetor.BlockViews.ValdetorViewFactory>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization().SetAuthorized("Ann Analyst").SetPolicies("DashboardManagePolicy");
        var messages = Services.GetRequiredService<MessageService>();
        messages.OnShowError = e => errors.Add(e.text);
        messages.OnShowErrors = errors.AddRange;
        messages.OnShowWarning = errors.Add;
        state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        state.ApplicationStateContainer.SetCurrentUser(database.Users.AddUser(Guid.NewGuid(), 1, "Ann Analyst", "ann@example.test"));
        state.ApplicationStateContainer.SetProject(new ValdetorProject("acme") { ProjectId = project.ProjectId });
        state.DbService = Services.GetRequiredService<ValdetorDbService>();
        state.DbService.InitFullPermissions(db.ConnectionString);
        state.MessageService = messages;
        state.ActionLogScoped = Services.GetRequiredService<ActionLogScopedService>();
        state.SessionBus = Services.GetRequiredService<ISessionBus>();
        state.ServerSettingsHelper = (ServerSettingsHelper)RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public async Task The_dashboards_page_creates_a_dashboard_with_a_note_panel_that_is_stored()
    {
        var page = Render<AddNewDashboardComponent>(p => p.AddCascadingValue(state).Add(x => x.ShowNewDashboardDialog, true));
        page.Instance.DashboardName = "Operations";
        await page.InvokeAsync(page.Instance.HandleFormSubmit);
        var dashboard = Assert.Single(state.GetCurrentProjectDashboardsOrdered());

        var cut = Render<SuperDashboardComponent>(p => p.AddCascadingValue(state).Add(x => x.Dashboard, dashboard));
        var addNote = Services.GetRequiredService<IStringLocalizer<SharedResources>>()["Dashboard.AddNote"].Value;
        cut.Find($"div[title='{addNote}']").Click();
        IRenderedComponent<AddDashboardNoteDialog> dialog = null!;
        cut.WaitForAssertion(() => dialog = cut.FindComponent<AddDashboardNoteDialog>());
        await cut.InvokeAsync(() => dialog.FindComponent<ValdetorSimpleInputText>().Instance.ValueChanged.InvokeAsync("Weekly review"));
        await cut.InvokeAsync(() => dialog.FindComponent<ValdetorSimpleInputTextArea>().Instance.ValueChanged.InvokeAsync("Check the late orders"));
        await cut.InvokeAsync(dialog.Instance.ValidateInputSettings);

        var panel = Assert.Single(dashboard.DashboardPanels);
        // The dashboard writes its panels in the background (fire-and-forget), so the row arrives
        // shortly after the dialog has closed.
        for (var i = 0; i < 50 && db.AsSystem().DashboardPanels.GetDashBoardsPanels(dashboard.DashboardId).Length == 0; i++)
        {
            await Task.Delay(100);
        }
        var saved = Assert.Single(db.AsSystem().DashboardPanels.GetDashBoardsPanels(dashboard.DashboardId));
        Assert.Equal((panel.Id, "Weekly review", "Check the late orders", nameof(DashboardPanelDashboardNote)),
            (saved.DashboardPanelId, saved.Title, saved.Descrition, saved.DashboardPanelClassname));
        Assert.Empty(errors);
    }
}
