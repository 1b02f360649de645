using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Response Dto for block reordering operation results
    /// </summary>
    public record ReorderBlocksResponse
    {
        /// <summary>
        /// ID of the notebook that was reordered
        /// </summary>
        [JsonPropertyName("notebookId")]
        public Guid NotebookId { get; set; }

        /// <summary>
        /// Total number of blocks processed
        /// </summary>
        [JsonPropertyName("blockCount")]
        public int BlockCount { get; set; }

        /// <summary>
        /// Complete block order information after reordering
        /// </summary>
        [JsonPropertyName("blockOrder")]
        public List<BlockOrderItem> BlockOrder { get; set; } = new();

        /// <summary>
        /// Whether execution was queued due to ExecuteAfterReorder = true
        /// </summary>
        [JsonPropertyName("executionQueued")]
        public bool ExecutionQueued { get; set; } = false;

        /// <summary>
        /// Execution ID if execution was queued
        /// </summary>
        [JsonPropertyName("executionId")]
        public Guid? ExecutionId { get; set; }

        /// <summary>
        /// Any warnings or non-critical issues during reordering
        /// </summary>
        [JsonPropertyName("warnings")]
        public List<string> Warnings { get; set; } = new();
    }

    /// <summary>
    /// Block order information for response
    /// </summary>
    public record BlockOrderItem
    {
        /// <summary>
        /// The block ID
        /// </summary>
        [JsonPropertyName("blockId")]
        public Guid BlockId { get; set; }

        /// <summary>
        /// New position in the block order
        /// </summary>
        [JsonPropertyName("position")]
        public int Position { get; set; }

        /// <summary>
        /// Parent block ID (for blocks in container groups, empty for top-level blocks)
        /// </summary>
        [JsonPropertyName("parentId")]
        public Guid ParentId { get; set; }

        /// <summary>
        /// Block title for debugging/verification
        /// </summary>
        [JsonPropertyName("blockTitle")]
        public string? BlockTitle { get; set; }
    }
}
