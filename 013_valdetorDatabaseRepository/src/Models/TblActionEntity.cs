using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>An entity (notebook, dataset ...) an action works on.</summary>
public class TblActionEntity
{
    public Guid ActionEntityId { get; set; }

    public Guid ActionId { get; set; }

    public Guid EntityId { get; set; }

    public string EntityType { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public virtual TblAction Action { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }
}
