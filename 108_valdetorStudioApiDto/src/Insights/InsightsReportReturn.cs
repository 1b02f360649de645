using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Insights
{
    /// <summary>
    /// Response model for Insights Report.
    /// Returns comprehensive information about a project's insights report including all sections.
    /// </summary>
    public record InsightsReportReturn
    {
        /// <summary>
        /// Gets or sets the project identifier.
        /// </summary>
        [JsonPropertyName("projectId")]
        public required Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the dataset identifier.
        /// </summary>
        [JsonPropertyName("datasetId")]
        public required Guid DatasetId { get; set; }

        /// <summary>
        /// Gets or sets the dataset name.
        /// </summary>
        [JsonPropertyName("datasetName")]
        public string? DatasetName { get; set; }

        /// <summary>
        /// Gets or sets the project name.
        /// </summary>
        [JsonPropertyName("projectName")]
        public string? ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the last generated date.
        /// </summary>
        [JsonPropertyName("lastGeneratedDate")]
        public DateTime? LastGeneratedDate { get; set; }

        /// <summary>
        /// Gets or sets the overall status of the insights report.
        /// </summary>
        [JsonPropertyName("status")]
        public required string Status { get; set; }

        /// <summary>
        /// Gets or sets the number of sections that have completed successfully.
        /// </summary>
        [JsonPropertyName("completedSections")]
        public int CompletedSections { get; set; }

        /// <summary>
        /// Gets or sets the total number of sections in the report.
        /// </summary>
        [JsonPropertyName("totalSections")]
        public int TotalSections { get; set; }

        /// <summary>
        /// Gets or sets the list of section data for each section type.
        /// </summary>
        [JsonPropertyName("sections")]
        public required List<InsightsSectionReturn> Sections { get; set; }
    }
}
