using System;

namespace valdetor.SemanticKernel.Actions.Agents
{
    /// <summary>
    /// Log entry for tracking agent activity
    /// </summary>
    public class ActionsAgentLogEntry
    {
        /// <summary>
        /// When the log entry was created
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Category of the log
        /// </summary>
        public string Category { get; set; } = string.Empty;

        /// <summary>
        /// Name of the agent that generated this log entry
        /// </summary>
        public string? AgentName { get; set; }

        /// <summary>
        /// The log message content
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Creates a new log entry
        /// </summary>
        public static ActionsAgentLogEntry Create(string category, string message, string? agentName = null)
        {
            // Local time is used, not UTC, so these timestamps depend on the server's time zone.
            return new ActionsAgentLogEntry
            {
                Timestamp = DateTime.Now,
                Category = category,
                Message = message,
                AgentName = agentName
            };
        }
    }
}
