namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents the capabilities and constraints of an LLM model
	/// </summary>
	public class ModelCapabilities
	{
		/// <summary>
		/// These defaults apply when nothing more specific is known. Discovered models overwrite
		/// the token limits with their own values.
		/// </summary>
		public int MaxContextTokens { get; set; } = 4096;

		public int MaxOutputTokens { get; set; } = 4096;

		public bool SupportsSystemMessages { get; set; } = true;

		public bool SupportsTemperature { get; set; } = true;

		public bool SupportsTopP { get; set; } = true;

		public bool SupportsFrequencyPenalty { get; set; } = true;

		public bool SupportsPresencePenalty { get; set; } = true;

		public bool SupportsStopSequences { get; set; } = true;

		public bool SupportsStreaming { get; set; } = true;

		public bool SupportsJsonMode { get; set; } = false;

		public bool SupportsFunctionCalling { get; set; } = true;

		public bool SupportsVision { get; set; } = false;
	}
}
