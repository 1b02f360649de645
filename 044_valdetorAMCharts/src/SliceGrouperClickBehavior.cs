/*
 * Names slice grouper click behaviors; None comes first, so it is the default value.
 */
namespace valdetor.AMCharts
{
    public enum SliceGrouperClickBehavior
    {
        None,
        Break,
        Zoom
    }
}
