/*
 * Names horizontal alignments; None comes first, so it is the default value.
 */
namespace valdetor.AMCharts
{
    public enum HorizontalCenter
    {
        None,
        Left,
        Right,
        Middle
    }
}
