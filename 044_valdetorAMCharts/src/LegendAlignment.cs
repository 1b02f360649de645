/*
 * Names three legend alignments; an unset LegendAlignment field reads as Left.
 */
namespace valdetor.AMCharts
{
    public enum LegendAlignment
    {
        Left,
        Center,
        Right
    }
}
