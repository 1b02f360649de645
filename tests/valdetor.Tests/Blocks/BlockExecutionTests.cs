using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.Blocks;

public class BlockExecutionTests
{
    private static readonly DateTime Day = new(2024, 3, 1);

    // C1 and C2 have three events, C3 two.
    private static SuperLog Log()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var cases = new Dictionary<string, SuperCaseRow>();
        foreach (var (caseId, activity, hour) in new[] {
            ("C1", "Create", 1), ("C1", "Approve", 5), ("C1", "Pay", 9),
            ("C2", "Create", 2), ("C2", "Approve", 3), ("C2", "Pay", 30),
            ("C3", "Create", 4), ("C3", "Reject", 6) })
        {
            if (!cases.TryGetValue(caseId, out var caseRow))
            {
                caseRow = log.GetNextCase();
                caseRow.SetValue("CaseId", caseId);
                cases.Add(caseId, caseRow);
            }
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activity);
            eventRow.SetValue("Time", Day.AddHours(hour));
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void FilterBlockThenCalculatorBlockRunInTheInvestigationNotebook()
    {
        var investigation = new ValdetorInvestigation("Purchases", Log());
        var filter = new FilterBlock("Three events", new FilterEventCountPerCase(3, 3));
        var count = new CalculatorBlock("Cases", new CalculatorCaseCount());
        investigation.AddBlock(filter, false);
        investigation.AddBlock(count, false);

        investigation.MainNotebook.ExecuteAll();

        Assert.True(filter.IsOk && count.IsOk);
        Assert.Equal(new[] { "C1", "C2" }, filter.OutputCaseView!.Rows.Select(c => c.CaseIdString));
        Assert.Equal(new[] { "C3" }, filter.GetRemovedCases()!.Rows.Select(c => c.CaseIdString));
        Assert.Equal(2, (int)count.OutputData.SingleValue);
        Assert.Same(filter.OutputCaseView, investigation.OutputBlock.OutputCaseView);
    }

    [Fact]
    public void FilterBlockWithoutFilterFailsAndPassesItsInputOn()
    {
        var investigation = new ValdetorInvestigation("Purchases", Log());
        var filter = new FilterBlock { Title = "Empty" };
        var count = new CalculatorBlock("Cases", new CalculatorCaseCount());
        investigation.AddBlock(filter, false);
        investigation.AddBlock(count, false);

        investigation.MainNotebook.ExecuteAll();

        Assert.Equal(BlockResultTypeEnum.Error, filter.ExecutionResult);
        Assert.Contains("no filter is configured", filter.ErrorMessage);
        Assert.True(count.IsOk);
        Assert.Equal(3, (int)count.OutputData.SingleValue);
    }

    [Fact]
    public void RowIndexSelectorPicksTheTopRowWhenTheSortColumnHasAnEmptyCell()
    {
        var table = new System.Data.DataTable();
        table.Columns.Add("Activity", typeof(string));
        table.Columns.Add("Hours", typeof(double));
        table.Rows.Add("Create", 2.0);
        table.Rows.Add("Approve", DBNull.Value);
        table.Rows.Add("Pay", 9.0);
        var block = new CalculatorBlock { OutputData = new CalculatorOutputBase("Durations", null, table) };
        var selector = new SelectorSingleValueFromRowIndex { ValueColumnName = "Activity", SortColumnName = "Hours", RowIndex = 1, FormatText = "" };

        Assert.Equal("Pay", selector.Select(block).OutputValue);
    }
}
