namespace valdetor.CalculatorViews.WorldMap
{
    using valdetor.Engine.FilterAndCalculator.Calculator.Maps;
    using valdetor.SuperCharts;

    /// <summary>
    /// Calculator settings that control the appearance of its result.
    /// </summary>
    public class CalculatorWorldMapDisplaySettings
    {
        /// <summary>
        /// Map type to display.
        /// </summary>
        public ValdetorWorldMapType? MapType { get; set; }

        /// <summary>
        /// Display type of the map.
        /// </summary>
        public WorldMapDisplayType? DisplayType { get; set; }

        /// <summary>
        /// Aggregation level of the map.
        /// </summary>
        public MapLevelEnum? MapLevel { get; set; }
    }
}
