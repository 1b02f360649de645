using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using valdetor.BlockViews;
using valdetor.CalculatorViews.Advanced.CaseOutcomeByCategory;
using valdetor.CalculatorViews.Advanced.RateOverTime;
using valdetor.CalculatorViews.Pivot;
using valdetor.Super.Components.Button;
using valdetor.SuperCharts;
using System.Data;
using valdetor.CalculatorViews.Performance;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.CalculatorViews.Compare.Trend;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.SuperMath;
using valdetor.Tests.Actions;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Super.Components;

namespace valdetor.Tests.CalculatorViews;

public sealed class CalculatorResultViewTests : BunitContext
{
    private readonly List<string> Errors = new();

    public CalculatorResultViewTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance) { OnShowError = x => Errors.Add(x.text + x.ex) });
        Services.AddSingleton(new SharedComponentData());
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // Vendor A: 3 invoices, 2 paid; vendor B: 2 invoices, 1 paid.
    private static SuperLog PaidLog()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Vendor", TypeEnum.String);
        log.CaseTable.AddColumn("Paid", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var i = 0;
        foreach (var (vendor, paid) in new[] { ("A", "yes"), ("A", "no"), ("A", "yes"), ("B", "yes"), ("B", "no") })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", $"I{++i}");
            caseRow.SetValue("Vendor", vendor);
            caseRow.SetValue("Paid", paid);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Book");
            eventRow.SetValue("Time", new DateTime(2024, 3, i));
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void Case_outcome_view_lists_each_category_with_its_outcome_count_and_total()
    {
        var investigation = new ValdetorInvestigation("Invoices", PaidLog());
        var calculator = new CalculatorCaseOutcomeByCategory { AttributeName = "Vendor" };
        calculator.AttributeFilter.ColumnName = "Paid";
        calculator.AttributeFilter.CompareMethod = CompareMethodEnum.Equal;
        calculator.AttributeFilter.CompareValue = "yes";
        var block = new CalculatorBlock("Paid by vendor", calculator);
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorCaseOutcomeByCategoryDisplay>(p => p.Add(x => x.ExistingBlock, block));

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
        var rows = cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray()).ToList();
        // Columns: Category, Percentage, Count, Total.
        Assert.Contains(rows, r => r[0] == "A" && r[2] == "2" && r[3] == "3");
        Assert.Contains(rows, r => r[0] == "B" && r[2] == "1" && r[3] == "2");
    }

    [Fact]
    public void Rate_over_time_view_opens_the_paid_cases_of_a_clicked_week()
    {
        var investigation = new ValdetorInvestigation("Invoices", PaidLog());
        var calculator = new CalculatorRateOverTime { DateAttributeName = "Time", DateActivityName = "Book", ActivitySelectionType = EventSelectionType.First, OverTimePeriod = DatePeriodEnum.PeriodWeek, Function = EnumAggregateFunction.Count };
        calculator.AttributeFilter.ColumnName = "Paid";
        calculator.AttributeFilter.CompareMethod = CompareMethodEnum.Equal;
        calculator.AttributeFilter.CompareValue = "yes";
        var block = new CalculatorBlock("Paid by week", calculator);
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        ShowDataDialogEvent? shown = null;
        Services.GetRequiredService<ISessionBus>().Subscribe<ShowDataDialogEvent>(e => shown = e);

        var cut = Render<CalculatorRateOverTimeDisplay>(p => p.Add(x => x.ExistingBlock, block));

        // The chart names a week by its first day: I1 to I3 fall in the week of Monday 26 February.
        var chart = cut.FindComponent<ValdetorMultiSeriesMultiTypeChart>();
        cut.InvokeAsync(() => chart.Instance.OnDataSelected.InvokeAsync(new Dictionary<string, object> { ["PeriodName"] = "2/26/2024" }));

        Assert.Equal(new[] { "I1", "I3" }, shown!.CaseView.Rows.Select(r => (string)r.GetValue("CaseId")));
        Assert.Empty(Errors);
    }

    [Fact]
    public void Pivot_two_columns_view_shows_the_count_per_category()
    {
        var investigation = new ValdetorInvestigation("Cases", SmallLogs.ThreeCases());
        var block = new CalculatorBlock("By activity", new CalculatorPivotTwoColumns("Activity", null, null, EnumAggregateFunction.Count));
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorPivotTwoColumnsDisplay>(p => p.Add(x => x.ExistingBlock, block));

        // Cases per activity, with each category's share of all counted cases.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("tbody tr").Count));
        var rows = cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray()).ToList();
        Assert.Equal(new[] { "Create", "3", "37.5 %" }, rows.Single(r => r[0] == "Create"));
        Assert.Equal(new[] { "Reject", "1", "12.5 %" }, rows.Single(r => r[0] == "Reject"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void Trend_view_shows_both_groups_values_and_the_change()
    {
        var investigation = new ValdetorInvestigation("Cases", SmallLogs.ThreeCases());
        var trend = new CalculatorTrend();
        trend.FilterList1.Add(new FilterAttribute { ColumnName = "CaseId", CompareMethod = CompareMethodEnum.Equal, CompareValue = "C1" });
        var block = new CalculatorBlock("Trend", trend);
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorTrendDisplay>(p => p.Add(x => x.ExistingBlock, block));

        // Group 1 keeps C1 only, group 2 all three cases; shown in the fixed-point default format.
        cut.WaitForAssertion(() => Assert.Contains("Group 1:", cut.Markup));
        var text = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(cut.Markup, "<[^>]+>", " "), @"\s+", " ");
        Assert.Contains("Group 2 3.000", text);
        Assert.Contains("200.00 % Group 1: 1.000", text);
    }

    [Fact]
    public void Trend_view_publishes_a_display_format_chosen_after_it_has_loaded()
    {
        var investigation = new ValdetorInvestigation("Cases", SmallLogs.ThreeCases());
        var block = new CalculatorBlock("Trend", new CalculatorTrend());
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        var published = new List<UpdateDisplaySettings>();
        Services.GetRequiredService<ISessionBus>().Subscribe<UpdateDisplaySettings>(published.Add);

        var cut = Render<CalculatorTrendDisplay>(p => p.Add(x => x.ExistingBlock, block));
        cut.WaitForAssertion(() => Assert.True(cut.Instance.Ready));
        // Loading the view publishes nothing; a format other than the default is then chosen.
        var format = cut.FindAll("select")[1].QuerySelectorAll("option").Select(o => o.GetAttribute("value")).First(v => v != "F");
        cut.FindAll("select")[1].Change(format);

        cut.WaitForAssertion(() => Assert.Contains(published, e => e.BlockId == block.BlockId
            && System.Text.Json.JsonSerializer.Deserialize<CalculatorTrendDisplaySettings>(e.DisplaySettings)!.DisplayFormat == format));
    }

    [Fact]
    public void Pair_performance_view_shows_the_time_between_activity_pairs()
    {
        var investigation = new ValdetorInvestigation("Cases", SmallLogs.ThreeCases());
        var block = new CalculatorBlock("Pairs", new CalculatorPairPerformance { CasePercentThreshold = 0 });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorPairPerformanceDisplay>(p => p.Add(x => x.ExistingBlock, block));

        cut.WaitForAssertion(() => Assert.DoesNotContain("Loading...", cut.Markup), TimeSpan.FromSeconds(5));
        cut.FindAll("select")[0].Change("grid");
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("tbody tr")), TimeSpan.FromSeconds(5));
        var rows = cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray()).ToList();
        // Create->Approve took 4h (C1) and 1h (C2); Approve->Pay 4h and 27h; durations in the auto time format.
        Assert.Equal(3, rows.Count);
        Assert.Equal(new[] { "Create", "Approve", "2", "2", "66.7 %" }, rows[0][..5]);
        Assert.Equal("5 Hours", rows[0][8]);
        Assert.Equal(new[] { "Approve", "Pay", "1.13 Days" }, new[] { rows[1][0], rows[1][1], rows[1][7] });
    }

    [Fact]
    public void Compare_chart_draws_an_area_series_as_a_filled_line()
    {
        // As the what-if views pass it: counts as lines, averages as areas.
        var data = new DataTable();
        data.Columns.Add("Month", typeof(DateTime));
        data.Columns.Add("Count", typeof(double));
        data.Columns.Add("Average", typeof(double));
        data.Rows.Add(new DateTime(2024, 1, 1), 3.0, 2.0);
        data.Rows.Add(new DateTime(2024, 2, 1), 1.0, 2.0);

        var cut = Render<ValdetorTwoSeriesCompareChart>(p => p
            .Add(x => x.Data, data)
            .Add(x => x.CategoryColumnName, "Month")
            .Add(x => x.ValueColumnSettings, new List<(string, ValdetorChartType, string)> { ("Count", ValdetorChartType.Line, "#111111"), ("Average", ValdetorChartType.Area, "#222222") }));

        // The chart's configuration as handed to amCharts: both are line series, only the area one filled.
        var config = Newtonsoft.Json.Linq.JObject.Parse((string)JSInterop.Invocations.Single(i => i.Identifier == "createXYChart").Arguments[1]!);
        var series = config["series"]!.ToDictionary(x => (string)x["name"]!);
        Assert.Equal("LineSeries", (string?)series["Average"]["type"]);
        Assert.Equal(0.3, (double?)series["Average"]["fillOpacity"]);
        Assert.Null(series["Count"]["fillOpacity"]);
    }

    [Fact]
    public void Toggle_reports_each_flip_from_its_starting_state_and_a_disabled_one_stays_put()
    {
        var reported = new List<bool>();
        var cut = Render<SuperToggle>(p => p.Add(x => x.ToggleState, true).Add(x => x.OnToggled, v => reported.Add(v)));
        cut.Find("button").Click();
        cut.Find("button").Click();
        Assert.Equal(new[] { false, true }, reported);
        Assert.Equal("true", cut.Find("button").GetAttribute("aria-checked"));

        var locked = Render<SuperToggle>(p => p.Add(x => x.ToggleState, true).Add(x => x.Disabled, true).Add(x => x.OnToggled, v => reported.Add(v)));
        locked.Find("button").Click();
        Assert.Equal(2, reported.Count);
    }

    [Fact]
    public void Compare_chart_draws_a_date_category_of_any_name_and_leaves_the_callers_table_as_it_was()
    {
        var data = new DataTable();
        data.Columns.Add("Period", typeof(DateTime));
        data.Columns.Add("Count", typeof(double));
        data.Rows.Add(new DateTime(2024, 1, 1), 3.0);
        data.Rows.Add(new DateTime(2024, 2, 1), 1.0);

        var cut = Render<ValdetorTwoSeriesCompareChart>(p => p
            .Add(x => x.Data, data)
            .Add(x => x.CategoryColumnName, "Period")
            .Add(x => x.ValueColumnSettings, new List<(string, ValdetorChartType, string)> { ("Count", ValdetorChartType.Line, "#111111") }));

        Assert.DoesNotContain("Unable to load chart", cut.Markup);
        Assert.Single(JSInterop.Invocations, i => i.Identifier == "createXYChart");
        Assert.Equal(2, data.Rows.Count);
    }
}
