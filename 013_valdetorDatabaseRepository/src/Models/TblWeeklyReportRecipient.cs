using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The durable recipients for a standing weekly report. The set grows through the weekly
/// download link itself and must survive a service restart and an IIS AppPool recycle. ReportKey names the
/// report ("cost-central") so one table serves every future weekly report. The UNIQUE(ReportKey, Email)
/// constraint makes adding someone already present a no-op. Sample:
/// <code>
/// SELECT Email, AddedAt FROM mbo.TblWeeklyReportRecipient WHERE ReportKey = 'cost-central' ORDER BY AddedAt;
/// </code>
/// </summary>
public partial class TblWeeklyReportRecipient
{
    /// <summary>
    /// A surrogate key; the unique rule on ReportKey and Email is the one that stops duplicates.
    /// </summary>
    public Guid RecipientId { get; set; }

    public string ReportKey { get; set; } = null!;

    /// <summary>
    /// Matched exactly as stored by the unique rule, so a second spelling of the same address in
    /// different letter case may end up as a separate row.
    /// </summary>
    public string Email { get; set; } = null!;

    public DateTime AddedAt { get; set; }
}
