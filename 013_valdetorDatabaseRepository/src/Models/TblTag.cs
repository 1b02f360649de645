/*
 * Describes one tenant's tag, with the entity type and object it was defined on, a system flag, a
 * name and description, and the TblTagObject rows that attach it to objects.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class TblTag
{
    public Guid TagId { get; set; }

    public int EntityTypeId { get; set; }

    public Guid ObjectId { get; set; }

    public Guid TenantId { get; set; }

    public bool IsSystemTag { get; set; }

    public string TagName { get; set; }

    public string TagDescription { get; set; }

    public DateTime? DateCreated { get; set; }

    public virtual ICollection<TblTagObject> TblTagObjects { get; set; } = new List<TblTagObject>();
}
