using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using valdetor.Actions;
using valdetor.ActionViews.Steps;
using valdetor.ActionViews.Triggers;
using valdetor.AutomatedActions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Shared.Services;
using valdetor.Studio.ActionSteps.AIReports.Grc;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.Actions;
using valdetor.Studio.Shared.Pages.Actions.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The actions editor page over the services the web site registers for it: an action gets a name
/// and a step picked from the step list and edited in the step dialog, and saving stores both.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class ActionsPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    /// <summary>A tenant with one project that holds the dataset "Orders - Enriched".</summary>
    private static async Task<(TblTenant, TblProject, TblDataset)> AddTenantWithDatasetAsync(ValdetorDatabase database)
    {
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        var dataset = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "Orders - Enriched", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "CaseId", ActivityColumnName = "Activity", TimeColumnName = "Time", Source = "Pipeline"
        });
        return (tenant, project, dataset);
    }

    [Fact]
    public async Task The_actions_page_saves_a_named_action_with_the_step_added_in_its_step_dialog_and_refuses_one_without_steps()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        var database = db.AsSystem();
        var (tenant, project, dataset) = await AddTenantWithDatasetAsync(database);
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddScoped<ActionLogScopedService>();
        Services.AddScoped<MessageService>();
        Services.AddScoped<ActionDomainService>();
        Services.AddSingleton<IValdetorActionStepViewMapperList, ValdetorActionStepViewMapperList>();
        Services.AddSingleton<IValdetorActionTriggerViewMapperList, ValdetorActionTriggerViewMapperList>();
        Services.AddSingleton<ValdetorActionStepViewFactory>();
        Services.AddSingleton<ValdetorActionTriggerViewFactory>();
        var notices = new List<string>();
        Services.GetRequiredService<MessageService>().OnShowInformation = notices.Add;
        JSInterop.Mode = JSRuntimeMode.Loose;
        var container = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };
        container.SetCurrentUser(new TblUser { UserId = Guid.NewGuid(), DisplayName = "Ann Analyst", Emails = "ann@example.test" });
        container.SetProject(new ValdetorProject("Process") { ProjectId = project.ProjectId, TenantId = tenant.TenantId });
        var state = (ValdetorApplicationState)Activator.CreateInstance(typeof(ValdetorApplicationState))!;
        state.ApplicationStateContainer = container;
        // Its constructor opens the secret vault; the copilot level it gives comes from the database.
        state.ServerSettingsHelper = (ServerSettingsHelper)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper));
        var L = Services.GetRequiredService<IStringLocalizer<SharedResources>>();
        var updates = 0;

        var cut = Render<ActionsEditor>(p => p.AddCascadingValue(state).Add(x => x.OnUpdate, () => updates++));
        // The tabbed editor registers its tabs over a few renders, so clicks wait for a settled one.
        cut.WaitForAssertion(() => cut.Find("input[type=text]").Change("Weekly GRC"));
        var save = () => cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == L["Action.Save"].Value).Click());
        save();
        Assert.Equal(new[] { "Please ensure to add required action steps" }, notices);

        // The data tab's add button opens the analysis picker.
        var data = cut.FindComponent<valdetor.Studio.Shared.Pages.Actions.Components.ActionsDataComponent>();
        cut.WaitForAssertion(() => data.Find("svg").Click());
        cut.WaitForAssertion(() => cut.FindComponent<valdetor.Studio.Shared.Components.Notebook.NotebooksSeletorDialog>());

        var steps = cut.FindComponent<ActionsStepsComponent>();
        cut.WaitForAssertion(() => steps.Find("svg").Click());
        cut.WaitForAssertion(() => cut.FindAll("div.tw-h-20").Single(d => d.TextContent.Contains("AI GRC Report")).Click());
        var dialog = cut.FindComponent<ActionStepsDialog>();
        cut.WaitForAssertion(() => Assert.NotNull(dialog.Instance.ActionEditorWrapperRef));
        await cut.InvokeAsync(() => dialog.Instance.ActionEditorWrapperRef.ValidateActionStep());
        save();

        var action = Assert.Single(database.Actions.GetForProject(project.ProjectId));
        Assert.Equal("Weekly GRC", action.ActionName);
        var step = Assert.Single(database.Actions.GetStepsForAction(action.ActionId));
        Assert.Equal(("ActionStepGrcReport", 1), (step.ActionStepType, step.ActionStepNumber));
        var saved = new ActionStepGrcReport();
        saved.LoadSettings(step.ActionStepSettings);
        Assert.Equal(dataset.DatasetId, saved.DatasetId);
        Assert.Equal(1, updates);
    }

    [Fact]
    public void The_actions_title_bar_offers_no_add_action_link_to_a_user_without_the_manage_actions_policy()
    {
        Services.AddLocalization();
        AddAuthorization().SetAuthorized("Vic Viewer").SetPolicies("DashboardViewPolicy");

        var cut = Render<ActionsTitleBar>();

        Assert.DoesNotContain("Add new action", cut.Markup);
    }

    [Fact]
    public async Task With_run_all_analyses_ticked_the_actions_saved_dataset_is_still_returned()
    {
        var database = db.AsSystem();
        var (_, _, dataset) = await AddTenantWithDatasetAsync(database);
        Services.AddLocalization();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddScoped<MessageService>();
        Services.AddScoped<ActionDomainService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        var action = new valdetor.AutomatedActions.Models.GetActionDto
        {
            ActionId = Guid.NewGuid(), ProjectId = Guid.NewGuid(), ActionName = "Weekly", ActionSteps = [], ActionTriggers = [],
            ActionEntities = [new() { EntityId = dataset.DatasetId, EntityType = "Dataset" }]
        };

        var cut = Render<ActionsDataComponent>(p => p.Add(x => x.Action, action));
        cut.Find("input[type=checkbox]").Change(true);

        Assert.Equal(["ProjectAllNotebooks", "Dataset"], cut.Instance.GetData().Select(e => e.EntityType));
    }
}
