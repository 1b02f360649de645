using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.Dataset.DataQuality
{
    /// <summary>
    /// Data quality report panel for the upload wizard Summary step.
    /// Currently shows a notice that data quality validation is not yet available.
    /// </summary>
    public partial class DataQualityReportPanel : ComponentBase
    {
        /// <summary>
        /// Used only by the two handlers below, to record the user's choice and any callback
        /// failure.
        /// </summary>
        [Inject]
        public required ILogger<DataQualityReportPanel> Logger { get; set; }

        /// <summary>
        /// Event callback invoked when the user chooses to proceed.
        /// </summary>
        [Parameter]
        public EventCallback OnProceed { get; set; }

        /// <summary>
        /// Event callback invoked when the user chooses to cancel the import.
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>
        /// When true, the panel is opened for viewing only (e.g., from an existing dataset).
        /// </summary>
        [Parameter]
        public bool IsReadOnly { get; set; } = false;

        /// <summary>
        /// A failure in the parent's proceed callback is logged and swallowed, so the panel keeps
        /// rendering.
        /// </summary>
        private async Task HandleProceed()
        {
            try
            {
                Logger.LogInformation("User chose to proceed");
                await OnProceed.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling proceed in data quality report panel");
            }
        }

        /// <summary>
        /// This mirrors HandleProceed. A failing cancel callback is logged and not rethrown.
        /// </summary>
        private async Task HandleCancel()
        {
            try
            {
                Logger.LogInformation("User cancelled import from data quality report");
                await OnCancel.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling cancel in data quality report panel");
            }
        }
    }
}
