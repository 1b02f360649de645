using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>One step of an action, run in ActionStepNumber order.</summary>
public class TblActionStep
{
    public Guid ActionStepId { get; set; }

    public Guid ActionId { get; set; }

    public int ActionStepNumber { get; set; }

    public string Description { get; set; }

    public string ActionStepType { get; set; }

    public string ActionStepSettings { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblAction Action { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }
}
