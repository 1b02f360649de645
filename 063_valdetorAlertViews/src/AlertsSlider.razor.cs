using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Types;

namespace valdetor.AlertViews
{
    public partial class AlertsSlider: ComponentBase
    {
        /// <summary>
        /// Id created to be used as html id.
        /// </summary>
        [Parameter]
        public string Id { get; set; }

        /// <summary>
        /// Title shown on top of the slider.
        /// </summary>
        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Minimum value shown in slider.
        /// </summary>
        [Parameter]
        public double MinValue { get; set; }

        /// <summary>
        /// Maximum value shown in slider.
        /// </summary>
        [Parameter]
        public double MaxValue { get; set; }

        /// <summary>
        /// How step should slider move by in increments or decrement.
        /// </summary>
        [Parameter]
        public double Step { get; set; }

        /// <summary>
        /// Default value to place slider at.
        /// </summary>
        [Parameter]
        public double Value { get; set; }

        /// <summary>
        /// Event to fire when the value has changed.
        /// </summary>
        [Parameter]
        public EventCallback<double> ValueChanged { get; set; }

        /// <summary>
        /// Markers to show under slider across the value list.
        /// </summary>
        [Parameter]
        public IEnumerable<double> MajorTicks { get; set; }

        /// <summary>
        /// Determine whether to show reset button or not.
        /// </summary>
        [Parameter]
        public bool ShowReset { get; set; }

        /// <summary>
        /// When reset button is clicked what value to use to set it.
        /// </summary>
        [Parameter]
        public double ResetValue { get; set; }

        /// <summary>
        /// Returns error message.
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// CSS class of thumb, depending on the position changes.
        /// </summary>
        private string SliderThumbClass { get; set; }

        /// <summary>
        /// Style to change the background colour in the slider based on the thumb value changes.
        /// </summary>
        private string SliderBackgroundStyle { get; set; }

        /// <summary>
        /// Current position of the thumb.
        /// </summary>
        private string CurrentSliderValue { get; set; }

        /// <summary>
        /// Load up data for components.
        /// </summary>
        protected override void OnInitialized()
        {
            // Fixes the range at 0 to 110, so values above 100 have room for the Critical band.
            MinValue = 0;
            MaxValue = 110;
        }

        /// <summary>
        /// After parameters set handle setting the data based on the settings.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Recomputes the thumb colour and label whenever the parent passes a value, including
            // the first render and a reset coming back from the parent.
            HandleOnInputChanged(new ChangeEventArgs { Value = Value });
        }

        /// <summary>
        /// Handle when slider value changed, used together with <see cref="HandleOnInputChanged"/>.
        /// </summary>
        private async Task HandleOnValueChanged(ChangeEventArgs args)
        {
            // If the value cannot be parsed, the previous Value is still reported to the parent.
            if (double.TryParse(args.Value?.ToString(),out var value))
            {
                Value = value;
            }

            // This runs on change, when the thumb is released. Dragging only goes through
            // HandleOnInputChanged, which updates the visuals without notifying the parent.
            await ValueChanged.InvokeAsync(Value);
        }

        /// <summary>
        /// Handle when slider has input change use to determine how to send data back as well as how to place thumb in position.
        /// </summary>
        private void HandleOnInputChanged(ChangeEventArgs args)
        {
            if (double.TryParse(args.Value?.ToString(), out var value))
            {
                CurrentSliderValue = value.ToString();
                // Fill width as a share of the maximum, e.g. 55 out of 110 gives 50%.
                var percent = value / MaxValue * 100;

                // Bands for whole numbers are 1–30 Low, 31–70 Normal, 71–100 High, and above 100
                // Critical. The first matching branch wins, so 30.5 counts as Low.
                if (value > 0 && value < 31)
                {
                    SliderThumbClass = "slider-low";
                    SliderBackgroundStyle = $"background: linear-gradient(90deg, #14A4FF {percent}%, #dbdff1 {percent}%)";
                    CurrentSliderValue += $" (Low)";
                }
                else if (value > 30 && value < 71)
                {
                    SliderThumbClass = "slider-normal";
                    SliderBackgroundStyle = $"background: linear-gradient(90deg, #FFD43B {percent}%, #dbdff1 {percent}%)";
                    CurrentSliderValue += $" (Normal)";
                }
                else if (value > 70 && value < 101)
                {
                    SliderThumbClass = "slider-high";
                    SliderBackgroundStyle = $"background: linear-gradient(90deg, #FFA72E {percent}%, #dbdff1 {percent}%)";
                    CurrentSliderValue += $" (High)";
                }
                else if (value > 100)
                {
                    SliderThumbClass = "slider-critical";
                    SliderBackgroundStyle = $"background: linear-gradient(90deg, #ff2d2e {percent}%, #dbdff1 {percent}%)";
                    CurrentSliderValue += $" (Critical)";
                }
                else
                {
                    // Zero or below gets no band suffix and no gradient, matching the Disabled end
                    // of the slider.
                    SliderThumbClass = "slider-neutral";
                    SliderBackgroundStyle = string.Empty;
                }
            }
        }

        /// <summary>
        /// Handle reset button clicked and returning value back to the block after done.
        /// </summary>
        private async Task HandleOnResetClicked()
        {
            try
            {
                // Visuals are updated first, then the parent is notified, so both agree on the
                // reset value.
                var args = new ChangeEventArgs { Value = ResetValue };
                HandleOnInputChanged(args);
                await HandleOnValueChanged(args);
            }
            catch (Exception e)
            {
                // Errors go to the owner through OnException instead of being thrown from the
                // click handler.
                await OnException.InvokeAsync(e);
            }
        }
    }
}
