#nullable disable
namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration for Step 3: Activity Costs
    /// </summary>
    public class ActivityCostsStepConfig : BaseStepConfig
    {
        /// <summary>
        /// Activity costs dictionary (activity name → cost in USD)
        /// </summary>
        [JsonPropertyName("activityCosts")]
        public Dictionary<string, decimal> ActivityCosts { get; set; } = new Dictionary<string, decimal>();
    }
}
