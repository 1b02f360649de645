/*
 * Range input whose track is painted with a CSS gradient and whose formatted value label moves
 * along to follow the thumb. OnInitialized sets the range (taken from MajorTicks when they are
 * given), records whether the scale spans negative values, and fills missing colors from the
 * application theme. OnParametersSet runs the same styling routine as live dragging, so the styles
 * match the incoming Value before each render. During a drag, oninput recomputes the label,
 * gradient, label position and thumb color; on release, onchange stores the parsed value and
 * raises ValueChanged. The thumb color reaches the browser through an injected style block that
 * targets the slider-thumb-color class.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Shared.Components.Slider
{
    public class ValdetorSlider : ComponentBase
    {
        [Parameter] public string Id { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public double MinValue { get; set; }
        [Parameter] public double MaxValue { get; set; }
        [Parameter] public double Step { get; set; }
        [Parameter] public double Value { get; set; }
        [Parameter] public EventCallback<double> ValueChanged { get; set; }
        /// <summary>
        /// Without a formatter, HandleOnInputChanged leaves every style unchanged and no min, max
        /// or tick labels render.
        /// </summary>
        [Parameter] public ISliderRangeValueFormatter Formatter { get; set; }
        /// <summary>
        /// When non-empty, these values replace MinValue and MaxValue with their own minimum and
        /// maximum and are listed as labels in the given order, spaced evenly by justify-between
        /// whatever their values.
        /// </summary>
        [Parameter] public IEnumerable<double> MajorTicks { get; set; }
        [Parameter] public string PositiveColor { get; set; }
        [Parameter] public string NegativeColor { get; set; }
        [Parameter] public string NeutralColor { get; set; }

        /// <summary>
        /// The color of the thumb is default when the slider is neutral.
        /// </summary>
        public string SliderThumbColor { get; private set; }

        /// <summary>
        /// Computed once in OnInitialized; it chooses between the centered two-sided fill and the
        /// plain left-to-right fill.
        /// </summary>
        private bool HasNegativeValues { get; set; }
        private bool UseMajorTicks { get; set; }
        private string SliderBackgroundStyle { get; set; }
        private string SliderTooltipStyle { get; set; }
        private string SliderTooltipClass { get; set; }
        private string SliderTooltipPositionClass { get; set; }
        /// <summary>
        /// Formatted text of the value being shown, drawn above the track.
        /// </summary>
        private string CurrentSliderValue { get; set; }

        protected override void OnInitialized()
        {
            // Must come first, because ContainsNegativeValues reads UseMajorTicks.
            UseMajorTicks = ShouldUseMajorTicks();
            HasNegativeValues = ContainsNegativeValues();

            // Ticks of -10, 0 and 10 give MinValue -10 and MaxValue 10.
            if (UseMajorTicks && MajorTicks is not null)
            {
                MinValue = MajorTicks.Min();
                MaxValue = MajorTicks.Max();
            }

            // Each fallback color is resolved once from a theme name and only when the parameter
            // was left empty.
            if (string.IsNullOrEmpty(PositiveColor))
            {

                PositiveColor = ApplicationTheme.GetHexColorFromName("success");
            }

            if (string.IsNullOrEmpty(NegativeColor))
            {
                NegativeColor = ApplicationTheme.GetHexColorFromName("danger");
            }

            if (string.IsNullOrEmpty(NeutralColor))
            {
                NeutralColor = ApplicationTheme.GetHexColorFromName("primary");
            }
        }

        protected override void OnParametersSet()
        {
            // Formats with the invariant culture so the invariant parse in HandleOnInputChanged
            // reads the same number back.
            HandleOnInputChanged(new ChangeEventArgs { Value = Value.ToString(CultureInfo.InvariantCulture) });
        }

        private bool ContainsNegativeValues()
        {
            if (UseMajorTicks && MajorTicks is not null)
            {
                return MajorTicks.Any(m => m < 0);
            }

            // Without ticks, the scale counts as two-sided when either bound is below zero.
            return MinValue < 0 || MaxValue < 0;
        }

        private bool ShouldUseMajorTicks()
        {
            return MajorTicks is not null && MajorTicks.Any();
        }

        /// <summary>
        /// If parsing fails, the previous Value is kept but ValueChanged is still raised with it.
        /// </summary>
        private async Task HandleOnValueChanged(ChangeEventArgs args)
        {
            if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                Value = value;
            }

            await ValueChanged.InvokeAsync(Value);
        }

        private void HandleOnInputChanged(ChangeEventArgs args)
        {
            if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && Formatter is not null)
            {
                CurrentSliderValue = Formatter.FormatValue(value);

                // On a two-sided scale, zero sits at the track's middle and the fill grows from
                // there toward the thumb.
                if (HasNegativeValues)
                {
                    double percentage;

                    if (value > 0)
                    {
                        // With MaxValue 10 and value 5: 5 / 10 * 100 / 2 + 50 = 75, so the
                        // positive color fills from 50% to 75%, and the label's right offset is 50
                        // - 25 = 25%.
                        percentage = value / MaxValue * 100 / 2 + 50;
                        SliderThumbColor = PositiveColor;
                        SliderBackgroundStyle = FormattableString.Invariant($"background: linear-gradient(90deg, #dbdff1 50%, {PositiveColor} 50% {percentage}%, #dbdff1 {percentage}%)");
                        SliderTooltipStyle = FormattableString.Invariant($"right: {50 - (value / MaxValue * 100 / 2)}%; color:{PositiveColor}");
                        SliderTooltipClass = string.Empty;
                        SliderTooltipPositionClass = "tw-text-right";
                    }
                    else if (value < 0)
                    {
                        // With MinValue -10 and value -5 the ratio is 0.5, giving 75; the 270deg
                        // gradient runs right to left, so the 50% to 75% band covers the part left
                        // of center, and the label's left offset is 25%.
                        percentage = value / MinValue * 100 / 2 + 50;
                        SliderThumbColor = NegativeColor;
                        SliderBackgroundStyle = FormattableString.Invariant($"background: linear-gradient(270deg, #dbdff1 50%, {NegativeColor} 50% {percentage}%, #dbdff1 {percentage}%)");
                        SliderTooltipStyle = FormattableString.Invariant($"left: {50 - (value / MinValue * 100 / 2)}%; color:{NegativeColor}");
                        SliderTooltipClass = string.Empty;
                        SliderTooltipPositionClass = "tw-text-left";
                    }
                    else
                    {
                        // At exactly zero the track has no fill and the label is centered in the
                        // primary color.
                        SliderThumbColor = NeutralColor;
                        SliderBackgroundStyle = string.Empty;
                        SliderTooltipStyle = string.Empty;
                        SliderTooltipClass = "tw-text-primary";
                        SliderTooltipPositionClass = "tw-text-center";
                    }
                }
                else
                {
                    // The percentage is measured from zero, not from MinValue: with MaxValue 200,
                    // a value of 150 gives 75, so the label is placed 25% from the right; a value
                    // of 40 gives 20, so it is placed 20% from the left.
                    var percent = value / MaxValue * 100;
                    SliderBackgroundStyle = FormattableString.Invariant($"background: linear-gradient(90deg, #8676ff {percent}%, #dbdff1 {percent}%)");

                    // Past the middle the label is anchored from the right edge, and up to the
                    // middle from the left.
                    if (percent > 50)
                    {
                        SliderTooltipStyle = FormattableString.Invariant($"right: {100 - percent}%");
                        SliderTooltipPositionClass = "tw-text-right";
                    }
                    else
                    {
                        SliderTooltipStyle = FormattableString.Invariant($"left: {percent}%");
                        SliderTooltipPositionClass = "tw-text-left";
                    }

                    SliderThumbColor = NeutralColor;
                    SliderTooltipClass = "tw-text-primary";
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            const string tickLabelClass = "tw-font-Poppins tw-text-xs tw-text-tertiary tw-font-medium";

            // The style block appears only once a thumb color has been set; it covers both the
            // WebKit and the Mozilla range thumb pseudo-elements.
            if (!string.IsNullOrEmpty(SliderThumbColor))
            {
                builder.OpenElement(0, "style");
                builder.AddMarkupContent(1, "\n.slider-thumb-color::-webkit-slider-thumb {\n    background: ");
                builder.AddContent(2, SliderThumbColor);
                builder.AddMarkupContent(3, ";\n}\n\n.slider-thumb-color::-moz-range-thumb {\n    background: ");
                builder.AddContent(4, SliderThumbColor);
                builder.AddMarkupContent(5, ";\n}\n");
                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-w-full tw-flex tw-flex-col");

            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "for", Id);
            builder.AddAttribute(10, "class", "tw-font-Poppins tw-text-xs tw-text-secondary tw-font-medium");
            builder.AddContent(11, Title);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", $"tw-relative tw-font-Poppins tw-text-xs tw-font-medium tw-mb-2 {SliderTooltipClass} {SliderTooltipPositionClass}");
            builder.AddAttribute(14, "style", SliderTooltipStyle);
            builder.AddContent(15, CurrentSliderValue);
            builder.CloseElement();

            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "id", Id);
            builder.AddAttribute(18, "class", "slider slider-thumb-color tw-w-full tw-appearance-none tw-bg-containerwrapper tw-rounded-lg tw-h-2 focus:tw-outline-none");
            builder.AddAttribute(19, "type", "range");
            // Invariant formatting keeps a dot as the decimal separator, which the HTML range
            // attributes require.
            builder.AddAttribute(20, "min", MinValue.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(21, "max", MaxValue.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(22, "step", Step.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(23, "value", Value.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnValueChanged));
            builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnInputChanged));
            builder.AddAttribute(26, "style", SliderBackgroundStyle);
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex tw-justify-between tw-mt-2");

            // Tick labels replace the min and max pair when ticks are in use; with no formatter,
            // neither kind renders.
            if (UseMajorTicks && MajorTicks is not null && Formatter is not null)
            {
                foreach (var tick in MajorTicks)
                {
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", tickLabelClass);
                    builder.AddContent(31, Formatter.FormatValue(tick));
                    builder.CloseElement();
                }
            }
            else if (Formatter is not null)
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", tickLabelClass);
                builder.AddContent(34, Formatter.FormatValue(MinValue));
                builder.CloseElement();

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", tickLabelClass);
                builder.AddContent(37, Formatter.FormatValue(MaxValue));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
