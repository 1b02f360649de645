using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A change made by staff to a tenant's usage account (kind, old and new value, why).</summary>
public class TblSaasUsageAccountChange
{
    public Guid ChangeId { get; set; }

    public Guid TenantId { get; set; }

    public string Kind { get; set; } = null!;

    public decimal? OldValue { get; set; }

    public decimal? NewValue { get; set; }

    public string Reason { get; set; }

    public string ChangedBy { get; set; }

    public DateTime ChangedAt { get; set; }

    public virtual TblSaasUsageAccount Tenant { get; set; }
}
