/*
 * Shows a fraction as a whole percent, e.g. 0.125 becomes "13%".
 */
using System;

namespace valdetor.Shared.Components.Slider
{
    public class DefaultPercentSliderRangeValueFormatter : ISliderRangeValueFormatter
    {
        public string FormatValue(double value) => $"{Math.Round(value * 100, MidpointRounding.AwayFromZero)}%";
    }
}
