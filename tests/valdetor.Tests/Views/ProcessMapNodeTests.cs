using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.Engine.SuperMath;

namespace valdetor.Tests.Views;

/// <summary>
/// What the process map's node popups read from a laid-out node: its events and cases, and the
/// times between an activity and its direct repeat.
/// </summary>
public sealed class ProcessMapNodeTests
{
    [Fact]
    public void A_node_holds_the_events_and_cases_of_its_activity_and_its_self_loop_times()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, activities) in new[] { ("C1", new[] { "Create", "Approve", "Pay" }), ("C2", new[] { "Create", "Approve", "Approve", "Pay" }) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            for (int i = 0; i < activities.Length; i++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", activities[i]);
                eventRow.SetValue("Time", new DateTime(2024, 3, 1).AddHours(2 * i));
            }
        }
        log.FinishTables();

        var worker = new ProcessMapLayoutWorker(log.CaseView);
        worker.CalculateLayoutUsingSliders(0, 0);
        var nodes = worker.FinalLayout.Nodes;
        var approve = nodes.Single(n => n.Name == "Approve");

        Assert.Equal(3, approve.Events.Count);
        Assert.Equal(new[] { "C1", "C2" }, approve.CaseView.Rows.Select(r => (string)r.GetValue("CaseId")).Order());
        Assert.Equal(new[] { "C2" }, approve.SelfLoopCaseView.Rows.Select(r => (string)r.GetValue("CaseId")));
        Assert.Equal(TimeSpan.FromHours(2), approve.CalculateSelfLoopAggregateTimeSpan(EnumAggregateFunction.Sum));
        Assert.Null(nodes.Single(n => n.Name == "Pay").SelfLoopCaseView);
    }
}
