namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents the capabilities and constraints of an LLM model
	/// </summary>
	public partial class ModelCapabilities
	{
		public bool SupportsStopSequences { get; set; } = true;

		public bool SupportsStreaming { get; set; } = true;

		public bool SupportsJsonMode { get; set; } = false;

		public bool SupportsFunctionCalling { get; set; } = true;

	}
}
