using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Tests.Discovery;

namespace valdetor.Tests.FilterAndCalculator;

public class FilterTests
{
    private static readonly DateTime Day = new(2024, 3, 1);

    // Cases C1..C3 with a Region case attribute; rows are case id, activity and hours after Day.
    private static SuperCaseView View()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Region", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");

        var regions = new Dictionary<string, string> { ["C1"] = "North-East", ["C2"] = "South", ["C3"] = "north" };
        var rows = new (string CaseId, string Activity, int Hour)[]
        {
            ("C1", "Create", 1), ("C1", "Approve", 5), ("C1", "Pay", 9),
            ("C2", "Create", 2), ("C2", "Approve", 3), ("C2", "Pay", 30),
            ("C3", "Create", 4), ("C3", "Reject", 6),
        };
        var cases = new Dictionary<string, SuperCaseRow>();
        foreach (var (caseId, activity, hour) in rows)
        {
            if (!cases.TryGetValue(caseId, out var caseRow))
            {
                caseRow = log.GetNextCase();
                caseRow.SetValue("CaseId", caseId);
                caseRow.SetValue("Region", regions[caseId]);
                cases.Add(caseId, caseRow);
            }
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activity);
            eventRow.SetValue("Time", Day.AddHours(hour));
        }
        log.FinishTables();
        return log.CaseView;
    }

    private static string[] Ids(SuperCaseView view) => view.Rows.Select(c => c.CaseIdString).ToArray();

    [Fact]
    public void CaseAttributeFilterKeepsCasesWhoseAttributeContainsTheTextIgnoringCase()
    {
        var view = View();

        Assert.Equal(new[] { "C1", "C3" }, Ids(new FilterCaseAttributeContain("Region", "NORTH").Filter(view)));
        Assert.Equal(new[] { "C2" }, Ids(new FilterCaseAttributeContain("Region", "north", keepSelected: false).Filter(view)));
    }

    [Fact]
    public void EventFilterKeepsCasesWhoseEventCountIsInRange()
    {
        Assert.Equal(new[] { "C1", "C2" }, Ids(new FilterEventCountPerCase(3, 3).Filter(View())));
    }

    [Fact]
    public void TimeFilterKeepsCasesStartingAtOrAfterTheTime()
    {
        Assert.Equal(new[] { "C2", "C3" }, Ids(new FilterMinStartTime(Day.AddHours(2)).Filter(View())));
    }

    [Fact]
    public void VariantFilterSelectsOrRemovesOneVariant()
    {
        var view = View();
        var variant = view.Rows.Single(c => c.CaseIdString == "C3").Variant;

        Assert.Equal(new[] { "C3" }, Ids(new FilterSelectedVariant { Variant = variant }.Filter(view)));
        Assert.Equal(new[] { "C1", "C2" }, Ids(new FilterSelectedVariant { Variant = variant, RemoveFilter = true }.Filter(view)));
    }

    [Fact]
    public void FilterWithAnInvalidSettingReturnsItsValidationMessage()
    {
        var result = new FilterDeadline { ActivityName = "Pay" }.ValidateAndSuggest(View());

        Assert.True(result.HasError);
        Assert.Equal(ValidationAndSuggestionResultEnum.InvalidSettings, result.ValidationAndSuggestionResult);
        Assert.Equal("AttributeTimeName cannot be empty", result.ErrorMessage);
    }

    [Fact]
    public void AttributeFilterIsOneOfSkipsCasesWithoutAValue()
    {
        var view = View();
        view.Rows.Single(c => c.CaseIdString == "C2").SetValue("Region", (string)null);

        var filter = new FilterAttribute { ColumnName = "Region", CompareMethod = CompareMethodEnum.IsOneOf, CompareArray = new[] { "NORTH" } };

        Assert.Equal(new[] { "C3" }, Ids(filter.Filter(view)));
    }

    [Fact]
    public void CaseAttributeFilterKeepsTheCaseWhoseGuidEqualsTheChosenText()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Ref", TypeEnum.Guid);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, reference) in new[] { ("C1", "11111111-1111-1111-1111-111111111111"), ("C2", "22222222-2222-2222-2222-222222222222") })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            caseRow.SetValue("Ref", (object)Guid.Parse(reference));
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Create");
            eventRow.SetValue("Time", Day);
        }
        log.FinishTables();

        Assert.Equal(new[] { "C2" }, Ids(new FilterCaseAttribute("Ref", "22222222-2222-2222-2222-222222222222").Filter(log.CaseView)));
    }

    [Fact]
    public void CaseDateBetweenFilterKeepsTheWholeDayOfALowerBoundThatHasATime()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Due", TypeEnum.DateTime);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, due) in new[] { ("C1", Day.AddHours(8)), ("C2", Day.AddDays(1).AddHours(9)), ("C3", Day.AddHours(-2)) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            caseRow.SetValue("Due", due);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Create");
            eventRow.SetValue("Time", Day);
        }
        log.FinishTables();

        var filter = new FilterAttribute { ColumnName = "Due", CompareMethod = CompareMethodEnum.Between, LowerValue = Day.AddHours(10), UpperValue = Day.AddDays(1) };

        Assert.Equal(new[] { "C1", "C2" }, Ids(filter.Filter(log.CaseView)));
    }

    [Fact]
    public void DateFilterOnEventsKeepsTheEventsOfTheWholeEndDay()
    {
        var view = new FilterDate { FilterType = ETimeFilterType.Events, EndDateSelection = new DateSelection(Day) }.Filter(View());

        Assert.Equal(new[] { "C1", "C2", "C3" }, Ids(view));
        Assert.Equal(2, view.Rows.Single(c => c.CaseIdString == "C2").EventCount);
    }

    [Fact]
    public void Deadline_filter_validation_accepts_a_date_column_of_the_events()
    {
        var result = new FilterDeadline { ActivityName = "Pay", AttributeTimeName = "Time" }.ValidateAndSuggest(View());

        Assert.Equal(ValidationAndSuggestionResultEnum.Success, result.ValidationAndSuggestionResult);
    }

    [Fact]
    public void Ends_with_filter_skips_a_case_that_has_no_events()
    {
        Assert.Equal(new[] { "C1" }, Ids(new FilterEndsWith { ColumnName = "Activity", ColumnValues = new[] { "P" } }.Filter(ProcessMapWorkerTests.BuildLog("", "CP").CaseView)));
    }

    [Fact]
    public void Event_attribute_filter_loaded_from_its_settings_compares_the_text_by_value()
    {
        var filter = new FilterEventAttribute();
        filter.LoadSettingsFromText("{\"EventColumnName\":\"Activity\",\"EventValue\":\"Approve\",\"KeepSelected\":true}");

        Assert.Equal(new[] { "C1", "C2" }, Ids(filter.Filter(View())));
    }

    [Fact]
    public void Removing_events_between_two_activities_keeps_a_case_whose_second_activity_never_comes()
    {
        var filter = new FilterEventsBeforeOrAfterActivity { ActivityName = "Create", ActivityName2 = "Pay", BeforeOrAfterSelection = BeforeOrAfterEnum.Between, RemoveEvents = true };

        var c3 = filter.Filter(View()).Rows.Single(c => c.CaseIdString == "C3");
        Assert.Equal(new[] { "Create", "Reject" }, c3.Events.Select(e => e.Activity).ToArray());
    }

    [Fact]
    public void Starts_with_filter_skips_a_case_that_has_no_events()
    {
        Assert.Equal(new[] { "C1" }, Ids(new FilterStartsWith { ColumnName = "Activity", ColumnValues = new[] { "C" } }.Filter(ProcessMapWorkerTests.BuildLog("", "CP").CaseView)));
    }

    [Fact]
    public void Or_filter_with_a_single_child_applies_that_child()
    {
        var filter = new FilterOr { FilterList = { new FilterMinStartTime(Day.AddHours(2)) } };

        Assert.Equal(new[] { "C2", "C3" }, Ids(filter.Filter(View())));
    }

    [Fact]
    public void Discount_date_filter_compares_the_payment_with_the_discount_date_column()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.AddColumn(AccountsPayableStandardAttributes.DiscountDate.Name, TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        // Both invoices are paid at hour 10; C1's discount date has passed by then, C2's has not.
        foreach (var (caseId, discountHour) in new[] { ("C1", 5), ("C2", 15) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", AccountsPayableStandardActivities.PayInvoice.Name);
            eventRow.SetValue("Time", Day.AddHours(10));
            eventRow.SetValue(AccountsPayableStandardAttributes.DiscountDate.Name, Day.AddHours(discountHour));
        }
        log.FinishTables();

        Assert.Equal(new[] { "C1" }, Ids(new FilterDiscountDate { SearchType = DeadlineSearchType.ActivityTimeGreaterThan }.Filter(log.CaseView)));
    }

    [Fact]
    public void Period_filter_on_completed_months_reaches_back_the_number_of_months_asked()
    {
        var view = View();
        view.Log.FreezeCurrentDateTime = new DateTime(2024, 5, 10);
        var filter = new FilterPeriod { PeriodType = FilterPeriodEnum.PeriodMonth, NumberOfPeriods = 3, OnlyCompletedPeriods = true, FilterType = ETimeFilterType.Intersecting };

        Assert.Equal(new[] { "C1", "C2", "C3" }, Ids(filter.Filter(view)));
    }
}
