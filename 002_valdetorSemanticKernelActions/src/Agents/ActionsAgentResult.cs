using System.Collections.Generic;

namespace valdetor.SemanticKernel.Actions.Agents
{
    /// <summary>
    /// Result of an agent invocation
    /// </summary>
    public class ActionsAgentResult
    {
        /// <summary>
        /// Name of the agent that processed the request
        /// </summary>
        public string AgentName { get; set; } = string.Empty;

        /// <summary>
        /// The agent's response text
        /// </summary>
        public string Response { get; set; } = string.Empty;

        /// <summary>
        /// List of tool names that were called during execution
        /// </summary>
        public List<string> ToolCalls { get; set; } = new List<string>();

        /// <summary>
        /// Whether the invocation was successful
        /// </summary>
        public bool Success { get; set; } = true;

        /// <summary>
        /// Error message if the invocation failed
        /// </summary>
        public string? ErrorMessage { get; set; }
    }
}
