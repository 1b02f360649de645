using System;
using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents the response from an LLM request.
	/// </summary>
	public class LLMResponse
	{
		/// <summary>
		/// Content and Usage always start non-null, but ToolCalls and FinishReason may be null.
		/// Callers should use null-conditional access on ToolCalls.
		/// </summary>
		public string Content { get; set; } = string.Empty;
		public LLMUsage Usage { get; set; } = new LLMUsage();
		public string ModelId { get; set; } = string.Empty;
		public string ProviderId { get; set; } = string.Empty;
		public string ProviderModelName { get; set; } = string.Empty;
		public TimeSpan ResponseTime { get; set; }
		public Dictionary<string, object> Metadata { get; set; }

		/// <summary>
		/// Tool/function calls requested by the model.
		/// </summary>
		public List<LLMToolCall> ToolCalls { get; set; }

		/// <summary>
		/// Finish reason: "stop", "length", "tool_calls", "content_filter", or null.
		/// </summary>
		public string FinishReason { get; set; }
	}
}
