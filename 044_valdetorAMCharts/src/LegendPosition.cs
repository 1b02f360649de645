/*
 * Names four legend positions; an unset LegendPosition field reads as Top.
 */
namespace valdetor.AMCharts
{
    public enum LegendPosition
    {
        Top,
        Left,
        Bottom,
        Right
    }
}
