namespace valdetor.Engine.Llm
{
    /// <summary>
    /// Configuration constants for the valdetor LLM Proxy.
    /// Provides the base URL for LLM API requests routed through the valdetor platform.
    /// </summary>
    public static class LlmProxyConfiguration
    {
        /// <summary>
        /// Gets or sets the valdetor LLM Proxy API URL.
        /// Defaults to the built-in proxy URL if not configured.
        /// </summary>
        /// <example>
        /// <code>
        /// // Use custom proxy URL
        /// LlmProxyConfiguration.ProxyApiUrl = "https://custom-proxy.example.com";
        /// </code>
        /// </example>
        public static string ProxyApiUrl { get; set; } = "https://api.llm-proxy.example";
    }
}
