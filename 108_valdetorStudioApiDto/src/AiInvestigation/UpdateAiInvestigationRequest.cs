using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation
{
    /// <summary>
    /// Data transfer object for updating an AI Investigation (including inputs).
    /// </summary>
    public record UpdateAiInvestigationRequest
    {
        /// <summary>
        /// Display name of the investigation.
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// The user's investigation objective.
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Datasets and supporting files available to the investigation.
        /// </summary>
        [JsonPropertyName("inputs")]
        public List<AiInvestigationInputRequest>? Inputs { get; set; }

        /// <summary>
        /// Agent backend identifier.
        /// </summary>
        [JsonPropertyName("agentBackend")]
        public string? AgentBackend { get; set; }

        /// <summary>
        /// Model name or alias.
        /// </summary>
        [JsonPropertyName("agentModel")]
        public string? AgentModel { get; set; }

        /// <summary>
        /// The reporting package the investigation renders with.
        /// </summary>
        [JsonPropertyName("reportingPackage")]
        public string? ReportingPackage { get; set; }

        /// <summary>
        /// Date and time when the investigation was last modified.
        /// </summary>
        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; set; }
    }
}
