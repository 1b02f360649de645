namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System.Text.Json.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration for Step 5: Remaining Time Prediction
    /// </summary>
    public class RemainingTimePredictionStepConfig : BaseStepConfig
    {
        /// <summary>
        /// Steps this step depends on
        /// </summary>
        [JsonPropertyName("dependsOn")]
        public string[] DependsOn { get; set; } = new[] { "caseClosure" };

        /// <summary>
        /// Features for regression model
        /// </summary>
        [JsonPropertyName("numericAttributes")]
        public List<string> NumericAttributes { get; set; } = new List<string>();

        /// <summary>
        /// Qualifying factors for segmentation
        /// </summary>
        [JsonPropertyName("categoricalAttributes")]
        public List<string> CategoricalAttributes { get; set; } = new List<string>();
    }
}
