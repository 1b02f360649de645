using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Cost event the region server could not deliver to this Software-as-a-Service server, spooled for retry.
/// </summary>
public class TblSaasUsageRegionSpool
{
    /// <summary>
    /// Cost event held for retry; Attempts counts tries and LastAttempt and LastError record the
    /// latest.
    /// </summary>
    public Guid SpoolId { get; set; }

    public Guid TenantId { get; set; }

    public string FeatureKind { get; set; }

    public string RunReference { get; set; }

    /// <summary>
    /// Required: the event body is resent from this payload on retry.
    /// </summary>
    public string Payload { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    public int Attempts { get; set; }

    public DateTime? LastAttempt { get; set; }

    public string LastError { get; set; }
}
