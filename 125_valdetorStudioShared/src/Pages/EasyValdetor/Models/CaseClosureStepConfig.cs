namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration for Step 2: Case Closure
    /// </summary>
    public class CaseClosureStepConfig : BaseStepConfig
    {
        /// <summary>
        /// Selected closure triggers (e.g., discharge, discontinuation)
        /// </summary>
        [JsonPropertyName("selectedActivities")]
        public List<string> SelectedActivities { get; set; } = new List<string>();
    }
}
