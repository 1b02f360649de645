using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Usage-side record of a tenant; the account, entries, region state and notifications all hang off
/// TenantId.
/// </summary>
public class TblSaasUsageTenant
{
    public Guid TenantId { get; set; }

    /// <summary>
    /// Region code keying the usage server the tenant is homed on, the tenant's region, readable.
    /// </summary>
    public string Region { get; set; } = null!;

    /// <summary>
    /// Tenant id on the customer's WhiteLabel / home database; nullable where the tenant is not known there by id.
    /// </summary>
    public Guid? HomeTenantId { get; set; }

    /// <summary>
    /// Display name for the Usage Report, nullable.
    /// </summary>
    public string TenantName { get; set; }

    /// <summary>
    /// DateCreated and DateModified are not nullable, so both must be set on insert.
    /// </summary>
    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    /// <summary>
    /// One-to-one; null until a usage account is created for the tenant.
    /// </summary>
    public virtual TblSaasUsageAccount TblSaasUsageAccount { get; set; }

    public virtual ICollection<TblSaasUsageEntry> TblSaasUsageEntries { get; set; } = new List<TblSaasUsageEntry>();

    public virtual TblSaasUsageRegionTenant TblSaasUsageRegionTenant { get; set; }

    public virtual ICollection<TblSaasUsageNotification> TblSaasUsageNotifications { get; set; } = new List<TblSaasUsageNotification>();

    public virtual TblTenant HomeTenant { get; set; }
}
