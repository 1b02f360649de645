using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.DatasetOperatorViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using valdetor.Super.Components.Checklist;
using valdetor.Super.Components.Select;
using valdetor.Tests.Actions;

namespace valdetor.Tests.Views;

/// <summary>
/// A dataset-operator editor as the enrichment notebook opens it: inside its editor wrapper, with
/// the operator catalogue the studio registers; Create hands the configured block to OnAdd.
/// </summary>
public sealed class DatasetOperatorEditorTests : BunitContext
{
    private readonly List<string> shownErrors = new();

    public DatasetOperatorEditorTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance) { OnShowErrors = x => shownErrors.AddRange(x) });
        Services.AddSingleton(new ValdetorViewFactory(new IValdetorViewMapperList[] { new ValdetorViewMapperList() }));
        Services.AddSingleton(sp => new ClipboardService(JSInterop.JSRuntime));
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public async Task An_operator_editor_sets_its_operator_which_then_changes_the_log_and_refuses_a_missing_column()
    {
        var log = SmallLogs.ThreeCases();
        foreach (var row in log.CaseView.Rows)
            row.SetValue("CaseId", ((string)row.GetValue("CaseId")).ToLower());
        var added = new List<EnrichmentBlock>();
        var wrapper = Render<DatasetOperatorEditorWrapper>(p => p
            .Add(x => x.OperatorType, typeof(UpperCaseAttribute))
            .Add(x => x.EditorType, typeof(valdetor.DatasetOperatorViews.CleanUp.Text.UpperCase.UpperCaseAttributeEditor))
            .Add(x => x.CaseView, log.CaseView)
            .Add(x => x.SettingsViewState, ESettingsViewState.Add)
            .Add(x => x.OnAdd, b => added.Add(b)));
        var create = wrapper.FindAll("button").First(b => b.TextContent.Contains("Create"));

        await create.ClickAsync(new());
        Assert.Empty(added);
        Assert.NotEmpty(shownErrors);

        var select = wrapper.FindComponent<SuperSelect<string>>();
        await wrapper.InvokeAsync(() => select.Instance.OnChange("CaseId"));
        await wrapper.FindAll("button").First(b => b.TextContent.Contains("Create")).ClickAsync(new());

        var block = Assert.Single(added);
        block.Operator.Execute(log, Guid.NewGuid(), new EnrichmentExecutionSettings());
        Assert.Equal(new[] { "C1", "C2", "C3" }, log.CaseView.Rows.Select(r => (string)r.GetValue("CaseId")).Order());
    }

    [Fact]
    public async Task A_ticked_activity_stays_ticked_after_the_editor_renders_again()
    {
        var wrapper = Render<DatasetOperatorEditorWrapper>(p => p
            .Add(x => x.OperatorType, typeof(OperatorConformanceShouldNotExist))
            .Add(x => x.EditorType, typeof(valdetor.DatasetOperatorViews.Case.ConformanceShouldNotExist.ConformanceShouldNotExistEditor))
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView)
            .Add(x => x.SettingsViewState, ESettingsViewState.Add));
        wrapper.WaitForAssertion(() => Assert.False(wrapper.FindComponent<SuperChecklistContainer<ActivityInfo>>().Instance.Loading));
        var checklist = wrapper.FindComponent<SuperChecklistContainer<ActivityInfo>>();
        checklist.WaitForAssertion(() => Assert.Equal(5, checklist.FindAll("input").Count));

        await checklist.FindAll("input")[1].ChangeAsync(new ChangeEventArgs { Value = true });

        Assert.True(checklist.FindAll("input")[1].HasAttribute("checked"));
    }

    [Fact]
    public async Task Reset_saves_the_recomputed_duration_limits_in_the_settings()
    {
        var log = SmallLogs.ThreeCases();
        var wrapper = Render<DatasetOperatorEditorWrapper>(p => p
            .Add(x => x.OperatorType, typeof(OperatorDurationCategorization))
            .Add(x => x.EditorType, typeof(valdetor.DatasetOperatorViews.Case.DurationCategorization.DurationCategorizationEditor))
            .Add(x => x.CaseView, log.CaseView)
            .Add(x => x.SettingsViewState, ESettingsViewState.Add));
        var select = wrapper.FindComponent<SuperSelect<string>>();
        await wrapper.InvokeAsync(() => select.Instance.OnChange("~calc~CaseDuration"));
        await wrapper.Find("#fastDuration").ChangeAsync(new ChangeEventArgs { Value = "1" });

        await wrapper.FindAll("button").First(b => b.TextContent.Contains("Reset")).ClickAsync(new());

        var saved = new OperatorDurationCategorization();
        saved.LoadSettingsFromText(wrapper.Instance.Settings);
        Assert.Equal(OperatorDurationCategorization.CalculateDefaultDurations(log, "~calc~CaseDuration").fast, saved.FastDuration);
    }
}
