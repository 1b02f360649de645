/*
 * A plain holder for the options ProcessMapDashboardComponent reads from block parameters and
 * panel extra options before turning them into map settings.
 */
using valdetor.BlockViews.CommonViews.Process;

namespace valdetor.Studio.Dashboard.Panels.ProcessMap
{
    public class ProcessMapSettings
    {
        public string LabelDisplayType { get; set; }
        public string? EventAttribute { get; set; }
        public string[]? SelectedVariants { get; set; }
        public string? DefaultNodeColor { get; set; }
        public string? DefaultLinkColor { get; set; }
        public string? DefaultNodeTextColor { get; set; }
        public string? DefaultLinkTextColor { get; set; }
    }
}
