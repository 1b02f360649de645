using System;
using System.Collections.Generic;

namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// Represents the result of a unified agent execution.
/// Provides a complete record of the autonomous loop including
/// all tool calls made and the final synthesized response.
/// </summary>
public class UnifiedAgentResult
{
    /// <summary>
    /// Gets or sets the final response content from the AI agent.
    /// This is the synthesized answer after all tool iterations are complete.
    /// </summary>
    public string Response { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the list of tool calls made during execution.
    /// Each entry follows the format: "toolName(arg1, arg2, ...)"
    /// Example: "FIND(maximo, PERSON)", "ANSWER(maximo, \"SELECT * FROM PERSON\")"
    /// </summary>
    public List<string> ToolCalls { get; set; } = new();

    /// <summary>
    /// Gets or sets whether the execution completed successfully.
    /// False indicates an error occurred (see ErrorMessage).
    /// </summary>
    public bool Success { get; set; } = true;

    /// <summary>
    /// Gets or sets the error message if execution failed.
    /// Only populated when Success is false.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the total number of tool calls made during execution.
    /// This equals the count of entries in ToolCalls.
    /// </summary>
    public int TotalToolCalls { get; set; }

    /// <summary>
    /// Gets or sets the duration of the execution including all iterations.
    /// Useful for performance monitoring and timeout analysis.
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Gets or sets the number of prompt tokens consumed across all iterations.
    /// Aggregated from all LLM calls during execution.
    /// </summary>
    public int PromptTokens { get; set; }

    /// <summary>
    /// Gets or sets the number of completion tokens generated across all iterations.
    /// Aggregated from all LLM calls during execution.
    /// </summary>
    public int CompletionTokens { get; set; }

    /// <summary>
    /// Gets or sets the total tokens consumed (PromptTokens + CompletionTokens).
    /// Convenience property for quick cost estimation.
    /// </summary>
    public int TotalTokens { get; set; }
}
