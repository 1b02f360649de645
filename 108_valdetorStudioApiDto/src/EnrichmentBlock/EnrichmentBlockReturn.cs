using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EnrichmentBlock
{
    /// <summary>
    /// Enrichment block details
    /// </summary>
    public record EnrichmentBlockReturn
    {
        /// <summary>
        /// Unique identifier for the block
        /// </summary>
        [JsonPropertyName("blockId")]
        public Guid BlockId { get; init; }

        /// <summary>
        /// Notebook ID this block belongs to
        /// </summary>
        [JsonPropertyName("notebookId")]
        public Guid NotebookId { get; init; }

        /// <summary>
        /// Type of enrichment block (Python, SQL, AI, etc.)
        /// </summary>
        [JsonPropertyName("blockType")]
        public required string BlockType { get; init; }

        /// <summary>
        /// Name of the enrichment operator
        /// </summary>
        [JsonPropertyName("operatorName")]
        public string? OperatorName { get; init; }

        /// <summary>
        /// Display name for the block
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; init; }

        /// <summary>
        /// Optional description
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; init; }

        /// <summary>
        /// Order within the notebook for execution sequence
        /// </summary>
        [JsonPropertyName("order")]
        public decimal Order { get; init; }

        /// <summary>
        /// JSON configuration data
        /// </summary>
        [JsonPropertyName("configuration")]
        public string? Configuration { get; init; }

        /// <summary>
        /// Whether the block is disabled
        /// </summary>
        [JsonPropertyName("isDisabled")]
        public bool IsDisabled { get; init; }

        /// <summary>
        /// Date in UTC when the block was created
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public DateTime DateCreated { get; init; }

        /// <summary>
        /// Date in UTC when the block was last modified
        /// </summary>
        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; init; }

        /// <summary>
        /// User who created the block
        /// </summary>
        [JsonPropertyName("createdBy")]
        public Guid? CreatedBy { get; init; }
    }

    /// <summary>
    /// List of enrichment blocks for a notebook
    /// </summary>
    public record EnrichmentBlockListReturn
    {
        /// <summary>
        /// Notebook ID
        /// </summary>
        [JsonPropertyName("notebookId")]
        public Guid NotebookId { get; init; }

        /// <summary>
        /// List of blocks ordered by execution sequence
        /// </summary>
        [JsonPropertyName("blocks")]
        public List<EnrichmentBlockReturn> Blocks { get; init; }

        /// <summary>
        /// Total number of blocks
        /// </summary>
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; init; }

        /// <summary>
        /// System.Text.Json uses this parameterless constructor when reading the type, so a payload
        /// without "blocks" still gives an empty list rather than null. TotalCount is not computed
        /// from Blocks and stays 0 until the producer sets it.
        /// </summary>
        public EnrichmentBlockListReturn()
        {
            // Starts empty so callers can add without a null check, and a notebook with no blocks
            // serializes as "blocks": []. An object initializer or a JSON null can still replace
            // it, because init setters run after this constructor. Nothing here sorts the list.
            Blocks = new List<EnrichmentBlockReturn>();
        }
    }
}
