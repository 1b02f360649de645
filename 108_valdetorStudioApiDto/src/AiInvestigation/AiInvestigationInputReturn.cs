using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation
{
    /// <summary>
    /// Input file associated with an AI investigation run.
    /// </summary>
    public record AiInvestigationInputReturn
    {
        /// <summary>
        /// Input identifier
        /// </summary>
        [Required]
        [JsonPropertyName("inputId")]
        public required Guid InputId { get; init; }

        /// <summary>
        /// Parent run
        /// </summary>
        [Required]
        [JsonPropertyName("aiInvestigationId")]
        public required Guid AiInvestigationId { get; init; }

        /// <summary>
        /// Input type discriminator (constructorType name)
        /// </summary>
        [Required]
        [JsonPropertyName("inputType")]
        public required string InputType { get; init; }

        /// <summary>
        /// Dataset reference (DataSetInput only)
        /// </summary>
        [JsonPropertyName("datasetId")]
        public Guid? DatasetId { get; init; }

        /// <summary>
        /// Supporting file reference (AiSupportingFileInput only)
        /// </summary>
        [JsonPropertyName("supportingFileId")]
        public Guid? SupportingFileId { get; init; }

        /// <summary>
        /// Display name
        /// </summary>
        [JsonPropertyName("displayName")]
        public string? DisplayName { get; init; }

        /// <summary>
        /// Content hash the agent saw on its last sync
        /// </summary>
        [JsonPropertyName("lastSeenHash")]
        public string? LastSeenHash { get; init; }

        /// <summary>
        /// When the agent last checked freshness
        /// </summary>
        [JsonPropertyName("lastSyncedAt")]
        public DateTime? LastSyncedAt { get; init; }

        /// <summary>
        /// Row creation timestamp
        /// </summary>
        [Required]
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; init; }
    }
}
