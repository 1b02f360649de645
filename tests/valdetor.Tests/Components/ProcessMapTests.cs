using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Super.ProcessMap;

namespace valdetor.Tests.Components;

public class ProcessMapTests : BunitContext
{
    public ProcessMapTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLogging();
    }

    [Fact]
    public void Small_map_places_each_node_in_its_grid_cell_and_starts_pan_zoom()
    {
        var start = new ProcessNode("Start") { X = 0, Y = 0, IsStartNode = true };
        var review = new ProcessNode("Review") { X = 1, Y = 1 };
        var edge = new EdgeSegment("s1", 1, "Start->Review") { SourceNode = start, TargetNode = review, LabelText = "5" };
        ProcessMapExceptionDetails? error = null;
        // The client measures the port elements; here each port gets a fixed box.
        var edges = JSInterop.SetupModule("./_content/valdetor/Super.ProcessMap/js/processEdge.js");
        JSProcessConnection[]? asked = null;
        var measure = edges.Setup<List<JSProcessConnection>>("initializeEdges", i => { asked = (JSProcessConnection[])i.Arguments[2]!; return true; });

        var cut = Render<ProcessMiningMapV303>(p => p
            .Add(x => x.Nodes, new List<ProcessNode> { start, review })
            .Add(x => x.Edges, new List<EdgeSegment> { edge })
            .Add(x => x.NodeTemplate, node => $"<span class=\"node\">{node.Name}</span>")
            .Add(x => x.EdgeLabelTemplate, merged => "<span class=\"label\"></span>")
            .Add(x => x.OnException, (ProcessMapExceptionDetails e) => error = e));

        Assert.NotNull(asked);
        var connection = Assert.Single(asked!);
        Assert.Equal(edge.OutPort!.Id, connection.OutPortId);
        Assert.Equal(edge.InPort!.Id, connection.InPortId);
        connection.OutPortPosition = new ClientRect { Left = 40, Top = 60, Right = 44, Bottom = 64 };
        connection.InPortPosition = new ClientRect { Left = 140, Top = 160, Right = 144, Bottom = 164 };
        measure.SetResult(new List<JSProcessConnection> { connection });

        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("svg path")));
        var map = cut.Find($"#{cut.Instance.ElementID}");
        Assert.Contains("grid-template-columns: repeat( 4, min-content)", map.GetAttribute("style"));
        Assert.Contains("grid-template-rows: repeat( 2, min-content)", map.GetAttribute("style"));
        var nodes = cut.FindAll("span.node");
        Assert.Equal(new[] { "Start", "Review" }, nodes.Select(n => n.TextContent));
        Assert.Equal("grid-column:3;grid-row:2", nodes[1].ParentElement!.GetAttribute("style"));
        Assert.Null(error);

        var panZoom = JSInterop.Invocations.Single(i => i.Identifier == "import"
            && (string)i.Arguments[0]! == "./_content/valdetor/Super.ProcessMap/js/superpanzoom.js");
        Assert.NotNull(panZoom.Identifier);
    }
}
