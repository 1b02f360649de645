namespace valdetor.Studio.DashboardComponents
{
    /// <summary>
    /// Options every dashboard component shares: the panel title, the chart height and the id.
    /// </summary>
    public class BaseOptions
    {
        public string Title { get; set; }

        public string Height { get; set; }

        /// <summary>
        /// Names the component's grid or chart.
        /// </summary>
        public string Id { get; set; }

        public bool TooltipVisible { get; set; }

        public bool LegendVisible { get; set; }
    }
}
