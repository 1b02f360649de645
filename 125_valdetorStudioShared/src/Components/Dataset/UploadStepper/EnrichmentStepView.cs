/*
 * Renders the enrichment step of the dataset upload stepper from the Blocks list a parent
 * supplies. It draws a large ring that spins while any block is Running, a heading, a one-line
 * status subtitle, one row per block and an optional Cancel button; each row shows a status icon,
 * the name, a duration or an error, and a Running badge. Everything is recomputed from Blocks on
 * each render and the component keeps no state of its own, so the parent shows progress by
 * updating block statuses and re-rendering. A Cancel click goes through HandleCancel, which logs
 * and then forwards to the parent's OnCancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// View shown during the data enrichment step.
    /// Displays a circular progress indicator, list of blocks with their status,
    /// and a Cancel button.
    /// </summary>
    public class EnrichmentStepView : ComponentBase
    {
        /// <summary>
        /// List of enrichment blocks with their progress status.
        /// </summary>
        [Parameter]
        public List<EnrichmentBlockProgressInfo> Blocks { get; set; } = new();

        /// <summary>
        /// Whether to show the Cancel button.
        /// </summary>
        [Parameter]
        public bool ShowCancel { get; set; } = true;

        /// <summary>
        /// Callback when user clicks Cancel during enrichment.
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Injected by the framework when the component is created; the null-forgiving initializer
        /// only silences the nullable warning, and HandleCancel depends on injection having
        /// happened before any click.
        /// </summary>
        [Inject]
        private ILogger<EnrichmentStepView> Logger { get; set; } = null!;

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Wraps the parent's OnCancel so that an exception thrown by the parent's handler is
        /// logged here instead of escaping the click event. The log line is written first, so the
        /// cancel request is recorded even if the handler then fails.
        /// </summary>
        private async Task HandleCancel()
        {
            try
            {
                Logger.LogInformation("User cancelled enrichment step");
                // Awaiting the call lets the catch below also see asynchronous failures of the
                // parent's handler.
                await OnCancel.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling cancel in enrichment step view");
            }
        }

        /// <summary>
        /// Each sequence number is a fixed constant for its source position, and Blazor's diff uses
        /// it to match old and new output. Keep the numbers unique and in source order when adding
        /// elements, and never compute them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-w-full tw-h-full tw-p-8");

            // Circular progress indicator
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "tw-relative tw-w-20 tw-h-20 tw-mb-6");
            __builder.AddMarkupContent(4, "<div class=\"tw-absolute tw-inset-0 tw-border-4 tw-border-primary/20 tw-rounded-full\"></div>");
            // Any Running block gives the spinning arc. Otherwise a solid full ring is drawn,
            // including for an empty list or when every block has finished or failed.
            if (Blocks.Any(b => b.Status == EnrichmentBlockStatus.Running))
            {
                __builder.AddMarkupContent(5, "<div class=\"tw-absolute tw-inset-0 tw-border-4 tw-border-transparent tw-border-t-primary tw-rounded-full tw-animate-spin\"></div>");
            }
            else
            {
                __builder.AddMarkupContent(6, "<div class=\"tw-absolute tw-inset-0 tw-border-4 tw-border-primary tw-rounded-full\"></div>");
            }
            __builder.AddMarkupContent(7, "<div class=\"tw-absolute tw-inset-0 tw-flex tw-items-center tw-justify-center\">"
                + "<svg class=\"tw-w-8 tw-h-8 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\">"
                + "<path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm6 13h-5v5h-2v-5h-5v-2h5v-5h2v5h5v2z\"></path>"
                + "</svg></div>");
            __builder.CloseElement();

            __builder.OpenElement(8, "h2");
            __builder.AddAttribute(9, "class", "tw-text-xl tw-font-semibold tw-text-headertext tw-mb-2");
            __builder.AddContent(10, L["Dataset.Enrichment.RunningDataEnrichments"].Value);
            __builder.CloseElement();

            __builder.OpenElement(11, "p");
            __builder.AddAttribute(12, "class", "tw-text-bodytext tw-mb-6");
            // The first Running block's name takes priority. The completion text needs every block
            // Completed and at least one block. Anything else falls back to the preparing text;
            // for example, with three blocks, two Completed and one Error, 2 != 3 and nothing is
            // running, so the preparing text is shown.
            var completedCount = Blocks.Count(b => b.Status == EnrichmentBlockStatus.Completed);
            var totalCount = Blocks.Count;
            var currentBlock = Blocks.FirstOrDefault(b => b.Status == EnrichmentBlockStatus.Running);
            if (currentBlock != null)
            {
                __builder.OpenElement(13, "span");
                __builder.AddContent(14, currentBlock.BlockName);
                __builder.CloseElement();
            }
            else if (completedCount == totalCount && totalCount > 0)
            {
                __builder.OpenElement(15, "span");
                __builder.AddContent(16, L["Dataset.Enrichment.EnrichmentComplete"].Value);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(17, "span");
                __builder.AddContent(18, L["Dataset.Enrichment.PreparingBlocks"].Value);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // List of enrichment blocks
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "tw-w-full tw-max-w-md tw-bg-cardbackground tw-rounded-lg tw-border tw-border-cardborder tw-overflow-hidden");
            // An empty list shows a loading placeholder instead of rows, while the subtitle above
            // shows the preparing text because totalCount > 0 fails.
            if (Blocks.Count == 0)
            {
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "tw-p-4 tw-text-center tw-text-bodytext");
                __builder.AddContent(23, L["Dataset.Enrichment.LoadingBlocks"].Value);
                __builder.CloseElement();
            }
            else
            {
                // Every iteration reuses sequence numbers 24 to 47, which is how loops emit
                // frames. Rows carry no key, so the diff matches them by position, and reordering
                // Blocks updates existing rows in place.
                foreach (var block in Blocks)
                {
                    __builder.OpenElement(24, "div");
                    // Running rows get a light tint; the last: variant drops the bottom divider on
                    // the final row.
                    __builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-gap-3 tw-p-3 tw-border-b tw-border-cardborder last:tw-border-b-0 "
                        + (block.Status == EnrichmentBlockStatus.Running ? "tw-bg-primary/5" : ""));

                    // Status icon
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "tw-flex-shrink-0 tw-w-6 tw-h-6");
                    // A status that matches none of the four branches leaves the icon container
                    // empty.
                    if (block.Status == EnrichmentBlockStatus.Pending)
                    {
                        // Circle outline - not started
                        __builder.AddMarkupContent(28, "<div class=\"tw-w-6 tw-h-6 tw-rounded-full tw-border-2 tw-border-gray-300\"></div>");
                    }
                    else if (block.Status == EnrichmentBlockStatus.Running)
                    {
                        // Spinning ring - currently running
                        __builder.AddMarkupContent(29, "<div class=\"tw-w-6 tw-h-6 tw-border-2 tw-border-primary tw-border-t-transparent tw-rounded-full tw-animate-spin\"></div>");
                    }
                    else if (block.Status == EnrichmentBlockStatus.Completed)
                    {
                        // Green checkmark - completed
                        __builder.AddMarkupContent(30, "<div class=\"tw-w-6 tw-h-6 tw-rounded-full tw-bg-green-500 tw-flex tw-items-center tw-justify-center\">"
                            + "<svg class=\"tw-w-4 tw-h-4 tw-text-white\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">"
                            + "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"3\" d=\"M5 13l4 4L19 7\"></path>"
                            + "</svg></div>");
                    }
                    else if (block.Status == EnrichmentBlockStatus.Error)
                    {
                        // Red X - error
                        __builder.AddMarkupContent(31, "<div class=\"tw-w-6 tw-h-6 tw-rounded-full tw-bg-red-500 tw-flex tw-items-center tw-justify-center\">"
                            + "<svg class=\"tw-w-4 tw-h-4 tw-text-white\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">"
                            + "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"3\" d=\"M6 18L18 6M6 6l12 12\"></path>"
                            + "</svg></div>");
                    }
                    __builder.CloseElement();

                    // Block name and execution time
                    __builder.OpenElement(32, "div");
                    __builder.AddAttribute(33, "class", "tw-flex-grow tw-min-w-0");
                    __builder.OpenElement(34, "span");
                    __builder.AddAttribute(35, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate tw-block");
                    __builder.AddContent(36, block.BlockName);
                    __builder.CloseElement();
                    // A duration appears only for Completed blocks with a positive elapsed time,
                    // so a block that finishes in 0 ms shows no time.
                    if (block.Status == EnrichmentBlockStatus.Completed && block.ElapsedMilliseconds > 0)
                    {
                        __builder.OpenElement(37, "span");
                        __builder.AddAttribute(38, "class", "tw-text-xs tw-text-bodytext");
                        __builder.AddContent(39, FormatDuration(block.ElapsedMilliseconds));
                        __builder.CloseElement();
                    }
                    // Error text appears only for Error blocks with a non-empty message; other
                    // statuses never show ErrorMessage, even if it is set.
                    if (block.Status == EnrichmentBlockStatus.Error && !string.IsNullOrEmpty(block.ErrorMessage))
                    {
                        __builder.OpenElement(40, "span");
                        __builder.AddAttribute(41, "class", "tw-text-xs tw-text-red-500");
                        __builder.AddContent(42, block.ErrorMessage);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();

                    // Status badge
                    __builder.OpenElement(43, "div");
                    __builder.AddAttribute(44, "class", "tw-flex-shrink-0");
                    // Only Running rows get a text badge; for other statuses this container is
                    // still emitted, but empty.
                    if (block.Status == EnrichmentBlockStatus.Running)
                    {
                        __builder.OpenElement(45, "span");
                        __builder.AddAttribute(46, "class", "tw-text-xs tw-font-medium tw-text-primary");
                        __builder.AddContent(47, L["Dataset.Enrichment.Running"].Value);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();

            // With ShowCancel false the button is omitted, so this view has no way to fire
            // OnCancel.
            if (ShowCancel)
            {
                __builder.OpenElement(48, "button");
                __builder.AddAttribute(49, "type", "button");
                // Using this as the receiver makes Blazor re-render this component after
                // HandleCancel completes.
                __builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                __builder.AddAttribute(51, "class", "tw-mt-6 tw-px-6 tw-py-2 tw-rounded-lg tw-border tw-border-red-500 tw-text-red-500 hover:tw-bg-red-500/10 tw-font-medium tw-transition-colors");
                __builder.AddContent(52, L["Action.Cancel"].Value);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        /// <summary>
        /// Picks the unit by magnitude. Under 1000 gives whole milliseconds, so 850 gives "850ms";
        /// under a minute gives seconds to one decimal, so 1500 gives "1.5s"; anything larger gives
        /// minutes to one decimal. F1 rounds and uses the current culture's decimal separator.
        /// </summary>
        private string FormatDuration(long milliseconds)
        {
            if (milliseconds < 1000)
            {
                return $"{milliseconds}ms";
            }

            // Dividing by 1000.0 forces floating-point division so fractional seconds survive;
            // integer division would turn 1500 into 1.
            var seconds = milliseconds / 1000.0;
            if (seconds < 60)
            {
                return $"{seconds:F1}s";
            }

            // Minutes are shown as a fraction, not as minutes plus seconds: 150000 ms is 150 s,
            // which displays as "2.5min".
            var minutes = seconds / 60.0;
            return $"{minutes:F1}min";
        }
    }
}
