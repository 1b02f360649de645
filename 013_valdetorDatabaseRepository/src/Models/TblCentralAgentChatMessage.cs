using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Full chat transcript. Populated by the investigation-chat proxy code path. Not used by the investigation page in this spec.
/// </summary>
public partial class TblCentralAgentChatMessage
{
    public Guid MessageId { get; set; }

    public Guid SessionId { get; set; }

    /// <summary>
    /// Long sequence orders the transcript within a session.
    /// </summary>
    public long Seq { get; set; }

    public string Role { get; set; } = null!;

    public string Content { get; set; } = null!;

    public string? ToolCallsJson { get; set; }

    public string? ModelId { get; set; }

    public int? InputTokens { get; set; }

    public int? OutputTokens { get; set; }

    public DateTime DateCreated { get; set; }

    public virtual TblCentralAgentSession Session { get; set; } = null!;
}
