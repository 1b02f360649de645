using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Per-tenant state held on the region server.
/// </summary>
public class TblSaasUsageRegionTenant
{
    /// <summary>
    /// Keyed by TenantId, one-to-one with TblSaasUsageTenant.
    /// </summary>
    public Guid TenantId { get; set; }

    /// <summary>
    /// Whether the tenant's agent uses its own LLM provider.
    /// </summary>
    public bool AgentOwnProvider { get; set; }

    /// <summary>
    /// The tenant's preferred language (an ISO code), nullable for the server undertaking.
    /// </summary>
    public string EmailLanguage { get; set; }

    public DateTime DateModified { get; set; }

    /// <summary>
    /// Default administrators announced for this tenant.
    /// </summary>
    public virtual ICollection<TblSaasUsageTenantAdmin> TblSaasUsageTenantAdmins { get; set; } = new List<TblSaasUsageTenantAdmin>();

    public virtual TblSaasUsageTenant Tenant { get; set; } = null!;
}
