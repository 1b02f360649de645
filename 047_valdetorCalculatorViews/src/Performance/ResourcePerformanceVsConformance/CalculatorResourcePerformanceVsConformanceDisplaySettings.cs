/*
 * Holds a display type string and an optional format, which stays null when none is set.
 */
namespace valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance
{
    public class CalculatorResourcePerformanceVsConformanceDisplaySettings
    {
        public string DisplayType { get; set; }

        public valdetor.Types.Formatters.DisplayFormat? Format { get; set; }
    }
}
