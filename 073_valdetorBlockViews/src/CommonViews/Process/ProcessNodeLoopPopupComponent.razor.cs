/*
 * Renders a popup card for a process-map node whose activity directly follows itself (a
 * self-loop), and offers actions on that loop. OnInitialized computes loop statistics once into
 * ActivityData, and BuildRenderTree then reads that dictionary to draw label/value rows under the
 * header and buttons. Edit and Show Data forward the node to the parent through event callbacks.
 * Identify Root Causes and Show Histogram build notebook blocks and publish them as an
 * OpenAdhocNotebookEvent on the injected session bus. The statistics are not recomputed when
 * parameters change later, because only OnInitialized fills them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Super.Components.Button;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Engine.SuperMath;

namespace valdetor.BlockViews.CommonViews.Process
{
    public class ProcessNodeLoopPopupComponent : ComponentBase
    {
        /// <summary>
        /// The node whose self-loop is shown; when null, no statistic rows are added and the header
        /// text renders empty.
        /// </summary>
        [Parameter]
        public valdetor.Engine.ProcessMap.ProcessMapNode? Node { get; set; } = default!;

        /// <summary>
        /// Supplies the duration-mode switch that gates the histogram button and the activity
        /// column name used by the root-cause filter.
        /// </summary>
        [Parameter]
        public ValdetorProcessMap? ProcessMap { get; set; } = default!;

        /// <summary>
        /// Passed as TargetNotebook in both published ad hoc notebook events.
        /// </summary>
        [Parameter]
        public ValdetorNotebook? Notebook { get; set; } = null;

        [Parameter]
        public EventCallback<FilterBlock> OnAddFilter { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

        /// <summary>
        /// Receives Node.Name, not the DisplayName that the header shows.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnEditActivity { get; set; }

        /// <summary>
        /// Receives Node.SelfLoopCaseView, which is null when Node is null.
        /// </summary>
        [Parameter]
        public EventCallback<SuperCaseView?> OnShowData { get; set; }

        [Parameter]
        public EventCallback OnTakeAction { get; set; }

        [Parameter]
        public List<FilterBlock>? ExistingFilters { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; } = false;

        /// <summary>
        /// Maps a row label to its preformatted text; filled by OnInitialized and enumerated by
        /// BuildRenderTree to draw the statistics rows.
        /// </summary>
        public Dictionary<string, string>? ActivityData { get; set; } = default!;

        /// <summary>
        /// Every publish goes through a null-conditional call, so without an injected bus the
        /// notebook buttons do nothing.
        /// </summary>
        [Inject]
        public ISessionBus? SessionBus { get; set; } = default!;

        protected override void OnInitialized()
        {
            ActivityData = new Dictionary<string, string>();

            if (Node != null)
            {
                // The case count row is added for any non-null node, even at zero, e.g. a count of
                // 0 gives the single row "Case Count: 0".
                ActivityData.Add("Case Count", $"{Node?.SelfLoopFollowCaseCount}");

                // Duration rows are only added when at least one case loops, so a zero-count node
                // shows only the count row.
                if (Node.SelfLoopFollowCaseCount > 0)
                {
                    // Each aggregate is a separate call on the node; a null TimeSpan result
                    // becomes "N/A" through FormatTimeSpanValue.
                    ActivityData.Add("Average Duration", FormatTimeSpanValue(Node?.CalculateSelfLoopAggregateTimeSpan(EnumAggregateFunction.avg)));
                    ActivityData.Add("Sum Duration", FormatTimeSpanValue(Node?.CalculateSelfLoopAggregateTimeSpan(EnumAggregateFunction.sum)));
                    ActivityData.Add("Median Duration", FormatTimeSpanValue(Node?.CalculateSelfLoopAggregateTimeSpan(EnumAggregateFunction.median)));
                    ActivityData.Add("Max Duration", FormatTimeSpanValue(Node?.CalculateSelfLoopAggregateTimeSpan(EnumAggregateFunction.max)));
                }
            }
        }

        /// <summary>
        /// Returns "N/A" when the node is missing or the duration has no value; otherwise the
        /// shared helper produces the text.
        /// </summary>
        private string FormatTimeSpanValue(TimeSpan? durationValue)
        {
            if (Node == null || !durationValue.HasValue)
            {
                return "N/A";
            }

            return TimeSpanFormatHelper.FormatTimeSpanValue(durationValue.Value);
        }

        async Task HandleRemoveFilter(FilterBlock filter)
        {
            await OnRemoveFilter.InvokeAsync(filter);
        }

        async Task HandleAddFilter(FilterBlock filter)
        {
            await OnAddFilter.InvokeAsync(filter);
        }

        /// <summary>
        /// Hands the node's self-loop case view to the parent, which decides how to display it.
        /// </summary>
        private async Task HandleShowData()
        {
            await OnShowData.InvokeAsync(Node?.SelfLoopCaseView);
        }

        /// <summary>
        /// Builds a one-block list holding a histogram calculator that counts over the
        /// case-duration column, and requests a display-only notebook titled "Histogram".
        /// </summary>
        private void HandleShowHistogram()
        {
            var list = new List<BaseBlock>();
            var calcBlock = new CalculatorBlock
            {
                Title = "Histogram",
                Calculator = new CalculatorHistogram
                {
                    ColumnName = "~calc~CaseDuration",
                    Function = EnumAggregateFunction.count
                }
            };

            list.Add(calcBlock);

            SessionBus?.Publish(new OpenAdhocNotebookEvent()
            {
                Blocks = list,
                TargetNotebook = Notebook,
                NotebookTitle = "Histogram",
                DisplayOnly = true
            });
        }

        /// <summary>
        /// Returns false without a process map, which hides the histogram button.
        /// </summary>
        private bool IsDurationMode()
        {
            if (ProcessMap == null)
                return false;

            return ProcessMap.IsDurationMode();
        }

        /// <summary>
        /// Builds a two-block notebook: a follows filter first, then a decision-tree calculator
        /// whose NumberOfFilters of 1 matches the single filter block placed before it.
        /// </summary>
        private void HandleAddRootCause()
        {
            List<BaseBlock> list = new List<BaseBlock>();
            // With a null node both strings keep an empty name, e.g. "Root Cause Analysis for
            // cases with repeated activity ''".
            var notebookTitle = $"Root Cause Analysis for cases with repeated activity '{Node?.Name ?? ""}'";
            var outcomeName = $"repeated activity '{Node?.Name ?? ""}'";

            FilterBlock filterBlock = new FilterBlock();
            filterBlock.Title = "Event Order";
            // Both ActivityFirst and ActivityFollows are the node's name with DirectlyFollows, so
            // the filter targets the activity occurring immediately after itself; AttributeName
            // falls back to null when the process map or its input case view is missing.
            filterBlock.Filter = new FilterFollows()
            {
                ActivityFirst = Node?.Name ?? null,
                ActivityFollows = Node?.Name ?? null,
                FollowMethod = FollowMethodEnum.DirectlyFollows,
                AttributeName = ProcessMap?.InputCaseView?.Log.EventTable.ActivityColumn.ColumnName ?? null,
            };

            list.Add(filterBlock);

            CalculatorBlock calculatorBlock = new CalculatorBlock();

            calculatorBlock.Title = "Root Cause Analysis";
            calculatorBlock.Calculator = new CalculatorDecisionTree()
            {
                NumberOfFilters = 1,
                OutcomeName = outcomeName,
                AutoInput = true
            };
            list.Add(calculatorBlock);

            // Unlike the histogram event, DisplayOnly is not set here.
            SessionBus?.Publish(new OpenAdhocNotebookEvent()
            {
                Blocks = list,
                TargetNotebook = Notebook,
                NotebookTitle = notebookTitle
            });
        }

        /// <summary>
        /// Sequence numbers are fixed literals, so rendering the histogram button conditionally
        /// does not shift the numbers of the siblings that follow it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer card wraps the title banner, the header, the button column and the
            // statistics rows, and is closed at the end of the method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-bg-background tw-rounded-lg tw-font-Poppins tw-w-96 tw-shadow tw-divide-y tw-border tw-border-containerwrapper ");
            builder.AddMarkupContent(2, "<div class=\"tw-p-1 tw-text-xs tw-flex tw-items-center tw-justify-center tw-font-semibold tw-text-white tw-bg-secondary tw-rounded-t-lg tw-overflow-hidden\">Loop</div>\r\n    ");

            // Header: activity name, arrow back to itself, and edit icon
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-1");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-w-full tw-font-semibold tw-text-headertext tw-text-sm tw-flex tw-flex-col tw-items-center tw-space-y-1");
            builder.OpenElement(7, "div");
            // The display name appears twice with a down arrow between the two copies, drawing the
            // activity leading back to itself.
            builder.AddContent(8, Node?.DisplayName);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n            ");
            builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path fill-rule=\"evenodd\" d=\"M10 3a.75.75 0 01.75.75v10.638l3.96-4.158a.75.75 0 111.08 1.04l-5.25 5.5a.75.75 0 01-1.08 0l-5.25-5.5a.75.75 0 111.08-1.04l3.96 4.158V3.75A.75.75 0 0110 3z\" clip-rule=\"evenodd\"></path></svg>\r\n\r\n            ");
            builder.OpenElement(11, "div");
            builder.AddContent(12, Node?.DisplayName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n        ");

            builder.OpenElement(14, "svg");
            builder.AddAttribute(15, "class", "tw-w-3 tw-h-3 hover:tw-text-headertext-hover tw-cursor-pointer");
            builder.AddAttribute(16, "fill", "currentColor");
            builder.AddAttribute(17, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(18, "viewBox", "0 0 24 24");
            // Clicking the edit icon sends Node.Name to the parent; with a null node it sends
            // null.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnEditActivity.InvokeAsync(Node?.Name)));
            builder.AddMarkupContent(20, "<title>Edit Edge Info</title>\r\n            <path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path>");
            builder.CloseElement();
            // Closes the header row opened at sequence 3.
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n    ");

            // Action buttons
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex tw-w-full tw-flex-col tw-px-2 tw-py-1 tw-space-y-1");

            builder.OpenComponent<SuperButton>(24);
            // The root-cause button renders in every mode and is not gated by ReadOnly.
            builder.AddComponentParameter(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAddRootCause));
            builder.AddComponentParameter(26, "FullWidth", true);
            builder.AddComponentParameter(27, "ButtonSize", ButtonSize.Small);
            builder.AddComponentParameter(28, "ButtonClassColor", "green-500");
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(30, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M2 14h-2v-5h2v5zm3 0h-2v-9h2v9zm3 0h-2v-7h2v7zm3 0h-2v-3h2v3zm13 3.586l-2.831-2.832c.522-.79.831-1.735.831-2.754 0-2.761-2.238-5-5-5s-5 2.239-5 5 2.238 5 5 5c1.019 0 1.964-.309 2.755-.832l2.831 2.832 1.414-1.414zm-10-5.586c0-1.654 1.346-3 3-3s3 1.346 3 3-1.346 3-3 3-3-1.346-3-3z\"></path></svg>\r\n                <span>Identify Root Causes</span></div>");
            }));
            builder.CloseComponent();

            // The histogram is only offered when the map is in duration mode, because it counts
            // over a duration column.
            if (IsDurationMode())
            {
                builder.OpenComponent<SuperButton>(31);
                builder.AddComponentParameter(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowHistogram));
                builder.AddComponentParameter(33, "FullWidth", true);
                builder.AddComponentParameter(34, "ButtonSize", ButtonSize.Small);
                builder.AddComponentParameter(35, "ButtonClassColor", "secondary/75");
                builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(37, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M7 19h-6v-11h6v11zm8-18h-6v18h6v-18zm8 11h-6v7h6v-7zm1 9h-24v2h24v-2z\"></path></svg>\r\n                    <span>Show Histogram </span></div>");
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<SuperButton>(38);
            // Show Data forwards the self-loop case view through HandleShowData.
            builder.AddComponentParameter(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowData));
            builder.AddComponentParameter(40, "FullWidth", true);
            builder.AddComponentParameter(41, "ButtonSize", ButtonSize.Small);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(43, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.74 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z\"></path></svg>\r\n                <span>Show Data </span></div>");
            }));
            builder.CloseComponent();
            // Closes the button column opened at sequence 22.
            builder.CloseElement();

            // Statistics rows
            if (ActivityData != null)
            {
                // One row is emitted per dictionary entry, with the label on the left and the
                // right-aligned value; the loop reuses sequence numbers 46 to 53 for every row, so
                // rows are diffed by position.
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-px-3 tw-py-1 tw-w-full tw-space-y-1.5 tw-text-xs tw-text-headertext tw-font-medium");
                foreach (var item in ActivityData)
                {
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "tw-flex tw-items-center tw-justify-between");
                    builder.OpenElement(48, "div");
                    builder.AddContent(49, item.Key);
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\r\n                    ");
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "tw-text-right");
                    builder.AddContent(53, item.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Closes the outer card opened at sequence 0.
            builder.CloseElement();
        }
    }
}
