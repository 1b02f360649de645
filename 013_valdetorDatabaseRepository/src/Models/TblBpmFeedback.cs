using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Operational help-desk ticket. Filed from the in-product "?" flow, read/triaged via valdetor-ops,
/// also fed to CloudWatch Logs + SNS so engineering sees new tickets without polling the DB.
/// </summary>
public partial class TblBpmFeedback
{
    public Guid BpmFeedbackId { get; set; }

    /// <summary>
    /// TenantId and UserId are nullable, so a ticket can be filed with no known tenant or user.
    /// </summary>
    public Guid? TenantId { get; set; }

    public Guid? UserId { get; set; }

    public string? PageUrl { get; set; }

    public string Body { get; set; } = null!;

    public DateTime DateCreated { get; set; }
}
