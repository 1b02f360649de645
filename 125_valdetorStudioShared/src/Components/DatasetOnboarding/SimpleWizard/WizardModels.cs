using System;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard
{
    /// <summary>
    /// Status of a wizard step
    /// </summary>
    public enum StepStatus
    {
        /// <summary>
        /// NotStarted is 0, so a default StepStatus reads as not started, not as skipped.
        /// </summary>
        NotStarted,
        InProgress,
        Completed,
        Skipped
    }

    /// <summary>
    /// Type of wizard step
    /// </summary>
    public enum WizardStepType
    {
        /// <summary>
        /// Free dataset introduction step
        /// </summary>
        Introduction,

        /// <summary>
        /// Feature introduction and hands-on step
        /// </summary>
        Feature
    }
}
