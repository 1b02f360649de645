/*
 * Names the two vertical placements a tooltip can use.
 */
namespace valdetor.Shared.Components.Tooltip
{
    public enum TooltipPosition
    {
        Bottom,
        Top
    }
}
