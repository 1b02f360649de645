/*
 * Carries the record of one calculator execution (names, timing, outcome, counts, memory, owning
 * tenant and user) and derives display values from it: duration in seconds and minutes,
 * milliseconds per event, memory in gigabytes, a combined start timestamp, a formatted duration
 * and a speed band.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class CalculatorExecutionDto
{
    public int ActionLogId { get; set; }

    public double DurationMilliseconds { get; set; }

    public string CalculatorName { get; set; }

    public string CalculatorDisplayName { get; set; }

    public string BlockTitle { get; set; }

    public string NotebookName { get; set; }

    public Guid NotebookId { get; set; }

    public string InvestigationName { get; set; }

    public string TenantName { get; set; }

    public DateOnly StartDate { get; set; }

    public TimeOnly StartTime { get; set; }

    public string Outcome { get; set; }

    public string ErrorMessage { get; set; }

    public int? EventCount { get; set; }

    public int? CaseCount { get; set; }

    public long? MemoryBytes { get; set; }

    public string UserEmail { get; set; }

    public Guid? EntityId { get; set; }

    public string ProjectName { get; set; }

    public Guid? TenantId { get; set; }

    #region Calculated Properties

    public double ExecuteTimeInMinutes => DurationMilliseconds / 60000.0;

    public double ExecuteTimeInSeconds => DurationMilliseconds / 1000.0;

    /// <summary>
    /// The lifted comparison is false when EventCount is null or zero, so both give null instead of
    /// a division; e.g. 500 ms over 250 events gives 2.0.
    /// </summary>
    public double? VelocityMsPerEvent => EventCount > 0 ? DurationMilliseconds / EventCount : null;

    /// <summary>
    /// Divides by 1024³, so 2147483648 bytes gives 2.0; a null byte count stays null.
    /// </summary>
    public double? MemoryGB => MemoryBytes == null ? null : MemoryBytes.Value / (1024.0 * 1024 * 1024);

    public DateTime StartDateTime => StartDate.ToDateTime(StartTime);

    /// <summary>
    /// Picks the unit by size: 850 ms gives "850 ms", 45000 gives "45.0 sec", 90000 gives "1.50
    /// min".
    /// </summary>
    public string ExecutionTimeFormatted
    {
        get
        {
            if (DurationMilliseconds < 1000)
                return $"{DurationMilliseconds:F0} ms";
            if (DurationMilliseconds < 60000)
                return $"{ExecuteTimeInSeconds:F1} sec";
            return $"{ExecuteTimeInMinutes:F2} min";
        }
    }

    /// <summary>
    /// Upper bounds are exclusive: exactly 10000 ms is "moderate", 120000 ms is "slow", and 300000
    /// ms or more is "very-slow".
    /// </summary>
    public string PerformanceLevel
    {
        get
        {
            if (DurationMilliseconds < 10000) return "fast";
            if (DurationMilliseconds < 60000) return "moderate";
            if (DurationMilliseconds < 300000) return "slow";
            return "very-slow";
        }
    }

    #endregion Calculated Properties
}
