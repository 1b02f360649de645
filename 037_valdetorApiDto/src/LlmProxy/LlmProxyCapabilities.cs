namespace valdetor.Api.Dto.LlmProxy
{
    /// <summary>
    /// Every member is required, so code building this record must set all flags and both limits,
    /// and System.Text.Json deserialization fails when any is absent from the JSON. Nothing checks
    /// the token limits, so zero, negative, or an output limit above the context limit are all
    /// accepted. Since every member is a value type, two instances with the same settings compare
    /// equal.
    /// </summary>
    public record LlmProxyCapabilities
    {
        /// <summary>
        /// Gets whether this provider supports temperature parameter.
        /// </summary>
        public required bool SupportsTemperature { get; init; }

        /// <summary>
        /// Gets whether this provider supports top_p parameter.
        /// </summary>
        public required bool SupportsTopP { get; init; }

        /// <summary>
        /// Gets whether this provider supports frequency_penalty parameter.
        /// </summary>
        public required bool SupportsFrequencyPenalty { get; init; }

        /// <summary>
        /// Gets whether this provider supports presence_penalty parameter.
        /// </summary>
        public required bool SupportsPresencePenalty { get; init; }

        /// <summary>
        /// Gets whether this provider supports reasoning_effort parameter.
        /// </summary>
        public required bool SupportsReasoningEffort { get; init; }

        /// <summary>
        /// Gets whether this provider supports verbosity parameter.
        /// </summary>
        public required bool SupportsVerbosity { get; init; }

        /// <summary>
        /// Gets whether this provider supports system messages.
        /// </summary>
        public required bool SupportsSystemMessages { get; init; }

        /// <summary>
        /// Gets whether this provider supports tool calling.
        /// </summary>
        public required bool SupportsToolCalling { get; init; }

        /// <summary>
        /// Gets whether this provider supports vision/image inputs.
        /// </summary>
        public required bool SupportsVision { get; init; }

        /// <summary>
        /// Gets whether this provider supports streaming responses.
        /// </summary>
        public required bool SupportsStreaming { get; init; }

        /// <summary>
        /// Gets whether this provider supports JSON mode.
        /// </summary>
        public required bool SupportsJSONMode { get; init; }

        /// <summary>
        /// Gets the maximum context window size in tokens.
        /// </summary>
        public required int MaxContextTokens { get; init; }

        /// <summary>
        /// Gets the maximum output tokens for completions.
        /// </summary>
        public required int MaxOutputTokens { get; init; }
    }
}
