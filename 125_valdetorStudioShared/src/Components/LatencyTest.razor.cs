/*
 * Times one JavaScript interop call after the first render and stores the result in Latency. The
 * component also cascades itself to its descendants, so child content can read Latency or call
 * GetLatency again. Failures are logged or shown through the message service, and the call then
 * yields zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Components
{
    public class LatencyTest : ComponentBase
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ILogger<LatencyTest> Logger { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        private DateTime StartTime { get; set; }
        public TimeSpan? Latency { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render starts a measurement, so later renders leave Latency
            // unchanged.
            if (firstRender)
            {
                try
                {
                    SetLatency(await GetLatency());
                }
                catch (Exception error)
                {
                    Logger.LogWarning(error, "Error: Unable to calculate client latency.");
                }
            }
        }
        public async Task<TimeSpan> GetLatency()
        {
            try
            {
                // The elapsed time brackets the awaited call. For example, a start at 10.000 s UTC
                // and an end at 10.045 s gives 45 ms.
                StartTime = DateTime.UtcNow;
                await JSRuntime.InvokeAsync<string>("latencyTest");
                var latency = DateTime.UtcNow - StartTime;
                SetLatency(latency);
                return latency;
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
                // On failure Latency keeps its previous value, while the caller receives zero.
                return TimeSpan.Zero;
            }
        }

        private void SetLatency(TimeSpan latency)
        {
            Latency = latency;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<LatencyTest>>(0);
            builder.AddAttribute(1, "Value", this);
            // IsFixed means descendants get no change notification when Latency updates, so they
            // see new values only when they read the property themselves.
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(4, ChildContent)));
            builder.CloseComponent();
        }
    }
}
