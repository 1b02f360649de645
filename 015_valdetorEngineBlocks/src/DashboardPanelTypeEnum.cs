namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// An Enumerable that represents the different dashboard panel types
    /// </summary>
    public enum DashboardPanelTypeEnum
    {
        /// <summary>
        /// A single number panel.
        /// </summary>
        SingleNumberPanel = 0,

        /// <summary>
        /// A Bar Chart Panel
        /// </summary>
        BarChartPanel = 1,

        /// <summary>
        /// A pie Chart Panel
        /// </summary>
        PieChartPanel = 2,

        /// <summary>
        /// A Grid Panel
        /// </summary>
        GridPanel = 3,

        /// <summary>
        /// A Direct Follow Panel
        /// </summary>
        DirectFollowsPanel = 4,

        /// <summary>
        /// A time Line Panel
        /// </summary>
        TimelinePanel = 5,

        /// <summary>
        /// A Pivot Table Panel
        /// </summary>
        PivotTablePanel = 6,

        /// <summary>
        /// A Gauge Panel
        /// </summary>
        GaugePanel = 7,

        /// <summary>
        /// A Heat Map Panel
        /// </summary>
        HeatMapPanel = 8,

        /// <summary>
        /// A Tree Map Panel
        /// </summary>
        TreeMapPanel = 9,
    }
}
