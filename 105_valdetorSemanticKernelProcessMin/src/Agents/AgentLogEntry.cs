/*
 * Builds timestamped log messages, each with a category and an optional agent name; the static
 * factory sets the timestamp when the entry is made.
 */
using System;

namespace valdetor.SemanticKernel.ProcessMining.Agents;

/// <summary>
/// A log entry from agent execution for UI streaming.
/// </summary>
public class AgentLogEntry
{
    /// <summary>
    /// Create fills this with DateTime.Now, which is local time, not UTC.
    /// </summary>
    public DateTime Timestamp { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Stays null unless an agent name is given.
    /// </summary>
    public string? AgentName { get; set; }

    public static AgentLogEntry Create(string category, string message, string? agentName = null)
    {
        return new AgentLogEntry
        {
            Timestamp = DateTime.Now,
            Category = category,
            Message = message,
            AgentName = agentName
        };
    }
}
