namespace valdetor.SemanticKernel.Help.Agents;

/// <summary>
/// The Help Agent's answer to one message. A failure carries its message in Response and ErrorMessage.
/// </summary>
public class HelpAgentResult
{
    public string AgentName { get; set; } = string.Empty;
    public string Response { get; set; } = string.Empty;
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
}
