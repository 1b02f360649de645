/*
 * Holds display choices for pair performance results: a display type, plus an optional value
 * column name, format and statistics calculation type, each null until set.
 */
namespace valdetor.CalculatorViews.Performance
{
    using valdetor.Engine.SuperMath;
    using valdetor.Types.Formatters;
    public class CalculatorPairPerformanceDisplaySettings
    {
        public string DisplayType { get; set; }
        public string ValueColumnName { get; set; } = null;
        public DisplayFormat? Format { get; set; } = null;
        public StatisticsCalculationType? CalculationType { get; set; }
    } // class CalculatorPairPerformanceDisplaySettings
}
