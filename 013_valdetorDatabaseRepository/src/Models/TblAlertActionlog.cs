using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>A log row of an alert job run (warnings and errors of the e-mail sender).</summary>
public class TblAlertActionlog
{
    public int AlertActionlogId { get; set; }

    public Guid? AlertJobId { get; set; }

    public Guid? AlertJobExecutionId { get; set; }

    public string Action { get; set; }

    public int? DurationMilliseconds { get; set; }

    public string TenantName { get; set; }

    public string JobName { get; set; }

    public DateTime TimeLogged { get; set; }

    public DateTime? LocalTime { get; set; }

    public bool Error { get; set; }

    public string ErrorMessage { get; set; }

    public string Notes { get; set; }

    public bool ValdetorOnly { get; set; }

    public DateTime? NextRuntime { get; set; }

    public bool AlertJobDisabled { get; set; }

    public string TimezoneName { get; set; }
}
