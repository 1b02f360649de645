/*
 * Holds an element id and grid item options, both nullable and settable.
 */
namespace valdetor.Blazor.Gridstack.Grid;

public class JsGridItemComponent
{
    public string? ElementId { get; set; }
    public GridItemOptions? Options { get; set; }
}
