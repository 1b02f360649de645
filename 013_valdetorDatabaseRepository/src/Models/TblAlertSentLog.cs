/*
 * One record per alert email sent for an alert job execution, with UTC-style and local send times
 * and the body in both HTML and plain forms.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblAlertSentLog
{
    public int AlertSentId { get; set; }

    public Guid AlertJobId { get; set; }

    public Guid AlertJobExecutionId { get; set; }

    public DateTime TimeSent { get; set; }

    public DateTime LocalTimeSent { get; set; }

    /// <summary>
    /// EmailTo and both bodies are non-nullable but start as null!, so a new instance holds null
    /// until they are set.
    /// </summary>
    public string EmailTo { get; set; } = null!;

    public string? EmailSubject { get; set; }

    public string EmailBodyHtml { get; set; } = null!;

    public string EmailBodyPlain { get; set; } = null!;
}
