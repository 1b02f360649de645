using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A tenant-scoped enrichment; CopiedFromId records the enrichment it was copied from.
/// </summary>
public class TblEnrichment
{
    public Guid EnrichmentId { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>The project the enrichment belongs to; null for one made before projects held enrichments.</summary>
    public Guid? ProjectId { get; set; }

    /// <summary>Set when the enrichment was deleted in the cloud; such enrichments are not listed.</summary>
    public bool DeletedInCloud { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public Guid? CopiedFromId { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    public virtual TblTenant Tenant { get; set; }
}
