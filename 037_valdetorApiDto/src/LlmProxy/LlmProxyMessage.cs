namespace valdetor.Api.Dto.LlmProxy
{
    /// <summary>
    /// Only Role is required; nothing here ties Content, ContentParts or the tool fields to Role.
    /// Record equality compares the lists and dictionary by reference, not by contents.
    /// </summary>
    public record LlmProxyMessage
    {
        /// <summary>
        /// Gets the role of the message sender (system, user, assistant, tool).
        /// </summary>
        public required string Role { get; init; }

        /// <summary>
        /// Gets the content of the message.
        /// </summary>
        public string Content { get; init; }

        /// <summary>
        /// Gets the metadata for the message.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Metadata { get; init; }

        /// <summary>
        /// Gets the content parts for multi-modal messages.
        /// </summary>
        public System.Collections.Generic.List<LlmProxyContentPart> ContentParts { get; init; }

        /// <summary>
        /// Gets the tool call ID for tool messages.
        /// </summary>
        public string ToolCallId { get; init; }

        /// <summary>
        /// Gets the tool calls made by the assistant.
        /// </summary>
        public System.Collections.Generic.List<LlmProxyToolCall> ToolCalls { get; init; }
    }
}
