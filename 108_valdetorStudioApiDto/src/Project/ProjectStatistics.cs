using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Project
{
    /// <summary>
    /// Represents statistics for a project including counts of associated objects.
    /// </summary>
    public record ProjectStatistics
    {
        /// <summary>
        /// Gets or sets the total number of datasets in the project.
        /// </summary>
        [JsonPropertyName("totalDatasets")]
        public required int TotalDatasets { get; set; }

        /// <summary>
        /// Gets or sets the total number of investigations in the project.
        /// </summary>
        [JsonPropertyName("totalInvestigations")]
        public required int TotalInvestigations { get; set; }

        /// <summary>
        /// Gets or sets the total number of dashboards in the project.
        /// </summary>
        [JsonPropertyName("totalDashboards")]
        public required int TotalDashboards { get; set; }

        /// <summary>
        /// Gets or sets the total number of notebooks in the project.
        /// </summary>
        [JsonPropertyName("totalNotebooks")]
        public required int TotalNotebooks { get; set; }

        /// <summary>
        /// Gets or sets the total number of user assignments for the project.
        /// </summary>
        [JsonPropertyName("totalUsers")]
        public required int TotalUsers { get; set; }
    }
}
