using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.Actions;

internal static class SmallLogs
{
    private static readonly DateTime Day = new(2024, 3, 1);

    // C1 and C2 have three events, C3 two; the log spans 29 hours.
    public static SuperLog ThreeCases()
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
}
