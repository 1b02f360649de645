using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EnrichmentBlock;

/// <summary>
/// Request DTO for reordering enrichment blocks within a notebook.
/// </summary>
public record ReorderEnrichmentBlocksRequest
{
    /// <summary>
    /// List of block IDs in the desired execution order.
    /// All block IDs in the notebook must be included exactly once.
    /// </summary>
    [JsonPropertyName("blockIds")]
    public List<Guid> BlockIds { get; set; } = new();
}

/// <summary>
/// Response DTO for the block reorder endpoint.
/// </summary>
public record ReorderEnrichmentBlocksResponse
{
    /// <summary>
    /// The notebook ID.
    /// </summary>
    [JsonPropertyName("notebookId")]
    public Guid NotebookId { get; set; }

    /// <summary>
    /// Number of blocks that were reordered.
    /// </summary>
    [JsonPropertyName("blockCount")]
    public int BlockCount { get; set; }

    /// <summary>
    /// The new order of blocks with their updated positions.
    /// </summary>
    [JsonPropertyName("blockOrder")]
    public List<EnrichmentBlockOrderItem> BlockOrder { get; set; } = new();

    /// <summary>
    /// Any warnings generated during the reorder (e.g., blocks with missing dependencies).
    /// </summary>
    [JsonPropertyName("warnings")]
    public List<string> Warnings { get; set; } = new();
}

/// <summary>
/// Represents a block in the new order.
/// </summary>
public record EnrichmentBlockOrderItem
{
    /// <summary>
    /// The block ID.
    /// </summary>
    [JsonPropertyName("blockId")]
    public Guid BlockId { get; set; }

    /// <summary>
    /// The new position (0-indexed).
    /// </summary>
    [JsonPropertyName("position")]
    public int Position { get; set; }

    /// <summary>
    /// The new order value (decimal).
    /// </summary>
    [JsonPropertyName("order")]
    public decimal Order { get; set; }

    /// <summary>
    /// The block name for display.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }
}
