using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.EngineModel;

// SuperLog as the enrichment operators use it: Calculated columns they add and fill, and
// events they drop from a case's list before ReGenerateCaseView.
public class SuperLogOperatorTests
{
    private static SuperLog Log()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Vendor", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(4);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (id, vendor) in new[] { ("C1", "Acme Corp"), ("C2", "Bo") })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", id);
            caseRow.SetValue("Vendor", vendor);
            int hour = 0;
            foreach (var activity in new[] { "Create", "Approve", "Pay" })
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", activity);
                eventRow.SetValue("Time", new DateTime(2024, 3, 1).AddHours(hour++));
            }
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void TextLeftStoresItsCalculatedCaseAndEventAttributes()
    {
        var log = Log();

        new OperatorTextLeft { ColumnName = "Vendor", Length = 3, NewAttributeName = "Short" }.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());
        new OperatorTextLeft { ColumnName = "Activity", Length = 2, NewAttributeName = "Act2" }.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());

        Assert.True(log.CaseTable.GetColumn("Short").ColumnType == SuperColumnType.Calculated);
        Assert.Equal(new[] { "Acm", "Bo" }, log.CaseView.Rows.Select(c => (string)c.GetValue("Short")));
        Assert.Equal("Cr|Ap|Pa", string.Join("|", log.CaseView.Rows[0].Events.Select(e => (string)e.GetValue("Act2"))));
        // The log's own calculated columns are still worked out from the events.
        Assert.Equal(3, log.CaseView.Rows[0].GetValue("~calc~NumberOfActivities"));
    }

    [Fact]
    public void ActivityRemovedByTheOperatorStaysRemovedWhenTheViewIsBuiltAgain()
    {
        var log = Log();

        new OperatorActivityRemove { RemoveActivity = "Approve" }.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());
        Assert.Equal(new[] { "Create|Pay", "Create|Pay" }, log.CaseView.Rows.Select(c => c.VariantFullString));
        log.GenerateCaseView(false);

        Assert.Equal(4, log.CaseView.GetEventCount());
        Assert.DoesNotContain("Approve", log.ActivityNames);
    }

    [Fact]
    public void EventAddedToACaseWhoseIdIsItsStringIndexJoinsThatCase()
    {
        // As the Parquet reader builds a log: each case's InternalCaseId is its case id's string index.
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(4);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        log.StringCache.FindIndexOrAdd("padding");
        var cases = new[] { "C1", "C2" }.Select((id, i) =>
        {
            var c = new SuperCaseRow(log.CaseTable, log.CaseTable.GetNextRowIndex());
            c.SetValue("CaseId", id);
            c.SetCachedInternalCaseId(log.StringCache.FindIndexOrAdd(id));
            return c;
        }).ToArray();
        var events = cases.Select((c, i) =>
        {
            var e = new SuperEventRow(log.EventTable, log.EventTable.GetNextRowIndex(), c);
            e.SetValue("Activity", "Create");
            e.SetValue("Time", new DateTime(2024, 3, 1 + i));
            e.SetInternalCaseId(c.InternalCaseId);
            return e;
        }).ToArray();
        log.FinishTables(events, cases, true, true, true);

        log.EventTable.AddActivity(log.CaseView.Rows[0], "Pay", new DateTime(2024, 3, 5));
        log.GenerateCaseView(false);

        Assert.Equal(new[] { "Create|Pay", "Create" }, log.CaseView.Rows.Select(c => c.VariantFullString));
    }
}
