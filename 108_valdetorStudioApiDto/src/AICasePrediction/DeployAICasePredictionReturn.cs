using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AICasePrediction
{
    /// <summary>
    /// Return DTO for the DeployPredictionModel action endpoint.
    /// </summary>
    public record DeployAICasePredictionReturn
    {
        /// <summary>The created enrichment.</summary>
        [JsonPropertyName("enrichmentId")]
        public required Guid EnrichmentId { get; init; }

        /// <summary>The deployment notebook.</summary>
        [JsonPropertyName("notebookId")]
        public required Guid NotebookId { get; init; }

        /// <summary>The deployment block.</summary>
        [JsonPropertyName("blockId")]
        public required Guid BlockId { get; init; }

        /// <summary>The trained enrichment model.</summary>
        [JsonPropertyName("enrichmentModelId")]
        public required Guid EnrichmentModelId { get; init; }

        /// <summary>Count of files extracted into the block.</summary>
        [JsonPropertyName("extractedFileCount")]
        public required int ExtractedFileCount { get; init; }
    }
}
