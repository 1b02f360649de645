using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Enrichment
{
    /// <summary>
    /// Request DTO for copying an enrichment to another dataset
    /// </summary>
    public record CopyEnrichmentRequest
    {
        /// <summary>
        /// Optional custom name for the copied enrichment (if not provided, original name with " (Copy)" is used)
        /// </summary>
        [StringLength(255, ErrorMessage = "Name cannot exceed 255 characters")]
        [JsonPropertyName("name")]
        public string? Name { get; init; }

        /// <summary>
        /// The ID of the target dataset to copy the enrichment to
        /// </summary>
        [Required(ErrorMessage = "Target dataset ID is required")]
        [JsonPropertyName("targetDatasetId")]
        public required Guid TargetDatasetId { get; init; }
    }
}
