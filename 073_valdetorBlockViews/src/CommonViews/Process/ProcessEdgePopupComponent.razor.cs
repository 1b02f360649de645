/*
 * Renders a Blazor popup for one process-map edge, with its source and target activities, action
 * buttons, duration statistics and quick filters. On initialization it resolves the engine edge
 * and its real source and target nodes from the map's final layout, and every later helper and
 * render reads those three cached properties. Button handlers either forward data through the
 * parent's EventCallbacks or build notebook blocks and publish them on the session bus. Which
 * buttons appear depends on duration mode and on whether the edge touches the "~Start" or "~End"
 * markers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Helpers;
using valdetor.Shared.Events;
using valdetor.Super.ProcessMap;
using valdetor.Super.Components.Button;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.SuperMath;
using Microsoft.Extensions.Logging;

namespace valdetor.BlockViews.CommonViews.Process
{
    public class ProcessEdgePopupComponent : ComponentBase
    {
        [Parameter]
        public ValdetorProcessMap ProcessMap { get; set; }

        [Parameter] public bool IsFilterHidden { get; set; }

        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        [Parameter]
        public EdgeSegment Edge { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, object>> OnAddRootCause { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnAddFilter { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnRemoveFilter { get; set; }

        [Parameter]
        public EventCallback<SuperCaseView> OnShowData { get; set; }

        [Parameter]
        public EventCallback OnTakeAction { get; set; }

        [Parameter]
        public EventCallback<EdgeSegment> OnEditEdge { get; set; }

        [Inject]
        public valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public ILogger<ProcessEdgePopupComponent> Log { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Set only in OnInitialized; stays null when the Edge segment carries no ProcessMapEdge,
        /// which hides the statistics section and makes every duration show "N/A".
        /// </summary>
        public valdetor.Engine.ProcessMap.ProcessMapEdge EdgeObject { get; private set; }
        public valdetor.Engine.ProcessMap.ProcessMapNode SourceNode { get; private set; }
        public valdetor.Engine.ProcessMap.ProcessMapNode TargetNode { get; private set; }

        /// <summary>
        /// Runs once per component instance, so the cached edge and nodes reflect the Edge value at
        /// first render; a later change of the Edge parameter does not re-resolve them.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Edge != null)
            {
                // Only an EdgeObject that is a ProcessMapEdge is taken up; any other type leaves
                // all three cached properties null, so names render empty and comparisons against
                // "~Start" or "~End" are false.
                if (Edge?.EdgeObject != null &&
                    Edge.EdgeObject is valdetor.Engine.ProcessMap.ProcessMapEdge edge)
                {
                    EdgeObject = Edge.EdgeObject as valdetor.Engine.ProcessMap.ProcessMapEdge;
                    // The real source and target come from the layout's final state, not from the
                    // segment itself, and they supply both the display names and the activity
                    // names that the filters and titles use.
                    SourceNode = ProcessMap?.MapLayoutWorker.FinalLayout.GetRealSourceNode(EdgeObject);
                    TargetNode = ProcessMap?.MapLayoutWorker.FinalLayout.GetRealTagetNode(EdgeObject);
                }
            }
        }

        /// <summary>
        /// Gives "N/A" when there is no resolved edge or no value; otherwise the shared helper
        /// turns the TimeSpan into text.
        /// </summary>
        private string FormatTimeSpanValue(TimeSpan? durationValue)
        {
            if (EdgeObject == null || durationValue == null)
            {
                return "N/A";
            }
            return TimeSpanFormatHelper.FormatTimeSpanValue(durationValue.Value);
        }

        /// <summary>
        /// Computes one aggregate (Average, Median, Max or Sum) of the edge's durations for
        /// display; it is called once per statistic on every render, so nothing is cached.
        /// </summary>
        private string GetAggregateTimeSpanAsString(EnumAggregateFunction aggregateFunction)
        {
            try
            {
                return FormatTimeSpanValue(EdgeObject?.CalculateAggregateTimeSpan(aggregateFunction));
            }
            catch (Exception exception)
            {
                // The log message is the component type name and the current method, followed by
                // the exception; the popup then shows "N/A" rather than letting the exception
                // break rendering.
                Log?.LogError(exception, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return "N/A";
            }
        }

        /// <summary>
        /// Passes a filter from the quick filter component straight to the parent's OnRemoveFilter
        /// callback unchanged.
        /// </summary>
        private async Task HandleRemoveFilter(FilterBlock filter)
        {
            await OnRemoveFilter.InvokeAsync(filter);
        }

        /// <summary>
        /// Passes a filter from the quick filter component straight to the parent's OnAddFilter
        /// callback unchanged.
        /// </summary>
        private async Task HandleAddFilter(FilterBlock filter)
        {
            await OnAddFilter.InvokeAsync(filter);
        }

        /// <summary>
        /// Opens a display-only ad hoc notebook whose block list holds just one histogram
        /// calculator; no filter blocks are added ahead of it.
        /// </summary>
        private void HandleShowHistogram()
        {
            List<BaseBlock> blocks = new List<BaseBlock>();
            
            // The histogram counts rows over the "~calc~CaseDuration" column.
            CalculatorBlock histogram = new CalculatorBlock()
            {
                Title = "Histogram",
                Calculator = new CalculatorHistogram()
                {
                    ColumnName = "~calc~CaseDuration",
                    Function = EnumAggregateFunction.Count
                }
            };
            blocks.Add(histogram);
            
            // If no session bus was injected, the conditional call makes the click do nothing.
            SessionBus?.Publish(new OpenAdhocNotebookEvent()
            {
                Blocks = blocks,
                TargetNotebook = Notebook,
                NotebookTitle = "Histogram",
                DisplayOnly = true
            });
        }

        /// <summary>
        /// Builds an ad hoc notebook that filters cases down to this edge and ends with a
        /// decision-tree calculator, then publishes it. The defaults describe a plain transition;
        /// the start and end branches below replace the title and outcome, and when an edge runs
        /// from "~Start" to "~End" both filters are added and the end wording wins because it is
        /// assigned last. The button that calls this renders only when ShowAddRCA is true.
        /// </summary>
        private void HandleAddRootCause()
        {
            List<BaseBlock> blocks = new List<BaseBlock>();
            bool startTransition = false;
            bool endTransition = false;
            // Example: source "A" and target "B" give the title "Root Cause Analysis for cases
            // with 'B' after 'A'" and the outcome "B after A"; a null node yields empty text in
            // these strings.
            string definedName =
                $"Root Cause Analysis for cases with '{TargetNode?.Name}' after '{SourceNode?.Name}'";
            string outcome = TargetNode?.Name + " after " + SourceNode?.Name;

            bool durationMode = IsDurationMode();

            if (SourceNode?.Name == "~Start")
            {
                startTransition = true;
            }

            if (TargetNode?.Name == "~End")
            {
                endTransition = true;
            }

            // Example: source "~Start" and target "A" add a "Case Starts" filter on the event
            // table's activity column with values ["A"], and the outcome becomes "start activity
            // A".
            if (startTransition)
            {
                var startList = new List<string>() { TargetNode?.Name };
                FilterBlock filterStart = new FilterBlock()
                {
                    Title = "Case Starts",
                    Filter = new FilterStartsWith()
                    {
                        ColumnName = ProcessMap?.InputCaseView?.Log.EventTable.ActivityColumn.ColumnName,
                        ColumnValues = startList.ToArray()
                    }
                };
                
                blocks.Add(filterStart);
                
                definedName = "Root Cause Analysis for cases with start activity '" + TargetNode?.Name + "'";
                outcome = "start activity " + TargetNode?.Name;
            }

            // Example: source "Z" and target "~End" add a "Case Ends" filter with values ["Z"],
            // and the outcome becomes "end activity Z".
            if (endTransition)
            {
                var endList = new List<string>() { SourceNode?.Name };
                FilterBlock filterEnd = new FilterBlock()
                {
                    Title = "Case Ends",
                    Filter = new FilterEndsWith()
                    {
                        ColumnName = ProcessMap?.InputCaseView?.Log.EventTable.ActivityColumn.ColumnName,
                        ColumnValues = endList.ToArray()
                    }
                };
                
                blocks.Add(filterEnd);
                
                definedName = "Root Cause Analysis for cases with end activity '" + SourceNode?.Name + "'";
                outcome = "end activity " + SourceNode?.Name;
            }

            // The directly-follows filter is added only for an edge between two real activities,
            // and not in duration mode; in that case the list holds just the calculator.
            if (startTransition == false && endTransition == false && durationMode == false)
            {
                // Keeps only cases in which the source activity is directly followed by the target
                // activity, matched on the event table's activity column.
                FilterBlock follows = new FilterBlock()
                {
                    Title = "Event Order",
                    Filter = new FilterFollows()
                    {
                        ActivityFirst = SourceNode?.Name,
                        ActivityFollows = TargetNode?.Name,
                        FollowMethod = FollowMethodEnum.DirectlyFollows,
                        AttributeName = ProcessMap?.InputCaseView?.Log.EventTable.ActivityColumn.ColumnName,
                    }
                };
                
                blocks.Add(follows);
                
            }

            // Always added last, so it sits after whatever filter blocks were chosen; its outcome
            // name is the text built above.
            CalculatorBlock rca = new CalculatorBlock()
            {
                Title = "Root Cause Analysis",
                Calculator = new CalculatorDecisionTree()
                {
                    NumberOfFilters = 1,
                    OutcomeName = outcome,
                    AutoInput = true
                }
            };
            blocks.Add(rca);            
      
            
            // Unlike the histogram notebook, this one leaves DisplayOnly unset, and it is titled
            // with the name built above.
            SessionBus?.Publish(new OpenAdhocNotebookEvent()
            {
                Blocks = blocks,
                TargetNotebook = Notebook,
                NotebookTitle = definedName
            });
        }

        /// <summary>
        /// A missing process map counts as not duration mode, so the histogram stays hidden and the
        /// root cause button can still show.
        /// </summary>
        private bool IsDurationMode()
        {
            if (ProcessMap == null)
            {
                return false;
            }

            return ProcessMap.IsDurationMode();
        }

        /// <summary>
        /// only applies to duration mode, hidden on start node and end node.
        /// </summary>
        private bool ShowHistogram()
        {
            // Both checks compare activity names with the literal markers "~Start" and "~End", so
            // a null node never matches.
            bool start = SourceNode?.Name == "~Start";
            bool end = TargetNode?.Name == "~End";
            bool durationMode = IsDurationMode();

            if (durationMode == false)
            {
                return false;
            }

            // Since duration mode is already known to be true here, this returns false whenever
            // the edge leaves "~Start" or enters "~End". Example: duration mode with "~Start" to
            // "A" gives false, and with "A" to "B" gives true.
            if ((durationMode && start) || end)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// hide on duration mode, also hide on start node and end node.
        /// </summary>
        private bool ShowAddRCA()
        {
            bool start = SourceNode?.Name == "~Start";
            bool end = TargetNode?.Name == "~End";
            // Duration mode is checked first, so in that mode the result is false whatever the
            // endpoints; outside it, only an edge between two real activities gives true.
            if (IsDurationMode())
            {
                return false;
            }

            if (start || end)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the edge's case view to the parent, or null when no edge was resolved.
        /// </summary>
        private async Task HandleShowData()
        {
            await OnShowData.InvokeAsync(EdgeObject?.CaseView);
        }

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor uses to match frames between renders, so
        /// each one must stay unique and unchanged even inside the conditional blocks; renumbering
        /// them dynamically would upset diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-bg-background tw-rounded-lg tw-font-Poppins tw-w-96 tw-shadow tw-divide-y tw-border tw-border-containerwrapper");
            builder.AddMarkupContent(2, "<div class=\"tw-p-1 tw-text-xs tw-flex tw-items-center tw-justify-center tw-font-semibold tw-text-white tw-bg-secondary tw-rounded-t-lg tw-overflow-hidden\">Edge</div>\r\n    ");

            // header with source and target activity
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-1");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-w-full tw-font-semibold tw-text-headertext tw-text-sm tw-flex tw-flex-col tw-items-center tw-space-y-1");
            builder.OpenElement(7, "div");
            // Display names appear in the header, while the activity names used by filters and
            // titles come from Name.
            builder.AddContent(8, SourceNode?.DisplayName);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n            ");
            builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path fill-rule=\"evenodd\" d=\"M10 3a.75.75 0 01.75.75v10.638l3.96-4.158a.75.75 0 111.08 1.04l-5.25 5.5a.75.75 0 01-1.08 0l-5.25-5.5a.75.75 0 111.08-1.04l3.96 4.158V3.75A.75.75 0 0110 3z\" clip-rule=\"evenodd\"></path></svg>\r\n\r\n            ");
            builder.OpenElement(11, "div");
            builder.AddContent(12, TargetNode?.DisplayName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n        ");
            builder.OpenElement(14, "svg");
            builder.AddAttribute(15, "class", "tw-w-3 tw-h-3 hover:tw-text-headertext-hover tw-cursor-pointer");
            builder.AddAttribute(16, "fill", "currentColor");
            builder.AddAttribute(17, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(18, "viewBox", "0 0 24 24");
            // The edit icon hands the parent the original EdgeSegment parameter, not the resolved
            // engine edge.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnEditEdge.InvokeAsync(Edge)));
            builder.AddMarkupContent(20, "<title>Edit Edge Info</title>\r\n            <path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n    ");

            // action buttons
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex tw-w-full tw-flex-col tw-px-2 tw-py-1 tw-space-y-1");
            // The root cause and histogram buttons are shown or hidden per render by their
            // predicates, which are never both true: duration mode turns one off and the other on,
            // and "~Start" or "~End" endpoints turn both off.
            if (ShowAddRCA())
            {
                builder.OpenComponent<SuperButton>(24);
                builder.AddComponentParameter(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAddRootCause));
                builder.AddComponentParameter(26, "FullWidth", true);
                builder.AddComponentParameter(27, "ButtonSize", ButtonSize.Small);
                builder.AddComponentParameter(28, "ButtonClassColor", "green-500");
                builder.AddAttribute(29, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(30, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M2 14h-2v-5h2v5zm3 0h-2v-9h2v9zm3 0h-2v-7h2v7zm3 0h-2v-3h2v3zm13 3.586l-2.831-2.832c.522-.79.831-1.735.831-2.754 0-2.761-2.238-5-5-5s-5 2.239-5 5 2.238 5 5 5c1.019 0 1.964-.309 2.755-.832l2.831 2.832 1.414-1.414zm-10-5.586c0-1.654 1.346-3 3-3s3 1.346 3 3-1.346 3-3 3-3-1.346-3-3z\"></path></svg>\r\n                    <span>Identify Root Causes</span></div>");
                }));
                builder.CloseComponent();
            }
            if (ShowHistogram())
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
            // Show Data is rendered unconditionally, even when no engine edge was resolved.
            builder.OpenComponent<SuperButton>(38);
            builder.AddComponentParameter(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowData));
            builder.AddComponentParameter(40, "FullWidth", true);
            builder.AddComponentParameter(41, "ButtonSize", ButtonSize.Small);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(43, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.74 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z\"></path></svg>\r\n                <span>Show Data </span></div>");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // edge statistics
            if (EdgeObject != null)
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-px-3 tw-py-1 tw-w-full tw-space-y-1.5 tw-text-xs tw-text-headertext tw-font-medium");

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "tw-flex tw-items-center tw-justify-between");
                builder.AddMarkupContent(48, "<div>Edge Count</div>\r\n                ");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tw-text-right");
                // Edge count and case count are shown side by side; this section appears only for
                // a resolved edge.
                builder.AddContent(51, EdgeObject?.EdgeCount);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n            ");

                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "tw-flex tw-items-center tw-justify-between");
                builder.AddMarkupContent(55, "<div>Case Count</div>\r\n                ");
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "tw-text-right");
                builder.AddContent(58, EdgeObject?.CaseCount);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(59, "\r\n            ");

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "tw-flex tw-items-center tw-justify-between");
                builder.AddMarkupContent(62, "<div>Average Duration</div>\r\n                ");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "tw-text-right");
                // Each of the four duration rows calls the aggregate helper separately, so a
                // failure in one calculation shows "N/A" only in that row.
                builder.AddContent(65, GetAggregateTimeSpanAsString(EnumAggregateFunction.Average));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n            ");

                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "tw-flex tw-items-center tw-justify-between");
                builder.AddMarkupContent(69, "<div>Median Duration</div>\r\n                ");
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "tw-text-right");
                builder.AddContent(72, GetAggregateTimeSpanAsString(EnumAggregateFunction.Median));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(73, "\r\n            ");

                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "tw-flex tw-items-center tw-justify-between");
                builder.AddMarkupContent(76, "<div>Max Duration</div>\r\n                ");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "tw-text-right");
                builder.AddContent(79, GetAggregateTimeSpanAsString(EnumAggregateFunction.Max));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(80, "\r\n            ");

                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "tw-flex tw-items-center tw-justify-between");
                builder.AddMarkupContent(83, "<div>Total Duration</div>\r\n                ");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "tw-text-right");
                builder.AddContent(86, GetAggregateTimeSpanAsString(EnumAggregateFunction.Sum));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // quick filters
            if (Notebook != null && !IsFilterHidden)
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "tw-px-3 tw-py-2");
                builder.OpenComponent<Filters.ProcessMapQuickFilter>(89);
                // The quick filter works on this edge's case view, and the filters it produces
                // reach the parent through the two handlers above.
                builder.AddComponentParameter(90, "CaseView", EdgeObject?.CaseView);
                builder.AddComponentParameter(91, "OnAddFilter", EventCallback.Factory.Create<FilterBlock>(this, HandleAddFilter));
                builder.AddComponentParameter(92, "OnRemoveFilter", EventCallback.Factory.Create<FilterBlock>(this, HandleRemoveFilter));
                builder.AddComponentParameter(93, "Notebook", Notebook);
                builder.AddAttribute(94, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Filters.QuickFilterItemComponent>(95);
                    content.AddComponentParameter(96, "DisplayName", "With This");
                    content.AddComponentParameter(97, "ComponentType", typeof(Filters.QuickFilterDetailsComponent));
                    content.AddComponentParameter(98, "ActivityFilter", Filters.ValidActivityFilters.WithThis);
                    // Both quick filter items get the same source and target activity names; they
                    // differ only in their display text and in the WithThis or WithoutThis
                    // activity filter value.
                    content.AddComponentParameter(99, "ComponentParameters", new Dictionary<string, object>()
                    {
                        { "ActivityName1", SourceNode?.Name },
                        { "ActivityName2", TargetNode?.Name },
                        { "Display", "With This" }
                    });
                    content.CloseComponent();
                    content.AddMarkupContent(100, "\r\n                ");
                    content.OpenComponent<Filters.QuickFilterItemComponent>(101);
                    content.AddComponentParameter(102, "DisplayName", "Without This");
                    content.AddComponentParameter(103, "ComponentType", typeof(Filters.QuickFilterDetailsComponent));
                    content.AddComponentParameter(104, "ActivityFilter", Filters.ValidActivityFilters.WithoutThis);
                    content.AddComponentParameter(105, "ComponentParameters", new Dictionary<string, object>()
                    {
                        { "ActivityName1", SourceNode?.Name },
                        { "ActivityName2", TargetNode?.Name },
                        { "Display", "Without This" }
                    });
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            // Closes the outer container opened at the top, so every section above sits inside one
            // card.
            builder.CloseElement();
        }
    }
}
