using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One low-balance notification to a tenant, at most one per tenant and amount threshold per month, keyed by a dedupe key.
/// </summary>
public class TblSaasUsageNotification
{
    /// <summary>
    /// One notification record per send attempt result, tracked by Status.
    /// </summary>
    public Guid NotificationId { get; set; }

    public Guid TenantId { get; set; }

    public string Kind { get; set; } = null!;

    /// <summary>
    /// Unique per tenant, threshold and month, so a second insert for the same notice is refused
    /// rather than resent.
    /// </summary>
    public string DedupeKey { get; set; } = null!;

    public string Recipient { get; set; } = null!;

    public string Subject { get; set; } = null!;

    public string Status { get; set; } = null!;

    public string ErrorMessage { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Null until the notice is sent; ErrorMessage holds the failure text otherwise.
    /// </summary>
    public DateTime? DateSent { get; set; }

    public virtual TblSaasUsageTenant Tenant { get; set; } = null!;
}
