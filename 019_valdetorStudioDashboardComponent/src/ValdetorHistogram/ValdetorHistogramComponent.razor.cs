/*
 * Histogram component that receives a DataTable and options and stays hidden through its first
 * render. On that first render it waits 50 ms, then marks itself visible and re-renders.
 */
using Microsoft.AspNetCore.Components;
using System.Data;

namespace valdetor.Studio.DashboardComponents.ValdetorHistogram
{
    public partial class ValdetorHistogramComponent
    {
        [Parameter]
        public ValdetorHistogramComponentOptions Options { get; set; }

        [Parameter]
        public DataTable Data { get; set; }

        [Parameter]
        public string ExportFilename { get; set; }

        public List<object> DataConverted { get; set; }

        private bool Visible { get; set; }

        protected override void OnInitialized()
        {
            Visible = false;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // necessary to render charts
                await Task.Delay(50);
                Visible = true;
                // Required because Visible changes after the render pass has finished; without
                // this call the markup would not see it until some other update.
                StateHasChanged();
            }
        }
    }
}
