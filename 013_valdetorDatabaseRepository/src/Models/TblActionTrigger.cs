using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>When an action runs: a schedule (type, frequency, settings) or an event.</summary>
public class TblActionTrigger
{
    public Guid ActionTriggerId { get; set; }

    public Guid ActionId { get; set; }

    public string ActionTriggerType { get; set; } = null!;

    public DateOnly StartDate { get; set; }

    public string Settings { get; set; }

    public string Frequency { get; set; }

    public string EventName { get; set; }

    public DateTime? NextRunTime { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblAction Action { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }
}
