/*
 * Groups one process node with its edge segments and anchors, both lists starting empty.
 */
namespace valdetor.Super.ProcessMap;

public record NodeEdges
{
    public ProcessNode Node { get; set; }
    public List<EdgeSegment> Edges { get; set; } = [];
    public List<ProcessAnchor> Anchors { get; set; } = [];
}
