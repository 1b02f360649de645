namespace valdetor.SemanticKernel.Enrichment.DatasetWizardAgent;

/// <summary>
/// Result from the DatasetWizardAgent execution.
/// </summary>
public record DatasetWizardAgentResult
{
	/// <summary>
	/// Gets whether the operation succeeded.
	/// </summary>
	public bool Success { get; init; }

	/// <summary>
	/// Gets the JSON response from the agent.
	/// </summary>
	public string JsonResponse { get; init; } = string.Empty;

	/// <summary>
	/// Gets the error message if the operation failed.
	/// </summary>
	public string? ErrorMessage { get; init; }

	/// <summary>
	/// Gets technical details about what happened during execution.
	/// </summary>
	public string? TechnicalDetails { get; init; }

	/// <summary>
	/// Gets the list of tools called during execution.
	/// </summary>
	public List<string> ToolCalls { get; init; } = new List<string>();

	/// <summary>
	/// Gets the duration of the agent execution in milliseconds.
	/// </summary>
	public long DurationMs { get; init; }

	/// <summary>
	/// Creates a successful result.
	/// </summary>
	/// <param name="jsonResponse">The JSON response from the agent.</param>
	/// <param name="toolCalls">The list of tools that were called.</param>
	/// <param name="durationMs">The execution duration in milliseconds.</param>
	/// <returns>A successful result.</returns>
	public static DatasetWizardAgentResult Ok(string jsonResponse, List<string>? toolCalls = null, long durationMs = 0) =>
		new DatasetWizardAgentResult
		{
			Success = true,
			JsonResponse = jsonResponse,
			ToolCalls = toolCalls ?? new List<string>(),
			DurationMs = durationMs
		};

	/// <summary>
	/// Creates a failed result.
	/// </summary>
	/// <param name="errorMessage">The error message.</param>
	/// <param name="toolCalls">The list of tools that were called.</param>
	/// <param name="durationMs">The execution duration in milliseconds.</param>
	/// <returns>A failed result.</returns>
	public static DatasetWizardAgentResult Fail(string errorMessage, List<string>? toolCalls = null, long durationMs = 0) =>
		new DatasetWizardAgentResult
		{
			Success = false,
			ErrorMessage = errorMessage,
			ToolCalls = toolCalls ?? new List<string>(),
			DurationMs = durationMs
		};
}
