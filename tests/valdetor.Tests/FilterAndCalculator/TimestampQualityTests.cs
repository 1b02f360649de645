using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.FilterAndCalculator;

public class TimestampQualityTests
{
    private static readonly DateTime Day = new(2024, 3, 1, 9, 0, 0);

    // C1: Create and Approve at the same moment, Pay dated 2099; C2: Create on the Unix epoch,
    // Reject at C1's shared moment. Five events, three distinct timestamps; with c2Closes C2 also
    // has Close at that moment.
    private static SuperLog Log(bool c2Closes = false)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(5);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var cases = new Dictionary<string, SuperCaseRow>();
        var rows = new List<(string, string, DateTime)> {
            ("C1", "Create", Day), ("C1", "Approve", Day), ("C1", "Pay", new DateTime(2099, 1, 1)),
            ("C2", "Create", new DateTime(1970, 1, 1)), ("C2", "Reject", Day) };
        if (c2Closes)
            rows.Add(("C2", "Close", Day));
        foreach (var (caseId, activity, time) in rows)
        {
            if (!cases.TryGetValue(caseId, out var caseRow))
            {
                caseRow = log.GetNextCase();
                caseRow.SetValue("CaseId", caseId);
                cases.Add(caseId, caseRow);
            }
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activity);
            eventRow.SetValue("Time", time);
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void CalculatorBlockFindsFutureDefaultAndSameTimestamps()
    {
        var investigation = new ValdetorInvestigation("Purchases", Log());
        var block = new CalculatorBlock("Timestamps", new CalculatorTimestampQuality());
        investigation.AddBlock(block, false);

        investigation.MainNotebook.ExecuteAll();

        Assert.True(block.IsOk);
        var output = Assert.IsType<CalculatorTimestampQualityOutput>(block.OutputData);
        Assert.Equal(5, output.TotalEventCount);
        Assert.Equal(1, output.FutureTimestampCount);
        Assert.Equal("Pay", output.FutureTimestamps.Single().Activity);
        Assert.Equal(1, output.DefaultTimestampCount);
        Assert.Equal(("C2", "Create"), (output.DefaultTimestamps[0].CaseId, output.DefaultTimestamps[0].Activity));
        Assert.Equal(1, output.SameTimestampCaseCount);
        var group = output.SameTimestampCases.Single();
        Assert.Equal(("C1", 2), (group.CaseId, group.EventCount));
        Assert.Equal(3, output.UniqueTimestampCount);
        Assert.Equal(60, output.TimestampUniquenessRatio, 6);
        var summary = output.Tables[0].Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r[0], r => r[1]);
        Assert.Equal(1, summary["Future Timestamps"]);
        Assert.Equal(1, summary["Cases with Same-Timestamp Events"]);
    }

    [Fact]
    public void DisabledChecksCountNothingAndMaxRowsCapsOnlyTheList()
    {
        var calc = new CalculatorTimestampQuality { CheckFutureTimestamps = false, CheckDefaultTimestamps = false, MaxRowsToReturn = 1 };
        calc.LoadSettingsFromText(calc.SaveSettingsToString());

        var output = (CalculatorTimestampQualityOutput)calc.Calculate(Log(c2Closes: true).CaseView);

        Assert.Equal(0, output.FutureTimestampCount + output.DefaultTimestampCount);
        Assert.Equal(2, output.SameTimestampCaseCount);
        Assert.Single(output.SameTimestampCases);
        Assert.Equal(new[] { "TimestampQualitySummary", "SameTimestampEvents" }, output.Tables.Select(t => t.TableName));
    }

    [Fact]
    public void EmptyViewIsNotValid()
    {
        var log = Log();
        var empty = new SuperCaseView(log.CaseTable, new List<SuperCaseRow>());

        var result = new CalculatorTimestampQuality().IsCaseViewValid(empty);

        Assert.False(result.IsOk);
        Assert.Equal(new[] { "No events in dataset" }, result.MessageList);
    }
}
