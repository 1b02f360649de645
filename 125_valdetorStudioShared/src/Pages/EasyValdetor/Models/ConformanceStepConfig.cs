namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration for Step 6: Conformance Checking
    /// </summary>
    public class ConformanceStepConfig : BaseStepConfig
    {
        /// <summary>
        /// Verified process rules
        /// </summary>
        [JsonPropertyName("rules")]
        public List<object> Rules { get; set; }
    }
}
