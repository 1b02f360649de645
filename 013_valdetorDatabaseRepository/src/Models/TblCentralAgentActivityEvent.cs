using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Live activity feed for the investigation page. Central polls Fargate's /events endpoint
/// every 1-2s and inserts new rows. The browser polls Central's /events/after for delta updates.
/// </summary>
public partial class TblCentralAgentActivityEvent
{
    public Guid ActivityEventId { get; set; }

    public Guid SessionId { get; set; }

    /// <summary>
    /// Per-session sequence; delta polling asks for rows with a higher Seq than the last one seen.
    /// </summary>
    public int Seq { get; set; }

    public string Kind { get; set; } = null!;

    public string? Label { get; set; }

    public string? DetailJson { get; set; }

    public DateTime Ts { get; set; }

    public virtual TblCentralAgentSession Session { get; set; } = null!;
}
