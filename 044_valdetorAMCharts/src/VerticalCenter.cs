/*
 * Names vertical alignments; None comes first, so it is the default value.
 */
namespace valdetor.AMCharts
{
    public enum VerticalCenter
    {
        None,
        Top,
        Bottom,
        Middle
    }
}
