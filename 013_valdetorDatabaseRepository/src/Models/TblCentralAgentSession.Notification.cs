namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The notification flag of an agent session and the states in which it is never claimed.
/// </summary>
public partial class TblCentralAgentSession
{
    public const string State_Retired = "retired";

    public const string State_ShuttingDown = "shutting_down";

    /// <summary>
    /// The key Central knows the session by (a Guid's text), matched case-insensitively; null when none.
    /// </summary>
    public string? SessionKey { get; set; }

    /// <summary>1 while a command waits to be delivered to the session, else 0.</summary>
    public byte NotificationPending { get; set; }
}
