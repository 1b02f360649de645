/*
 * Logs one lifecycle event of an agent session by kind and timestamp, with an optional task ARN
 * and JSON detail.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblCentralAgentLifecycleEvent
{
    public Guid EventId { get; set; }

    public Guid SessionId { get; set; }

    public string EventKind { get; set; } = null!;

    public string? TaskArn { get; set; }

    public string? DetailJson { get; set; }

    public DateTime Ts { get; set; }

    public virtual TblCentralAgentSession Session { get; set; } = null!;
}
