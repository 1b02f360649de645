using valdetor.Engine.ProcessMap;

namespace valdetor.Tests.Discovery;

public class ProcessMapLayoutTests
{
    [Fact]
    public void EveryNodeGetsItsOwnCellRankedFromStartToEnd()
    {
        var start = new ProcessMapNode("Start", NodeTypeEnum.Start);
        var end = new ProcessMapNode("End", NodeTypeEnum.End);
        var a = new ProcessMapNode("a", NodeTypeEnum.Activity);
        var b = new ProcessMapNode("b", NodeTypeEnum.Activity);
        var c = new ProcessMapNode("c", NodeTypeEnum.Activity);
        var d = new ProcessMapNode("d", NodeTypeEnum.Activity);
        var nodes = new[] { end, d, c, b, a, start };
        foreach (var node in nodes)
        {
            node.Rank = node.Order = node.X = node.Y = -1;
        }

        ProcessMapLayout.ArrangeNodes(nodes, new[] { (start, a), (a, b), (a, c), (b, d), (c, d), (d, a), (d, d), (d, end) });

        Assert.All(nodes, n => Assert.True(n.Rank >= 0 && n.Order >= 0, $"{n.Name} was not placed"));
        Assert.All(nodes, n => Assert.Equal((n.Order, n.Rank), (n.X, n.Y)));
        Assert.Equal(nodes.Length, nodes.Select(n => (n.X, n.Y)).Distinct().Count());
        Assert.Equal(new[] { 0, 1, 2, 2, 3, 4 }, new[] { start, a, b, c, d, end }.Select(n => n.Rank));
        Assert.Equal(new[] { 0, 1 }, new[] { b, c }.Select(n => n.Order).Order());
    }

    [Fact]
    public void LinkToANodeOffTheMapIsRefused()
    {
        var a = new ProcessMapNode("a", NodeTypeEnum.Activity);
        var stray = new ProcessMapNode("stray", NodeTypeEnum.Activity);

        Assert.Throws<ArgumentException>(() => ProcessMapLayout.ArrangeNodes(new[] { a }, new[] { (a, stray) }));
    }
}
