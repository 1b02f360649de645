/*
 * Port positions: the four sides, plus the top and bottom of a backbone.
 */
namespace valdetor.Super.ProcessMap;

public enum PortPostion
{
    Top,
    Left,
    Bottom,
    Right,
    BackboneTop,
    BackboneBottom
}
