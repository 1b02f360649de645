using valdetor.Engine.ProcessMap;
using valdetor.Tests.Actions;

namespace valdetor.Tests.StudioPages;

/// <summary>The analysis notebook's process map block: the share of cases each node shows.</summary>
public sealed class ProcessMapBlockTests
{
    [Fact]
    public void A_node_holds_its_share_of_the_cases_as_a_fraction_the_map_shows_as_a_percentage()
    {
        var worker = new ProcessMapLayoutWorker(SmallLogs.ThreeCases().CaseView);
        worker.CalculateLayoutUsingSliders(0, 0);
        var nodes = worker.FinalLayout.Nodes;

        Assert.Equal(1.0, nodes.Single(n => n.Name == "Create").CasePercent);
        Assert.Equal(1.0 / 3, nodes.Single(n => n.Name == "Reject").CasePercent, 6);
    }
}
