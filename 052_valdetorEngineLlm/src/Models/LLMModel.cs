/*
 * Holds one configured model entry: its identifier and display name, the provider serving it, the
 * name sent to that provider, capability flags and optional request defaults.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents a specific LLM model configuration.
	/// </summary>
	public partial class LLMModel
	{
		public string ModelId { get; set; } = string.Empty;
		public string DisplayName { get; set; } = string.Empty;
		public string ProviderId { get; set; } = string.Empty;
		public string ProviderModelName { get; set; } = string.Empty;
		public ModelFamily ModelFamily { get; set; }
		/// <summary>
		/// Starts as a fresh object, so it is non-null unless a caller assigns null.
		/// </summary>
		public ModelCapabilities Capabilities { get; set; } = new ModelCapabilities();
		public float? DefaultTemperature { get; set; }
		public int? DefaultMaxTokens { get; set; }
		public Dictionary<string, object> Metadata { get; set; }
		public bool IsDefault { get; set; }
	}
}
