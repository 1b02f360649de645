using valdetor.Studio.CoPilot.Services;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Error types for Copilot operations beyond simple authentication.
    /// </summary>
    public enum CopilotErrorType
    {
        /// <summary>
        /// No error - operation succeeded.
        /// </summary>
        None = 0,

        /// <summary>
        /// CoPilot license required but not available.
        /// </summary>
        LicenseRequired,

        /// <summary>
        /// No LLM models configured for the tenant.
        /// </summary>
        NoModelsAvailable,

        /// <summary>
        /// Configuration error (invalid URL, API key, etc.).
        /// </summary>
        ConfigurationError,

        /// <summary>
        /// Service initialization failed.
        /// </summary>
        InitializationFailed,

        /// <summary>
        /// LLM provider returned an error.
        /// </summary>
        ProviderError
    }
}
