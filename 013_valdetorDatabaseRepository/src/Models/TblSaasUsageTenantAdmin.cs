using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A tenant's default administrator, announced by the tenant's home region server after the tenant provisions, as the Usage Server's link-the-subscription email would name them.
/// </summary>
public class TblSaasUsageTenantAdmin
{
    /// <summary>
    /// Rows belong to a region tenant through TenantId.
    /// </summary>
    public Guid TenantId { get; set; }

    /// <summary>
    /// The default administrator's email.
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// The default administrator's name.
    /// </summary>
    public string Name { get; set; }

    public virtual TblSaasUsageRegionTenant Tenant { get; set; } = null!;
}
