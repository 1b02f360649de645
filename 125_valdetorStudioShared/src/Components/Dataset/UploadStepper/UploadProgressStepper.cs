/*
 * Renders a header bar fixed to the top of the viewport for the upload flow. It contains a logo
 * and title, a row of step circles with labels and connectors built from State.Steps, the current
 * step's name and substep message, and a Cancel icon button. Each step's Status drives its look
 * through three class-mapping helpers that BuildRenderTree calls for every step. State is the only
 * input and is read on every render, so the parent moves progress along by updating it and
 * re-rendering. A spacer as tall as the bar follows it so that page content starts below the bar.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// Component for displaying upload progress stepper fixed at the top of the screen.
    /// </summary>
    public class UploadProgressStepper : ComponentBase
    {
        /// <summary>
        /// The current state of steps in the upload process.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = false)]
        public required UploadStepperState State { get; set; }

        /// <summary>
        /// Callback invoked when user clicks cancel button.
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Forwards directly to the parent's callback with no logging or catch, so an exception
        /// from the parent's handler propagates out of the click event.
        /// </summary>
        private async Task HandleCancel()
        {
            await OnCancel.InvokeAsync();
        }

        /// <summary>
        /// Maps status to circle colours. InProgress also gets a translucent ring halo, and any
        /// status not listed falls to the grey default.
        /// </summary>
        private string GetStepCircleClasses(UploadStepInfo step)
        {
            return step.Status switch
            {
                UploadStepStatus.Completed => "tw-bg-green-500 tw-text-white",
                UploadStepStatus.InProgress => "tw-bg-primary tw-text-white tw-ring-4 tw-ring-primary/30",
                UploadStepStatus.Skipped => "tw-bg-gray-300 tw-text-gray-400",
                UploadStepStatus.Error => "tw-bg-red-500 tw-text-white",
                _ => "tw-bg-gray-200 tw-text-gray-500"
            };
        }

        /// <summary>
        /// Label colours follow the same status cases as the circle. Skipped and the default both
        /// use grey-400, so only the circle tells those labels apart.
        /// </summary>
        private string GetStepTextClasses(UploadStepInfo step)
        {
            return step.Status switch
            {
                UploadStepStatus.Completed => "tw-text-green-600",
                UploadStepStatus.InProgress => "tw-text-primary tw-font-semibold",
                UploadStepStatus.Skipped => "tw-text-gray-400",
                UploadStepStatus.Error => "tw-text-red-500",
                _ => "tw-text-gray-400"
            };
        }

        /// <summary>
        /// The connector after a step turns green only when that step is Completed, whatever the
        /// next step's state; a Skipped or Error step leaves it grey.
        /// </summary>
        private string GetConnectorClasses(UploadStepInfo step)
        {
            return step.Status == UploadStepStatus.Completed
                ? "tw-bg-green-500"
                : "tw-bg-gray-200";
        }

        /// <summary>
        /// Sequence numbers are constants per source position. The step loop reuses 5 through 22 on
        /// each iteration, and steps carry no key, so the diff matches them by list position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // Fixed to the viewport top at height h-16, with z-index 100, so it stays above page
            // content while scrolling.
            __builder.AddAttribute(1, "class", "tw-fixed tw-top-0 tw-left-0 tw-right-0 tw-h-16 tw-bg-background tw-border-b tw-border-containerwrapper tw-shadow-md tw-z-[100] tw-flex tw-items-center tw-px-6 tw-font-Poppins");

            // Logo
            __builder.AddMarkupContent(2, "<div class=\"tw-flex tw-items-center tw-mr-8 tw-flex-shrink-0\">"
                + "<svg class=\"tw-h-6 tw-w-6 tw-fill-current tw-text-primary\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 512 512\">"
                + "<path d=\"M436.236,104.188c-6.084-24.359-19.683-46.45-38.951-62.997c-22.076-18.957-50.239-29.396-79.304-29.396 c-21.805,0-42.692,5.623-61.127,16.366c-19.523-17.854-45.121-27.884-72.019-27.884c-57.693,0-104.847,45.991-106.729,103.233 c-19.945,5.575-38.004,16.923-51.809,32.752C9.34,155.708,0,180.61,0,206.381c0,58.883,47.904,106.787,106.787,106.787h298.426 c58.883,0,106.787-47.904,106.787-106.787C512,159.17,480.688,117.696,436.236,104.188z\"></path></svg>"
                + "<span class=\"tw-ml-2 tw-font-semibold tw-text-headertext tw-text-sm\">Dataset Upload</span></div>");

            // Steps
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center tw-overflow-hidden");
            // State must be set before the first render, because State.Steps is read here without
            // a null check.
            foreach (var step in State.Steps)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "tw-flex tw-items-center");
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-items-center");

                // Step circle
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "tw-w-8 tw-h-8 tw-rounded-full tw-flex tw-items-center tw-justify-center tw-font-semibold tw-text-sm tw-transition-all tw-duration-300 " + GetStepCircleClasses(step));
                // Circle content by status: Completed and Error each show a fixed SVG, InProgress
                // shows the pulsing 1-based number, Skipped shows a dash, and any other status
                // shows the plain number. Index 0 displays as 1.
                if (step.Status == UploadStepStatus.Completed)
                {
                    __builder.AddMarkupContent(11, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 20 20\">"
                        + "<path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>");
                }
                else if (step.Status == UploadStepStatus.InProgress)
                {
                    __builder.OpenElement(12, "span");
                    __builder.AddAttribute(13, "class", "tw-animate-pulse");
                    __builder.AddContent(14, step.Index + 1);
                    __builder.CloseElement();
                }
                else if (step.Status == UploadStepStatus.Skipped)
                {
                    __builder.AddMarkupContent(15, "<span class=\"tw-text-xs\">-</span>");
                }
                else if (step.Status == UploadStepStatus.Error)
                {
                    __builder.AddMarkupContent(16, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 20 20\">"
                        + "<path fill-rule=\"evenodd\" d=\"M4.293 4.293a1 1 0 011.414 0L10 8.586l4.293-4.293a1 1 0 111.414 1.414L11.414 10l4.293 4.293a1 1 0 01-1.414 1.414L10 11.414l-4.293 4.293a1 1 0 01-1.414-1.414L8.586 10 4.293 5.707a1 1 0 010-1.414z\" clip-rule=\"evenodd\"></path></svg>");
                }
                else
                {
                    __builder.AddContent(17, step.Index + 1);
                }
                __builder.CloseElement();

                // Step name
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "tw-mt-1 tw-text-xs tw-font-medium tw-whitespace-nowrap " + GetStepTextClasses(step));
                __builder.AddContent(20, step.ShortName);
                __builder.CloseElement();

                __builder.CloseElement();

                // Connector line (not after last step)
                if (step.Index < State.Steps.Count - 1)
                {
                    // The test that guards this connector uses step.Index, not the loop position,
                    // so it depends on Index matching the step's place in the list. With five
                    // steps, Index 4 is last and gets no connector.
                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "class", "tw-w-8 tw-h-0.5 tw-mx-1 tw-transition-all tw-duration-300 " + GetConnectorClasses(step));
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Current step details and cancel
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-ml-8 tw-flex-shrink-0");
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "tw-text-right tw-mr-4 tw-max-w-[200px]");
            // The name line is skipped without a CurrentStep, and the substep line is skipped when
            // its message is null or empty, so this text block can render empty while the Cancel
            // button still shows.
            if (State.CurrentStep != null)
            {
                __builder.OpenElement(27, "div");
                __builder.AddAttribute(28, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate");
                __builder.AddContent(29, State.CurrentStep.Name);
                __builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(State.SubstepMessage))
            {
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "tw-text-xs tw-text-bodytext tw-truncate");
                __builder.AddContent(32, State.SubstepMessage);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Unlike in the two step views, this Cancel button has no visibility flag and is
            // always rendered.
            __builder.OpenElement(33, "button");
            __builder.AddAttribute(34, "type", "button");
            __builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            __builder.AddAttribute(36, "class", "tw-p-2 tw-rounded-full tw-text-bodytext hover:tw-text-red-500 hover:tw-bg-red-50 tw-transition-colors tw-duration-200");
            __builder.AddAttribute(37, "title", "Cancel upload");
            __builder.AddMarkupContent(38, "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">"
                + "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
            __builder.CloseElement();
            __builder.CloseElement();

            // Closes the fixed bar. The spacer that follows is emitted as its sibling, outside the
            // fixed element, and its h-16 height matches the bar so content underneath is not
            // hidden.
            __builder.CloseElement();

            // Spacer to push content below the fixed header
            __builder.AddMarkupContent(39, "<div class=\"tw-h-16\"></div>");
        }
    }
}
