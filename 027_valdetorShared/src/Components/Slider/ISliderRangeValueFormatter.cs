namespace valdetor.Shared.Components.Slider
{
    /// <summary>
    /// Turns a slider value into the text shown in its label and ticks.
    /// </summary>
    public interface ISliderRangeValueFormatter
    {
        string FormatValue(double value);
    }
}
