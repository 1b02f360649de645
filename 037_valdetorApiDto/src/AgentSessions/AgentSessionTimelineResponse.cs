/*
 * Describes an agent session's timeline: its state, optional start and stop times, task reference,
 * and a list of timeline entries.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Api.Dto.AgentSessions
{
    public class AgentSessionTimelineResponse
    {
        public Guid SessionId { get; set; }

        public string State { get; set; } = string.Empty;

        public DateTime? DateStarted { get; set; }

        public DateTime? DateStopped { get; set; }

        public string? TaskArn { get; set; }

        /// <summary>
        /// Starts as an empty list, so a session with no entries yields an empty list rather than
        /// null.
        /// </summary>
        public List<AgentSessionTimelineEntry> Entries { get; set; } = new List<AgentSessionTimelineEntry>();
    }
}
