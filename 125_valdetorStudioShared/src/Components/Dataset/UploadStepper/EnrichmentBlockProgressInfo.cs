using System;

namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// Progress information for a single enrichment block execution in the timeline.
    /// </summary>
    public class EnrichmentBlockProgressInfo
    {
        /// <summary>
        /// The name of the enrichment block (e.g., "Add From DateTime Description").
        /// </summary>
        public required string BlockName { get; init; }

        /// <summary>
        /// The operator name from the block's attributes (e.g., "GetXDescription").
        /// Used for entity filtering and admin page linking.
        /// </summary>
        public required string OperatorName { get; init; }

        /// <summary>
        /// Zero-based index of this block in the execution pipeline.
        /// </summary>
        public int BlockIndex { get; set; }

        /// <summary>
        /// Total number of blocks in the execution pipeline.
        /// </summary>
        public int TotalBlocks { get; set; }

        /// <summary>
        /// Current execution status of this block.
        /// </summary>
        public EnrichmentBlockStatus Status { get; set; }

        /// <summary>
        /// Error message if the block failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Time elapsed executing this block in milliseconds.
        /// </summary>
        public long ElapsedMilliseconds { get; set; }

        /// <summary>
        /// Output text from the block execution (e.g., performance summary).
        /// </summary>
        public string OutputText { get; set; }

        /// <summary>
        /// Warning text from the block execution (non-fatal notices).
        /// </summary>
        public string WarningText { get; set; }
    }

    /// <summary>
    /// A single log entry in the enrichment execution log.
    /// </summary>
    public class EnrichmentLogEntry
    {
        /// <summary>
        /// When this event occurred.
        /// </summary>
        public DateTime Timestamp { get; init; }

        /// <summary>
        /// The name of the block this log entry refers to.
        /// </summary>
        public required string BlockName { get; init; }

        /// <summary>
        /// The status associated with this log entry.
        /// </summary>
        public EnrichmentBlockStatus Status { get; init; }

        /// <summary>
        /// Output text from the block execution.
        /// </summary>
        public string OutputText { get; init; }

        /// <summary>
        /// Error message if the block failed.
        /// </summary>
        public string ErrorMessage { get; init; }

        /// <summary>
        /// Warning text from the block execution.
        /// </summary>
        public string WarningText { get; init; }

        /// <summary>
        /// Time elapsed in milliseconds for this block.
        /// </summary>
        public long ElapsedMilliseconds { get; init; }
    }
}
