using System;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard
{
    /// <summary>
    /// Information about a wizard step for the step navigation sidebar
    /// </summary>
    public class WizardStepInfo
    {
        /// <summary>
        /// Gets or sets the step index (0-based, -1 for introduction).
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the display name of the step.
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets a short description of what the step configures.
        /// </summary>
        public required string Description { get; set; }

        /// <summary>
        /// Gets or sets why the student should care about this step.
        /// </summary>
        public required string WhyItMatters { get; set; }

        /// <summary>
        /// Gets or sets which block or feature this step configures.
        /// </summary>
        public required string WhatIsThis { get; set; }

        /// <summary>
        /// Gets or sets concrete action-revealing results.
        /// </summary>
        public required string[] WhyUseIt { get; set; }

        /// <summary>
        /// Gets or sets the current status (Pending, Active, Completed, Skipped).
        /// </summary>
        public StepStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the type of step (Introduction or Feature).
        /// </summary>
        public WizardStepType StepType { get; set; } = WizardStepType.Feature;

        /// <summary>
        /// Gets or sets a value indicating whether whether this step can be navigated to.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether whether this step has been configured.
        /// </summary>
        public bool IsConfigured { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether whether this step has a warning.
        /// </summary>
        public bool HasWarning { get; set; }

        /// <summary>
        /// Gets a value indicating whether whether this is the introduction step.
        /// </summary>
        public bool IsIntroduction => StepType == WizardStepType.Introduction;
    }
}
