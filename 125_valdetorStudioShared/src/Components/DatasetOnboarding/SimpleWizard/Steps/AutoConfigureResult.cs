namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Result of an auto-configure operation for a wizard step
    /// </summary>
    public class AutoConfigureResult
    {
        /// <summary>
        /// Whether the auto-configure was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Summary of what was configured
        /// </summary>
        public string Summary { get; set; } = "";

        /// <summary>
        /// AI reasoning for the configuration
        /// </summary>
        public string? Reasoning { get; set; }

        /// <summary>
        /// Error message if the auto-configure failed
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Whether auto-configure is not supported/applicable for this step
        /// </summary>
        public bool NotSupported { get; set; }
    }
}
