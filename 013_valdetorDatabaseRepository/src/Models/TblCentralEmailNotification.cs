using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Audit log for every email Central attempts to send for a session.
/// </summary>
public partial class TblCentralEmailNotification
{
    public Guid NotificationId { get; set; }

    public Guid SessionId { get; set; }

    public string NotificationKind { get; set; } = null!;

    public string RecipientEmail { get; set; } = null!;

    public string Subject { get; set; } = null!;

    /// <summary>
    /// Status records failures too; ErrorMessage holds the reason when sending fails.
    /// </summary>
    public string Status { get; set; } = null!;

    public string? ErrorMessage { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Null when the email was never actually sent.
    /// </summary>
    public DateTime? DateSent { get; set; }

    public virtual TblCentralAgentSession Session { get; set; } = null!;
}
