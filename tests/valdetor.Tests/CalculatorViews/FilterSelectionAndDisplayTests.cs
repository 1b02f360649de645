using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.BlockViews;
using valdetor.FilterViews;
using valdetor.FilterViews.Attribute.Attribute;
using valdetor.FilterViews.Logical.Or;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

public sealed class FilterSelectionAndDisplayTests : BunitContext
{
    public FilterSelectionAndDisplayTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // One case: Create, Check, Review, Check, Pay.
    private static SuperCaseView TwoChecks()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(1);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(1);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "C1");
        var activities = new[] { "Create", "Check", "Review", "Check", "Pay" };
        for (var i = 0; i < activities.Length; i++)
        {
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activities[i]);
            eventRow.SetValue("Time", new DateTime(2024, 3, 1).AddHours(i));
        }
        log.FinishTables();
        return log.CaseView;
    }

    private static string[] Kept(BeforeOrAfterEnum selection, bool remove = false) =>
        new FilterEventsBeforeOrAfterActivity { ActivityName = "Check", BeforeOrAfterSelection = selection, RemoveEvents = remove }
            .Filter(TwoChecks()).Rows.SelectMany(r => r.Events).Select(e => e.Activity).ToArray();

    [Fact]
    public void Occurrence_selections_cut_at_the_other_occurrence_than_before_and_after()
    {
        // After and Before cut at the last and the first Check; the occurrence members at the other one.
        Assert.Equal(new[] { "Pay" }, Kept(BeforeOrAfterEnum.After));
        Assert.Equal(new[] { "Review", "Check", "Pay" }, Kept(BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity));
        Assert.Equal(new[] { "Create", "Check" }, Kept(BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity, remove: true));
        Assert.Equal(new[] { "Create" }, Kept(BeforeOrAfterEnum.Before));
        Assert.Equal(new[] { "Create", "Check", "Review" }, Kept(BeforeOrAfterEnum.BeforeLastOccurrenceOfActivity));
        Assert.Equal(new[] { "Check", "Pay" }, Kept(BeforeOrAfterEnum.BeforeLastOccurrenceOfActivity, remove: true));
    }

    [Fact]
    public void Generic_filter_display_summarises_the_cases_its_filter_kept()
    {
        var investigation = new ValdetorInvestigation("Cases", SmallLogs.ThreeCases());
        var block = new FilterBlock("Only C1", new FilterAttribute { ColumnName = "CaseId", CompareMethod = CompareMethodEnum.Equal, CompareValue = "C1" });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        // No investigation id is passed, as on a dashboard panel.
        var cut = Render<FilterGenericDisplay>(p => p.Add(x => x.ExistingBlock, block));

        var cases = cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray())
            .Single(cells => cells[0].Contains("Case"));
        Assert.Equal(new[] { "3", "1", "2" }, cases[1..4]);
    }

    private sealed class AttributeMapper : IValdetorViewMapperList
    {
        public List<ValdetorViewMapper> Data { get; } = new()
        {
            new() { OperatorName = nameof(FilterAttribute), OperatorType = typeof(FilterAttribute), EditorType = typeof(FilterAttributeEditor) }
        };
    }

    [Fact]
    public void Or_filter_row_opens_the_filters_editor_and_hands_back_the_edited_filter()
    {
        Services.AddSingleton(new ValdetorViewFactory(new[] { new AttributeMapper() }));
        Services.AddSingleton<ClipboardService>();
        Services.AddLogging();
        AddAuthorization();
        IFilter? saved = null;
        var cut = Render<DynamicFilterDialog>(p => p
            .Add(x => x.OperatorType, typeof(FilterAttribute))
            .Add(x => x.Filter, new FilterAttribute { ColumnName = "CaseId", CompareMethod = CompareMethodEnum.BeginsWith, CompareValue = "C1" })
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView)
            .Add(x => x.Title, "CaseId is C1")
            .Add(x => x.OnSaved, f => saved = f));

        cut.Find("span.tw-underline").Click();
        cut.WaitForAssertion(() => cut.FindAll("input[type=text]").Last().Change("C3"));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();

        cut.WaitForAssertion(() => Assert.NotNull(saved));
        Assert.Equal(new[] { "C3" }, saved!.Filter(SmallLogs.ThreeCases().CaseView).Rows.Select(r => r.CaseIdString));
        Assert.Empty(cut.FindAll("input[type=text]"));
    }
}
