using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// Container component for the upload wizard modal.
    /// Provides full-screen overlay with step tracker at top and content area below.
    /// </summary>
    public partial class UploadWizardContainer : ComponentBase
    {
        [Inject]
        private ILogger<UploadWizardContainer> Logger { get; set; }

        /// <summary>
        /// Localizer for accessing shared resource strings.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// The upload stepper state that determines which step is active.
        /// </summary>
        [Parameter]
        public required UploadStepperState State { get; set; }

        /// <summary>
        /// Content to display in the main content area.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Event fired when the user cancels the wizard.
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>
        /// The step index is logged before the parent callback runs. Exceptions from the callback
        /// are logged and swallowed, so they do not propagate out of the click handler.
        /// </summary>
        private async Task HandleCancel()
        {
            try
            {
                Logger.LogInformation("User cancelled upload wizard at step {StepIndex}", State.CurrentStepIndex);
                await OnCancel.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling cancel in upload wizard");
            }
        }

        /// <summary>
        /// Any status not listed, such as the default before a step starts, uses the neutral last
        /// arm.
        /// </summary>
        private static string GetStepCircleClasses(UploadStepInfo step)
        {
            return step.Status switch
            {
                UploadStepStatus.Completed => "tw-bg-green-500 tw-text-white",
                UploadStepStatus.InProgress => "tw-bg-primary tw-text-white tw-ring-4 tw-ring-primary/30",
                UploadStepStatus.Skipped => "tw-bg-containerwrapper tw-text-bodytext tw-opacity-50",
                UploadStepStatus.Error => "tw-bg-red-500 tw-text-white",
                _ => "tw-bg-containerwrapper tw-text-bodytext"
            };
        }

        /// <summary>
        /// The text colours follow the same status mapping as the circle.
        /// </summary>
        private static string GetStepTextClasses(UploadStepInfo step)
        {
            return step.Status switch
            {
                UploadStepStatus.Completed => "tw-text-green-600",
                UploadStepStatus.InProgress => "tw-text-primary tw-font-semibold",
                UploadStepStatus.Skipped => "tw-text-bodytext tw-opacity-50",
                UploadStepStatus.Error => "tw-text-red-500",
                _ => "tw-text-bodytext tw-opacity-60"
            };
        }

        /// <summary>
        /// A connector is drawn after every step except the last. It turns green only when the step
        /// before it is Completed.
        /// </summary>
        private static string GetConnectorClasses(UploadStepInfo step)
        {
            if (step.Status == UploadStepStatus.Completed)
            {
                return "tw-bg-green-500";
            }
            return "tw-bg-containerwrapper";
        }
    }
}
