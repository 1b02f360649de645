using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Insights
{
    /// <summary>
    /// Response model for one section of an Insights Report.
    /// </summary>
    public record InsightsSectionReturn
    {
        /// <summary>
        /// Gets or sets the section type, by name.
        /// </summary>
        [JsonPropertyName("sectionType")]
        public required string SectionType { get; set; }

        [JsonPropertyName("sectionName")]
        public string? SectionName { get; set; }

        /// <summary>
        /// Gets or sets the section status, by name (e.g., Complete, Partial).
        /// </summary>
        [JsonPropertyName("status")]
        public required string Status { get; set; }

        [JsonPropertyName("generatedDate")]
        public DateTime? GeneratedDate { get; set; }

        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the investigation that holds the section.
        /// </summary>
        [JsonPropertyName("investigationId")]
        public Guid InvestigationId { get; set; }

        /// <summary>
        /// Gets or sets the section's notebook results.
        /// </summary>
        [JsonPropertyName("data")]
        public object? Data { get; set; }
    }
}
