namespace valdetor.SemanticKernel.PiInfo.Agents;

/// <summary>
/// The PI Info teammate's answer to one message. A failure carries its message in Response and ErrorMessage.
/// </summary>
public class PiInfoTeammateResult
{
    public string AgentName { get; set; } = string.Empty;
    public string Response { get; set; } = string.Empty;
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
}
