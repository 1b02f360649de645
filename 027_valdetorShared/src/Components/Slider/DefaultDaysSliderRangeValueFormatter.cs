/*
 * Labels slider values as signed day offsets, e.g. 3 gives "+3" and -2 gives "-2".
 */
namespace valdetor.Shared.Components.Slider
{
    public class DefaultDaysSliderRangeValueFormatter : ISliderRangeValueFormatter
    {
        public string FormatValue(double value)
        {
            var result = value switch
            {
                <= 0 => $"{value}",
                _ => $"+{value}"
            };

            return result;
        }
    }
}
