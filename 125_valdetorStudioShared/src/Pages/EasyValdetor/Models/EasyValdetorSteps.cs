/*
 * Gathers the five step configurations under one object whose camelCase names match the stored
 * JSON. Each step starts as a fresh default instance, so a new configuration has every step
 * present with status "pending".
 */
#nullable disable
namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Container for all step configurations in the EasyValdetor wizard
    /// </summary>
    public class EasyValdetorSteps
    {
        [JsonPropertyName("caseClosure")]
        public CaseClosureStepConfig CaseClosure { get; set; } = new CaseClosureStepConfig();

        [JsonPropertyName("activityCosts")]
        public ActivityCostsStepConfig ActivityCosts { get; set; } = new ActivityCostsStepConfig();

        [JsonPropertyName("performance")]
        public PerformanceStepConfig Performance { get; set; } = new PerformanceStepConfig();

        /// <summary>
        /// A new instance of this step already lists "caseClosure" in DependsOn, matching the root
        /// configuration's default dependencies.
        /// </summary>
        [JsonPropertyName("remainingTimePrediction")]
        public RemainingTimePredictionStepConfig RemainingTimePrediction { get; set; } = new RemainingTimePredictionStepConfig();

        [JsonPropertyName("conformance")]
        public ConformanceStepConfig Conformance { get; set; } = new ConformanceStepConfig();
    }
}
