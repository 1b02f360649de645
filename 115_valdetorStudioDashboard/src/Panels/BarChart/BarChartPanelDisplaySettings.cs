/*
 * Display settings deserialized from a block's JSON, giving the chosen time unit.
 */
using valdetor.SuperCharts;

namespace valdetor.Studio.Dashboard.Panels.BarChart
{
    public class BarChartPanelDisplaySettings
    {
        public TimeUnit SelectedTimeUnit {  get; set; }
    }
}
