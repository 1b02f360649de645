using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents optional configuration parameters for an LLM request.
	/// </summary>
	public class LLMOptions
	{
		/// <summary>
		/// Every option is nullable, so an unset value can be told apart from zero.
		/// </summary>
		public float? Temperature { get; set; }
		public int? MaxTokens { get; set; }
		public float? TopP { get; set; }
		public float? FrequencyPenalty { get; set; }
		public float? PresencePenalty { get; set; }
		/// <summary>
		/// These are free strings with no validation in this class.
		/// </summary>
		public string ReasoningEffort { get; set; }
		public string Verbosity { get; set; }
		/// <summary>
		/// Stays null unless set. An empty list is distinct from null.
		/// </summary>
		public List<string> StopSequences { get; set; }
		public string ResponseFormat { get; set; }

		/// <summary>
		/// List of tools/functions the model can call.
		/// </summary>
		public List<LLMTool> Tools { get; set; }

		/// <summary>
		/// Tool choice mode: "auto", "none", or "required".
		/// </summary>
		public string ToolChoice { get; set; }

		/// <summary>
		/// Logit bias to modify token probabilities.
		/// Maps token IDs to bias values (-100 to 100).
		/// </summary>
		public Dictionary<string, int> LogitBias { get; set; }

		/// <summary>
		/// Whether to return log probabilities.
		/// </summary>
		public bool? Logprobs { get; set; }

		/// <summary>
		/// Number of top log probabilities to return (if Logprobs is true).
		/// </summary>
		public int? TopLogprobs { get; set; }

		/// <summary>
		/// Number of completions to generate.
		/// </summary>
		public int? N { get; set; }
	}
}
