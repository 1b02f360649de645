using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>One queued or finished run of an action; Status is null while it waits.</summary>
public class TblActionExecutionQueue
{
    public Guid ActionExecutionId { get; set; }

    public Guid ActionId { get; set; }

    public string Status { get; set; }

    public string MachineName { get; set; }

    public string Notes { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime? DateStarted { get; set; }

    public DateTime? DateEnded { get; set; }
}
