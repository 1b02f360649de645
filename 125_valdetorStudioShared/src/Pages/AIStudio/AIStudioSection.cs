/*
 * Lists every AI Studio section as a category prefix plus a capability. The values fall into seven
 * blocks in the same order as the category enum. Predict has six sections and each other block has
 * three, 24 values in all, numbered 0 to 23 in declaration order.
 */
namespace valdetor.Studio.Shared.Pages.AIStudio
{
    /// <summary>
    /// Individual AI Studio capability section.  Each value has a matching parameterless
    /// component under <c>Pages/AIStudio/Sections/</c>.
    /// </summary>
    public enum AIStudioSection
    {
        /// <summary>
        /// Data_Datasets is 0, so an unassigned section value selects it.
        /// </summary>
        Data_Datasets,
        Data_Tables,
        Data_FeatureStore,

        Predict_Outcomes,
        Predict_Timing,
        Predict_NextSteps,
        Predict_Resources,
        Predict_Costs,
        Predict_Risks,

        Detect_Anomalies,
        Detect_Conformance,
        Detect_Drift,

        Simulate_WhatIf,
        Simulate_DigitalTwin,
        Simulate_Scenarios,

        Explain_RootCause,
        Explain_FeatureImpact,
        Explain_ProcessNarrative,

        Automate_ScheduledTraining,
        Automate_AlertsActions,
        Automate_ModelRefresh,

        Models_Registry,
        Models_Deployments,
        Models_Performance
    }
}
