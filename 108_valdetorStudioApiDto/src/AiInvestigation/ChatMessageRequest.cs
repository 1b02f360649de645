using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// API request model for sending a chat message to the orchestrator LLM.
/// </summary>
public record ChatMessageRequest
{
    /// <summary>
    /// Gets or sets the user's chat message content.
    /// </summary>
    [JsonPropertyName ("content")]
    public required string Content { get; set; }
}
