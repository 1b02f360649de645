namespace valdetor.Engine.EnrichmentAPI;

using System;

/// <summary>
/// Progress event data raised before and after each block runs in a notebook.
/// </summary>
public class EnrichmentBlockEventArgs : EventArgs
{
    /// <summary>
    /// The unique Id of the enrichment block that was executed.
    /// </summary>
    public Guid? BlockId { get; init; }

    /// <summary>
    /// The friendly name shown to the user for this block.
    /// </summary>
    public required string BlockName { get; init; }

    /// <summary>
    /// The type/operator name of the enrichment block.
    /// </summary>
    public required string OperatorName { get; init; }

    /// <summary>
    /// Zero-based index of this block within the notebook.
    /// </summary>
    public int BlockIndex { get; init; }

    /// <summary>
    /// Total number of blocks in the notebook.
    /// </summary>
    public int TotalBlocks { get; init; }

    /// <summary>
    /// Whether this event is for the start or completion of block execution.
    /// </summary>
    public EnrichmentBlockEventType EventType { get; init; }

    /// <summary>
    /// Error message if the block failed (non-null only when EventType is Completed and execution failed).
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Elapsed time in milliseconds (populated for Completed events).
    /// </summary>
    public long ElapsedMilliseconds { get; init; }

    /// <summary>
    /// Stdout output from the block execution (if any).
    /// </summary>
    public string? OutputText { get; init; }

    /// <summary>
    /// Warning text from the block execution (if any).
    /// </summary>
    public string? WarningText { get; init; }
}
