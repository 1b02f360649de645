namespace valdetor.SemanticKernel.Help.Agents;

/// <summary>
/// One diagnostic entry of the Help Agent (its requests, tool calls and tool results) for the UI log.
/// </summary>
public class HelpAgentLogEntry
{
    public DateTime Timestamp { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? AgentName { get; set; }

    public static HelpAgentLogEntry Create(string category, string message, string? agentName = null)
    {
        return new HelpAgentLogEntry
        {
            Timestamp = DateTime.Now,
            Category = category,
            Message = message,
            AgentName = agentName
        };
    }
}
