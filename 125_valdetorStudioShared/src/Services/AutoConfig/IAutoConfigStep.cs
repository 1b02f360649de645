using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Shared.Services.AutoConfig
{
    /// <summary>
    /// Interface for a configuration step that can analyze and recommend settings
    /// </summary>
    public interface IAutoConfigStep
    {
        /// <summary>
        /// The name of this configuration step (e.g., "Case ID", "Activity", "Resource")
        /// </summary>
        string StepName { get; }

        /// <summary>
        /// The order in which this step should be evaluated (lower numbers first)
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Loads step-specific data from the enrichment (e.g., columns for Case ID)
        /// </summary>
        Task<AutoConfigStepData> LoadDataAsync(SuperLog log, ValdetorEnrichment enrichment);

        /// <summary>
        /// Gets AI recommendation for this step
        /// </summary>
        Task<AutoConfigRecommendation> GetAiRecommendationAsync(AutoConfigStepData stepData, System.Guid tenantId, CancellationToken cancellationToken);

        /// <summary>
        /// Applies the recommended configuration to the enrichment
        /// </summary>
        Task ApplyAsync(ValdetorEnrichment enrichment, AutoConfigRecommendation recommendation, ValdetorApplicationState appState);
    }
}
