using System.Collections.Generic;

namespace valdetor.SemanticKernel.ProcessMining.Agents;

/// <summary>
/// Result from sending a message to an agent, including the response and tool calls made.
/// </summary>
public class AgentInvocationResult
{
    /// <summary>
    /// The agent that answered.
    /// </summary>
    public string AgentName { get; set; } = string.Empty;

    /// <summary>
    /// The text response from the AI agent.
    /// </summary>
    public string Response { get; set; } = string.Empty;

    /// <summary>
    /// List of tool calls that were invoked during the conversation turn.
    /// Empty if no tools were called.
    /// </summary>
    public List<string> ToolCalls { get; set; } = new();

    /// <summary>
    /// Whether the invocation completed successfully.
    /// </summary>
    public bool Success { get; set; } = true;

    /// <summary>
    /// Error message if the invocation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }
}
