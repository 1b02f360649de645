namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    using System.Threading.Tasks;

    /// <summary>
    /// Interface contract for wizard steps that can save their configuration
    /// </summary>
    public interface IWizardStep
    {
        /// <summary>
        /// Save the current step configuration
        /// </summary>
        /// <returns>True if save was successful, false otherwise</returns>
        Task<bool> SaveAsync();

        /// <summary>
        /// Whether the step has valid data (for validation)
        /// </summary>
        bool HasValidData { get; }

        /// <summary>
        /// Whether the step has unsaved changes
        /// </summary>
        bool HasChanges { get; }

        /// <summary>
        /// Whether the feature is enabled (for optional steps)
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Whether the step has been configured (has saved data)
        /// </summary>
        bool IsConfigured { get; }

        /// <summary>
        /// Trigger AI auto-configuration for this step
        /// </summary>
        /// <returns>Result with summary of what was configured</returns>
        Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        {
            // Default for steps that do not override it. It reports NotSupported with Success left
            // false, so callers should check NotSupported before treating the result as a failure.
            return Task.FromResult(new AutoConfigureResult
            {
                NotSupported = true,
                Summary = "AI not available for this step"
            });
        }
    }
}
