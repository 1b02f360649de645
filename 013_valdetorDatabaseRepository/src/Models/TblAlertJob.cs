/*
 * Plain data holder for one alert job record, with a tenant key, time and date fields, flags and
 * email settings, all as settable properties without logic.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblAlertJob
{
    public Guid AlertJobId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid TenantId { get; set; }

    public string JobName { get; set; }

    public TimeOnly TimeOfDay { get; set; }

    public DateOnly StartDate { get; set; }

    public string Frequency { get; set; }

    public DateTime NextRunTime { get; set; }

    /// <summary>
    /// Nullable, so a job can hold no execution reference.
    /// </summary>
    public Guid? LastJobExecutionId { get; set; }

    public bool ValdetorOnly { get; set; }

    public bool DisableAlertJob { get; set; }

    /// <summary>
    /// Nullable, so a job need not belong to a group.
    /// </summary>
    public Guid? GroupId { get; set; }

    public bool SendAsOneEmail { get; set; }

    public string EmailSubject { get; set; }
}
