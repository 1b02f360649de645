using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.Engine.SuperMath;

namespace valdetor.Tests.Discovery;

public class ProcessMapWorkerTests
{
    internal static SuperLog BuildLog(params string[] traces)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        for (int c = 0; c < traces.Length; c++)
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", $"C{c}");
            for (int e = 0; e < traces[c].Length; e++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", traces[c][e].ToString());
                eventRow.SetValue("Time", new DateTime(2024, 3, 1).AddHours(c * 100 + e * (e + 1)));
            }
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void MapOfALogPlacesEveryNodeAndRoutesLongPathsThroughVirtualNodes()
    {
        var worker = new ProcessMapLayoutWorker(BuildLog("abc", "ac", "abbc").CaseView);

        worker.CalculateLayoutUsingSliders(0f, 0f);

        var layout = worker.FinalLayout;
        var real = layout.Nodes.Where(n => n.NodeType != NodeTypeEnum.VirtualNode).ToDictionary(n => n.DisplayName);
        Assert.Equal(new[] { "End", "Start", "a", "b", "c" }, real.Keys.Order(StringComparer.Ordinal));
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, new[] { "Start", "a", "b", "c", "End" }.Select(n => real[n].Rank));
        Assert.Equal(layout.Nodes.Length, layout.Nodes.Select(n => (n.X, n.Y)).Distinct().Count());
        Assert.Equal((3, 3, 1), (real["a"].CaseCount, real["b"].EventCount, real["b"].SelfLoopFollowCaseCount));

        // a -> c skips b's rank: two segments through one virtual node, one edge id.
        var skip = layout.Edges.Where(e => e.FollowPair.Key == "a->c").OrderBy(e => e.SegmentIndex).ToArray();
        Assert.Equal(2, skip.Length);
        Assert.Equal(NodeTypeEnum.VirtualNode, skip[0].Target.NodeType);
        Assert.All(skip, s => Assert.Same(real["a"], layout.GetRealSourceNode(s)));
        Assert.All(skip, s => Assert.Same(real["c"], layout.GetRealTagetNode(s)));
        Assert.Equal(1, skip[0].CaseCount);
        Assert.DoesNotContain(layout.Edges, e => e.Source == e.Target);
    }

    [Fact]
    public void ActivitySliderHidesRareActivitiesAndJoinsTheirNeighbours()
    {
        var worker = new ProcessMapLayoutWorker(BuildLog("abc", "abc", "abc", "adc").CaseView);

        worker.CalculateLayoutUsingSliders(0.5f, 0f);

        Assert.DoesNotContain(worker.FinalLayout.Nodes, n => n.Name == "d");
        var bypass = worker.FinalLayout.Edges.First(e => e.FollowPair.Key == "a->c");
        Assert.Equal(1, bypass.CaseCount);
    }

    [Fact]
    public void DurationModeAggregatesTheTimesOfEachPath()
    {
        var worker = new ProcessMapLayoutWorker(BuildLog("ab", "ab").CaseView);
        worker.CalculateLayoutUsingSliders(0f, 0f);

        worker.SetDurationLayoutMode(EnumAggregateFunction.Median);

        var path = worker.FinalLayout.Edges.Single(e => e.FollowPair.Key == "a->b");
        Assert.Equal(ProcessMapLayoutMode.Duration, worker.LayoutMode);
        Assert.Equal(TimeSpan.FromHours(2), path.DurationAggregate);
    }

    [Fact]
    public void UnknownVariantsGiveAnEmptyMap()
    {
        var worker = new ProcessMapLayoutWorker(BuildLog("ab").CaseView);

        worker.CalculateLayoutUsingVariants(new[] { "no such variant" });

        Assert.Empty(worker.FinalLayout.Nodes);
    }
}
