using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Enrichment
{
    /// <summary>
    /// Request DTO for creating a new enrichment
    /// </summary>
    public record CreateEnrichmentRequest
    {
        /// <summary>
        /// Enrichment name (required)
        /// </summary>
        [Required(ErrorMessage = "Enrichment name is required")]
        [StringLength(255, ErrorMessage = "Name cannot exceed 255 characters")]
        [JsonPropertyName("name")]
        public required string Name { get; init; }

        /// <summary>
        /// Enrichment description (optional)
        /// </summary>
        [StringLength(2000, ErrorMessage = "Description cannot exceed 2000 characters")]
        [JsonPropertyName("description")]
        public string? Description { get; init; }

        /// <summary>
        /// Target dataset ID (required)
        /// This is the dataset that will receive the enriched columns
        /// </summary>
        [Required(ErrorMessage = "Target dataset ID is required")]
        [JsonPropertyName("targetDatasetId")]
        public required Guid TargetDatasetId { get; init; }

        /// <summary>
        /// Source selector ID (optional)
        /// Filters which events from source datasets are considered for enrichment
        /// </summary>
        [JsonPropertyName("sourceSelectorId")]
        public Guid? SourceSelectorId { get; init; }
    }
}
