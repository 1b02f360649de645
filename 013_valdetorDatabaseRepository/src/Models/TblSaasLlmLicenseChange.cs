using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One record in an LLM-subscription licence's change ledger - a change a staff member asked the Agents to make, recorded as it is split across the deployments.
/// </summary>
public class TblSaasLlmLicenseChange
{
    /// <summary>
    /// One staff-requested change; OldValue and NewValue are null when the change carries no
    /// numeric value.
    /// </summary>
    public Guid ChangeId { get; set; }

    public string LicenseId { get; set; } = null!;

    public string Kind { get; set; } = null!;

    public string Detail { get; set; } = null!;

    public decimal? OldValue { get; set; }

    public decimal? NewValue { get; set; }

    public string StaffMember { get; set; } = null!;

    /// <summary>
    /// Timestamp of the change, used to order the ledger.
    /// </summary>
    public DateTime Ts { get; set; }

    public virtual TblSaasLlmLicenseAccount License { get; set; } = null!;
}
