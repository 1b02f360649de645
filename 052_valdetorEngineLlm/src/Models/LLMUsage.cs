namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents token usage statistics for an LLM request/response.
	/// </summary>
	public class LLMUsage
	{
		/// <summary>
		/// Counts default to 0, so a count that was never filled in reads as zero.
		/// </summary>
		public int InputTokens { get; set; }
		public int OutputTokens { get; set; }
		public int TotalTokens { get; set; }
		public int ReasoningTokens { get; set; }
	}
}
