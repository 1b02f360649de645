/*
 * Holds a style class to apply to rows of a given pivot layer.
 */
namespace valdetor.Studio.DashboardComponents.PivotSummaryGrid
{
    public class PivotLayeredRowStyle
    {
        public int Layer { get; set; }
        public string StyleClass { get; set; }
    }
}
