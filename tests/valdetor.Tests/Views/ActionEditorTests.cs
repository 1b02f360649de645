using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.ActionViews.Steps;
using valdetor.ActionViews.Steps.SopFramework;
using valdetor.ActionViews.Triggers;
using valdetor.ActionViews.Triggers.Schedule.Daily;
using valdetor.ActionViews.Triggers.Schedule.Hourly;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Scheduler;
using valdetor.Shared.Services;
using valdetor.Studio.ActionSteps.AIReports.Sop;
using valdetor.Tests.Database;

namespace valdetor.Tests.Views;

/// <summary>
/// Action step and trigger editors as the actions dialogs host them: inside their editor
/// wrapper, which Submit asks to validate and which hands a valid step or trigger to OnSave.
/// </summary>
public sealed class ActionEditorTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly List<string> shownErrors = new();

    public ActionEditorTests()
    {
        var messages = new MessageService(NullLogger<MessageService>.Instance) { OnShowErrors = x => shownErrors.AddRange(x) };
        Services.AddSingleton(messages);
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    private async Task<(IRenderedComponent<ActionStepsEditorWrapper> Wrapper, List<ActionStepBase> Saved, Guid DatasetId)> SopEditor(bool withDataset)
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Process", "");
        var datasetId = Guid.NewGuid();
        if (withDataset)
            database.Datasets.Add(new TblDataset
            {
                DatasetId = datasetId, ProjectId = project.ProjectId, DatasetName = "Orders - Enriched", DateCreated = DateTime.UtcNow,
                CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", Source = "Pipeline"
            });
        var saved = new List<ActionStepBase>();
        var wrapper = Render<ActionStepsEditorWrapper>(p => p
            .Add(x => x.CurrentMapper, new ValdetorActionStepViewMapper { ActionStepType = typeof(ActionStepSopFramework), EditorType = typeof(ActionStepSopFrameworkEditor) })
            .Add(x => x.CurrentTenantId, tenant.TenantId)
            .Add(x => x.CurrentProjectId, project.ProjectId)
            .Add(x => x.OnSave, s => saved.Add(s)));
        return (wrapper, saved, datasetId);
    }

    [Fact]
    public async Task A_step_editor_saves_its_step_with_the_only_dataset_of_the_project()
    {
        var (wrapper, saved, datasetId) = await SopEditor(withDataset: true);

        wrapper.Find("input[type=text]").Change("Order to Cash");
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        var step = Assert.IsType<ActionStepSopFramework>(Assert.Single(saved));
        Assert.Equal((datasetId, "Order to Cash", "en"), (step.DatasetId, step.ProcessName, step.Language));
        Assert.Empty(shownErrors);
    }

    [Fact]
    public async Task A_step_editor_refuses_to_save_without_a_dataset_or_a_process_name()
    {
        var (wrapper, saved, _) = await SopEditor(withDataset: false);
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        var (named, namedSaved, _) = await SopEditor(withDataset: true);
        await named.InvokeAsync(() => named.Instance.ValidateActionStep());

        Assert.Empty(saved);
        Assert.Empty(namedSaved);
        Assert.Equal(new[] { "Please select a dataset to analyze.", "Please enter a process name for the SOP document." }, shownErrors);
    }

    [Fact]
    public async Task An_hourly_trigger_editor_saves_its_minute_and_frequency()
    {
        var saved = new List<ActionTriggerDto>();
        var existing = new ActionTriggerDto { ActionTriggerType = ActionTriggerType.HourlyScheduler, Settings = "{\"StartingMinute\":45}" };
        var wrapper = Render<ActionTriggersEditorWrapper>(p => p
            .Add(x => x.CurrentMapper, new ValdetorActionTriggerViewMapper { ActionTriggerTypeName = "HourlyScheduler", EditorType = typeof(HourlyScheduleEditor) })
            .Add(x => x.ExistingActionTriggerDto, existing)
            .Add(x => x.OnSave, t => saved.Add(t)));

        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        var trigger = Assert.Single(saved);
        Assert.Equal("Hourly", trigger.Frequency);
        var scheduler = new HourlyScheduler();
        scheduler.LoadSettings(trigger.Settings);
        Assert.Equal(45, scheduler.StartingMinute);
        Assert.Null(existing.Frequency);
    }

    [Fact]
    public async Task A_daily_trigger_editor_saves_the_time_the_browser_sends_and_shows_it_again()
    {
        var saved = new List<ActionTriggerDto>();
        IRenderedComponent<ActionTriggersEditorWrapper> Open(ActionTriggerDto existing) => Render<ActionTriggersEditorWrapper>(p => p
            .Add(x => x.CurrentMapper, new ValdetorActionTriggerViewMapper { ActionTriggerTypeName = "DailyScheduler", EditorType = typeof(DailyScheduleEditor) })
            .Add(x => x.ExistingActionTriggerDto, existing)
            .Add(x => x.OnSave, t => saved.Add(t)));

        var wrapper = Open(new ActionTriggerDto { ActionTriggerType = ActionTriggerType.DailyScheduler });
        // The site's script sends a time input's value with seconds.
        wrapper.Find("input[type=time]").Change("09:30:00");
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        var scheduler = new DailyScheduler();
        scheduler.LoadSettings(Assert.Single(saved).Settings);
        Assert.Equal(new DateTime(2030, 1, 1, 9, 30, 0), scheduler.CalculateNextScheduledTime(new DateTime(2030, 1, 1, 8, 0, 0)));
        Assert.Equal("09:30", Open(saved[0]).Find("input[type=time]").GetAttribute("value"));
    }
}
