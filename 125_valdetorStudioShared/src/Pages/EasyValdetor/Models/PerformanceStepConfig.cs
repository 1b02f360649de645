namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration for Step 4: Performance
    /// </summary>
    public class PerformanceStepConfig : BaseStepConfig
    {
        /// <summary>
        /// Performance thresholds (key-value pairs varying by enrichment)
        /// </summary>
        [JsonPropertyName("thresholds")]
        public Dictionary<string, object> Thresholds { get; set; }
    }
}
