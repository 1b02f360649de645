/*
 * Holds one timestamped log record from a teammate agent; Create fills it in one call.
 */
namespace valdetor.SemanticKernel.PiInfo.Agents;

/// <summary>
/// A single log entry from a teammate agent.
/// </summary>
public class PiInfoTeammateLogEntry
{
    public DateTime Timestamp { get; set; }
    public string AgentName { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Timestamp is local clock time, AgentName stays null unless given, and a null category or
    /// message overrides the empty-string defaults.
    /// </summary>
    public static PiInfoTeammateLogEntry Create(string category, string message, string agentName = null)
    {
        return new PiInfoTeammateLogEntry
        {
            Timestamp = DateTime.Now,
            Category = category,
            Message = message,
            AgentName = agentName
        };
    }
}
