using System;

namespace valdetor.Api.Dto.AgentSessions
{
    /// <summary>
    /// One lifecycle event of an agent session in its timeline (as the session's lifecycle events
    /// are stored: kind, time, task and details).
    /// </summary>
    public class AgentSessionTimelineEntry
    {
        public string EventKind { get; set; } = string.Empty;

        public DateTime Ts { get; set; }

        public string? TaskArn { get; set; }

        public string? DetailJson { get; set; }
    }
}
