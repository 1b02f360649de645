/*
 * A Blazor component that lays out process nodes and the edges between them, and builds the view
 * in stages. On initialization it checks the templates, assigns DOM ids, resets nodes and edges,
 * and adds an in-anchor and an out-anchor for every edge segment. After the first render it
 * attaches pan and zoom in JavaScript. Child node wrappers then register through AddRenderedNode;
 * once all have registered, the edges are drawn through JS interop, and the returned connections
 * are grouped into merged edges. Child edge components register through AddRenderedEdge; when the
 * last one arrives, the view is reset and OnMapUILoaded fires. Failures go to ThrowErrorException,
 * which records and reports them instead of throwing, and a cancellation source cancelled on
 * disposal stops edge work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace valdetor.Super.ProcessMap
{
    public partial class ProcessMiningMapV303 : ComponentBase, IAsyncDisposable
    {
        #region Parameters
        /// <summary>
        /// Segments of the edges; CalculateNodePorts gives each one an out-anchor on its SourceNode
        /// and an in-anchor on its TargetNode. A null value becomes an empty list during
        /// initialization.
        /// </summary>
        [Parameter()]
        public List<EdgeSegment> Edges { get; set; }

        /// <summary>
        /// The number of nodes is compared with the registered wrappers to decide when nodes are
        /// rendered, and the largest X and Y values size the grid.
        /// </summary>
        [Parameter()]
        public List<ProcessNode> Nodes { get; set; }

        [Parameter()]
        public int VerticalSpacing { get; set; } = 20;

        [Parameter()]
        public int HorizontalSpacing { get; set; } = 20;

        /// <summary>
        /// Raised by ThrowErrorException with the new details, before ErrorMessage and HasError are
        /// set.
        /// </summary>
        [Parameter()]
        public EventCallback<ProcessMapExceptionDetails> OnException { get; set; }

        /// <summary>
        /// Raised from AddRenderedEdge once nodes and all merged edges have registered, after the
        /// zoom reset and a re-render.
        /// </summary>
        [Parameter()]
        public EventCallback OnMapUILoaded { get; set; }

        /// <summary>
        /// Raised only by ReportError, with the most recent ExceptionDetails; that value is null if
        /// no error has been recorded yet.
        /// </summary>
        [Parameter()]
        public EventCallback<ProcessMapExceptionDetails> OnReportError { get; set; }

        [Parameter()]
        public RenderFragment MapControls { get; set; }

        /// <summary>
        /// Required; when it is null, OnInitializedAsync reports an ArgumentNullException but keeps
        /// initializing.
        /// </summary>
        [Parameter()]
        public RenderFragment<ProcessNode> NodeTemplate { get; set; }

        [Parameter()]
        public RenderFragment<MergedEdge> EdgeLabelTemplate { get; set; }

        /// <summary>
        /// Hex value  ex: #5A5A89, or a valid Color name ex: Aqua
        /// </summary>
        [Parameter()]
        public string DefaultEdgeColor { get; set; }

        /// <summary>
        /// Disables rendering of the edges
        /// </summary>
        [Parameter()]
        public bool DisableEdges { get; set; }

        /// <summary>
        /// The content to render over the map when it is loading
        /// </summary>
        [Parameter()]
        public RenderFragment LoadingOverlay { get; set; }

        /// <summary>
        /// Enable the dot animation on loop over edges.
        /// </summary>
        [Parameter()]
        public bool ShowFlowAnimation { get; set; }

        /// <summary>
        /// Flow simulation play/pause state
        /// </summary>
        [Parameter()]
        public bool FlowSimulationPlaying { get; set; }

        /// <summary>
        /// Duration in seconds for one complete flow simulation cycle
        /// </summary>
        [Parameter()]
        public double FlowSimulationDurationSeconds { get; set; } = 60.0;

        /// <summary>
        /// Total process duration
        /// </summary>
        [Parameter()]
        public TimeSpan FlowTotalProcessDuration { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Maximum number of edge cases that a single case can animate on before being removed.
        /// Default is 1.
        /// </summary>
        [Parameter()]
        public int FlowMaxEdgeCaseCount { get; set; } = 1;

        /// <summary>
        /// Indicates a recording is in progress
        /// </summary>
        [Parameter()]
        public bool IsRecordingMode { get; set; }

        [Parameter()]
        public double? RecordingProgress { get; set; }

        /// <summary>
        /// Hide the map navigation controls
        /// </summary>
        [Parameter()]
        public bool HideControls { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Errors that occur managing the control.
        /// </summary>
        public string ErrorMessage
        {
            // Assigned only by ThrowErrorException, after the OnException callback has returned.
            get; private set;
        }

        /// <summary>
        /// Filled by AddRenderedNode; when its count equals Nodes.Count, NodesRendered becomes
        /// true.
        /// </summary>
        public List<ProcessNodeWrapper> RenderedNodes { get; set; }

        /// <summary>
        /// Created on first use by AddRenderedPorts, which only ever appends, so ports found on a
        /// recalculation are added after earlier ones.
        /// </summary>
        public List<ProcessAnchor> RenderedPorts { get; set; }

        /// <summary>
        /// Its count is compared with RenderedEdgeCount to decide when every merged edge has
        /// rendered.
        /// </summary>
        public List<EdgeComponent> RenderedEdges { get; set; }

        public List<ProcessEdgeLabelWrapper> RenderedLabels { get; set; }

        public bool HasError { get; set; }

        /// <summary>
        /// Largest node Y plus one; for example, nodes with Y values from 0 to 2 give 3 rows. Stays
        /// 0 when there are no nodes.
        /// </summary>
        private int RowCount { get; set; }

        /// <summary>
        /// Largest node X plus three; for example, nodes with X values from 0 to 4 give 7 columns.
        /// </summary>
        private int ColumnCount { get; set; }

        /// <summary>
        /// Created only when a JSRuntime was injected.
        /// </summary>
        private PanZoomJsInterop PanZoomJs { get; set; }

        /// <summary>
        /// Created only with a JSRuntime, and given ThrowErrorException as a delegate.
        /// </summary>
        private ProcessEdgeInterop ProcessEdgeJs { get; set; }
        #endregion

        #region ReadOnly Properties
        /// <summary>
        /// A new Guid for each initialization; it is embedded in ElementID and
        /// ConnectionContainerId so that several maps on one page get distinct element ids, and it
        /// is passed to the edge interop.
        /// </summary>
        public Guid ProcessMapId { get; private set; }

        public string ElementID { get; private set; }

        public string ConnectionContainerId { get; private set; }

        public bool EdgesInitialize { get; private set; }

        /// <summary>
        /// Maps a fade key to its CSS class; keys that are present give "xyz-in", and missing keys
        /// give the hidden class.
        /// </summary>
        public Dictionary<string, string> FaderClassList { get; private set; }

        /// <summary>
        /// The connections from the last InitializeEdges call, each linked to the EdgeSegment with
        /// the same SegmentId.
        /// </summary>
        public List<JSProcessConnection> ConnectionData { get; private set; }

        /// <summary>
        /// False while InitializeEdges runs and true afterwards, including when errors were
        /// reported along the way.
        /// </summary>
        public bool EdgeLoaded { get; private set; }

        public bool NodesRendered { get; private set; }

        [Inject]
        public ILogger<ProcessMiningMapV303> Logger { get; set; }

        [Inject]
        public IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Starts at 1 on the first log entry and goes up by one for each entry that is written, so
        /// log lines keep their call order.
        /// </summary>
        private int? LogTimingOrder { get; set; }
        public bool EdgesRendered { get; private set; }

        public bool MapUILoaded { get; set; }

        /// <summary>
        /// Null while CalculateMergedEdges is working, then set to the full list once every merged
        /// edge has been calculated.
        /// </summary>
        public List<MergedEdge> MergedEdges { get; private set; }

        /// <summary>
        /// The number of distinct EdgeId groups in the connection data; for example, segments with
        /// EdgeIds 7, 7 and 9 give 2.
        /// </summary>
        public int RenderedEdgeCount { get; private set; }

        public ProcessMapLayoutDebugInformation ProcessMapDebugger { get; private set; }

        public ProcessMapExceptionDetails ExceptionDetails { get; private set; }

        #endregion

        #region Const
        private const string NodeElementPrefix = "nodeElement_";
        /// <summary>
        /// Passed to the edge interop so that JavaScript can find port elements by this prefix.
        /// </summary>
        private const string PortElementPrefix = "portElement_";
        private const string EdgeElementPrefix = "edgeElement_";
        #endregion

        #region Private Fields
        /// <summary>
        /// Cancelled in DisposeAsync; InitializeEdges and CalculateMergedEdges check it, and its
        /// token goes to the JS edge call, so edge work stops after disposal.
        /// </summary>
        CancellationTokenSource cts = new();
        #endregion

        protected override async Task OnInitializedAsync()
        {
            try
            {
                ProcessMapDebugger = new ProcessMapLayoutDebugInformation();

                LogProcessMap("Process Map OnInitializedAsync");

                MapUILoaded = false;

                // A missing template is reported through ThrowErrorException rather than thrown,
                // so setup continues.
                if (NodeTemplate == null)
                {
                    await ThrowErrorException(new ArgumentNullException("An instance of node template must be passed in."));
                }

                if (EdgeLabelTemplate == null)
                {
                    await ThrowErrorException(new ArgumentNullException("An instance of edge label template must be passed in."));
                }

                if (string.IsNullOrEmpty(DefaultEdgeColor))
                {
                    DefaultEdgeColor = "#5A5A89";
                }

                ProcessMapId = Guid.NewGuid();
                ElementID = $"processMapContainer_{ProcessMapId}";
                ConnectionContainerId = $"processMapConnectionContainer_{ProcessMapId}";

                RenderedNodes = new List<ProcessNodeWrapper>();
                RenderedEdges = new List<EdgeComponent>();
                RenderedLabels = new List<ProcessEdgeLabelWrapper>();

                // Without a JSRuntime, both interop objects stay null; InitializeEdges then
                // reports that edges are not initialized.
                if (JSRuntime != null)
                {
                    PanZoomJs = new PanZoomJsInterop(JSRuntime);
                    ProcessEdgeJs = new ProcessEdgeInterop(JSRuntime, ThrowErrorException);
                }

                // Replacing null with empty lists lets the loops below and in CalculateNodePorts
                // run without null checks.
                Nodes ??= new List<ProcessNode>();
                Edges ??= new List<EdgeSegment>();

                // Max throws on an empty sequence, so the grid size is computed only when there
                // are nodes.
                if (Nodes.Any())
                {
                    ColumnCount = Nodes.Max(x => x.X) + 3;
                    RowCount = Nodes.Max(x => x.Y) + 1;
                }

                // Resetting comes before anchors are added, the same order RenderEdges uses when
                // it recalculates ports.
                ResetNodesAndEdges();
                await CalculateNodePorts();
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// Pan and zoom are attached on the first render because the container element with
        /// ElementID only exists in the DOM after that render; StateHasChanged then asks for
        /// another render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    if (PanZoomJs != null)
                    {
                        await PanZoomJs.InitializePanZoom(ElementID);
                    }

                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        private void ResetNodesAndEdges()
        {
            LogProcessMap("Process Map ResetNodesAndEdges");
            Nodes?.ForEach(x => x.Reset());
            Edges?.ForEach(x => x.ResetEdge());
        }

        private async Task CalculateNodePorts()
        {
            try
            {
                LogProcessMap("Process Map CalculateNodePorts");

                if (Nodes == null)
                {
                    LogProcessMap("Process Map Nodes null");
                    return;
                }

                if (Edges == null)
                {
                    LogProcessMap("Process Map Edge null");
                    return;
                }

                // The first null edge, source or target is reported and ends the whole
                // calculation; anchors already added stay in place, and ArrangeAnchors is not
                // called.
                foreach (var edge in Edges)
                {
                    if (edge == null)
                    {
                        await ThrowErrorException(new ArgumentNullException("Unable to calculate node ports edge"));
                        return;
                    }

                    if (edge?.SourceNode == null)
                    {
                        await ThrowErrorException(new ArgumentNullException("Unable to calculate node ports SourceNode"));
                        return;
                    }

                    if (edge?.TargetNode == null)
                    {
                        await ThrowErrorException(new ArgumentNullException("Unable to calculate node ports TargetNode"));
                        return;
                    }

                    if (edge.SourceNode.Anchors == null)
                    {
                        edge.SourceNode.Anchors = new List<ProcessAnchor>();
                    }

                    LogProcessMap($"CalculateNodePorts: Adding new source anchor | EdgeId:{edge.EdgeId} EdgeSegmentId:{edge.SegmentId}");
                    // Each edge adds one anchor to each end; for example, a node with three
                    // outgoing and two incoming segments receives five anchors in this pass.
                    edge.SourceNode.Anchors.Add(new ProcessAnchor(edge, PortType.OutPort));
                    LogProcessMap($"CalculateNodePorts: Added new source anchor | EdgeId:{edge.EdgeId} EdgeSegmentId:{edge.SegmentId}");

                    if (edge.TargetNode.Anchors == null)
                    {
                        edge.TargetNode.Anchors = new List<ProcessAnchor>();
                    }

                    LogProcessMap($"CalculateNodePorts: Adding new target anchor | EdgeId:{edge.EdgeId} EdgeSegmentId:{edge.SegmentId}");
                    edge.TargetNode.Anchors.Add(new ProcessAnchor(edge, PortType.InPort));
                    LogProcessMap($"CalculateNodePorts: Added new target anchor | EdgeId:{edge.EdgeId} EdgeSegmentId:{edge.SegmentId}");

                    // Ports are recorded only for edges whose InPort and OutPort are both set at
                    // this point.
                    if (edge != null && edge.InPort != null && edge.OutPort != null)
                    {
                        await AddRenderedPorts(edge.InPort);
                        await AddRenderedPorts(edge.OutPort);
                    }
                }

                // Anchors are arranged only after every edge has added its anchors, so each node
                // arranges its complete set.
                foreach (ProcessNode node in Nodes)
                {
                    node.ArrangeAnchors();
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// Asks JavaScript to draw the edge segments, links each returned connection to its segment
        /// by SegmentId, stores the connections and calculates merged edges from them.
        /// </summary>
        private async Task InitializeEdges()
        {
            try
            {
                LogProcessMap("Process Map InitializeEdges");

                EdgeLoaded = false;

                if (ProcessEdgeJs != null && Edges != null)
                {
                    // After cancellation the JS call is skipped, but EdgeLoaded is still set to
                    // true below.
                    if (cts != null && !cts.IsCancellationRequested)
                    {
                        List<JSProcessConnection> connectionData = await ProcessEdgeJs.InitializeEdges(ProcessMapId, ElementID, Edges, PortElementPrefix, cts.Token, this);

                        if (connectionData != null)
                        {
                            foreach (var connection in connectionData)
                            {
                                LogProcessMap("InitializeEdges: Getting edge form connectionData " + connection.SegmentId);

                                // If several segments share a SegmentId, the first one found is
                                // linked.
                                EdgeSegment edge = Edges.FirstOrDefault(x => x.SegmentId == connection.SegmentId);

                                if (edge != null)
                                {
                                    connection.Edge = edge;
                                    LogProcessMap("InitializeEdges: Located edge form connectionData " + connection.SegmentId);
                                }
                                else
                                {
                                    // A connection with no matching segment is reported, its Edge
                                    // stays unset, and the loop continues with the next one.
                                    await ThrowErrorException(new ArgumentNullException("Unable to locate edge: SegmentId-" + connection?.SegmentId + "."));
                                }
                            }
                        }
                        else
                        {
                            LogProcessMap("InitializeEdges: ConnectionData is null.");
                        }

                        // Stored even when null; CalculateMergedEdges then reports an
                        // ArgumentNullException for it.
                        ConnectionData = connectionData;
                        await CalculateMergedEdges(connectionData);
                    }
                }
                else
                {
                    if (ProcessEdgeJs == null)
                    {
                        ArgumentNullException exception = new ArgumentNullException("ProcessEdgeJs not initialized.");
                        await ThrowErrorException(exception);
                    }

                    if (Edges == null)
                    {
                        ArgumentNullException exception = new ArgumentNullException("Edges are null.");
                        await ThrowErrorException(exception);
                    }
                }

                EdgeLoaded = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        #region Public Commands

        /// <summary>
        /// ElementID is null until OnInitializedAsync has run, so zooming before that does nothing.
        /// </summary>
        public async Task ZoomIn()
        {
            try
            {
                if (ElementID != null)
                {
                    await PanZoomJs.ZoomIn(ElementID);
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        public async Task ZoomOut()
        {
            try
            {
                if (ElementID != null)
                {
                    await PanZoomJs.ZoomOut(ElementID);
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        public async Task ZoomReset()
        {
            try
            {
                await PanZoomJs.ZoomReset(ElementID);
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// A null wrapper is ignored; the list is created on first use.
        /// </summary>
        public async Task AddRenderedLabels(ProcessEdgeLabelWrapper edgeLabelWrapper)
        {
            try
            {
                if (RenderedLabels == null)
                {
                    RenderedLabels = new List<ProcessEdgeLabelWrapper>();
                }

                if (edgeLabelWrapper != null)
                {
                    RenderedLabels.Add(edgeLabelWrapper);
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// Called once for each node wrapper. When the count reaches Nodes.Count (for example, the
        /// fourth call with four nodes), NodesRendered becomes true and stays true, so that call
        /// and every later call go on to the edge step.
        /// </summary>
        public async Task AddRenderedNode(ProcessNodeWrapper nodeWrapper)
        {
            try
            {
                if (RenderedNodes == null)
                {
                    RenderedNodes = new List<ProcessNodeWrapper>();
                }

                // A null wrapper is still added and counts toward the total.
                RenderedNodes.Add(nodeWrapper);

                if (Nodes != null)
                {
                    if (RenderedNodes.Count == Nodes.Count)
                    {
                        NodesRendered = true;
                    }
                }
                else
                {
                    await ThrowErrorException(new Exception("Node Data N/A", new ArgumentNullException(nameof(Nodes))));
                }

                if (NodesRendered)
                {
                    //Only render the edges when the nodes have rendered
                    if (!DisableEdges)
                    {
                        await RenderEdges();
                    }
                    else if (PanZoomJs != null)
                    {
                        await ZoomReset();
                    }

                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// If any segment still lacks an in-port or an out-port, ports are rebuilt from scratch
        /// before the edges are initialized, because the edges depend on them.
        /// </summary>
        private async Task RenderEdges()
        {
            try
            {
                //Edges are dependent on the rendered nodes and ports
                if (Edges != null)
                {
                    if (Edges.Any(x => x.InPort == null || x.OutPort == null))
                    {
                        ResetNodesAndEdges();
                        await CalculateNodePorts();
                    }
                }

                await InitializeEdges();
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// Each edge component registers here; when the count equals RenderedEdgeCount (for
        /// example, the second call with two merged edges) and the nodes are rendered, the view is
        /// reset and the map is marked as loaded.
        /// </summary>
        public async Task AddRenderedEdge(EdgeComponent renderedEdge)
        {
            try
            {
                if (RenderedEdges == null)
                {
                    RenderedEdges = new List<EdgeComponent>();
                }

                RenderedEdges.Add(renderedEdge);

                if (Edges != null)
                {
                    if (RenderedEdges.Count == RenderedEdgeCount)
                    {
                        EdgesRendered = true;

                        if (NodesRendered && EdgesRendered)
                        {
                            await ZoomReset();
                            MapUILoaded = true;

                            //force an event to ensure other controls that are binding to datasources are loaded after the map.
                            await Task.Delay(1);
                            // InvokeAsync runs StateHasChanged on the renderer's dispatcher after
                            // the awaited delay.
                            await InvokeAsync(StateHasChanged);

                            await OnMapUILoaded.InvokeAsync();
                        }
                    }
                }
                else
                {
                    await ThrowErrorException(new Exception("Edge Data N/A", new ArgumentNullException(nameof(Edges))));
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        public async Task ReportError()
        {
            await OnReportError.InvokeAsync(ExceptionDetails);
        }

        /// <summary>
        /// Despite its name, it does not throw: it logs the message, stores the details together
        /// with the debug log, raises OnException, and then sets the error state. An exception from
        /// the OnException handler escapes before ErrorMessage and HasError are set.
        /// </summary>
        public async Task ThrowErrorException(Exception exception)
        {
            LogProcessMap("Exception Error: " + exception?.Message);

            ExceptionDetails = new ProcessMapExceptionDetails()
            {
                ErrorMessage = exception?.Message,
                Exception = exception,
                NodeEdgeDebugInformation = ProcessMapDebugger
            };

            await OnException.InvokeAsync(ExceptionDetails);

            ErrorMessage = exception?.Message;
            HasError = true;
        }

        /// <summary>
        /// A null port is only logged; the list is created on first use.
        /// </summary>
        public async Task AddRenderedPorts(ProcessAnchor nodePort)
        {
            try
            {
                if (nodePort != null)
                {
                    if (RenderedPorts == null)
                    {
                        RenderedPorts = new List<ProcessAnchor>();
                    }

                    LogProcessMap("AddRenderedPorts: adding nodePort");
                    RenderedPorts.Add(nodePort);
                    LogProcessMap("AddRenderedPorts: added nodePort");
                }
                else
                {
                    LogProcessMap("AddRenderedPorts: nodePort is null");
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        /// <summary>
        /// Cancels first so that running edge work sees the request, then releases the JS pan-zoom
        /// and edge resources. After Dispose, IsCancellationRequested still reads true, so the
        /// checks elsewhere skip their work.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                cts.Cancel();
                cts.Dispose();

                if (PanZoomJs != null)
                {
                    await PanZoomJs.DisposePanZoom(ElementID);
                }

                if (ProcessEdgeJs != null && ElementID != null)
                {
                    await ProcessEdgeJs.DisposeEdges(ElementID);
                }
            }
            catch (Exception ex)
            {
                await ThrowErrorException(ex);
            }
        }

        #endregion

        #region FadeClass
        /// <summary>
        /// The first add for a key wins, and repeated adds are ignored.
        /// </summary>
        public void AddFadeClass(string fadeClassKey)
        {
            if (FaderClassList == null)
            {
                FaderClassList = new Dictionary<string, string>();
            }

            if (!FaderClassList.ContainsKey(fadeClassKey))
            {
                FaderClassList.Add(fadeClassKey, "xyz-in");
            }
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public void RemoveFadeClass(string fadeClassKey)
        {
            if (FaderClassList == null)
            {
                FaderClassList = new Dictionary<string, string>();
            }

            FaderClassList.Remove(fadeClassKey);
        }

        /// <summary>
        /// Returns "xyz-in" for keys that have been added and the hidden class for any other key or
        /// when there is no list yet.
        /// </summary>
        public string GetFadeClass(string fadeClassKey)
        {
            if (FaderClassList == null)
            {
                return "xyz-out tw-hidden ";
            }

            if (FaderClassList.TryGetValue(fadeClassKey, out string value))
            {
                return value;
            }

            return "xyz-out tw-hidden";
        }
        #endregion

        /// <summary>
        /// Entries are numbered from 1. If ProcessMapLogInfo is null, the null-conditional call
        /// skips the whole argument, including the counter increment, so nothing is recorded and
        /// the numbering does not advance.
        /// </summary>
        internal void LogProcessMap(string message)
        {
            LogTimingOrder ??= 1;
            ProcessMapDebugger ??= new ProcessMapLayoutDebugInformation();
            ProcessMapDebugger.ProcessMapLogInfo?.Add($"Log# {LogTimingOrder++}: {message}");
        }

        /// <summary>
        /// Groups the connections by EdgeId and builds one MergedEdge per group, passing it the
        /// full connection set and the error reporter; the number of groups becomes
        /// RenderedEdgeCount, which AddRenderedEdge waits for.
        /// </summary>
        public async Task CalculateMergedEdges(IEnumerable<JSProcessConnection> connectionData)
        {
            LogProcessMap("CalculateMergedEdges: Started.");

            if (cts != null && !cts.IsCancellationRequested)
            {
                // Cleared first so that readers see null during the recalculation instead of a
                // stale list.
                MergedEdges = null;
                RenderedEdgeCount = 0;

                if (connectionData != null)
                {
                    var edges = connectionData.GroupBy(x => x.EdgeId);
                    RenderedEdgeCount = edges.Count();
                    var mergeEdge = edges.Select(x => new MergedEdge(x, connectionData, ThrowErrorException))?.ToList();
                    // Each Calculate call is awaited in turn, so MergedEdges is assigned below
                    // only after all of these calculations have finished.
                    foreach (var x in mergeEdge)
                    {
                        await x.Calculate();
                    }

                    MergedEdges = mergeEdge;
                }
                else
                {
                    await ThrowErrorException(new ArgumentNullException(nameof(connectionData)));
                }
            }
        }
    }
}
