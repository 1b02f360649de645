using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// An automated action of a project: what it runs (steps), on what (entities) and when (triggers).
/// </summary>
public class TblAction
{
    public Guid ActionId { get; set; }

    public Guid ProjectId { get; set; }

    public string ActionName { get; set; } = null!;

    public string Description { get; set; }

    public bool Disabled { get; set; }

    public int MaxRunTime { get; set; }

    public Guid? OnErrorActionId { get; set; }

    public string ParameterJson { get; set; }

    public string OutputJson { get; set; }

    public DateTime? NextRunTime { get; set; }

    public DateTime? LastRunTime { get; set; }

    public string LastRunResult { get; set; }

    public string ActionStatus { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

    public virtual TblProject Project { get; set; }

    public virtual ICollection<TblActionEntity> TblActionEntities { get; set; } = new List<TblActionEntity>();

    public virtual ICollection<TblActionStep> TblActionSteps { get; set; } = new List<TblActionStep>();

    public virtual ICollection<TblActionTrigger> TblActionTriggers { get; set; } = new List<TblActionTrigger>();
}
