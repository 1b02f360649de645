/*
 * Describes what a model accepts as feature flags and token limits; every flag defaults to false
 * except SupportsSystemMessages, which defaults to true.
 */
namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents the capabilities and limitations of an LLM model.
	/// </summary>
	public partial class ModelCapabilities
	{
		public bool SupportsTemperature { get; set; }
		public bool SupportsTopP { get; set; }
		public bool SupportsFrequencyPenalty { get; set; }
		public bool SupportsPresencePenalty { get; set; }
		public bool SupportsReasoningEffort { get; set; }
		public bool SupportsVerbosity { get; set; }
		public bool SupportsToolCalling { get; set; }
		public bool SupportsVision { get; set; }
		public bool SupportsJSONMode { get; set; }
		public bool SupportsSystemMessages { get; set; } = true;
		/// <summary>
		/// Both token limits default to zero when never set.
		/// </summary>
		public int MaxContextTokens { get; set; }
		public int MaxOutputTokens { get; set; }
	}
}
