using System;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.AiInvestigation;

/// <summary>
/// Response model for agent chat history endpoint.
/// Returns the conversation history.
/// </summary>
public record AgentHistoryResponse(List<AgentHistoryMessage>? Messages)
{
    /// <summary>
    /// List of conversation messages.
    /// </summary>
    public List<AgentHistoryMessage>? Messages { get; init; } = Messages;
}

/// <summary>
/// Represents a single message in the conversation history.
/// </summary>
public record AgentHistoryMessage(string? Role, string? Content, DateTime? Timestamp)
{
    /// <summary>
    /// Role of the message sender.
    /// </summary>
    public string? Role { get; init; } = Role;

    /// <summary>
    /// Message content.
    /// </summary>
    public string? Content { get; init; } = Content;

    /// <summary>
    /// Timestamp when the message was created.
    /// </summary>
    public DateTime? Timestamp { get; init; } = Timestamp;
}
