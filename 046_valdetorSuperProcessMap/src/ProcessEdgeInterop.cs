/*
 * Imports the edge JS module lazily on first use and shares it across all calls. Edge segments
 * become connection records holding segment id, in-port id, out-port id and edge id. These are
 * sent to the client in batches of 50, and the position data the client returns for each batch is
 * collected. Errors in InitializeEdges go to the supplied callback, and null is returned instead
 * of an exception. DisposeAsync releases the module only if it was ever imported.
 */
using Microsoft.JSInterop;

namespace valdetor.Super.ProcessMap;

/// <summary>
///  Provides JavaScript (JSInterop) methods for rendering and managing process map edges.
/// </summary>
public class ProcessEdgeInterop : IAsyncDisposable
{
    /// <summary>
    /// Lazy makes the import run once, on the first read of Value; every later call awaits the same
    /// task and gets the same module reference.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;
    /// <summary>
    /// Receives exceptions that InitializeEdges, ConvertToJSEdge and DisposeEdges report rather
    /// than throw.
    /// </summary>
    public Func<Exception, Task> TriggerException { get; }

    public ProcessEdgeInterop(IJSRuntime jsRuntime, Func<Exception, Task> triggerException)
    {
        moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/valdetor/Super.ProcessMap/js/processEdge.js").AsTask());

        TriggerException = triggerException;
    }
        
    /// <summary>
    /// Initializes the provided edges on the client in chunks and returns the position data
    /// collected from the client.
    /// </summary>
    public async ValueTask<List<JSProcessConnection>?> InitializeEdges(Guid processMapId, string containerID, IEnumerable<EdgeSegment> edges, string portElementIdPrefix, CancellationToken cancellationToken, ProcessMiningMapV303 processInstance)
    {
        try
        {
            if (string.IsNullOrEmpty(containerID))
            {
                await TriggerException(new ArgumentNullException(nameof(containerID), "A valid containerID is required."));
            }

            Guid processRenderingId = Guid.NewGuid();
            var module = await moduleTask.Value;

            if (edges != null)
            {
                List<JSProcessConnection> processEdgesData = new List<JSProcessConnection>();
                IEnumerable<JSProcessConnection> jSEdges = await ConvertToJSEdge(edges, processInstance);
                // ConvertToJSEdge returns null when a segment lacks a port, so this throws and the
                // catch block below reports the failure.
                ArgumentNullException.ThrowIfNull(jSEdges, nameof(jSEdges));
                // Batches of 50 mean 120 edges go out as three client calls of 50, 50 and 20, and
                // the results are appended in that order.
                var chunks = jSEdges.Chunk(50);
                foreach (var chunk in chunks)
                {
                    // Cancellation is checked between batches; data already gathered from earlier
                    // batches is discarded and null is returned.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        processInstance.LogProcessMap("Process Map InitializeEdges Interopt: cancellationToken.IsCancellationRequested");
                        return null;
                    }

                    processInstance.LogProcessMap("Process Map InitializeEdges Interopt: Getting position data from client.");
                    // The token also goes to the interop call, so a pending batch can be
                    // cancelled; that exception reaches the catch below and yields null.
                    var edgesData = await module.InvokeAsync<List<JSProcessConnection>>("initializeEdges", cancellationToken, processMapId, containerID, chunk, portElementIdPrefix);
                    processInstance.LogProcessMap("Process Map InitializeEdges Interopt: Position data from client collected.");
                    processEdgesData.AddRange(edgesData);
                }

                return processEdgesData;
            }
            processInstance.LogProcessMap("Process Map InitializeEdges Interop Edges are null");
            return null;

        }
        catch (Exception ex)
        {
            await TriggerException(ex);
            return null;
        }
    }


    private async Task<IEnumerable<JSProcessConnection>> ConvertToJSEdge(IEnumerable<EdgeSegment> edgeSegments, ProcessMiningMapV303 processInstance)
    {
        var jsProcessEdges = new List<JSProcessConnection>();
        if (edgeSegments == null)
        {
            processInstance.LogProcessMap("ConvertToJSEdge edgeSegments is null");
            return jsProcessEdges;
        }
        foreach (var edgeSegment in edgeSegments)
        {
            // The null-conditional also covers a null segment, which is rejected here along with a
            // segment without an in-port.
            if (edgeSegment?.InPort == null)
            {
                await TriggerException(new ArgumentNullException(nameof(edgeSegment.InPort.Id), "Edge Segment needs a valid inport id. SegmentID:" + edgeSegment?.SegmentId));
                // A single bad segment stops the whole conversion, and no partial list is
                // returned.
                return null;
            }

            if (edgeSegment?.OutPort == null)
            {
                await TriggerException(new ArgumentNullException(nameof(edgeSegment.OutPort.Id), "Edge Segment needs a valid outport id. SegmentID:" + edgeSegment?.SegmentId));
                return null;
            }

            jsProcessEdges.Add(new JSProcessConnection(edgeSegment.SegmentId, edgeSegment.InPort.Id, edgeSegment.OutPort.Id, edgeSegment.EdgeId));
            processInstance.LogProcessMap($"ConvertToJSEdge added {nameof(edgeSegment.SegmentId)}:{edgeSegment.SegmentId} {nameof(edgeSegment.InPort)}:{edgeSegment.InPort.Id} {nameof(edgeSegment.OutPort.Id)}:{edgeSegment.OutPort.Id} {nameof(edgeSegment.EdgeId)}:{edgeSegment.EdgeId}");

        }
        return jsProcessEdges;
    }

    /// <summary>
    ///  Disposes the events and references to the provided edges. The elementID is not removed from the 
    ///  collection of initialized elements in the JS file.
    /// </summary>
    public async ValueTask DisposeEdges(string elementID)
    {
        if (string.IsNullOrEmpty(elementID))
        {
            await TriggerException(new ArgumentNullException(nameof(elementID), "A valid elemenID is required."));
        }
        // If no earlier call has read the module, this is where the import happens.
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("disposeEdges", elementID);
    }

    public async ValueTask DisposeAsync()
    {
        // Skips the import entirely when the module was never requested, so disposal never loads
        // the module just to release it.
        if (moduleTask.IsValueCreated)
        {
            var module = await moduleTask.Value;
            await module.DisposeAsync();
        }
    }

}
