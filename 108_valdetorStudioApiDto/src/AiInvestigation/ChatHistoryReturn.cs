using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// API return model for an AI investigation's persisted chat history.
/// Restores the desktop conversation view on page reload.
/// </summary>
public record ChatHistoryReturn
{
    /// <summary>
    /// Gets or sets the persisted conversation messages, oldest first.
    /// </summary>
    [JsonPropertyName ("messages")]
    public required List<ChatHistoryMessage> Messages { get; set; }

    /// <summary>
    /// Gets or sets the unanswered ask_user prompt, when present. The frontend
    /// re-renders it so the user can answer after a reload.
    /// </summary>
    [JsonPropertyName ("pendingAsk")]
    public PendingAskUser? PendingAsk { get; set; }
}

/// <summary>
/// An ask_user prompt that is still waiting for the user's answer.
/// </summary>
public record PendingAskUser
{
    /// <summary>
    /// Gets or sets the question text from the agent.
    /// </summary>
    [JsonPropertyName ("question")]
    public required string Question { get; set; }

    /// <summary>
    /// Gets or sets the optional suggested answer choices.
    /// </summary>
    [JsonPropertyName ("choices")]
    public required List<string> Choices { get; set; }
}

/// <summary>
/// A single chat history message belonging to an AI investigation.
/// </summary>
public record ChatHistoryMessage
{
    /// <summary>
    /// Gets or sets the role: "user" or "assistant".
    /// </summary>
    [JsonPropertyName ("role")]
    public required string Role { get; set; }

    /// <summary>
    /// Gets or sets the message content.
    /// </summary>
    [JsonPropertyName ("content")]
    public required string Content { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp when the message was added.
    /// </summary>
    [JsonPropertyName ("timestamp")]
    public required DateTime Timestamp { get; set; }
}
