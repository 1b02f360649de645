namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// A chat session as the legacy JSON session file holds it (camelCase), which ChatHistoryStore imports.
/// </summary>
public class AgentSession
{
    public List<AgentSessionMessage>? Messages { get; set; }
}

/// <summary>
/// One message of a legacy session file: its role ("user", "assistant", ...) and its text.
/// </summary>
public class AgentSessionMessage
{
    public string? Role { get; set; }

    public string? Content { get; set; }
}
