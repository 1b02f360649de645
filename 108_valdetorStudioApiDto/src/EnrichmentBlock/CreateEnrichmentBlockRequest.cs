using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EnrichmentBlock
{
    /// <summary>
    /// Request to create a new enrichment block
    /// </summary>
    public record CreateEnrichmentBlockRequest
    {
        /// <summary>
        /// Type of enrichment block (Python, SQL, AI, etc.)
        /// </summary>
        [Required]
        [JsonPropertyName("blockType")]
        public required string BlockType { get; init; }

        /// <summary>
        /// Name of the operator instance
        /// </summary>
        [Required]
        [JsonPropertyName("operatorName")]
        public required string OperatorName { get; init; }

        /// <summary>
        /// Display name for the block
        /// </summary>
        [Required]
        [JsonPropertyName("name")]
        public required string Name { get; init; }

        /// <summary>
        /// Optional description
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; init; }

        /// <summary>
        /// JSON configuration data
        /// </summary>
        [JsonPropertyName("configuration")]
        public string? Configuration { get; init; }

        /// <summary>
        /// Optional - if specified, inserts the new block after this block ID.
        /// Otherwise, block is positioned at the end of the notebook.
        /// </summary>
        [JsonPropertyName("insertAfterBlockId")]
        public Guid? InsertAfterBlockId { get; init; }
    }
}
