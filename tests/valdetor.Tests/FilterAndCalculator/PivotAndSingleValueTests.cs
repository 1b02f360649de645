using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Tests.FilterAndCalculator;

public class PivotAndSingleValueTests
{
    // C1 North 10 (wait 10 h), C2 North 30 (2 h), C3 South 5 (5 h); one event each.
    private static SuperCaseView View()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Region", TypeEnum.String);
        log.CaseTable.AddColumn("Amount", TypeEnum.Double);
        log.CaseTable.AddColumn("Wait", TypeEnum.TimeSpan);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (id, region, amount, hours) in new[] { ("C1", "North", 10.0, 10), ("C2", "North", 30.0, 2), ("C3", "South", 5.0, 5) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", id);
            caseRow.SetValue("Region", region);
            caseRow.SetValue("Amount", amount);
            caseRow.SetValue("Wait", TimeSpan.FromHours(hours));
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Create");
            eventRow.SetValue("Time", new DateTime(2024, 3, 1));
        }
        log.FinishTables();
        return log.CaseView;
    }

    [Theory]
    [InlineData(EnumAggregateFunction.SUM, 40.0, 5.0)]
    [InlineData(EnumAggregateFunction.AVERAGE, 20.0, 5.0)]
    [InlineData(EnumAggregateFunction.MIN, 10.0, 5.0)]
    public void PivotCalculatorAggregatesTheValueColumnPerCategory(EnumAggregateFunction function, double north, double south)
    {
        var output = new CalculatorPivotOneColumn("Region", function, "Amount").Calculate(View());

        var table = output.Tables[0];
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("North", table.Rows[0]["Category"]);
        Assert.Equal(north, (double)table.Rows[0]["Value"], 6);
        Assert.Equal("South", table.Rows[1]["Category"]);
        Assert.Equal(south, (double)table.Rows[1]["Value"], 6);
    }

    [Fact]
    public void PivotCalculatorCountsTheCasesPerCategory()
    {
        var table = new CalculatorPivotOneColumn("Region", EnumAggregateFunction.CASE_COUNT, null).Calculate(View()).Tables[0];

        Assert.Equal(new object[] { "North", 2 }, new[] { table.Rows[0]["Category"], table.Rows[0]["Value"] });
        Assert.Equal(new object[] { "South", 1 }, new[] { table.Rows[1]["Category"], table.Rows[1]["Value"] });
    }

    [Fact]
    public void PivotCalculatorRefusesToSumATextColumn()
    {
        var output = new CalculatorPivotOneColumn("Region", EnumAggregateFunction.SUM, "CaseId").Calculate(View());

        Assert.False(output.Result.IsOk);
        Assert.Equal(0, output.Tables[0].Rows.Count);
    }

    [Fact]
    public void PivotOneRowKeepsOnlyMaxRowsWhenNoSortColumnIsSet()
    {
        var calculator = new CalculatorPivotOneRow
        {
            CategoryColumnNames = new[] { "Region" },
            AggregationSettingsList = new List<AggregationSettings> { new() { AggregateFunction = EnumAggregateFunction.Count, AggregateColumnName = "Cases" } },
            MaxRows = 1
        };

        var table = calculator.Calculate(View()).Tables[0];

        Assert.Equal(1, table.Rows.Count);
        Assert.Equal("North", table.Rows[0]["Region"]);
    }

    [Fact]
    public void TwoColumnPivotCountsGiveEachSubCategoryItsShareOfTheParent()
    {
        var output = new CalculatorPivotTwoColumns("Region", "CaseId", null, EnumAggregateFunction.Count).Calculate(View());

        var north = output.PivotArray!.Single(l => (string)l.Category == "North");
        Assert.Equal(new[] { 0.5, 0.5 }, north.SubLayers!.Select(s => s.GroupPercentage).ToArray());
    }

    [Fact]
    public void TwoColumnPivotSplitsADateCategoryByTheSecondColumn()
    {
        var output = new CalculatorPivotTwoColumns("Time", "Region", null, EnumAggregateFunction.Count).Calculate(View());

        var layer = Assert.Single(output.PivotArray!);
        Assert.Equal(new DateTime(2024, 3, 1), layer.Category);
        Assert.Equal(new object[] { "North", "South" }, layer.SubLayers!.Select(s => s.Category).ToArray());
    }

    [Fact]
    public void TwoColumnPivotRefusesTheMaxOfADateValue()
    {
        var output = new CalculatorPivotTwoColumns("Region", null, "Time", EnumAggregateFunction.Max).Calculate(View());

        Assert.False(output.Result.IsOk);
    }

    [Fact]
    public void SingleValueCalculatorAveragesADateAttribute()
    {
        Assert.Equal(new DateTime(2024, 3, 1), new CalculatorAttributeAverage("Time").Calculate(View()).SingleValue);
    }

    [Fact]
    public void SingleValueCalculatorGivesAnErrorForTheAverageOfText()
    {
        Assert.False(new CalculatorAttributeAverage("Region").Calculate(View()).Result.IsOk);
    }

    [Fact]
    public void SingleValueCalculatorGivesTheMedianOfACaseAttribute()
    {
        Assert.Equal(10.0, (double)new CalculatorAttributeMedian("Amount").Calculate(View()).SingleValue);
        Assert.Equal(TimeSpan.FromHours(5), (TimeSpan)new CalculatorAttributeMedian("Wait").Calculate(View()).SingleValue);
    }

    [Fact]
    public void AttributeStatisticsGiveTheStandardDeviationOfACaseAttribute()
    {
        var table = new CalculatorAttributeStatistics { AttributeColumnName = "Amount" }.Calculate(View()).Tables[0];

        var row = table.Rows.Cast<DataRow>().Single(r => (string)r["Statistics"] == "Standard Deviation");
        Assert.Equal(Math.Sqrt(175), (double)row["Value"], 6);
    }
}
