using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The dispatch log: one row per (report, week, recipient) the weekly sender emailed.
/// The UNIQUE(ReportKey, WeekStart, Recipient) constraint is the idempotency lock — if the
/// same week is dispatched twice, or two central instances race, the second insert fails and that email
/// is not sent again. Sample:
/// <code>
/// SELECT * FROM mbo.TblWeeklyReportLog WHERE ReportKey = 'cost-central' ORDER BY SentAt;
/// </code>
/// </summary>
public partial class TblWeeklyReportLog
{
    /// <summary>
    /// A surrogate key; duplicate sends are stopped by the unique constraint, not by this id.
    /// </summary>
    public Guid WeeklyReportLogId { get; set; }

    public string ReportKey { get; set; } = null!;

    /// <summary>
    /// A DateOnly, so two runs in the same week map to the same key whatever the time of day each
    /// one starts.
    /// </summary>
    public DateOnly WeekStart { get; set; }

    public DateTime SentAt { get; set; }

    /// <summary>
    /// Nullable because this column records who was sent to, but has no part in the unique rule.
    /// </summary>
    public string? Recipients { get; set; }

    public string Status { get; set; } = null!;
}
