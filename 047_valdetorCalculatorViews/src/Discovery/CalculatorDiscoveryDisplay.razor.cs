/*
 * Shows the result of a process-discovery calculator block as one of several diagram kinds, or as
 * a status message when there is nothing to draw. SetData reads the block and stores what it needs
 * in component properties: the calculator, its output, error text, info and warning text, and
 * activity colors. BuildRenderTree reads only those properties, and GetVisualizationType chooses
 * which diagram component it emits. SetData runs after the first render and again each time the
 * block raises its executed event, while session-bus block updates only force a re-render through
 * RefreshView. The subscriptions and the event handler added in OnInitialized are removed in
 * Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Discovery;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Shared.Events;
using Microsoft.JSInterop;
using valdetor.BlockViews.Visualization.Bpmn;
using valdetor.BlockViews.Visualization.ProcessTree;
using valdetor.BlockViews.Visualization.PetriNet;
using valdetor.BlockViews.Visualization.HeuristicsNet;
using valdetor.Studio.Bpmn;
using valdetor.Super.Components.Status;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Helpers;

namespace valdetor.CalculatorViews.Discovery
{
    public partial class CalculatorDiscoveryDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The zoom handlers use this to send zoom commands to the bpmn-io viewer, addressed by
        /// that viewer's container id.
        /// </summary>
        [Inject]
        public required BPMNIOJsInterop BPMNIOInterop { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, and only when the XML viewer branch is
        /// rendered. The zoom methods check it for null before calling into JavaScript.
        /// </summary>
        public BpmnIoViewer BpmnViewer { get; set; } = null;

        /// <summary>
        /// Holds the session-bus subscription ids created in OnInitialized, and Dispose
        /// unsubscribes each one. It is null until OnInitialized runs, which is why Dispose uses a
        /// null-conditional call.
        /// </summary>
        public List<Guid> Subscriptions { get; private set; }

        /// <summary>
        /// Stays null until SetData finds a CalculatorProcessDiscovery on the block. While it is
        /// null, BuildRenderTree renders at most the block description.
        /// </summary>
        public CalculatorProcessDiscovery Calculator { get; private set; } = null;

        /// <summary>
        /// Holds the block output cast to DiscoveryOutput. It is null when the block has no output
        /// or the output is of another type, and SetData treats null as not executed.
        /// </summary>
        public DiscoveryOutput Output { get; private set; } = null;

        /// <summary>
        /// True only between the two renders in RefreshView. For that one render, BuildRenderTree
        /// shows a spinner in place of all content.
        /// </summary>
        public bool RefreshingView { get; private set; } = false;

        /// <summary>
        /// Set on the first render. It gates the zoom calls and the extra re-render pass in
        /// SetData, so JavaScript calls wait until the component has rendered once.
        /// </summary>
        public bool Loaded { get; private set; } = false;

        /// <summary>
        /// Set to true for a single render during SetData's second render pass. Only the BPMN XML
        /// branch reacts to it, by laying a loading overlay over the viewer.
        /// </summary>
        public bool Loading { get; private set; } = false;

        /// <summary>
        /// A non-empty value outranks the not-executed message and every diagram in
        /// BuildRenderTree. Only the RefreshingView spinner outranks it.
        /// </summary>
        public string ErrorMessage { get; private set; } = null;

        public bool HasExecuted { get; private set; } = false;

        /// <summary>
        /// Holds at most the first two info messages, joined with " | ".
        /// </summary>
        public string AlgorithmInfo { get; private set; } = null;

        /// <summary>
        /// Holds all warning messages joined with spaces. It is shown only in the "No visualization
        /// data was generated" fallback.
        /// </summary>
        public string WarningInfo { get; private set; } = null;

        /// <summary>
        /// Maps activity names to colors and is passed to every diagram component except the XML
        /// viewer. It is empty when there is no output or no activities were found.
        /// </summary>
        public Dictionary<string, Color> ActivityColors { get; private set; } = new Dictionary<string, Color>();

        /// <summary>
        /// The bus handler reacts to every UpdateBlockEvent without filtering by block, and it only
        /// re-renders. Reloading data from the block happens through the ExecutedEvent hook below.
        /// </summary>
        protected override void OnInitialized()
        {
            Subscriptions = [
                SessionBus.Subscribe<UpdateBlockEvent>(async eventArgs =>
                {
                    await RefreshView();
                })
            ];

            try
            {
                if (ExistingBlock != null)
                {
                    // Dispose detaches this handler again, so later executions of the block do not
                    // call a disposed component.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns void to match the event's delegate shape. SetData catches its own exceptions,
        /// because an exception escaping an async void method cannot be awaited by the block that
        /// raised the event.
        /// </summary>
        private async void OnBlockExecuted(BaseBlock block)
        {
            await SetData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Loaded is set before SetData runs, so SetData's extra render pass is already
                // enabled on this first load.
                Loaded = true;
                await SetData();
            }
        }

        /// <summary>
        /// Clears the messages, checks the block and the calculator, records the output, builds
        /// activity colors, and turns an Error result into ErrorMessage. It then collects info and
        /// warning text and re-renders. For example, an Error result with a blank full message
        /// produces "Discovery execution failed".
        /// </summary>
        public async Task SetData()
        {
            try
            {
                // Clears text from an earlier run so it does not carry over into this one.
                ErrorMessage = null;
                AlgorithmInfo = null;
                WarningInfo = null;

                // The pattern test fails both for a null block and for a block that is not a
                // CalculatorBlock.
                if (ExistingBlock is not CalculatorBlock calculatorBlock)
                {
                    ErrorMessage = "Block configuration error";
                    return;
                }

                // The `as` casts yield null for other types instead of throwing. A null Output is
                // what marks the block as not executed.
                Calculator = calculatorBlock.Calculator as CalculatorProcessDiscovery;
                Output = calculatorBlock.OutputData as DiscoveryOutput;

                if (Calculator == null)
                {
                    ErrorMessage = "Calculator not configured";
                    return;
                }

                HasExecuted = Output != null;

                // Generate activity colors from the model if executed
                ActivityColors = HasExecuted && Output != null
                    ? GenerateActivityColors(Output)
                    : new Dictionary<string, Color>();

                if (HasExecuted)
                {
                    // An Error result returns here, before info and warnings are collected and
                    // before any refresh.
                    if (Output?.Result != null && Output.Result.ResultType == valdetor.Engine.FilterAndCalculator.BlockResultTypeEnum.Error)
                    {
                        ErrorMessage = Output.Result.GetFullMessage();
                        if (string.IsNullOrWhiteSpace(ErrorMessage))
                        {
                            ErrorMessage = "Discovery execution failed";
                        }
                        return;
                    }
                }

                // Extract info messages
                if (Output?.InfoMessages != null && Output.InfoMessages.Any())
                {
                    // For example, the messages ["a", "b", "c"] become "a | b".
                    AlgorithmInfo = string.Join(" | ", Output.InfoMessages.Take(2));
                }

                if (Output?.WarningMessages != null && Output.WarningMessages.Any())
                {
                    WarningInfo = string.Join(" ", Output.WarningMessages);
                }

                // Refresh view to show the data
                if (HasExecuted)
                {
                    // RefreshView first removes the diagram subtree and then rebuilds it, so the
                    // diagram components are created anew with the new output.
                    await RefreshView();

                    // Force a re-render if loaded
                    if (Loaded)
                    {
                        // Makes a second pair of renders, the first with the Loading overlay over
                        // the XML viewer and the second without it.
                        Loading = true;
                        // The one-millisecond delays yield control, giving each queued render a
                        // chance to run while its flag still holds the intended value.
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                        Loading = false;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the message in the panel and also reports the exception through
                // RaiseException.
                ErrorMessage = $"Error loading data: {ex.Message}";
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Renders once with RefreshingView true, which replaces all content with a spinner, and
        /// then once with it false. Both the bus subscription and SetData call it.
        /// </summary>
        private async Task RefreshView()
        {
            RefreshingView = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            RefreshingView = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private string GetHeight()
        {
            // On a dashboard the panel fills its container. Otherwise a horizontal diagram gets a
            // fixed h-96 and anything else gets the full screen height. A null Calculator counts
            // as not horizontal.
            if (IsDisplayingOnDashboard)
                return "tw-h-full";

            if (Calculator?.IsDiagramHorizontal ?? false)
                return "tw-h-96 tw-pt-2";

            return "tw-h-screen tw-pt-2";
        }

        /// <summary>
        /// The explicit OutputFormat wins only when its matching data is present. If that data is
        /// missing, the break falls through to the algorithm switch. For example, format ProcessTree with
        /// a null ProcessTree, algorithm InductiveMiner and non-empty BpmnXml still gives
        /// BpmnViewer.
        /// </summary>
        private VisualizationType GetVisualizationType()
        {
            // With no output, no diagram is chosen, whatever the format or algorithm.
            if (Output == null)
                return VisualizationType.None;

            // Explicit output format takes priority
            switch (Output.OutputFormat)
            {
                case DiscoveryOutputFormat.BPMN:
                    if (!string.IsNullOrEmpty(Output.BpmnXml))
                        return VisualizationType.BpmnViewer;
                    break;

                case DiscoveryOutputFormat.ProcessTree:
                    if (Output.ProcessTree != null)
                        return VisualizationType.ProcessTree;
                    break;

                case DiscoveryOutputFormat.PetriNet:
                    if (Output.AlphaResult != null)
                        return VisualizationType.PetriNet;
                    break;

                case DiscoveryOutputFormat.HeuristicsNet:
                    if (Output.HeuristicsNet != null)
                        return VisualizationType.HeuristicsNet;
                    break;
            }

            // Fall back to algorithm-based visualization if format not specified
            switch (Output.Algorithm)
            {
                // InductiveMiner looks only at BpmnXml, even when a ProcessTree is present.
                case Engine.FilterAndCalculator.Calculator.BPMN.DiscoveryAlgorithmEnum.InductiveMiner:
                    if (string.IsNullOrEmpty(Output.BpmnXml))
                        return VisualizationType.None;

                    return VisualizationType.BpmnViewer;

                // InductiveMinerV2 prefers the tree and uses the XML only when there is no tree.
                case Engine.FilterAndCalculator.Calculator.BPMN.DiscoveryAlgorithmEnum.InductiveMinerV2:
                    if (Output.ProcessTree != null)
                        return VisualizationType.ProcessTree;

                    if (!string.IsNullOrEmpty(Output.BpmnXml))
                        return VisualizationType.BpmnViewer;

                    return VisualizationType.None;

                case Engine.FilterAndCalculator.Calculator.BPMN.DiscoveryAlgorithmEnum.AlphaMiner:
                    if (Output.AlphaResult == null)
                        return VisualizationType.None;

                    return VisualizationType.PetriNet;

                case Engine.FilterAndCalculator.Calculator.BPMN.DiscoveryAlgorithmEnum.HeuristicsMiner:
                    if (Output.HeuristicsNet == null)
                        return VisualizationType.None;

                    return VisualizationType.HeuristicsNet;

                // Any other algorithm yields None, which BuildRenderTree shows as the fallback
                // message with any warnings.
                default:
                    return VisualizationType.None;
            }
        }

        /// <summary>
        /// These three members give the dashboard no alternative display types and no saved display
        /// type or settings.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }

        // BPMN Viewer controls
        private async Task ZoomIn()
        {
            // Does nothing before the first render and whenever the XML viewer has not been
            // captured.
            if (Loaded && BpmnViewer != null)
            {
                try
                {
                    await BPMNIOInterop.ZoomIn(BpmnViewer.ContainerId);
                }
                catch (Exception ex) when (ex is not JSDisconnectedException)
                {
                    RaiseException(ex);
                }
            }
        }

        private async Task ZoomOut()
        {
            // Has the same guards and exception filter as ZoomIn.
            if (Loaded && BpmnViewer != null)
            {
                try
                {
                    await BPMNIOInterop.ZoomOut(BpmnViewer.ContainerId);
                }
                catch (Exception ex) when (ex is not JSDisconnectedException)
                {
                    RaiseException(ex);
                }
            }
        }

        private async Task ZoomReset()
        {
            // Has the same guards and exception filter as ZoomIn.
            if (Loaded && BpmnViewer != null)
            {
                try
                {
                    await BPMNIOInterop.ZoomReset(BpmnViewer.ContainerId);
                }
                catch (Exception ex) when (ex is not JSDisconnectedException)
                {
                    RaiseException(ex);
                }
            }
        }

        /// <summary>
        /// Generates a consistent color dictionary for all activities in the discovery output.
        /// This ensures all visualization types (Process Tree, Petri Net, Heuristics Net)
        /// use the same colors for the same activity names.
        /// </summary>
        private Dictionary<string, Color> GenerateActivityColors(DiscoveryOutput output)
        {
            // The set removes duplicates, so an activity found in both the tree and a net gets one
            // entry. BpmnXml is not scanned, so an output that has only XML gets no colors.
            var activities = new HashSet<string>();

            // Extract activities from Process Tree
            if (output.ProcessTree != null)
            {
                ExtractActivitiesFromTree(output.ProcessTree, activities);
            }

            // Extract activities from Heuristics Net
            if (output.HeuristicsNet != null)
            {
                activities.UnionWith(output.HeuristicsNet.Activities);
            }

            // Extract activities from Alpha Result
            if (output.AlphaResult != null)
            {
                activities.UnionWith(output.AlphaResult.Activities);
            }

            // Return empty dictionary if no activities found
            if (activities.Count == 0)
            {
                // Returns early without calling the color service when no activities were found.
                return new Dictionary<string, Color>();
            }

            var colorService = new valdetor.BlockViews.Visualization.Shared.ActivityColorService();
            return colorService.GetColors(activities);
        }

        /// <summary>
        /// Recursively extracts activity names from a process tree
        /// </summary>
        private void ExtractActivitiesFromTree(ProcessTreeBaseNode node, HashSet<string> activities)
        {
            // Activity nodes with a null or empty name are skipped, and nodes that are neither
            // activities nor operators add nothing. For example, an operator with the children
            // "A", "" and "B" adds {A, B}. The recursion goes as deep as the tree.
            if (node is ActivityNode activityNode && !string.IsNullOrEmpty(activityNode.Activity))
            {
                activities.Add(activityNode.Activity);
            }
            else if (node is OperatorNode operatorNode)
            {
                foreach (var child in operatorNode.Operands)
                {
                    ExtractActivitiesFromTree(child, activities);
                }
            }
        }

        /// <summary>
        /// Builds the tree by hand with a fixed sequence number at each call site, and Blazor uses
        /// those numbers to match frames between renders. Branches are tried in this order:
        /// spinner, error, not executed, output, and finally the last fallback.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The description appears outside dashboards even when no calculator is configured.
            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", ExistingBlock?.Description);
                builder.CloseComponent();
            }

            if (Calculator == null)
            {
                // Without a calculator, no container or status message is rendered.
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-w-full tw-p-4 " + GetHeight());

            if (RefreshingView)
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(63);
                builder.AddComponentParameter(64, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-flex-col tw-gap-2");
                builder.AddMarkupContent(6, "<i class=\"fas fa-exclamation-triangle tw-text-red-500 tw-text-2xl\"></i>\r\n                    ");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-text-red-600 tw-font-medium");
                builder.AddContent(9, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!HasExecuted)
            {
                // Shown when a calculator exists but no output has been produced yet.
                builder.AddMarkupContent(10, "<div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-flex-col tw-gap-2 tw-text-gray-500\"><i class=\"fas fa-play-circle tw-text-3xl\"></i>\r\n                    <div>Execute the block to generate process model</div></div>");
            }
            else if (Output != null)
            {
                // A header line names the algorithm and, if present, shows the shortened info text
                // on the right.
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-justify-between tw-mb-2 tw-text-sm tw-text-gray-600");
                builder.OpenElement(13, "span");
                builder.AddContent(14, "Algorithm: ");
                builder.OpenElement(15, "strong");
                builder.AddContent(16, Output.Algorithm);
                builder.CloseElement();
                builder.CloseElement();
                if (!string.IsNullOrEmpty(AlgorithmInfo))
                {
                    builder.OpenElement(17, "span");
                    builder.AddContent(18, AlgorithmInfo);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The switch cases re-check the data they draw, so a missing piece shows a
                // specific "No ... available" message.
                switch (GetVisualizationType())
                {
                    case VisualizationType.BpmnViewer:
                        // A BpmnViewer result with a process tree is drawn from the tree by
                        // ValdetorBpmn. The XML viewer, its zoom controls and the BpmnViewer
                        // reference are used only when there is no tree.
                        if (Output.ProcessTree != null)
                        {
                            builder.OpenComponent<ValdetorBpmn>(19);
                            builder.AddComponentParameter(20, "TreeNode", Output.ProcessTree);
                            builder.AddComponentParameter(21, "ActivityColors", ActivityColors);
                            builder.AddComponentParameter(22, "ShowPanZoomControls", true);
                            builder.AddComponentParameter(23, "MinHeight", "300px");
                            builder.CloseComponent();
                        }
                        else if (!string.IsNullOrWhiteSpace(Output.BpmnXml))
                        {
                            builder.OpenElement(24, "div");
                            builder.AddAttribute(25, "class", "tw-flex tw-w-full tw-h-full tw-space-x-2 tw-relative");
                            if (Loading)
                            {
                                builder.OpenElement(26, "div");
                                builder.AddAttribute(27, "class", "tw-absolute tw-w-full tw-h-full tw-bg-background tw-z-50 tw-flex tw-items-center tw-justify-center");
                                builder.OpenComponent<SuperLoadingComponent>(28);
                                builder.AddComponentParameter(29, "Text", "Loading...");
                                builder.CloseComponent();
                                builder.CloseElement();
                            }
                            // The reference capture below stores this instance in BpmnViewer,
                            // which the zoom methods target.
                            builder.OpenComponent<BpmnIoViewer>(30);
                            builder.AddComponentParameter(31, "BpmnXML", Output.BpmnXml);
                            builder.AddComponentReferenceCapture(32, value => BpmnViewer = (BpmnIoViewer)value);
                            builder.CloseComponent();
                            builder.AddMarkupContent(33, "\r\n                                ");
                            // Places the zoom buttons beside the viewer. In export mode they
                            // render as an empty fragment.
                            builder.AddContent(34, RenderZoomControls());
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.AddMarkupContent(35, "<div class=\"tw-text-gray-500 tw-text-center tw-py-8\">No BPMN data available</div>");
                        }
                        break;

                    case VisualizationType.ProcessTree:
                        if (Output.ProcessTree != null)
                        {
                            builder.OpenComponent<ProcessTreeSvg>(36);
                            builder.AddComponentParameter(37, "TreeNode", Output.ProcessTree);
                            builder.AddComponentParameter(38, "ActivityColors", ActivityColors);
                            builder.AddComponentParameter(39, "MaxDisplayLength", 12);
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.AddMarkupContent(40, "<div class=\"tw-text-gray-500 tw-text-center tw-py-8\">No process tree available</div>");
                        }
                        break;

                    case VisualizationType.PetriNet:
                        if (Output.AlphaResult != null)
                        {
                            builder.OpenComponent<PetriNetSvg>(41);
                            builder.AddComponentParameter(42, "AlphaResult", Output.AlphaResult);
                            builder.AddComponentParameter(43, "ActivityColors", ActivityColors);
                            builder.AddComponentParameter(44, "ShowPanZoomControls", true);
                            builder.AddComponentParameter(45, "MinHeight", "300px");
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.AddMarkupContent(46, "<div class=\"tw-text-gray-500 tw-text-center tw-py-8\">No Petri net available</div>");
                        }
                        break;

                    case VisualizationType.HeuristicsNet:
                        if (Output.HeuristicsNet != null)
                        {
                            builder.OpenComponent<HeuristicsNetSvg>(47);
                            builder.AddComponentParameter(48, "Net", Output.HeuristicsNet);
                            builder.AddComponentParameter(49, "ActivityColors", ActivityColors);
                            builder.AddComponentParameter(50, "ShowPanZoomControls", true);
                            builder.AddComponentParameter(51, "MinHeight", "300px");
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.AddMarkupContent(52, "<div class=\"tw-text-gray-500 tw-text-center tw-py-8\">No heuristics net available</div>");
                        }
                        break;

                    default:
                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-flex-col tw-gap-2 tw-text-gray-500");
                        builder.AddMarkupContent(55, "<i class=\"fas fa-info-circle tw-text-2xl\"></i>\r\n                            ");
                        builder.AddMarkupContent(56, "<div>No visualization data was generated</div>");
                        // Warnings appear only in this fallback, which helps explain why no
                        // diagram was produced.
                        if (!string.IsNullOrEmpty(WarningInfo))
                        {
                            builder.OpenElement(57, "div");
                            builder.AddAttribute(58, "class", "tw-text-orange-500 tw-mt-2");
                            builder.AddContent(59, WarningInfo);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        break;
                }
            }
            else
            {
                builder.AddMarkupContent(60, "<div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-text-gray-500\"><i class=\"fas fa-info-circle tw-mr-2\"></i>\r\n                    No visualization data was generated\r\n                </div>");
            }

            builder.CloseElement();
        }

        private RenderFragment RenderZoomControls()
        {
            // In export mode it returns a fragment that emits nothing, so exported output carries
            // no buttons.
            if (IsExportMode)
            {
                return builder => { };
            }

            return builder =>
            {
                // Sequence numbers here start again at zero because a RenderFragment builds its
                // own separate frame sequence.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-space-y-4");

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-space-x-2 tw-items-center tw-justify-center tw-cursor-pointer tw-text-primary tw-text-sm tw-font-medium hover:tw-text-secondary");
                // Creating the callback with this component as receiver makes Blazor re-render the
                // component after the zoom handler finishes.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, async () => await ZoomIn()));
                builder.AddMarkupContent(5, "<svg class=\"tw-h-5 tw-cursor-pointer\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><title>Zoom In</title><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M21 21l-6-6m2-5a7 7 0 11-14 0 7 7 0 0114 0zM10 7v3m0 0v3m0-3h3m-3 0H7\" /></svg>");
                builder.CloseElement();

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-flex tw-space-x-2 tw-items-center tw-justify-center tw-cursor-pointer tw-text-primary tw-text-sm tw-font-medium hover:tw-text-secondary");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, async () => await ZoomOut()));
                builder.AddMarkupContent(9, "<svg class=\"tw-h-5 tw-cursor-pointer\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><title>Zoom Out</title><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M21 21l-6-6m2-5a7 7 0 11-14 0 7 7 0 0114 0zM13 10H7\" /></svg>");
                builder.CloseElement();

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-center tw-cursor-pointer tw-text-primary tw-text-sm tw-font-medium hover:tw-text-secondary");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, async () => await ZoomReset()));
                builder.AddMarkupContent(13, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-h-5 tw-cursor-pointer\"><title>Reset</title><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.023 9.348h4.992v-.001M2.985 19.644v-4.992m0 0h4.992m-4.993 0 3.181 3.183a8.25 8.25 0 0 0 13.803-3.7M4.031 9.865a8.25 8.25 0 0 1 13.803-3.7l3.181 3.182m0-4.991v4.99\"></path></svg>");
                builder.CloseElement();

                builder.CloseElement();
            };
        }

        public void Dispose()
        {
            // Both the bus and the subscription list are checked for null, so Dispose is harmless
            // even if initialization did not complete.
            if (SessionBus != null)
                Subscriptions?.ForEach(x => SessionBus.Unsubscribe(x));
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }
    }
}
