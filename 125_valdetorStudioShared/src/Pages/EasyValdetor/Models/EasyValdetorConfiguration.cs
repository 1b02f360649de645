namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System;
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// Root configuration object for EasyValdetor project.
    /// Stored in Dataset.Configuration field as JSON.
    /// </summary>
    public class EasyValdetorConfiguration
    {
        /// <summary>
        /// The dataset being analyzed
        /// </summary>
        [JsonPropertyName("datasetId")]
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Specific enrichment being used
        /// </summary>
        [JsonPropertyName("enrichmentId")]
        public Guid? EnrichmentId { get; set; }

        /// <summary>
        /// Schema version for migration support
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; } = 1;

        /// <summary>
        /// Current step user is on (0-5 for 6 steps, 0=intro)
        /// </summary>
        [JsonPropertyName("currentStep")]
        public int CurrentStep { get; set; }

        /// <summary>
        /// State and results for all steps
        /// </summary>
        [JsonPropertyName("steps")]
        public EasyValdetorSteps Steps { get; set; } = new EasyValdetorSteps();

        /// <summary>
        /// Step dependencies (e.g., remainingTimePrediction requires caseClosure)
        /// </summary>
        [JsonPropertyName("dependencies")]
        public Dictionary<string, string[]> Dependencies { get; set; } = new Dictionary<string, string[]>
        {
            ["remainingTimePrediction"] = new[] { "caseClosure" }
        };
    }
}
