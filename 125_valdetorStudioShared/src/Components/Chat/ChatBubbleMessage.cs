/*
 * Plain data holder for one chat message: role text, body, timestamp, optional capability and
 * token counts, with no behaviour of its own. ChatMessageBubble reads these fields to choose and
 * fill a layout: Role decides the layout, and the token counts feed the usage footer.
 */
namespace valdetor.Studio.Shared.Components.Chat;

/// <summary>
/// Unified chat message model used by all chat-like UIs in the product.
///
/// This is the lowest-common-denominator shape. Adapters can wrap/convert their
/// native message types into this shape for rendering via ChatMessageBubble.
/// Keeping this dependency-free is deliberate -- it must be usable from any
/// caller (hub-based, HTTP-based, NLQ, Copilot) without concern for where the
/// message came from.
/// </summary>
public class ChatBubbleMessage
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Role indicator: "user", "assistant", "tool", "gate", "error"</summary>
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    /// <summary>
    /// Local wall-clock time at construction, which the bubble prints as HH:mm:ss.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.Now;

    /// <summary>Capability that generated this message (e.g. "dependency_check").</summary>
    public string? Capability { get; set; }

    /// <summary>Total tokens used (prompt + completion). 0 = no token counting.</summary>
    public int TotalTokens { get; set; }

    /// <summary>Prompt tokens used.</summary>
    public int PromptTokens { get; set; }

    /// <summary>Completion tokens used.</summary>
    public int CompletionTokens { get; set; }
}
