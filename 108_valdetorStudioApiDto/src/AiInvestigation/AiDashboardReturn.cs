using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation
{
    /// <summary>
    /// Dashboard bound to an AI investigation, optionally anchored to a specific run.
    /// </summary>
    public record AiDashboardReturn
    {
        /// <summary>
        /// Dashboard identifier
        /// </summary>
        [Required]
        [JsonPropertyName("aiDashboardId")]
        public required Guid AiDashboardId { get; init; }

        /// <summary>
        /// Parent investigation
        /// </summary>
        [Required]
        [JsonPropertyName("aiReportId")]
        public required Guid AiReportId { get; init; }

        /// <summary>
        /// Display name
        /// </summary>
        [Required]
        [JsonPropertyName("name")]
        public required string Name { get; init; }

        /// <summary>
        /// Raw cyraNex dashboard-settings JSON as a string
        /// </summary>
        [JsonPropertyName("dashboardSettings")]
        public string? DashboardSettings { get; init; }

        /// <summary>
        /// Row creation timestamp
        /// </summary>
        [Required]
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; init; }

        /// <summary>
        /// Last modification timestamp
        /// </summary>
        [Required]
        [JsonPropertyName("dateModified")]
        public required DateTime DateModified { get; init; }
    }
}
