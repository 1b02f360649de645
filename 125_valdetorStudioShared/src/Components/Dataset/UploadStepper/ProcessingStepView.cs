/*
 * Renders a busy screen for upload processing steps: a ring that always spins, a centre icon
 * chosen by StepIndex, a heading from Message or a localized fallback, an optional substep line
 * and an optional Cancel button. All output is derived from parameters on each render and the
 * component holds no state, so the parent advances the display by passing new values. A Cancel
 * click runs HandleCancel, which logs the step and message and then forwards to the parent's
 * OnCancel.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// View shown during various processing steps.
    /// Displays a circular progress indicator with step-specific icon and Cancel button.
    /// </summary>
    public class ProcessingStepView : ComponentBase
    {
        /// <summary>
        /// The main message to display.
        /// </summary>
        [Parameter]
        public string? Message { get; set; }

        /// <summary>
        /// The substep message to display.
        /// </summary>
        [Parameter]
        public string? SubstepMessage { get; set; }

        /// <summary>
        /// The step index, which selects the icon shown.
        /// </summary>
        [Parameter]
        public int StepIndex { get; set; }

        /// <summary>
        /// Whether to show the Cancel button.
        /// </summary>
        [Parameter]
        public bool ShowCancel { get; set; } = true;

        /// <summary>
        /// Callback when user clicks Cancel during processing.
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Injected by the framework before the first render; the null-forgiving default only
        /// quiets the nullable analysis.
        /// </summary>
        [Inject]
        private ILogger<ProcessingStepView> Logger { get; set; } = null!;

        /// <summary>
        /// Resolves the fallback heading and the Cancel label by resource key at render time.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Logs StepIndex and Message as structured properties before awaiting the parent's
        /// callback. Any exception the callback throws is caught and logged, so it does not escape
        /// the click handler.
        /// </summary>
        private async Task HandleCancel()
        {
            try
            {
                Logger.LogInformation("User cancelled processing at step {StepIndex}: {Message}", StepIndex, Message);
                await OnCancel.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling cancel in processing step view");
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per source position for the render diff; keep them unique and
        /// increasing when adding elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-w-full tw-h-full tw-p-8");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "tw-relative tw-w-24 tw-h-24 tw-mb-8");
            // Both the faint track and the spinning arc are emitted unconditionally, so this
            // screen looks busy at every step, unlike the enrichment view, which stops spinning
            // when nothing is running.
            __builder.AddMarkupContent(4, "<div class=\"tw-absolute tw-inset-0 tw-border-4 tw-border-primary/20 tw-rounded-full\"></div>"
                + "<div class=\"tw-absolute tw-inset-0 tw-border-4 tw-border-transparent tw-border-t-primary tw-rounded-full tw-animate-spin\"></div>");
            // Icon overlay centred on the ring. Each icon branch has its own sequence number, so a
            // change of StepIndex replaces the markup instead of patching it.
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "tw-absolute tw-inset-0 tw-flex tw-items-center tw-justify-center");
            // Different icons for each step
            if (StepIndex == 0)
            {
                __builder.AddMarkupContent(7, "<svg class=\"tw-w-10 tw-h-10 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\">"
                    + "<path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>");
            }
            else if (StepIndex == 1) // search icon
            {
                __builder.AddMarkupContent(8, "<svg class=\"tw-w-10 tw-h-10 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\">"
                    + "<path d=\"M23.809 21.646l-6.205-6.205c1.167-1.605 1.857-3.579 1.857-5.711 0-5.365-4.365-9.73-9.731-9.73-5.365 0-9.73 4.365-9.73 9.73 0 5.366 4.365 9.73 9.73 9.73 2.034 0 3.923-.627 5.487-1.698l6.238 6.238 2.354-2.354zm-20.955-11.916c0-3.792 3.085-6.877 6.877-6.877s6.877 3.085 6.877 6.877-3.085 6.877-6.877 6.877c-3.793 0-6.877-3.085-6.877-6.877z\"></path></svg>");
            }
            else if (StepIndex == 3)
            {
                __builder.AddMarkupContent(9, "<svg class=\"tw-w-10 tw-h-10 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\">"
                    + "<path d=\"M14 16h-4v-6h-4l6-6 6 6h-4v6zm6.404-5.536l-2.564-1.108c.321-.789.56-1.616.709-2.474l2.698.699c-.199.959-.482 1.896-.843 2.883zm-.735 2.713l-2.38-1.459c.473-.725.867-1.499 1.174-2.312l2.564 1.108c-.373.885-.822 1.802-1.358 2.663zm-1.372 2.305l-2.107-1.784c.617-.642 1.153-1.346 1.595-2.099l2.38 1.459c-.506.844-1.114 1.688-1.868 2.424zm-2.088 1.876l-1.765-2.082c.727-.547 1.373-1.16 1.922-1.835l2.107 1.784c-.615.724-1.356 1.45-2.264 2.133zm-2.759 1.4l-1.35-2.328c.799-.436 1.52-.949 2.149-1.527l1.765 2.082c-.698.599-1.597 1.199-2.564 1.773zm-3.264.821l-.873-2.517c.842-.308 1.607-.697 2.286-1.149l1.35 2.328c-.74.481-1.711.969-2.763 1.338zm-3.186.359c-.984-.063-1.95-.211-2.882-.444l.699-2.698c.858.222 1.706.364 2.539.421v2.721zm3.186-10.938l-6-6v4h-6v4h6v4l6-6z\"></path></svg>");
            }
            else if (StepIndex == 4) // info circle icon
            {
                __builder.AddMarkupContent(10, "<svg class=\"tw-w-10 tw-h-10 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\">"
                    + "<path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm1 16h-2v-6h2v6zm-1-8.5c-.828 0-1.5-.672-1.5-1.5s.672-1.5 1.5-1.5 1.5.672 1.5 1.5-.672 1.5-1.5 1.5z\"></path></svg>");
            }
            else // cog/settings icon
            {
                // StepIndex 2, negative values and anything above 4 all reach this branch and
                // share the same icon.
                __builder.AddMarkupContent(11, "<svg class=\"tw-w-10 tw-h-10 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\">"
                    + "<path d=\"M24 13.616v-3.232l-2.869-1.02c-.198-.687-.472-1.342-.811-1.955l1.308-2.751-2.286-2.286-2.751 1.307c-.613-.339-1.269-.613-1.955-.811l-1.02-2.868h-3.232l-1.02 2.869c-.687.198-1.342.471-1.955.811l-2.751-1.308-2.286 2.286 1.307 2.751c-.339.613-.613 1.269-.811 1.955l-2.868 1.02v3.232l2.869 1.02c.198.687.471 1.342.811 1.955l-1.308 2.751 2.286 2.286 2.751-1.307c.613.339 1.269.613 1.955.811l1.02 2.868h3.232l1.02-2.869c.687-.198 1.342-.471 1.955-.811l2.751 1.308 2.286-2.286-1.307-2.751c.339-.613.613-1.269.811-1.955l2.868-1.02zm-12 2.384c-2.209 0-4-1.791-4-4s1.791-4 4-4 4 1.791 4 4-1.791 4-4 4z\"></path></svg>");
            }
            // Closes the icon overlay; the ring container must close next so the heading renders
            // below the ring and not inside it.
            __builder.CloseElement();
            // Closes the ring container opened at sequence 2.
            __builder.CloseElement();

            __builder.OpenElement(12, "h2");
            __builder.AddAttribute(13, "class", "tw-text-2xl tw-font-semibold tw-text-headertext tw-mb-2");
            // ?? replaces only null, so an empty Message renders an empty heading rather than the
            // fallback. SubstepMessage below, by contrast, is skipped when it is null or empty.
            __builder.AddContent(14, Message ?? L["Dataset.Upload.Processing"].Value);
            __builder.CloseElement();

            if (!string.IsNullOrEmpty(SubstepMessage))
            {
                __builder.OpenElement(15, "p");
                __builder.AddAttribute(16, "class", "tw-text-bodytext tw-text-lg tw-mb-6");
                __builder.AddContent(17, SubstepMessage);
                __builder.CloseElement();
            }

            // Omitting the button removes the only path to OnCancel in this view.
            if (ShowCancel)
            {
                __builder.OpenElement(18, "button");
                __builder.AddAttribute(19, "type", "button");
                // The receiver this makes Blazor re-render this component after the handler
                // completes.
                __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                __builder.AddAttribute(21, "class", "tw-mt-4 tw-px-6 tw-py-2 tw-rounded-lg tw-border tw-border-red-500 tw-text-red-500 hover:tw-bg-red-500/10 tw-font-medium tw-transition-colors");
                __builder.AddContent(22, L["Action.Cancel"].Value);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
