namespace valdetor.SemanticKernel.Enrichment.Agents;

/// <summary>
/// Result of orchestrating a user request through the enrichment agent system.
/// Contains the AI response, execution logs, and any errors.
/// </summary>
public class EnrichmentAgentResult
{
	/// <summary>
	/// Gets or sets the name of the agent that handled the request.
	/// </summary>
	public string AgentName { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the text response from the AI.
	/// </summary>
	public string Response { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the list of tool calls that were made.
	/// Each entry shows tool name and arguments (useful for debugging).
	/// </summary>
	public List<string> ToolCalls { get; set; } = new();

	/// <summary>
	/// Gets or sets whether the operation succeeded.
	/// </summary>
	public bool Success { get; set; } = true;

	/// <summary>
	/// Gets or sets the error message if the operation failed.
	/// </summary>
	public string? ErrorMessage { get; set; }
}

/// <summary>
/// Log entry for enrichment agent operations (used for debugging and audit trail).
/// </summary>
public class EnrichmentAgentLogEntry
{
	/// <summary>
	/// Gets or sets when the entry was logged.
	/// </summary>
	public DateTime Timestamp { get; set; }

	/// <summary>
	/// Gets or sets the category (RequestStarted, AgentDispatched, ToolCalled, Error, etc.).
	/// </summary>
	public string Category { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the human-readable message.
	/// </summary>
	public string Message { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the name of the agent that logged this entry.
	/// </summary>
	public string? AgentName { get; set; }

	/// <summary>
	/// Creates a log entry with the current timestamp.
	/// </summary>
	public static EnrichmentAgentLogEntry Create(string category, string message, string? agentName = null) => new()
	{
		Timestamp = DateTime.Now,
		Category = category,
		Message = message,
		AgentName = agentName
	};
}
