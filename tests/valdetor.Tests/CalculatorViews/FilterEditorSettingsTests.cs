using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Frequency;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.FilterViews.Activity.ActivityMoreThan;
using valdetor.FilterViews.Attribute.AttributeEvents;
using valdetor.FilterViews.Date;
using valdetor.FilterViews.Duration.CaseDuration;
using valdetor.FilterViews.Duration.SameTimeActivities;
using valdetor.FilterViews.Event.EventsBeforeOrAfterActivity;
using valdetor.FilterViews.Frequency;
using valdetor.FilterViews.Time.RemoveActivityIfSimilarTime;
using valdetor.FilterViews.Variant.TopVariants;
using valdetor.Shared.Services;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

public sealed class FilterEditorSettingsTests : BunitContext
{
    private readonly List<string> shownErrors = new();

    public FilterEditorSettingsTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance) { OnShowErrors = x => shownErrors.AddRange(x), OnShowError = x => shownErrors.Add(x.text + x.ex) });
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton<ClipboardService>();
        Services.AddLogging();
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // C1 and C2 run Create, Approve, Pay; C3 Create, Reject.
    private static string[] Kept(BeforeOrAfterEnum selection, bool remove = false) =>
        new FilterEventsBeforeOrAfterActivity { ActivityName = "Approve", ActivityName2 = "Pay", BeforeOrAfterSelection = selection, RemoveEvents = remove }
            .Filter(SmallLogs.ThreeCases().CaseView).Rows.SelectMany(r => r.Events).Select(e => e.Activity).ToArray();

    [Fact]
    public void Case_id_between_activities_keeps_or_removes_whole_cases_going_from_the_first_activity_to_the_second()
    {
        Assert.Equal(new[] { "Create", "Approve", "Pay", "Create", "Approve", "Pay" }, Kept(BeforeOrAfterEnum.CaseIDBetweenActivities));
        Assert.Equal(new[] { "Create", "Reject" }, Kept(BeforeOrAfterEnum.CaseIDBetweenActivities, remove: true));
    }

    [Fact]
    public void Not_applicable_selection_keeps_every_event()
    {
        Assert.Equal(8, Kept(BeforeOrAfterEnum.NotApplicable, remove: true).Length);
    }

    // Opens the case-duration editor on a filter that asks for the working calendar and presses Update.
    private List<BaseBlock> UpdateWorkingCalendarFilter(WorkingCalendar calendar)
    {
        var log = SmallLogs.ThreeCases();
        log.WorkingCalendar = calendar;
        var block = new FilterBlock { Title = "Duration", Filter = new FilterCaseDuration(TimeSpan.Zero, TimeSpan.FromDays(2)) { UseWorkingCalendar = true } };
        var updated = new List<BaseBlock>();
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(FilterCaseDurationEditor))
            .Add(x => x.OperatorType, typeof(FilterCaseDuration))
            .Add(x => x.CaseView, log.CaseView)
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, block)
            .Add(x => x.OnUpdate, b => updated.Add(b)));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();
        cut.WaitForAssertion(() => Assert.True(updated.Count > 0 || shownErrors.Count > 0));
        return updated;
    }

    [Fact]
    public void Case_duration_editor_refuses_the_working_calendar_when_the_log_has_none()
    {
        Assert.Empty(UpdateWorkingCalendarFilter(null));
        Assert.Equal(new[] { "UseWorkingCalendar cannot be enabled: the case view does not have a working calendar available." }, shownErrors);

        shownErrors.Clear();
        var filter = Assert.IsType<FilterCaseDuration>(((FilterBlock)Assert.Single(UpdateWorkingCalendarFilter(WorkingCalendar.CreateDefault()))).Filter);
        Assert.True(filter.UseWorkingCalendar);
        Assert.Empty(shownErrors);
    }

    // Opens the editor inside its wrapper on a block holding the filter, as the notebook's edit does.
    private (IRenderedComponent<EditorWrapper> Cut, List<BaseBlock> Updated) EditFilter<TEditor>(IFilter filter, SuperLog? log = null)
    {
        var updated = new List<BaseBlock>();
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(TEditor))
            .Add(x => x.OperatorType, filter.GetType())
            .Add(x => x.CaseView, (log ?? SmallLogs.ThreeCases()).CaseView)
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, new FilterBlock { Title = "Filter", Filter = filter })
            .Add(x => x.OnUpdate, b => updated.Add(b)));
        return (cut, updated);
    }

    private static IFilter PressUpdate(IRenderedComponent<EditorWrapper> cut, List<BaseBlock> updated)
    {
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();
        cut.WaitForAssertion(() => Assert.Single(updated));
        return ((FilterBlock)updated[0]).Filter;
    }

    [Fact]
    public void Activity_more_than_editor_keeps_the_cases_it_kept_after_a_refused_update()
    {
        var (cut, updated) = EditFilter<FilterActivityMoreThanEditor>(new FilterActivityMoreThan("Approve", -1, keepSelected: true));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(shownErrors));
        cut.WaitForAssertion(() => Assert.False(cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").HasAttribute("disabled")));
        Assert.Empty(updated);

        cut.Find("input[type=number]").Change("0");

        Assert.True(Assert.IsType<FilterActivityMoreThan>(PressUpdate(cut, updated)).KeepSelected);
    }

    [Fact]
    public void Same_time_activities_editor_keeps_the_remove_choice_of_the_filter_it_edits()
    {
        var (cut, updated) = EditFilter<FilterSameTimeActivitiesEditor>(new FilterSameTimeActivities { RemoveFilter = true });

        Assert.True(Assert.IsType<FilterSameTimeActivities>(PressUpdate(cut, updated)).RemoveFilter);
    }

    [Fact]
    public void Frequency_editor_keeps_the_count_threshold_of_the_filter_it_edits()
    {
        var (cut, updated) = EditFilter<FilterValueFrequencyEditor>(new FilterValueFrequency { ColumnName = "CaseId", ThresholdType = ThresholdTypeEnum.Count, CompareThreshold = 2 });

        Assert.Equal(2, Assert.IsType<FilterValueFrequency>(PressUpdate(cut, updated)).CompareThreshold);
    }

    [Fact]
    public void Date_dialog_keeps_the_remove_choice_of_the_filter_it_edits()
    {
        var block = new FilterBlock { Title = "Dates", Filter = new FilterDate { StartDateSelection = new DateSelection(new DateTime(2024, 3, 1)), EndDateSelection = new DateSelection(new DateTime(2024, 3, 2)), RemoveFilter = true } };
        FilterBlock? updated = null;
        var cut = Render<FilterDateSimpleDialog>(p => p.Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView).Add(x => x.ExistingFilter, block).Add(x => x.OnUpdate, b => updated = b));

        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();

        Assert.True(Assert.IsType<FilterDate>(updated!.Filter).RemoveFilter);
    }

    [Fact]
    public void Similar_time_editor_reads_the_typed_threshold_in_the_days_it_shows()
    {
        var (cut, updated) = EditFilter<FilterRemoveActivityIfSimilarTimeEditor>(new FilterRemoveActivityIfSimilarTime { ActivityToRemove = "Pay", ActivityToCompareTo = "Approve" });
        cut.Find("#SearchText").Change("2");

        Assert.Equal(TimeSpan.FromDays(2), Assert.IsType<FilterRemoveActivityIfSimilarTime>(PressUpdate(cut, updated)).DurationThreshold);
    }

    [Fact]
    public async Task Top_variants_editor_starts_count_mode_at_one_variant()
    {
        var (cut, updated) = EditFilter<FilterTopVariantsEditor>(new FilterTopVariants { FilterMode = FilterTopVariantsModeEnum.VariantPercent, ThresholdValue = 0.5 });
        cut.WaitForState(() => cut.FindComponents<ValdetorDropdownEnumSingle<FilterTopVariantsModeEnum>>().Count == 1);
        var modes = cut.FindComponent<ValdetorDropdownEnumSingle<FilterTopVariantsModeEnum>>();
        await cut.InvokeAsync(() => modes.Instance.OnSelectedItemChanged.InvokeAsync(FilterTopVariantsModeEnum.VariantCount));

        Assert.Equal(1, Assert.IsType<FilterTopVariants>(PressUpdate(cut, updated)).ThresholdValue);
    }

    [Fact]
    public void Attribute_events_editor_keeps_the_saved_value_of_a_bool_column()
    {
        var log = SmallLogs.ThreeCases();
        log.EventTable.AddColumnLater("Urgent", TypeEnum.Boolean, false, SuperColumnType.Data, null, null, "Urgent", DisplayFormatEnum.YesNo);
        var (cut, updated) = EditFilter<FilterAttributeEventsEditor>(new FilterAttributeEvents { ColumnName = "Urgent", CompareMethod = CompareMethodEnum.Equal, CompareValue = true }, log);

        Assert.Equal(true, Assert.IsType<FilterAttributeEvents>(PressUpdate(cut, updated)).CompareValue);
    }

    [Fact]
    public void Before_or_after_summary_follows_the_selection_of_the_block_it_summarises()
    {
        var block = new FilterBlock { Title = "Between", Filter = new FilterEventsBeforeOrAfterActivity { ActivityName = "Approve", ActivityName2 = "Pay", BeforeOrAfterSelection = BeforeOrAfterEnum.Between } };

        Assert.Equal("Pay", new FilterEventsBeforeOrAfterActivityEditor().GetParameters(block)["Second Activity Name"]);
    }
}
