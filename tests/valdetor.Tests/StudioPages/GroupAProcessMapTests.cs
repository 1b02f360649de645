using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;

namespace valdetor.Tests.StudioPages;

/// <summary>The analysis notebook's process map block: the share of cases each node shows.</summary>
public sealed class GroupAProcessMapTests
{
    [Fact]
    public void A_node_holds_its_share_of_the_cases_as_a_fraction_the_map_shows_as_a_percentage()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, activities) in new[] { ("C1", new[] { "Register", "Approve" }), ("C2", new[] { "Register", "Reject" }) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            for (int i = 0; i < activities.Length; i++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", activities[i]);
                eventRow.SetValue("Time", new DateTime(2024, 1, 1).AddHours(i));
            }
        }
        log.FinishTables();

        var worker = new ProcessMapLayoutWorker(log.CaseView);
        worker.CalculateLayoutUsingSliders(0, 0);
        var nodes = worker.FinalLayout.Nodes;

        Assert.Equal(1.0, nodes.Single(n => n.Name == "Register").CasePercent);
        Assert.Equal(0.5, nodes.Single(n => n.Name == "Reject").CasePercent);
    }
}
