using valdetor.Engine.Discovery.AlphaMiner;
using valdetor.Engine.Discovery.HeuristicsMiner;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Engine.Discovery.InductiveMinerV2;

namespace valdetor.Tests.Discovery;

public class DiscoveryCaseViewTests
{
    private static ProcessTreeBaseNode MineV2(params string[] traces) =>
        InductiveMinerV2Algorithm.CalculateFromCaseView(ProcessMapWorkerTests.BuildLog(traces).CaseView);

    [Fact]
    public void InductiveMinerV2FindsEachOperatorInACaseView()
    {
        Assert.Equal("Seq(a,XOr(b,c),d)", MineV2("abd", "acd").ToString());
        Assert.Equal("Seq(a,And(b,c),d)", MineV2("abcd", "acbd").ToString().Replace("And(c,b)", "And(b,c)"));
        Assert.Equal("Loop(a,b)", MineV2("a", "aba", "ababa").ToString());
    }

    [Fact]
    public void InductiveMinerV2LoopsAnActivityThatRepeats()
    {
        Assert.Equal("Loop(a,~inactive~)", MineV2("a", "aa").ToString());
    }

    [Fact]
    public void InductiveMinerV2FallsBackToTheFlowerModel()
    {
        Assert.Equal("Loop(XOr(a,b,c),~inactive~)", MineV2("abc", "bca").ToString());
    }

    [Fact]
    public void OtherMinersReadTheSameCaseView()
    {
        var view = ProcessMapWorkerTests.BuildLog("abd", "acd").CaseView;

        Assert.Equal(new[] { "p({a},{b,c})", "p({b,c},{d})" }, AlphaMinerAlgorithm.Discover(view).Places.Select(p => p.Name).Order());
        var heuristics = HeuristicsMinerAlgorithm.DiscoverModel(view);
        Assert.True(heuristics.IsSuccess);
        Assert.Equal(new[] { "a", "b", "c", "d" }, heuristics.Model.Activities);
        Assert.Equal("Seq(a,XOr(b,c),d)", InductiveMinerAlgorithm.CalculateFromCaseView(view).ToString());
    }

    [Fact]
    public void Heuristics_miner_marks_a_length_two_loop_only_where_the_log_goes_back()
    {
        Assert.Empty(HeuristicsMinerAlgorithm.Discover(ProcessMapWorkerTests.BuildLog("abd", "acd").CaseView).Length2Loops);
        Assert.Equal(new[] { "a|b" }, HeuristicsMinerAlgorithm.Discover(ProcessMapWorkerTests.BuildLog("ababc", "abc").CaseView).Length2Loops);
    }
}
