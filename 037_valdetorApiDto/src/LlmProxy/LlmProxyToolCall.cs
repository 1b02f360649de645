namespace valdetor.Api.Dto.LlmProxy
{
    /// <summary>
    /// A tool call made by the assistant: a tool message answers it through its ToolCallId.
    /// </summary>
    public record LlmProxyToolCall
    {
        /// <summary>
        /// Gets the ID that a tool message gives as its ToolCallId.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Gets the name of the tool called.
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Gets the arguments of the call, as JSON text.
        /// </summary>
        public string Arguments { get; init; }
    }
}
