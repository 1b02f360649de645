using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A log row of an action run: one for the run and one per step completed.</summary>
public class TblActionExecutionLog
{
    public long ActionExecutionLogId { get; set; }

    public Guid ActionExecutionId { get; set; }

    public Guid ActionId { get; set; }

    public Guid? ActionStepId { get; set; }

    public int? ActionStepNumber { get; set; }

    public string ActionStepType { get; set; }

    public string ActionStepSettings { get; set; }

    public string LogType { get; set; }

    public string Result { get; set; }

    public string Notes { get; set; }

    public int? DurationInMs { get; set; }

    public DateTime DateCreated { get; set; }
}
