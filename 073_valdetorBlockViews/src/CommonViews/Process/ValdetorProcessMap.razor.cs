/*
 * Builds and displays a process map for a case view, then keeps it in step with the user's
 * choices. On first render, a ProcessMapLayoutWorker computes a layout from the slider, variant or
 * layout-mode settings. Its FinalLayout nodes and edges are copied into ProcessNode and
 * EdgeSegment lists, and each edge gets a colour from GetEdgeColor. RefreshKey, RefreshMap and
 * MapLoaded then change so the view rebuilds. ProcessMapSettings holds the shared UI state;
 * handlers change it in place and report it to the parent through OnMapSettingsChanged. The class
 * also runs a timer-driven flow simulation, a frame-by-frame video recording driven through
 * JavaScript interop, an image export coordinated over the session bus, and a token-replay
 * conformance overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Actions;
using valdetor.Blazor.SimpleComponents;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Types;
using valdetor.Shared.Events;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Blazor.SimpleComponents;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Super.ProcessMap;

namespace valdetor.BlockViews.CommonViews.Process
{
    public partial class ValdetorProcessMap : ComponentBase, IDisposable
    {

        /// <summary>
        /// Logger for layout, recording and exception details; every call goes through the
        /// null-conditional operator, so a missing logger only silences logging.
        /// </summary>
        [Inject] public ILogger<ValdetorProcessMap> Log { get; set; }

        /// <summary>
        /// Shows error and warning messages to the user from catch blocks and from the
        /// empty-variant fallback in HandleSidePanelSelection.
        /// </summary>
        [Inject] public valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject] protected ActionLogScopedService ActionLogScoped { get; set; }

        /// <summary>
        /// Picks the culture for simulation date formatting; when null, FormatDate and
        /// FormatDateTime fall back to "en-US".
        /// </summary>
        [Parameter] public Guid? TenantId { get; set; }

        /// <summary>
        /// Used to subscribe to ExportImageFinishedEvent during initialization and to publish
        /// dialog and export events; Dispose removes the subscriptions recorded in SubscriptionIds.
        /// </summary>
        [Inject] public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Calls the processMapRecorder JavaScript functions that start, capture, stop, finalize,
        /// download and cancel a video recording.
        /// </summary>
        [Inject] public required IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Child map component used for debug log lines, zoom control, its element id and its
        /// rendered edges; every use checks it for null first.
        /// </summary>
        private ProcessMiningMapV303 ProcessMapReference { get; set; }

        /// <summary>
        /// Created once in OnInitializedAsync from InputCaseView; every Nodes and Edges rebuild
        /// reads from its FinalLayout, so any layout calculation must run on this worker before the
        /// lists are rebuilt.
        /// </summary>
        public ProcessMapLayoutWorker MapLayoutWorker { get; private set; }
        /// <summary>
        /// Rebuilt from FinalLayout after each layout calculation; edges resolve their endpoints by
        /// name against this list, so it must be rebuilt before Edges.
        /// </summary>
        private List<ProcessNode> Nodes { get; set; }
        /// <summary>
        /// Edge segments for the current layout; each one's colour is fixed when MapEdgesFromLayout
        /// creates it.
        /// </summary>
        private List<EdgeSegment> Edges { get; set; }

        /// <summary>
        /// Full case data for the map; a null value or zero rows puts the component into the
        /// no-data state with the message "Data N/A".
        /// </summary>
        [Parameter] public SuperCaseView InputCaseView { get; set; }

        /// <summary>
        /// Case view of the computed layout; it is null until FinalLayout exists, and the
        /// conformance overlay uses its row count as the number of displayed cases.
        /// </summary>
        public SuperCaseView LayoutCaseView => MapLayoutWorker?.FinalLayout?.CaseView;

        [Parameter] public ValdetorNotebook CurrentNotebook { get; set; }

        /// <summary>
        /// Variant panel instance; ResetMap calls its Reset, and GetSelectVariants returns its
        /// SelectedItems, or null while it is not set.
        /// </summary>
        public ValdetorProcessMapVariantSelectionPanel ValdetorProcessMapVariantSelectionPanelRef { get; set; }

        /// <summary>
        /// If the parent passes null, OnInitializedAsync creates a fresh instance. Handlers change
        /// this object in place rather than replacing it, then raise OnMapSettingsChanged with the
        /// same reference.
        /// </summary>
        [Parameter] public ValdetorProcessMapSettings ProcessMapSettings { get; set; }

        [Parameter] public EventCallback<ProcessMapLayoutWorker> OnMapLayoutChanged { get; set; }

        [Parameter] public EventCallback<ValdetorProcessMapSettings> OnMapSettingsChanged { get; set; }

        [Parameter] public bool DebugMode { get; set; }

        [Parameter] public RenderFragment FooterContent { get; set; }

        [Parameter] public RenderFragment FilterPanelContent { get; set; }

        [Parameter] public bool HideFilters { get; set; } = true;

        /// <summary>
        /// Number of top variants preselected when settings hold none: null is treated as 5, and
        /// any value below 1 yields an empty initial selection.
        /// </summary>
        [Parameter] public int? TopVariantSelectionCount { get; set; } = 5;

        [Parameter] public EventCallback<FilterBlock> OnFilterAdded { get; set; }

        [Parameter] public EventCallback<FilterBlock> OnFilterRemoved { get; set; }

        [Parameter] public EventCallback<string> OnUpdateVariantModeSelectionUI { get; set; }

        [Parameter] public bool IsFullscreen { get; set; }

        [Parameter] public bool IsExportMode { get; set; }

        /// <summary>
        /// Awaited only by the layout-mode overload of GenerateLayout, after Nodes and Edges are
        /// rebuilt; the case-view overload never calls it.
        /// </summary>
        public Func<ProcessMapLayoutWorker, Task> OnMapLayoutChangedAction { get; set; }

        /// <summary>
        /// Ids returned by SessionBus.Subscribe; Dispose unsubscribes each one.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; } = new List<Guid>();

        private string YELLOW = ApplicationTheme.GetHexColorFromName("warning");
        /// <summary>
        /// ORANGE and RED colour the fixed process-specific edge pairs in GetEdgeColor; RED comes
        /// from the theme's "danger" colour.
        /// </summary>
        private string ORANGE = "#FF6700";
        private string RED = ApplicationTheme.GetHexColorFromName("danger");

        public double EDGE_MIN_WIDTH = 2;

        public double EDGE_MAX_WIDTH = 21;
        /// <summary>
        /// Colours for edges whose log edge info carries a Low, Medium or High conformance issue
        /// severity; they take priority over the process-specific pairs.
        /// </summary>
        private string LOW_COLOR = ApplicationTheme.GetHexColorFromName("warning");
        private string MEDIUM_COLOR = "#FF6700";
        private string HIGH_COLOR = ApplicationTheme.GetHexColorFromName("danger");

        public ValdetorProcessMap()
            : base()
        { }

        /// <summary>
        /// Prepares state but does not compute a layout; that waits for the first
        /// OnAfterRenderAsync. The steps run in a fixed order: ids, default settings, case-view
        /// check, variant selection, export subscription, slider defaults, and finally the worker.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // A fresh GUID per instance keeps container ids distinct when several maps are on a
            // page; the id goes to the recorder JavaScript and to the export dialog as the parent
            // element.
            ProcessMapContainerId = $"valdetor_Process_Map_{Guid.NewGuid()}";
            RefreshKey = Guid.NewGuid();

            NoData = false;

            if (ProcessMapSettings == null)
            {
                ProcessMapSettings = new ValdetorProcessMapSettings();
            }

            // Sets NoData and ErrorMessage; for a null or empty case view it also runs a refresh
            // cycle, so the view can render the no-data state before the layout stage.
            await CheckValidCaseView(InputCaseView);

            if (!NoData)
            {
                MapLoaded = false;

                // ProcessName chooses which hardcoded edge-colour rules GetEdgeColor applies; it
                // stays null when there is no data.
                ProcessName = InputCaseView?.Log?.ProcessName;
            }

            // A null list and an empty list are both replaced. The replacement can itself be empty
            // when TopVariantSelectionCount is below 1 or there is no case view.
            if (ProcessMapSettings.SelectedVariants == null)
            {
                ProcessMapSettings.SelectedVariants = GetInitialSelectedVariants();
            }
            else if (ProcessMapSettings.SelectedVariants.Count == 0)
            {
                ProcessMapSettings.SelectedVariants = GetInitialSelectedVariants();
            }

            // Set up subscriptions
            SubscriptionIds = new List<Guid>()
            {
                SessionBus.Subscribe<ExportImageFinishedEvent>(async x => await HandleExportImageFinishedEvent(x))
            };

            // The ??= assignments keep slider positions already saved in the parent's settings;
            // only missing values take the defaults computed from InputCaseView.
            var values = ProcessMapLayoutWorker.GetDefaultSliderValues(InputCaseView);
            ProcessMapSettings ??= new();
            ProcessMapSettings.SliderActivities ??= values.Activity;
            ProcessMapSettings.SliderEdges ??= values.Edge;

            // The worker is built only here, so it stays bound to the InputCaseView present at
            // initialization.
            MapLayoutWorker = new ProcessMapLayoutWorker(InputCaseView);
        }

        /// <summary>
        /// The layout is generated once, on the first render only; later renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    if (this.MapLayoutWorker != null)
                    {
                        // reset all the edges width on rendering to clear out any changes during UI interactions
                        this.MapLayoutWorker.Initialize();

                        await GenerateLayout(InputCaseView);
                    }
                }
                catch (Exception e)
                {
                    // Initialization errors are reported to the user and not rethrown, so the
                    // component stays on screen without a map.
                    MessageService?.ShowError("Unable to initialize map.", e);
                }
            }
        }

        /// <summary>
        /// Applies the edge width for the worker's current LayoutMode to every registered edge
        /// component, then marks the map as loaded.
        /// </summary>
        private async Task HandleMapUILoaded()
        {
            if (MapLayoutWorker != null)
            {
                RenderedValdetorEdges?.ForEach(x => x.SetEdgeWidth(MapLayoutWorker.LayoutMode));
            }

            MapLoaded = true;
            // The one-millisecond delay yields before StateHasChanged is queued through
            // InvokeAsync; the same flag-delay-render pattern repeats throughout this class after
            // each visible state change.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Checks only the case view itself, unlike CheckForValidData, which also checks the built
        /// Nodes and Edges. On failure it also runs a refresh so the "Data N/A" state is rendered
        /// at once.
        /// </summary>
        private async Task CheckValidCaseView(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                await RefreshProcessMap();
                return;
            }

            if (caseView.Rows.Count == 0)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                await RefreshProcessMap();
                return;
            }

            NoData = false;
            ErrorMessage = null;
        }

        /// <summary>
        /// Clears the error state, reports the current settings to the parent and resets the
        /// variant panel; the layout itself is not recalculated here.
        /// </summary>
        private async Task ResetMap()
        {
            NoData = false;
            ErrorMessage = null;

            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);

            if (ValdetorProcessMapVariantSelectionPanelRef != null)
            {
                await ValdetorProcessMapVariantSelectionPanelRef.Reset();
            }
        }

        /// <summary>
        /// Main layout path. It validates the case view, applies the layout mode to the worker, and
        /// computes the layout from sliders or selected variants, with a slider fallback. It then
        /// rebuilds Nodes before Edges and refreshes the map. Any exception is logged and shown to
        /// the user, not rethrown.
        /// </summary>
        private async Task GenerateLayout(SuperCaseView caseView)
        {
            Log?.LogInformation("GenerateLayout: Starting. CaseView is {CaseViewStatus}, Rows: {RowCount}",
                caseView == null ? "null" : "valid",
                caseView?.Rows?.Count ?? 0);

            try
            {
                await CheckValidCaseView(caseView);

                if (!NoData)
                {
                    // MapLoaded is set false and rendered before the synchronous layout work, so
                    // the loading state is visible while the worker calculates.
                    MapLoaded = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // take the current density function data and bring it over to the layout class
                    if (ProcessMapSettings.LayoutModeSettings?.LayoutMode != null)
                    {
                        // Frequency needs no worker call. CaseCount and Duration switch the
                        // worker's mode, and Duration does so only when an aggregate function is
                        // stored; otherwise the worker keeps its previous mode.
                        switch (ProcessMapSettings.LayoutModeSettings.LayoutMode.Value)
                        {
                            case ProcessMapLayoutMode.Frequency:

                                break;
                            case ProcessMapLayoutMode.CaseCount:
                                MapLayoutWorker?.SetCaseCountLayoutMode();
                                break;
                            case ProcessMapLayoutMode.Duration:

                                if (ProcessMapSettings.LayoutModeSettings?.AggregateFunction != null)
                                {
                                    var aggregateFunction = ProcessMapSettings.LayoutModeSettings.AggregateFunction ?? Engine.SuperMath.EnumAggregateFunction.MEDIAN;
                                    MapLayoutWorker?.SetDurationLayoutMode(aggregateFunction);
                                }

                                break;
                            default:
                                // An undefined enum value throws here; the outer catch turns it
                                // into the generic "Unable to generate process map" message.
                                throw new ArgumentOutOfRangeException();
                        }
                    }


                    // In slider mode, missing slider values are first filled from defaults and
                    // stored in settings; the null-to-zero fallback then only applies if the
                    // defaults themselves are null.
                    if (ProcessMapSettings.UseSliders)
                    {
                        var defaultValues = ProcessMapLayoutWorker.GetDefaultSliderValues(InputCaseView);

                        ProcessMapSettings.SliderActivities ??= defaultValues.Activity;
                        ProcessMapSettings.SliderEdges ??= defaultValues.Edge;

                        MapLayoutWorker?.CalculateLayoutUsingSliders(ProcessMapSettings.SliderActivities ?? 0, ProcessMapSettings.SliderEdges ?? 0);
                    }
                    else
                    {
                        var selectedVariants = ProcessMapSettings?.SelectedVariants;
                        var variantCount = selectedVariants?.Count ?? 0;
                        Log?.LogInformation("GenerateLayout: UseSliders=false, SelectedVariants count={Count}", variantCount);

                        // A null or empty selection uses the default slider values without writing
                        // them into settings, so the saved slider positions and variant mode are
                        // left untouched.
                        if (selectedVariants == null || selectedVariants.Count == 0)
                        {
                            Log?.LogInformation("GenerateLayout: No variants selected, falling back to slider mode for layout");
                            // Fall back to slider mode if no variants specified
                            var defaultValues = ProcessMapLayoutWorker.GetDefaultSliderValues(InputCaseView);
                            MapLayoutWorker?.CalculateLayoutUsingSliders(defaultValues.Activity, defaultValues.Edge);
                        }
                        else
                        {
                            Log?.LogInformation("GenerateLayout: Using {Count} variants", variantCount);
                            MapLayoutWorker?.CalculateLayoutUsingVariants(selectedVariants?.ToArray());

                            // If variant mode returned empty layout (no matching cases), fall back to slider mode
                            if (MapLayoutWorker?.FinalLayout?.Nodes?.Length == 0)
                            {
                                Log?.LogInformation("GenerateLayout: Variants produced empty layout, falling back to slider mode");
                                var defaultValues = ProcessMapLayoutWorker.GetDefaultSliderValues(InputCaseView);
                                MapLayoutWorker?.CalculateLayoutUsingSliders(defaultValues.Activity, defaultValues.Edge);
                            }
                        }
                    }

                    // Nodes must be built before Edges because MapEdgesFromLayout looks up each
                    // edge's endpoints in the new node list.
                    Nodes = MapNodesFromLayout(MapLayoutWorker.FinalLayout?.Nodes)?.ToList();
                    Edges = MapEdgesFromLayout(MapLayoutWorker.FinalLayout?.Edges, Nodes)?.ToList();

                    Log?.LogInformation("GenerateLayout: Layout calculated. Nodes: {NodeCount}, Edges: {EdgeCount}",
                        Nodes?.Count ?? 0, Edges?.Count ?? 0);

                    // RefreshProcessMap changes RefreshKey and toggles RefreshMap, so the view
                    // picks up the new Nodes and Edges.
                    await RefreshProcessMap();
                }
                else
                {
                    Log?.LogWarning("GenerateLayout: NoData is true, skipping layout generation");
                }

                // Debug text is gathered in both the data and no-data branches.
                GenerateMapDebugInformation();
            }
            catch (Exception e)
            {
                Log?.LogError(e, "GenerateLayout: Exception during layout generation");
                MessageService?.ShowError("Unable to generate process map. Please try again.", e);
            }
        }

        /// <summary>
        /// Switches only the worker's layout mode and re-reads its current FinalLayout. It does not
        /// recalculate by sliders or variants, check for valid data or run a refresh cycle. Unlike
        /// the other overload, Duration falls back to MEDIAN when no aggregate function is given.
        /// </summary>
        private async Task GenerateLayout(
            ProcessMapLayoutMode? layoutMode,
            Engine.SuperMath.EnumAggregateFunction? aggregateFunction)
        {
            try
            {
                if (layoutMode != null)
                {
                    if (MapLayoutWorker != null)
                    {
                        switch (layoutMode.Value)
                        {
                            case ProcessMapLayoutMode.Frequency:
                                break;

                            case ProcessMapLayoutMode.CaseCount:
                                MapLayoutWorker.SetCaseCountLayoutMode();
                                break;

                            case ProcessMapLayoutMode.Duration:
                                var agregateFun = aggregateFunction ?? Engine.SuperMath.EnumAggregateFunction.MEDIAN;

                                MapLayoutWorker.SetDurationLayoutMode(agregateFun);

                                break;

                            default:
                                throw new ArgumentOutOfRangeException(nameof(layoutMode));
                        }
                    }
                }

                // A null MapLayoutWorker makes this line throw; the catch below reports it through
                // MessageService.
                Nodes = MapNodesFromLayout(MapLayoutWorker.FinalLayout?.Nodes)?.ToList();
                Edges = MapEdgesFromLayout(MapLayoutWorker.FinalLayout?.Edges, Nodes)?.ToList();

                if (OnMapLayoutChangedAction != null)
                    await OnMapLayoutChangedAction(MapLayoutWorker);

                GenerateMapDebugInformation();
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Validity is checked first against the Nodes and Edges from before the change. Null
        /// settings trigger the full case-view layout path, while a value only switches the mode.
        /// The parent is notified after the layout is rebuilt.
        /// </summary>
        private async Task UpdateMapLayoutMode(ValdetorMapLayoutModeSettings layoutModeSettings)
        {
            CheckForValidData();

            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.LayoutModeSettings = layoutModeSettings;
            }

            if (layoutModeSettings == null)
            {
                await GenerateLayout(InputCaseView);
            }
            else
            {
                await GenerateLayout(layoutModeSettings.LayoutMode, layoutModeSettings.AggregateFunction);
            }

            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
        }

        /// <summary>
        /// Joins the child map debugger's log lines with newlines into ProcessMapDebugDetails; when
        /// the debugger has no lines, the previous text is kept.
        /// </summary>
        private void GenerateMapDebugInformation()
        {
            if (ProcessMapReference?.ProcessMapDebugger?.ProcessMapLogInfo != null)
            {
                ProcessMapDebugDetails = string.Join(Environment.NewLine,
                    ProcessMapReference.ProcessMapDebugger.ProcessMapLogInfo);
            }
        }

        /// <summary>
        /// Converts each layout edge into an EdgeSegment and colours it through GetEdgeColor. Null
        /// edges yield an empty list, and any exception while building any segment also returns an
        /// empty list for the whole set.
        /// </summary>
        private IEnumerable<EdgeSegment> MapEdgesFromLayout(ProcessMapEdge[] edges, IEnumerable<ProcessNode> nodes)
        {
            if (edges == null && nodes == null)
            {
                return new List<EdgeSegment>();
            }

            try
            {
                return edges?.Select(x =>
                {
                    // Endpoints are matched by node Name with FirstOrDefault: an unmatched name
                    // leaves SourceNode or TargetNode null, and duplicate names bind to the first
                    // node. Color is computed once here from the settings current at this moment.
                    var edge = new EdgeSegment(x.SegmentId, x.EdgeId, x)
                    {
                        SourceNode = nodes?.FirstOrDefault(n => n.Name == x.Source.Name),
                        TargetNode = nodes?.FirstOrDefault(n => n.Name == x.Target?.Name),
                        ForwardEdge = x.IsFowardEdge,
                        IsBackbone = x.IsBackbone,
                        Color = GetEdgeColor(x),
                        HoverColor = ProcessMapSettings?.DefaultEdgeBackgroundHoverColor,
                        Duration = x.DurationAggregate,
                        CaseCount = x.CaseCount
                    };

                    // ToList runs the projection inside the try, so errors from GetEdgeColor or
                    // the endpoint lookups are caught here.
                    return edge;
                })?.ToList() ?? new List<EdgeSegment>();
            }
            catch (Exception e)
            {
                Log?.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return new List<EdgeSegment>();
            }
        }

        /// <summary>
        /// Converts each layout node into a ProcessNode carrying its coordinates and whether it is
        /// a virtual node. A null array yields an empty list; callers materialise the result with
        /// ToList.
        /// </summary>
        private IEnumerable<ProcessNode> MapNodesFromLayout(ProcessMapNode[] nodes)
        {
            if (nodes == null)
            {
                return new List<ProcessNode>();
            }

            try
            {
                return nodes?.Select(x =>
                {
                    var node = new ProcessNode(x.Name, x)
                    {
                        Virtual = x.NodeType == NodeTypeEnum.VirtualNode,
                        X = x.X,
                        Y = x.Y
                    };

                    return node;
                }) ?? new List<ProcessNode>();
            }
            catch (Exception e)
            {
                Log?.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return new List<ProcessNode>();
            }
        }

        public List<VariantInfo> GetSelectVariants()
        {
            return ValdetorProcessMapVariantSelectionPanelRef?.SelectedItems;
        }

        /// <summary>
        /// Sets MapLoaded true together with NoData, so the view treats loading as finished while
        /// showing the no-data state.
        /// </summary>
        private async Task SetNoData()
        {
            NoData = true;
            MapLoaded = true;
            await RefreshProcessMap();
        }

        /// <summary>
        /// Handles a selection from the variant panel, where the tuple also says whether the panel
        /// is calculating with sliders. The layout is recomputed from the stored variants, with a
        /// fallback to default sliders and a warning if it comes out empty. Validity is then judged
        /// on the new Nodes and Edges inside a refresh cycle.
        /// </summary>
        private async Task HandleSidePanelSelection((List<VariantInfo> selected, bool calculatingWithSliders) panelSelectionEvent)
        {
            try
            {
                // In variant mode, an empty or null selection blanks the map and returns without
                // touching settings or the layout; in slider mode processing continues even with
                // nothing selected.
                if (!ProcessMapSettings.UseSliders &&
                    (panelSelectionEvent.selected == null || !panelSelectionEvent.selected.Any()))
                {
                    await SetNoData();
                    return;
                }

                if (ProcessMapSettings != null)
                {
                    // Blank and whitespace variants are dropped: a selection of "A", "" and " "
                    // stores only "A". A null selection stores null.
                    ProcessMapSettings.SelectedVariants =
                        panelSelectionEvent.selected?.Where(x => !string.IsNullOrWhiteSpace(x.Variant))
                            .Select(x => x.Variant ?? "").ToList();
                }

                // The parent is notified only for manual selections, not when the panel reports a
                // slider-driven calculation, and this happens before the layout is recomputed.
                if (panelSelectionEvent.calculatingWithSliders == false)
                {
                    if (OnMapSettingsChanged.HasDelegate)
                        await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
                }

                // The layout is recomputed from the stored variants even when
                // calculatingWithSliders is true.
                MapLayoutWorker?.CalculateLayoutUsingVariants(ProcessMapSettings?.SelectedVariants?.ToArray());
                Nodes = MapNodesFromLayout(MapLayoutWorker.FinalLayout?.Nodes)?.ToList();
                Edges = MapEdgesFromLayout(MapLayoutWorker.FinalLayout?.Edges, Nodes)?.ToList();

                // Check for empty layout after manual variant selection
                var nodeCount = MapLayoutWorker.FinalLayout?.Nodes?.Length ?? 0;
                if (nodeCount == 0)
                {
                    Log?.LogInformation("HandleSidePanelSelection: No variants selected, falling back to slider mode");
                    var defaultValues = ProcessMapLayoutWorker.GetDefaultSliderValues(InputCaseView);
                    // The fallback default slider values are used only for this layout and are not
                    // written into settings.
                    MapLayoutWorker?.CalculateLayoutUsingSliders(defaultValues.Activity, defaultValues.Edge);
                    Nodes = MapNodesFromLayout(MapLayoutWorker.FinalLayout?.Nodes)?.ToList();
                    Edges = MapEdgesFromLayout(MapLayoutWorker.FinalLayout?.Edges, Nodes)?.ToList();

                    // Show notification that all variants were deselected
                    MessageService?.ShowWarning("All variants deselected. Showing all cases.");
                }

                // Start uses the NoData value from before this selection to choose the loading
                // state; CheckForValidData then recomputes NoData from the new lists before End
                // clears RefreshMap.
                await StartProcessMapRefresh();

                CheckForValidData();

                await EndProcessMapRefresh();
            }
            catch (Exception e)
            {
                MessageService?.ShowError("Unable to select variants", e);
            }
        }

        private async Task HandlePanelToggled(bool panelState)
        {
            // Panel visibility is stored in settings, rendered, then reported to the parent so the
            // state persists with the other settings.
            ProcessMapSettings.ShowVariantPanel = panelState;
            await InvokeAsync(StateHasChanged);
            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
        }

        /// <summary>
        /// An open variant panel wins over HideControls: with both set, the result is "tw-w-80".
        /// HideControls alone gives "tw-hidden", and neither gives "tw-w-auto".
        /// </summary>
        private string GetHidePanelClass()
        {
            if (ProcessMapSettings?.ShowVariantPanel ?? false)
            {
                return "tw-w-80";
            }

            if (ProcessMapSettings?.HideControls ?? false)
            {
                return "tw-hidden";
            }

            return "tw-w-auto";
        }

        /// <summary>
        /// Stores the filter and notifies the parent; neither the selected variants nor the layout
        /// is recalculated here.
        /// </summary>
        private async Task HandleVariantFilterChanged(VariantFilterEnum variantFilter)
        {
            ProcessMapSettings.CurrentVariantFilter = variantFilter;
            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
        }

        /// <summary>
        /// The layout is regenerated for the new mode before the parent is notified, so the parent
        /// receives settings that match the drawn map.
        /// </summary>
        private async Task HandleSidePanelTypeChanged(bool useSliders)
        {
            ProcessMapSettings.UseSliders = useSliders;
            await GenerateLayout(InputCaseView);

            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
        }

        private void HandleReportMapError()
        {
            SessionBus?.Publish(new OpenReportErrorDialogEvent());
        }

        /// <summary>
        /// Logs a map exception together with a JSON snapshot of the current layout. Task
        /// cancellations and JSDisconnectedException, which is raised when the JavaScript side is
        /// gone, are skipped. Debug edges reference the debug nodes cloned first, so the snapshot
        /// nests node details inside each edge.
        /// </summary>
        private void HandleOnMapException(ProcessMapExceptionDetails exceptionDetails)
        {
            if (exceptionDetails?.Exception != null &&
                !(exceptionDetails.Exception is TaskCanceledException) &&
                !(exceptionDetails.Exception is JSDisconnectedException))
            {
                var jsonOptions = new System.Text.Json.JsonSerializerOptions
                {
                    WriteIndented = true
                };

                List<ProcessMapDebugNode> nodes = new List<ProcessMapDebugNode>();
                List<ProcessMapDebugEdge> edges = new List<ProcessMapDebugEdge>();

                if (MapLayoutWorker?.FinalLayout?.Nodes != null)
                    foreach (var node in MapLayoutWorker.FinalLayout.Nodes)
                    {
                        nodes.Add(GenerateDebugNodeClone(node));
                    }

                if (MapLayoutWorker?.FinalLayout?.Edges != null)
                    foreach (var edge in MapLayoutWorker.FinalLayout.Edges)
                    {
                        edges.Add(GenerateDebugEdgeClone(edge, nodes));
                    }

                exceptionDetails.NodeEdgeDebugInformation ??= new Super.ProcessMap.ProcessMapLayoutDebugInformation();

                if (exceptionDetails.NodeEdgeDebugInformation.Nodes == null)
                {
                    exceptionDetails.NodeEdgeDebugInformation.Nodes = new List<ProcessMapDebugNode>();
                }
                if (exceptionDetails.NodeEdgeDebugInformation.Edges == null)
                {
                    exceptionDetails.NodeEdgeDebugInformation.Edges = new List<ProcessMapDebugEdge>();
                }

                // The freshly built lists replace any nodes or edges already attached to the
                // exception details.
                exceptionDetails.NodeEdgeDebugInformation.Nodes = nodes;
                exceptionDetails.NodeEdgeDebugInformation.Edges = edges;

                // Passing null options uses the serializer's default settings.
                var debugInformation =
                    System.Text.Json.JsonSerializer.Serialize(exceptionDetails.NodeEdgeDebugInformation, (System.Text.Json.JsonSerializerOptions)null);

                Log?.LogError(exceptionDetails.Exception, $"Process Map Exception Details::{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");

                Log?.LogInformation("Process Map Data Log Start");
                Log?.LogInformation(debugInformation);

                Log?.LogInformation("Process Map Data Log Start");
            }
        }

        /// <summary>
        /// Flat copy of a layout node for logging. A null node gives an empty debug node, a null
        /// Sequence becomes 0, and NodeType is stored as its enum name text.
        /// </summary>
        private ProcessMapDebugNode GenerateDebugNodeClone(ProcessMapNode node)
        {
            ProcessMapDebugNode debugNode = new ();


            if (node != null)
            {
                debugNode.Name = node.Name;
                debugNode.X = node.X;
                debugNode.Y = node.Y;
                debugNode.DisplayName = node.DisplayName;
                debugNode.NodeType = $"{node.NodeType}";
                debugNode.CaseCount = node.CaseCount;
                debugNode.CasePercent = node.CasePercent;
                debugNode.EventCount = node.EventCount;
                debugNode.Hidden = node.Hidden;
                debugNode.Rank = node.Rank;
                debugNode.Order = node.Order;
                debugNode.Sequence = node.Sequence ?? 0;
                debugNode.SelfLoopFollowCaseCount = node.SelfLoopFollowCaseCount;
                debugNode.IsEndNode = node.IsEndNode;
                debugNode.IsStartNode = node.IsStartNode;
                debugNode.IsStartOrEndNode = node.IsStartOrEndNode;
        }

            return debugNode;
        }

        /// <summary>
        /// Source and Target are looked up by name among the already-cloned debug nodes, so nodes
        /// must be cloned before edges; an unmatched or null endpoint leaves the reference null.
        /// </summary>
        private ProcessMapDebugEdge GenerateDebugEdgeClone(ProcessMapEdge edge, List<ProcessMapDebugNode> nodes)
        {
            ProcessMapDebugEdge debugNode = new ProcessMapDebugEdge();

            if (edge != null)
            {
                debugNode.Source = nodes.FirstOrDefault(x => x.Name == edge?.Source?.Name);
                debugNode.Target = nodes.FirstOrDefault(x => x.Name == edge?.Target?.Name);
                debugNode.EdgeId = edge.EdgeId;
                debugNode.SegmentId = edge.SegmentId;
                debugNode.Hidden = edge.Hidden;
                debugNode.EdgeWidth = edge.EdgeWidth;
                debugNode.Sequence = edge.Sequence;
                debugNode.SegmentIndex = edge.SegmentIndex;
                debugNode.EdgeCount = edge.EdgeCount;
                debugNode.CaseCount = edge.CaseCount;
                debugNode.EdgeAsText = edge.EdgeAsText;
                debugNode.IsFowardEdge = edge.IsFowardEdge;
                debugNode.IsBackbone = edge.IsBackbone;
                debugNode.IsHorizontalEdge = edge.IsHorizontalEdge;
                debugNode.SuperFollowPairActivity1 = edge?.FollowPair?.Activity1;
                debugNode.SuperFollowPairActivity2 = edge?.FollowPair?.Activity2;
                debugNode.SuperFollowPairKey = edge?.FollowPair?.Key;
            }

            return debugNode;
        }

        /// <summary>
        /// RefreshKey changes on every call. With no data the map is marked loaded at once;
        /// otherwise it enters the loading state with RefreshMap set until EndProcessMapRefresh
        /// runs. Each branch renders before returning.
        /// </summary>
        private async Task StartProcessMapRefresh()
        {
            RefreshKey = Guid.NewGuid();

            if (NoData)
            {
                MapLoaded = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                MapLoaded = false;
                RefreshMap = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Second half of a refresh cycle; any state changed between Start and End is rendered in
        /// the pass triggered here.
        /// </summary>
        private async Task EndProcessMapRefresh()
        {
            RefreshMap = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A refresh cycle with no work between its halves, used when only the view must catch up
        /// with already-built data.
        /// </summary>
        private async Task RefreshProcessMap()
        {
            await StartProcessMapRefresh();

            await EndProcessMapRefresh();
        }

        /// <summary>
        /// Synchronous validity check over the input case view and the current Nodes and Edges; it
        /// does not render. For example, a case view with rows whose layout has nodes but zero
        /// edges still ends with NoData true and "Data N/A".
        /// </summary>
        private void CheckForValidData()
        {
            ErrorMessage = null;

            if (InputCaseView == null)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                return;
            }

            if (InputCaseView.Rows.Count == 0)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                return;
            }

            if (Nodes == null)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                return;
            }

            if (Nodes.Count == 0)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                return;
            }

            if (Edges == null)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                return;
            }

            if (Edges.Count == 0)
            {
                ErrorMessage = "Data N/A";
                NoData = true;
                return;
            }

            ErrorMessage = null;
            NoData = false;
        }

        /// <summary>
        /// Registers an edge component for later width and colour updates. The list is created on
        /// first use, and a component already in the list is not added a second time.
        /// </summary>
        public void AddRenderedValdetorEdges(ProcessEdgeComponent edge)
        {
            RenderedValdetorEdges ??= new List<ProcessEdgeComponent>();
            if (!RenderedValdetorEdges.Contains(edge))
            {
                RenderedValdetorEdges.Add(edge);
            }
        }

        #region Show Data

        /// <summary>
        /// Renders all the edges that were created
        /// Note: ProcessMapEdgeTemplate renders the edges
        /// </summary>
        public List<ProcessEdgeComponent> RenderedValdetorEdges { get; set; }

        private Guid InvestigationId { get; set; }

        /// <summary>
        /// Written by CheckValidCaseView, CheckForValidData, SetNoData and ResetMap;
        /// StartProcessMapRefresh reads it to decide between the loaded and loading states.
        /// </summary>
        private bool NoData { get; set; }

        /// <summary>
        /// False while a layout or refresh is in progress, true once HandleMapUILoaded runs or the
        /// no-data state is entered.
        /// </summary>
        public bool MapLoaded { get; set; }

        public string ProcessMapContainerId { get; private set; }

        public Guid RefreshKey { get; private set; }

        /// <summary>
        /// True only between StartProcessMapRefresh and EndProcessMapRefresh when data exists.
        /// </summary>
        private bool RefreshMap { get; set; }

        /// <summary>
        /// Publishes a request to show the given case view's data along with this component's
        /// InvestigationId.
        /// </summary>
        public void ShowData(SuperCaseView currentCaseView)
        {
            SessionBus?.Publish(new ShowDataDialogEvent
            {
                CaseView = currentCaseView,
                InvestigationId = InvestigationId
            });
        }

        #endregion Show Data

        #region Debug Info

        private bool DebugInfoVisible { get; set; }

        /// <summary>
        /// Debugger output joined by GenerateMapDebugInformation, one entry per line.
        /// </summary>
        private string ProcessMapDebugDetails { get; set; }

        private void ShowDebugInfo()
        {
            DebugInfoVisible = true;
            StateHasChanged();
        }

        #endregion Debug Info

        #region Error Info

        /// <summary>
        /// In this class it is only ever "Data N/A" or null.
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion Error Info

        #region Variant DNA

        /// <summary>
        /// Whether or not to render the Variant Dna dialog
        /// </summary>
        public bool ShowVariantDnaDialog { get; private set; }

        /// <summary>
        /// Shows the variant DNa information on the map
        /// </summary>
        /// <returns></returns>
        public async Task ShowVariantDNA()
        {
            ShowVariantDnaDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        #endregion Variant DNA

        #region Edge Colour

        /// <summary>
        /// Set at initialization from the case view's log when data exists; the colour rules match
        /// it exactly and case-sensitively.
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// Works out what the edge color should be based on the conformance overlay, the issue severity
        /// and the standard process definitions
        /// </summary>
        /// <param name="edge"></param>
        /// <returns></returns>
        public string GetEdgeColor(ProcessMapEdge edge)
        {
            // Precedence: a null edge or unresolved real endpoints give the default colour. Next
            // comes the conformance overlay when it is on with data, then issue severity from the
            // log's edge info, then fixed pairs for the current ProcessName, then the default. Any
            // exception also returns the default, so a colouring failure never stops edge
            // creation.
            try
            {
                if (edge == null) return ProcessMapSettings?.DefaultEdgeBackgroundColor;

                // All later rules match on the names of the nodes returned by these FinalLayout
                // lookups, not on the edge's own Source and Target.
                ProcessMapNode sourceEdge = MapLayoutWorker?.FinalLayout?.GetRealSourceNode(edge);
                ProcessMapNode targetEdge = MapLayoutWorker?.FinalLayout?.GetRealTagetNode(edge);

                if (sourceEdge == null || targetEdge == null) return ProcessMapSettings?.DefaultEdgeBackgroundColor;

                // always show conformance issues first if we have a colour for that
                if (ProcessMapSettings?.ShowConformanceOverlay == true && ProcessMapSettings.ConformanceData != null)
                {
                    // When the overlay is on, every edge gets either the valid or the missing
                    // conformance colour, and the severity and process rules are skipped.
                    return GetConformanceEdgeColor(sourceEdge.Name, targetEdge.Name);
                }

                var sourceId = sourceEdge.Name;
                var targetId = targetEdge.Name;

                // give priority to the color set by the issue
                if (InputCaseView != null && InputCaseView.CaseTable?.Log != null)
                {
                    // Edge info is looked up by source and target names; a severity other than
                    // Low, Medium or High falls through to the process rules.
                    var edgeInfo = InputCaseView.Log.EdgeInfoList.FindEdgeInfo(sourceEdge.Name, targetEdge.Name);

                    if (edgeInfo != null && edgeInfo.ConformanceIssueSeverity != null)
                    {
                        switch (edgeInfo.ConformanceIssueSeverity)
                        {
                            case SeverityEnum.Low:
                                return LOW_COLOR;

                            case SeverityEnum.Medium:
                                return MEDIUM_COLOR;

                            case SeverityEnum.High:
                                return HIGH_COLOR;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(ProcessName))
                {
                    switch (ProcessName)
                    {
                        case "AccountsPayable":
                            // Lowercased source and target names are concatenated and compared as
                            // one string: source "PayInvoice" with target "EnterInvoice" gives
                            // "payinvoiceenterinvoice", which is RED. Names containing spaces
                            // never match these cases.
                            switch ((sourceId + targetId).ToLower())
                            {
                                case "payinvoiceenterinvoice":
                                case "payinvoicepostinvoice":
                                    return RED;

                                default:
                                    return ProcessMapSettings?.DefaultEdgeBackgroundColor;
                            }

                        case "AccountsReceivable":
                            // Only the InvoicePaid-to-CreateInvoice direction is red; the reverse
                            // direction gets the default colour.
                            if (sourceEdge.Name == AccountsReceivableStandardActivities.InvoicePaid.Name &&
                                targetEdge.Name == AccountsReceivableStandardActivities.CreateInvoice.Name)
                            {
                                return RED;
                            }
                            else
                            {
                                return ProcessMapSettings?.DefaultEdgeBackgroundColor;
                            }

                        case "OrderToCash":

                            // Pairs involving ShipSalesOrderLine are red: to
                            // ConfirmSalesOrderLine, and in both directions with
                            // RejectSalesOrderLine and CancelSalesOrderLine; all other pairs reach
                            // the final else and get the default colour.
                            if (sourceEdge.Name == OrderToCashStandardActivities.ShipSalesOrderLine.Name && targetEdge.Name == OrderToCashStandardActivities.ConfirmSalesOrderLine.Name)
                            {
                                return RED;
                            }

                            if (sourceEdge.Name == OrderToCashStandardActivities.ShipSalesOrderLine.Name && targetEdge.Name == OrderToCashStandardActivities.RejectSalesOrderLine.Name)
                            {
                                return RED;
                            }
                            if (sourceEdge.Name == OrderToCashStandardActivities.ShipSalesOrderLine.Name && targetEdge.Name == OrderToCashStandardActivities.RejectSalesOrderLine.Name)
                            {
                                return RED;
                            }
                            if (sourceEdge.Name == OrderToCashStandardActivities.RejectSalesOrderLine.Name && targetEdge.Name == OrderToCashStandardActivities.ShipSalesOrderLine.Name)
                            {
                                return RED;
                            }

                            if (sourceEdge.Name == OrderToCashStandardActivities.ShipSalesOrderLine.Name && targetEdge.Name == OrderToCashStandardActivities.CancelSalesOrderLine.Name)
                            {
                                return RED;
                            }
                            if (sourceEdge.Name == OrderToCashStandardActivities.CancelSalesOrderLine.Name && targetEdge.Name == OrderToCashStandardActivities.ShipSalesOrderLine.Name)
                            {
                                return RED;
                            }

                            else
                            {
                                return ProcessMapSettings?.DefaultEdgeBackgroundColor;
                            }

                        case "Procurement":
                            // Uses the same lowercased concatenation as AccountsPayable; this is
                            // the only process whose rules can return ORANGE.
                            switch ((sourceEdge.Name + targetEdge.Name).ToLower())
                            {
                                case "receivedpurchaseorderlinecreatepurchaseorderline":
                                    // colour the edge orange
                                    return ORANGE;

                                case "postinvoicelinereceivedpurchaseorderline":
                                    // colour the edge red
                                    return RED;

                                default:
                                    return ProcessMapSettings?.DefaultEdgeBackgroundColor;
                            }

                        case "ProcureToPay":

                            // Four fixed pairs are red: PostInvoiceLine to
                            // ReceivePurchaseOrderLine, ClearInvoice to PostInvoiceLine, and
                            // PostInvoiceLine or ReceivePurchaseOrderLine to
                            // CreatePurchaseOrderLine.
                            if (sourceEdge.Name == ProcureToPayStandardActivities.PostInvoiceLine.Name &&
                                targetEdge.Name == ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name)
                            {
                                return RED;
                            }

                            if (sourceEdge.Name == ProcureToPayStandardActivities.ClearInvoice.Name &&
                                targetEdge.Name == ProcureToPayStandardActivities.PostInvoiceLine.Name)
                            {
                                return RED;
                            }

                            if (sourceEdge.Name == ProcureToPayStandardActivities.PostInvoiceLine.Name &&
                                targetEdge.Name == ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name)
                            {
                                return RED;
                            }
                            if (sourceEdge.Name == ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name &&
                                targetEdge.Name == ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name)
                            {
                                return RED;
                            }
                            else
                            {
                                return ProcessMapSettings?.DefaultEdgeBackgroundColor;
                            }

                        default:

                            return ProcessMapSettings?.DefaultEdgeBackgroundColor;
                    }
                }

                return ProcessMapSettings?.DefaultEdgeBackgroundColor;
            }
            catch (Exception)
            {
                return ProcessMapSettings?.DefaultEdgeBackgroundColor;
            }
        }

        #endregion Edge Colour

        #region Fullscreen

        /// <summary>
        /// Whether or not the dialog is rendered
        /// </summary>
        public bool FullScreenDialogVivisble { get; private set; }

        /// <summary>
        /// Whether or not the data is read it will render the map
        /// </summary>
        public bool FullScreenDialogOpened { get; private set; }

        /// <summary>
        /// Opens the full screen dialog
        /// </summary>
        /// <returns></returns>
        public async Task OpenFullscreen()
        {
            // Only makes the dialog visible; the map inside waits for ShowFullscreenProcessMap to
            // set FullScreenDialogOpened.
            FullScreenDialogVivisble = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Closes the fullscreen dialog
        /// </summary>
        /// <returns></returns>
        public async Task CloseFullscreen()
        {
            // Both flags are cleared, so the next open again waits for ShowFullscreenProcessMap
            // before the map is shown.
            FullScreenDialogVivisble = false;
            FullScreenDialogOpened = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Shows the fullscreen process map, called from the event listener after the dialog has loaded
        /// </summary>
        /// <returns></returns>
        public async Task ShowFullscreenProcessMap()
        {
            await Task.Delay(10);

            FullScreenDialogOpened = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        #endregion Fullscreen

        /// <summary>
        /// Set by ExportAsImage to block overlapping exports; cleared only when a matching
        /// ExportImageFinishedEvent arrives.
        /// </summary>
        public bool IsExporting { get; private set; }

        private async Task HandleExportImageFinishedEvent(ExportImageFinishedEvent x)
        {
            // Events for other element ids are ignored, so one map's export finishing does not
            // reset another map. The zoom is reset to undo the zoom-in applied for export.
            if (ProcessMapReference?.ElementID != null && x.ElementId == ProcessMapReference.ElementID)
            {
                await Task.Delay(10);
                await ProcessMapReference.ZoomReset();
                await Task.Delay(10);

                IsExporting = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Resets the zoom, zooms in three times with short pauses, then publishes the export
        /// request with the map element id and this component's container id. The flow finishes in
        /// HandleExportImageFinishedEvent.
        /// </summary>
        public async Task ExportAsImage()
        {
            if (IsExporting) return;

            IsExporting = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            if (ProcessMapReference != null)
            {
                await ProcessMapReference.ZoomReset();
                await Task.Delay(10);
                await ProcessMapReference.ZoomIn();
                await Task.Delay(10);
                await ProcessMapReference.ZoomIn();
                await Task.Delay(10);
                await ProcessMapReference.ZoomIn();

                SessionBus.Publish(new ExportImageDialogEvent
                {
                    ElementId = ProcessMapReference.ElementID,
                    ParentElementId = ProcessMapContainerId
                });
            }
        }

        public void Dispose()
        {
            // Removes every session-bus subscription taken in OnInitializedAsync.
            SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
        }

        #region Conformance Overlay

        /// <summary>
        /// Whether conformance calculation is in progress
        /// </summary>
        private bool IsCalculatingConformance { get; set; }

        /// <summary>
        /// Conformance color for valid transitions (green)
        /// </summary>
        private const string CONFORMANCE_VALID_COLOR = "#22c55e";

        /// <summary>
        /// Conformance color for missing transitions (red)
        /// </summary>
        private const string CONFORMANCE_MISSING_COLOR = "#ef4444";

        /// <summary>
        /// Toggles the conformance overlay on/off
        /// </summary>
        private async Task ToggleConformanceView()
        {
            // Turning the overlay off clears ConformanceData so GetEdgeColor skips the overlay
            // branch. Turning it on calculates it. The parent is notified in both cases, including
            // when the calculation failed.
            if (ProcessMapSettings == null) return;

            if (ProcessMapSettings.ShowConformanceOverlay)
            {
                // Turn off conformance view - restore original colors
                ProcessMapSettings.ShowConformanceOverlay = false;
                ProcessMapSettings.ConformanceData = null;
                await RefreshProcessMapEdgeColors();
            }
            else
            {
                // Turn on conformance view - calculate and apply
                await CalculateAndShowConformance();
            }

            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
        }

        /// <summary>
        /// Calculates conformance using the token replay algorithm and applies it to the process map
        /// </summary>
        private async Task CalculateAndShowConformance()
        {
            // Runs a token-replay conformance calculation and stores the result as overlay data in
            // settings. It shows a busy state while it works, and failures are only logged.
            if (InputCaseView == null || ProcessMapSettings == null) return;

            try
            {
                IsCalculatingConformance = true;
                await InvokeAsync(StateHasChanged);

                // Calculate conformance using the token replay algorithm on background thread
                var calculator = new valdetor.Engine.FilterAndCalculator.Calculators.Conformance.CalculatorTokenReplayConformance();
                // The replay uses the full InputCaseView, not the filtered layout; only
                // DisplayedCases reflects the layout.
                var result = await Task.Run(() => calculator.Calculate(InputCaseView));

                // Calculate total cases and displayed cases for transparency
                var totalCases = InputCaseView?.Rows?.Count ?? 0;
                // With 1000 input rows and a layout case view of 200, the totals are 1000 and 200;
                // before any layout exists both are 1000.
                var displayedCases = LayoutCaseView?.Rows?.Count ?? totalCases;

                // Create conformance overlay data
                ProcessMapSettings.ConformanceData = new ConformanceOverlayData
                {
                    Fitness = result.Fitness,
                    PerfectFitTraces = result.PerfectFitTraces,
                    TracesReplayed = result.TracesReplayed,
                    TotalCasesInDataset = totalCases,
                    DisplayedCases = displayedCases,
                    MissingTransitions = result.TopMissingTransitions?.Select(t => new MissingTransitionEdgeInfo
                    {
                        FromActivity = t.FromActivity ?? "",
                        ToActivity = t.ToActivity ?? "",
                        Count = t.Count,
                        Percentage = t.Percentage
                    }).ToList() ?? new List<MissingTransitionEdgeInfo>(),
                    CalculatedAt = DateTime.Now
                };

                // The flag is set only after the data is stored; if the calculation throws, the
                // flag keeps its previous value.
                ProcessMapSettings.ShowConformanceOverlay = true;

                // Refresh edge colors to show conformance overlay
                await RefreshProcessMapEdgeColors();
            }
            catch (Exception e)
            {
                Log?.LogError(e, "Failed to calculate conformance");
            }
            finally
            {
                // Cleared in finally, so the busy indicator ends even when the calculation fails.
                IsCalculatingConformance = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Gets the conformance color for an edge based on its source and target activities
        /// </summary>
        /// <param name="fromActivity">Source activity name</param>
        /// <param name="toActivity">Target activity name</param>
        /// <returns>Green for valid transitions, red for missing transitions</returns>
        private string GetConformanceEdgeColor(string fromActivity, string toActivity)
        {
            if (ProcessMapSettings?.ConformanceData == null)
            {
                // Without conformance data this returns the settings' default colour, or the valid
                // colour when no default is set.
                return ProcessMapSettings?.DefaultEdgeBackgroundColor ?? CONFORMANCE_VALID_COLOR;
            }

            // Check if this transition is in the missing transitions list
            if (ProcessMapSettings.ConformanceData.IsTransitionMissing(fromActivity, toActivity))
            {
                return CONFORMANCE_MISSING_COLOR;
            }

            // Valid transition - return green
            return CONFORMANCE_VALID_COLOR;
        }

        /// <summary>
        /// Refreshes the edge colors on the process map
        /// </summary>
        private async Task RefreshProcessMapEdgeColors()
        {
            // Refresh all edge colors by triggering edge color recalculation
            if (RenderedValdetorEdges != null)
            {
                // Edges are refreshed one at a time, each awaited in turn, before a single render
                // at the end.
                foreach (var edge in RenderedValdetorEdges)
                {
                    await edge.RefreshEdgeColor();
                }
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Gets the CSS class for the conformance button based on active state
        /// </summary>
        private string GetConformanceButtonClass()
        {
            if (ProcessMapSettings?.ShowConformanceOverlay == true)
            {
                return "tw-text-green-500 tw-font-bold";
            }

            return "";
        }

        /// <summary>
        /// Gets the CSS class for the fitness score display based on value
        /// </summary>
        private string GetFitnessColorClass()
        {
            // A fitness of 0.95 gives green, 0.8 gives yellow, and 0.5 gives red; with no
            // conformance data the value is 0, so the class is red.
            var fitness = ProcessMapSettings?.ConformanceData?.Fitness ?? 0;
            if (fitness >= 0.9)
            {
                return "tw-text-green-500";
            }
            if (fitness >= 0.7)
            {
                return "tw-text-yellow-500";
            }

            return "tw-text-red-500";
        }

        #endregion Conformance Overlay

        #region Flow Animation

        // Flow simulation constants and state
        private const double SIMULATION_DURATION_SECONDS = 120.0;
        /// <summary>
        /// Fires on thread-pool threads, which is why UpdateSimulationProgress pushes its render
        /// through InvokeAsync; it is disposed on completion or stop.
        /// </summary>
        private System.Threading.Timer _simulationTimer;
        /// <summary>
        /// Wall-clock start of playback; progress is derived from time elapsed since this moment,
        /// not from the number of ticks.
        /// </summary>
        private DateTime _simulationStartTime;
        private bool _flowSimulationPlaying;

        /// <summary>
        /// Toggles the flow animation on/off
        /// </summary>
        private async Task ToggleFlowAnimation()
        {
            if (ProcessMapSettings == null) return;

            // The flag is flipped first, so the branch below acts on the new value.
            ProcessMapSettings.ShowFlowAnimation = !ProcessMapSettings.ShowFlowAnimation;

            if (ProcessMapSettings.ShowFlowAnimation)
            {
                await StartFlowSimulation();
            }
            else
            {
                StopFlowSimulation();
            }

            await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Starts the process flow simulation with 2 minute duration
        /// </summary>
        private async Task StartFlowSimulation()
        {
            // Resets progress, computes the total duration, maximum edge case count and date
            // range, then starts a timer whose first tick is immediate and later ticks come every
            // 100 ms.
            if (ProcessMapSettings == null) return;

            // Calculate total process duration for display
            ProcessMapSettings.FlowTotalDuration = CalculateTotalProcessDuration();
            ProcessMapSettings.FlowMaxEdgeCaseCount = CalculateMaxEdgeCaseCount();
            ProcessMapSettings.FlowElapsedPercent = 0;
            ProcessMapSettings.FlowCurrentElapsedTime = TimeSpan.Zero;
            ProcessMapSettings.SimulationState = FlowSimulationState.Playing;

            // Calculate date range from cases
            CalculateDateRangeFromCases();

            _simulationStartTime = DateTime.Now;
            _flowSimulationPlaying = true;

            // Start timer to update simulation progress (every 100ms)
            _simulationTimer = new System.Threading.Timer(
                async _ => await UpdateSimulationProgress(),
                null,
                TimeSpan.Zero,
                TimeSpan.FromMilliseconds(100));

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Calculates the date range from the cases in the map layout
        /// </summary>
        private void CalculateDateRangeFromCases()
        {
            if (ProcessMapSettings == null) return;

            // Use the layout case view (reduced cases after filtering)
            var caseView = MapLayoutWorker?.FinalLayout?.CaseView ?? InputCaseView;

            if (caseView == null || caseView.Rows == null || caseView.Rows.Count == 0)
            {
                // Default to last 30 days if no data
                ProcessMapSettings.FlowStartDateTime = DateTime.Now.AddDays(-30);
                ProcessMapSettings.FlowEndDateTime = DateTime.Now;
                ProcessMapSettings.FlowCurrentDateTime = ProcessMapSettings.FlowStartDateTime;
                return;
            }

            // Find min and max case start/end times
            var minTime = DateTime.MaxValue;
            var maxTime = DateTime.MinValue;

            // Takes the earliest case start and the latest case end across all rows. If every case
            // starts and ends at the same instant, minTime equals maxTime and the range is
            // stretched to one day below.
            foreach (var row in caseView.Rows)
            {
                var caseStart = row.CalcCaseStartTime();
                var caseEnd = row.CalcCaseEndTime();

                if (caseStart < minTime)
                    minTime = caseStart;

                if (caseEnd > maxTime)
                    maxTime = caseEnd;
            }

            // Set defaults if no valid dates found
            if (minTime == DateTime.MaxValue)
                minTime = DateTime.Now.AddDays(-30);

            if (maxTime == DateTime.MinValue)
                maxTime = DateTime.Now;

            // Ensure we have at least some duration
            if (minTime >= maxTime)
                maxTime = minTime.AddDays(1);

            ProcessMapSettings.FlowStartDateTime = minTime;
            ProcessMapSettings.FlowEndDateTime = maxTime;
            ProcessMapSettings.FlowCurrentDateTime = minTime;
        }

        /// <summary>
        /// Updates the simulation progress based on elapsed time (called every 100ms)
        /// </summary>
        private async Task UpdateSimulationProgress()
        {
            if (ProcessMapSettings == null) return;

            var elapsed = DateTime.Now - _simulationStartTime;
            var percent = elapsed.TotalSeconds / SIMULATION_DURATION_SECONDS;

            if (percent >= 1.0)
            {
                // Simulation complete
                ProcessMapSettings.FlowElapsedPercent = 1.0;
                ProcessMapSettings.FlowCurrentElapsedTime = ProcessMapSettings.FlowTotalDuration;
                ProcessMapSettings.FlowCurrentDateTime = ProcessMapSettings.FlowEndDateTime;
                ProcessMapSettings.SimulationState = FlowSimulationState.Completed;
                _flowSimulationPlaying = false;

                _simulationTimer?.Dispose();
                _simulationTimer = null;

                // Clear queue indicators when simulation completes
                try
                {
                    if (ProcessMapReference?.RenderedEdges != null)
                    {
                        foreach (var edge in ProcessMapReference.RenderedEdges)
                        {
                            edge.UpdateWaitingCount(0, SIMULATION_DURATION_SECONDS);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log?.LogError(e, "Error clearing edge queue indicators after simulation");
                }
            }
            else
            {
                // Update progress
                ProcessMapSettings.FlowElapsedPercent = percent;
                // Over a 4-day date range with a 10-hour FlowTotalDuration, percent 0.25 gives an
                // elapsed time of 2.5 hours and a current date one day after FlowStartDateTime.
                ProcessMapSettings.FlowCurrentElapsedTime = TimeSpan.FromTicks(
                    (long)(ProcessMapSettings.FlowTotalDuration.Ticks * percent));

                // Calculate and set the current simulation date/time
                var startTicks = ProcessMapSettings.FlowStartDateTime.Ticks;
                var endTicks = ProcessMapSettings.FlowEndDateTime.Ticks;
                var dateRangeTicks = endTicks - startTicks;
                ProcessMapSettings.FlowCurrentDateTime = ProcessMapSettings.FlowStartDateTime.AddTicks((long)(dateRangeTicks * percent));

                // Update queue indicators on edges
                try
                {
                    if (ProcessMapReference?.RenderedEdges != null)
                    {
                        foreach (var edge in ProcessMapReference.RenderedEdges)
                        {
                            // Queue indicator errors are logged but do not stop the progress
                            // render below.
                            edge.UpdateWaitingCount(percent, SIMULATION_DURATION_SECONDS);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log?.LogError(e, "Error updating edge queue indicators during flow simulation");
                }
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stops the flow simulation
        /// </summary>
        private void StopFlowSimulation()
        {
            _simulationTimer?.Dispose();
            _simulationTimer = null;
            _flowSimulationPlaying = false;

            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.SimulationState = FlowSimulationState.Stopped;
                ProcessMapSettings.FlowElapsedPercent = 0;
                ProcessMapSettings.FlowCurrentElapsedTime = TimeSpan.Zero;
                ProcessMapSettings.FlowCurrentDateTime = ProcessMapSettings.FlowStartDateTime;
            }
        }

        /// <summary>
        /// Stops the simulation and resets to 0
        /// </summary>
        private async Task HandleStopSimulation()
        {
            StopFlowSimulation();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Replays the flow simulation from the beginning
        /// </summary>
        private async Task ReplayFlowSimulation()
        {
            // Stop any current simulation
            StopFlowSimulation();

            // Start fresh
            await StartFlowSimulation();
        }

        /// <summary>
        /// Calculates the total process duration based on edge duration aggregates
        /// </summary>
        private TimeSpan CalculateTotalProcessDuration()
        {
            // Sum up all edge duration aggregates to get total process time
            // This is a rough estimate - actual process time depends on parallel activities
            if (MapLayoutWorker?.FinalLayout?.Edges == null)
            {
                return TimeSpan.FromHours(24); // Default to 24 hours
            }

            // Only edges with a DurationAggregate count: edges of 2 h, 3 h and none give 5 h, and
            // a zero or negative sum falls back to the 24-hour default.
            var totalTicks = MapLayoutWorker.FinalLayout.Edges
                .Where(e => e.DurationAggregate.HasValue)
                .Sum(e => e.DurationAggregate.Value.Ticks);

            if (totalTicks <= 0)
            {
                return TimeSpan.FromHours(24); // Default to 24 hours
            }

            return TimeSpan.FromTicks(totalTicks);
        }

        /// <summary>
        /// Calculates the maximum case count across all edges
        /// </summary>
        private int CalculateMaxEdgeCaseCount()
        {
            if (MapLayoutWorker?.FinalLayout?.Edges == null)
            {
                return 1;
            }

            // Edge counts of 0, 4 and 9 give 9. All zeros or no edges give 1 through
            // DefaultIfEmpty, and Math.Max keeps the result at 1 or more.
            var maxCases = MapLayoutWorker.FinalLayout.Edges
                .Where(e => e.CaseCount > 0)
                .Select(e => e.CaseCount)
                .DefaultIfEmpty(1)
                .Max();

            return Math.Max(1, maxCases);
        }

        /// <summary>
        /// Formats the current simulation date/time for display (dateTime: 27/11/2024 20:23:43)
        /// </summary>
        private string FormatSimulationTime()
        {
            if (ProcessMapSettings == null) return "-";

            var dateTime = ProcessMapSettings.FlowCurrentDateTime;

            // If no valid date is set, return dash
            if (dateTime == DateTime.MinValue)
                return "-";

            // A range of 36 hours (1.5 days) shows the date only, while a range of 20 hours shows
            // date and time; a range of exactly one day also shows date and time.
            var totalDays = (ProcessMapSettings.FlowEndDateTime - ProcessMapSettings.FlowStartDateTime).TotalDays;

            if (totalDays > 1)
            {
                return FormatDate(dateTime); // For multi-day processes show date only
            }
            else
            {
                return FormatDateTime(dateTime); // For sub-day processes show date and time
            }
        }

        private string FormatDate(DateTime dateTime)
        {
            // The culture code comes from the tenant's format setting; CultureInfo.GetCultureInfo
            // throws CultureNotFoundException for an unknown name.
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(TenantId.HasValue ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(TenantId.Value) : "en-US");
            return dateTime.ToString("d", cultureInfo);
        }

        private string FormatDateTime(DateTime dateTime)
        {
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(TenantId.HasValue ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(TenantId.Value) : "en-US");
            return dateTime.ToString("g", cultureInfo);
        }

        /// <summary>
        /// Gets the CSS class for the flow animation button based on active state
        /// </summary>
        private string GetFlowButtonClass()
        {
            if (ProcessMapSettings?.ShowFlowAnimation == true)
            {
                return "tw-text-blue-500 tw-font-bold";
            }

            return "";
        }

        #endregion Flow Animation

        #region Video Recording

        // Video recording constants
        private const int RECORDING_FPS = 15;
        /// <summary>
        /// With 15 FPS, RecordingTotalFrames is 15 * 60 = 900 frames.
        /// </summary>
        private const double RECORDING_DURATION_SECONDS = 60.0;

        // Video recording state
        private bool _isRecording;
        /// <summary>
        /// Set by StopAndSaveRecording and checked at the start of each loop frame, so a stop takes
        /// effect before the next frame is drawn.
        /// </summary>
        private bool _stopRecordingRequested;
        /// <summary>
        /// Lets the recorder JavaScript call the JSInvokable progress and error callbacks below;
        /// disposed when recording finalizes or is cleaned up.
        /// </summary>
        private DotNetObjectReference<ValdetorProcessMap> _recordingDotNetRef;

        /// <summary>
        /// Starts video recording with high-FPS capture during JavaScript encoding
        /// </summary>
        private async Task StartRecording()
        {
            // Drives the simulation frame by frame instead of by timer. It starts the JavaScript
            // recorder on this component's container and runs the capture loop. The whole
            // recording and finalization, including the status delay, completes before this method
            // returns.
            if (_isRecording || ProcessMapSettings == null)
                return;

            _isRecording = true;
            _stopRecordingRequested = false;
            ProcessMapSettings.IsRecording = true;
            ProcessMapSettings.RecordingProgress = 0;
            ProcessMapSettings.RecordingStatus = "Initializing...";
            ProcessMapSettings.RecordingTotalFrames = RECORDING_FPS * (int)RECORDING_DURATION_SECONDS;
            ProcessMapSettings.RecordingCurrentFrame = 0;

            // Force-initialize simulation state (don't use StartFlowSimulation() which uses system time)
            StopFlowSimulation();
            ProcessMapSettings.ShowFlowAnimation = true;
            ProcessMapSettings.FlowTotalDuration = CalculateTotalProcessDuration();
            ProcessMapSettings.FlowMaxEdgeCaseCount = CalculateMaxEdgeCaseCount();
            ProcessMapSettings.FlowElapsedPercent = 0;
            ProcessMapSettings.SimulationState = FlowSimulationState.Playing;

            // Calculate date range from cases
            CalculateDateRangeFromCases();

            // Trigger re-render with simulation active
            await InvokeAsync(StateHasChanged);

            // Create dotnet reference for callbacks
            _recordingDotNetRef = DotNetObjectReference.Create(this);

            var containerId = ProcessMapContainerId;
            var options = new { fps = RECORDING_FPS, totalFrames = ProcessMapSettings.RecordingTotalFrames };

            try
            {
                // ProcessMapContainerId is assigned in OnInitializedAsync, so it can only be empty
                // before initialization.
                if (string.IsNullOrEmpty(containerId))
                {
                    await CleanupRecording("Process map container not available");
                    return;
                }

                // Initialize video recorder with MediaRecorder
                var started = await JSRuntime.InvokeAsync<bool>(
                    "processMapRecorder.startRecording",
                    containerId,
                    _recordingDotNetRef,
                    options);

                // A false result from the recorder ends the attempt through CleanupRecording
                // without entering the loop.
                if (!started)
                {
                    Log?.LogWarning("Video recorder failed to start for container: {ContainerId}", containerId);
                    await CleanupRecording("Failed to initialize video recorder - container element not found in DOM");
                    return;
                }

                Log?.LogInformation("Video recording started for container: {ContainerId}", containerId);

                // Update status to show we're recording
                ProcessMapSettings.RecordingStatus = "Recording...";
                await InvokeAsync(StateHasChanged);

                // Run the recording loop
                await RunRecordingLoop();
            }
            catch (Exception e)
            {
                Log?.LogError(e, "Error during video recording");
                await CleanupRecording("Recording error: " + e.Message);
            }
        }

        /// <summary>
        /// Runs the video recording loop - updates simulation at 15 FPS and captures frames via JS
        /// </summary>
        private async Task RunRecordingLoop()
        {
            // For frames 1 to N, percent is frame / N: frame 450 of 900 gives 0.5, putting the
            // current date at the middle of the range, and the last frame reaches exactly 1.0.
            if (ProcessMapSettings == null)
                return;

            var totalFrames = ProcessMapSettings.RecordingTotalFrames;

            for (int frame = 1; frame <= totalFrames; frame++)
            {
                // Check if stop was requested
                if (_stopRecordingRequested)
                {
                    Log?.LogInformation("Recording stopped by user at frame {Frame}/{Total}", frame, totalFrames);
                    break;
                }

                // Calculate percent based on FPS (not seconds like timer version)
                var percent = (double)frame / totalFrames;

                // Update simulation state
                ProcessMapSettings.FlowElapsedPercent = percent;
                ProcessMapSettings.FlowCurrentElapsedTime = TimeSpan.FromTicks(
                    (long)(ProcessMapSettings.FlowTotalDuration.Ticks * percent));

                // Calculate and set current date/time
                var recStartTicks = ProcessMapSettings.FlowStartDateTime.Ticks;
                var recEndTicks = ProcessMapSettings.FlowEndDateTime.Ticks;
                var recDateRangeTicks = recEndTicks - recStartTicks;
                ProcessMapSettings.FlowCurrentDateTime = ProcessMapSettings.FlowStartDateTime.AddTicks((long)(recDateRangeTicks * percent));

                // Update queue indicators on edges
                if (ProcessMapReference?.RenderedEdges != null)
                {
                    foreach (var edge in ProcessMapReference.RenderedEdges)
                    {
                        // Edge indicators are given the recording duration here, not the timer
                        // simulation duration.
                        edge.UpdateWaitingCount(percent, RECORDING_DURATION_SECONDS);
                    }
                }

                // Trigger UI re-render for particles
                await InvokeAsync(StateHasChanged);
                await Task.Delay(10); // Short delay for any async rendering to complete

                // Capture frame via JavaScript
                try
                {
                    // A false capture only ends the loop if the recorder also reports a pending
                    // stop; otherwise the next frame is attempted.
                    var captured = await JSRuntime.InvokeAsync<bool>("processMapRecorder.captureFrame", frame);
                    if (!captured)
                    {
                        // JS returned false - capture failed or stopped
                        var isStopping = await JSRuntime.InvokeAsync<bool>("processMapRecorder.isStopRequested");
                        if (isStopping)
                        {
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log?.LogWarning(e, "Failed to capture frame {Frame}", frame);
                    // Continue trying to capture remaining frames
                }

                // Recorded even when the capture failed; OnRecordingProgress from JavaScript can
                // overwrite this value.
                ProcessMapSettings.RecordingCurrentFrame = frame;
            }

            // After loop completes (or was stopped), finalize recording
            await FinalizeRecording();
        }

        /// <summary>
        /// Stops recording and saves partial video
        /// </summary>
        private async Task StopAndSaveRecording()
        {
            // Only raises the stop flags and asks the recorder to stop; the running loop notices
            // at its next frame and then finalizes.
            if (!_isRecording)
                return;

            _stopRecordingRequested = true;

            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.IsStoppingRecording = true;
                ProcessMapSettings.RecordingStatus = "Stopping...";
            }

            // Request stop via JS
            await JSRuntime.InvokeVoidAsync("processMapRecorder.requestStop");
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Finalizes recording and downloads the video file
        /// </summary>
        private async Task FinalizeRecording()
        {
            // Switches from recording to encoding status. It asks the recorder for the finished
            // video URL and downloads it, then resets all recording and animation flags and
            // disposes the callback reference. The status message is cleared three seconds later.
            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.IsRecording = false;
                ProcessMapSettings.IsStoppingRecording = false;
                ProcessMapSettings.IsEncodingVideo = true; // Now encoding
                ProcessMapSettings.EncodingProgress = 0;
                ProcessMapSettings.RecordingStatus = "Generating video...";
                await InvokeAsync(StateHasChanged);
            }

            try
            {
                // Stop MediaRecorder and get video blob URL
                var result = await JSRuntime.InvokeAsync<RecordingResult>("processMapRecorder.finalizeRecording");

                if (!string.IsNullOrEmpty(result?.BlobUrl))
                {
                    // The file name uses the local time as yyyyMMdd_HHmmss between "process_flow_"
                    // and ".webm".
                    var filename = $"process_flow_{DateTime.Now:yyyyMMdd_HHmmss}.webm";

                    // Download the video
                    await JSRuntime.InvokeVoidAsync("processMapRecorder.downloadVideo", result.BlobUrl, filename);

                    // A duration of 12.34 is shown as "12.3s"; zero or a negative value shows
                    // "unknown".
                    var duration = result.Duration > 0 ? $"{result.Duration:F1}s" : "unknown";
                    Log?.LogInformation("Video recording saved: {Filename}, duration: {Duration}", filename, duration);

                    if (ProcessMapSettings != null)
                    {
                        ProcessMapSettings.RecordingStatus = $"Video saved! ({duration})";
                    }
                }
                else
                {
                    Log?.LogWarning("Video recording produced no output");

                    if (ProcessMapSettings != null)
                    {
                        ProcessMapSettings.RecordingStatus = "No video data captured";
                    }
                }
            }
            catch (Exception e)
            {
                Log?.LogError(e, "Error finalizing video recording");

                if (ProcessMapSettings != null)
                {
                    ProcessMapSettings.RecordingStatus = "Error: " + e.Message;
                }
            }

            // Reset recording state
            _isRecording = false;
            _stopRecordingRequested = false;

            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.IsRecording = false;
                ProcessMapSettings.IsStoppingRecording = false;
                ProcessMapSettings.IsEncodingVideo = false; // Done encoding
                ProcessMapSettings.EncodingProgress = 0;
                ProcessMapSettings.SimulationState = FlowSimulationState.Stopped;
                ProcessMapSettings.ShowFlowAnimation = false; // Turn off flow animation
                ProcessMapSettings.FlowElapsedPercent = 0;
            }

            // Clean up dotnet reference
            _recordingDotNetRef?.Dispose();
            _recordingDotNetRef = null;

            await InvokeAsync(StateHasChanged);

            // Clear status message after a delay
            await Task.Delay(3000);
            // The status is cleared after the delay only while settings still exist.
            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.RecordingStatus = null;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Cleans up recording state on error
        /// </summary>
        private async Task CleanupRecording(string errorMessage)
        {
            // Cancellation errors from JavaScript are ignored, so the local state reset below
            // still runs and the error message remains visible as the recording status.
            Log?.LogWarning("Recording cleanup: {Error}", errorMessage);

            try
            {
                await JSRuntime.InvokeVoidAsync("processMapRecorder.cancelRecording");
            }
            catch { /* Ignore cleanup errors */ }

            _isRecording = false;
            _stopRecordingRequested = false;

            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.IsRecording = false;
                ProcessMapSettings.RecordingStatus = errorMessage;
                ProcessMapSettings.SimulationState = FlowSimulationState.Stopped;
                ProcessMapSettings.ShowFlowAnimation = false;
            }

            _recordingDotNetRef?.Dispose();
            _recordingDotNetRef = null;

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// JS callback for recording progress updates
        /// </summary>
        [Microsoft.JSInterop.JSInvokable]
        public async Task OnRecordingProgress(int progress, int currentFrame, int totalFrames)
        {
            // Values reported by JavaScript overwrite the frame counters set by the loop.
            if (ProcessMapSettings != null)
            {
                ProcessMapSettings.RecordingProgress = progress;
                ProcessMapSettings.RecordingCurrentFrame = currentFrame;
                ProcessMapSettings.RecordingTotalFrames = totalFrames;
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// JS callback for recording errors
        /// </summary>
        [Microsoft.JSInterop.JSInvokable]
        public async Task OnRecordingError(string error)
        {
            // Any error reported by the recorder cancels the recording through CleanupRecording.
            Log?.LogError("Video recording error: {Error}", error);
            await CleanupRecording(error);
        }

        /// <summary>
        /// JS callback for encoding progress updates
        /// </summary>
        [Microsoft.JSInterop.JSInvokable]
        public async Task OnEncodingProgress(int progress, int currentFrame, int totalFrames)
        {
            if (ProcessMapSettings != null)
            {
                // The status text shows the encoder's frame position, for example "Encoding frame
                // 120 / 900".
                ProcessMapSettings.EncodingProgress = progress;
                ProcessMapSettings.RecordingStatus = $"Encoding frame {currentFrame} / {totalFrames}";
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Result object returned from video recording
        /// </summary>
        private class RecordingResult
        {
            /// <summary>
            /// Deserialized from the value returned by processMapRecorder.finalizeRecording.
            /// </summary>
            public string BlobUrl { get; set; }
            public int FrameCount { get; set; }
            public double Duration { get; set; }
        }

        #endregion Video Recording

        public async Task HandleAddFilter(FilterBlock filterBlock)
        {
            // Forwards the filter only when the parent bound a handler; otherwise the call does
            // nothing.
            if (this.OnFilterAdded.HasDelegate)
            {
                await this.OnFilterAdded.InvokeAsync(filterBlock);
            }
        }

        public async Task HandleRemoveFilter(FilterBlock filterBlock)
        {
            if (this.OnFilterRemoved.HasDelegate)
            {
                await this.OnFilterRemoved.InvokeAsync(filterBlock);
            }
        }

        /// <summary>
        /// Gets the initial selected variants for the Variant mode panel.
        /// Returns user's selection if available, otherwise returns top N variants based on TopVariantSelectionCount.
        /// </summary>
        private List<string> GetInitialSelectedVariants()
        {
            // If user has already selected variants, use those
            if (ProcessMapSettings?.SelectedVariants != null && ProcessMapSettings.SelectedVariants.Count > 0)
            {
                return ProcessMapSettings.SelectedVariants;
            }

            // Otherwise, return top N variants (0 means no variant selections will be returned)
            var topCount = TopVariantSelectionCount ?? 5;
            if (topCount < 1)
            {
                return new List<string>();
            }

            if (InputCaseView != null)
            {
                return TopVariants(InputCaseView, ProcessMapSettings.CurrentVariantFilter, topCount);
            }

            return new List<string>();
        }

        /// <summary>
        /// Counts cases per variant over the whole case view, applies the variant filter, and sorts
        /// by count descending, with null variants becoming "". For counts A 50, B 30, C 30, D 5
        /// and topN 2 the result is A then B, because the stable sort keeps B ahead of its tie C.
        /// </summary>
        public List<string> TopVariants(SuperCaseView caseView, VariantFilterEnum variantFilter, int topN)
        {
            var calculator = new valdetor.Engine.FilterAndCalculator.Calculators.Variants.CalculatorCaseFrequencyByVariant();
            var output = calculator.Calculate(caseView);

            var variantList = output.Variants.ToList();

            var variantList2 = ExecuteVariantFilter(variantFilter, variantList);

            return variantList2.OrderByDescending(x => x.Count).Select(x => x.Variant ?? "").Take(topN).ToList();
        }

        /// <summary>
        /// Filters variants based on the current VariantFilter setting
        /// </summary>
        private List<valdetor.Engine.FilterAndCalculator.Calculators.VariantInfo>
            ExecuteVariantFilter(VariantFilterEnum variantFilter, List<valdetor.Engine.FilterAndCalculator.Calculators.VariantInfo> variantList)
        {
            // Every filter judges a variant only by its SampleCase, and variants without one are
            // excluded under any filter; the default case returns the same list instance
            // unchanged.
            switch (variantFilter)
            {
                case VariantFilterEnum.ConformanceIssues:
                    // Show only variants with conformance issues
                    return variantList.Where(v =>
                        v.SampleCase != null && v.SampleCase.ConformanceIssueCount > 0).ToList();

                case VariantFilterEnum.NoConformancesIssues:
                    // Show only variants without conformance issues
                    return variantList.Where(v =>
                        v.SampleCase != null && v.SampleCase.GetConformanceIssues().Count() == 0).ToList();

                case VariantFilterEnum.SeverityHigh:
                    // Show variants with High severity conformance issues
                    return variantList.Where(v =>
                        v.SampleCase != null &&
                        v.SampleCase.GetValue("~calc~ConformanceIssueSeverity")?.ToString()?.Equals("High", StringComparison.OrdinalIgnoreCase) == true).ToList();

                case VariantFilterEnum.SeverityMedium:
                    // Show variants with Medium severity conformance issues
                    return variantList.Where(v =>
                        v.SampleCase != null &&
                        v.SampleCase.GetValue("~calc~ConformanceIssueSeverity")?.ToString()?.Equals("Medium", StringComparison.OrdinalIgnoreCase) == true).ToList();

                case VariantFilterEnum.SeverityLow:
                    // Show variants with Low severity conformance issues
                    return variantList.Where(v =>
                        v.SampleCase != null &&
                        v.SampleCase.GetValue("~calc~ConformanceIssueSeverity")?.ToString()?.Equals("Low", StringComparison.OrdinalIgnoreCase) == true).ToList();

                default:
                    // No filter - return all variants
                    return variantList;
            }
        }

        public string GetContainerId()
        {
            // Returns the child map's element id, which is separate from ProcessMapContainerId
            // used for recording and as the export parent.
            return ProcessMapReference?.ElementID;
        }

        #region Duration Mode Slider

        /// <summary>
        /// Returns true if the map is currently in Duration mode
        /// </summary>
        public bool IsDurationMode()
        {
            // True only when layout mode settings exist and their mode is Duration.
            return ProcessMapSettings?.LayoutModeSettings?.LayoutMode == ProcessMapLayoutMode.Duration;
        }

        /// <summary>
        /// Updates the activity percentage slider value and refreshes the process map display
        /// </summary>
        /// <param name="percentage">The new slider percentage value (0-100)</param>
        private async Task UpdateLayoutSliderActivities(float percentage)
        {
            try
            {
                // NoData is judged first on the nodes and edges from before the slider change, and
                // again on the new ones once the layout is recalculated.
                CheckForValidData();

                if (MapLayoutWorker != null)
                {
                    // The refresh begins before the new layout is built, so StartProcessMapRefresh
                    // uses the NoData value from the check above.
                    await StartProcessMapRefresh();

                    // Update the slider value in settings
                    ProcessMapSettings.SliderActivities = percentage;

                    // Recalculate layout with new slider values
                    MapLayoutWorker.CalculateLayoutUsingSliders(
                        ProcessMapSettings.SliderActivities ?? 0,
                        ProcessMapSettings.SliderEdges ?? 0
                    );

                    // A missing layout throws into the catch below, which reports the error to the
                    // user.
                    if (MapLayoutWorker.FinalLayout == null) throw new ArgumentNullException("A valid final Map Output is required");

                    Nodes = MapNodesFromLayout(MapLayoutWorker.FinalLayout?.Nodes)?.ToList();
                    Edges = MapEdgesFromLayout(MapLayoutWorker.FinalLayout?.Edges, Nodes)?.ToList();

                    // Validity is judged again on the newly built Nodes and Edges before the
                    // refresh completes.
                    CheckForValidData();

                    await EndProcessMapRefresh();

                    // Notify parent to update settings
                    if (OnMapSettingsChanged.HasDelegate)
                        await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }
        }

        /// <summary>
        /// Updates the edge percentage slider value and refreshes the process map display
        /// </summary>
        /// <param name="percentage">The new slider percentage value (0-100)</param>
        private async Task UpdateLayoutSliderEdges(float percentage)
        {
            // Mirrors UpdateLayoutSliderActivities but changes the edge slider, combining it with
            // the stored activity slider; its error message differs.
            try
            {
                CheckForValidData();

                if (MapLayoutWorker != null)
                {
                    await StartProcessMapRefresh();

                    // Update the slider value in settings
                    ProcessMapSettings.SliderEdges = percentage;

                    // Recalculate layout with new slider values
                    MapLayoutWorker.CalculateLayoutUsingSliders(
                        ProcessMapSettings.SliderActivities ?? 0,
                        ProcessMapSettings.SliderEdges ?? 0
                    );

                    if (MapLayoutWorker.FinalLayout == null) throw new ArgumentNullException("MapLayoutWorker.FinalLayout is null.");

                    Nodes = MapNodesFromLayout(MapLayoutWorker.FinalLayout?.Nodes)?.ToList();
                    Edges = MapEdgesFromLayout(MapLayoutWorker.FinalLayout?.Edges, Nodes)?.ToList();

                    // Checked on the rebuilt lists so an empty edge set at the new threshold shows
                    // "Data N/A".
                    CheckForValidData();

                    await EndProcessMapRefresh();

                    // Notify parent to update settings
                    if (OnMapSettingsChanged.HasDelegate)
                        await OnMapSettingsChanged.InvokeAsync(ProcessMapSettings);
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError("Unable to load map.", e);
            }
        }

        #endregion Duration Mode Slider
    }
}
