/*
 * Flat per-model capability flags, plus an Enabled switch. Most flags default to true, while JSON
 * mode and vision default to false. GetEffectiveCapabilities is the single place these flags are
 * read into a ModelCapabilities.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	public partial class LLMModel
	{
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

		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Returns the Capabilities object whenever it is set, and in that case these flags are
		/// ignored. Otherwise it copies the ten Supports flags into a new instance. Enabled is not
		/// copied.
		/// </summary>
		public ModelCapabilities GetEffectiveCapabilities()
		{
			return Capabilities ?? new ModelCapabilities
			{
				SupportsSystemMessages = SupportsSystemMessages,
				SupportsTemperature = SupportsTemperature,
				SupportsTopP = SupportsTopP,
				SupportsFrequencyPenalty = SupportsFrequencyPenalty,
				SupportsPresencePenalty = SupportsPresencePenalty,
				SupportsStopSequences = SupportsStopSequences,
				SupportsStreaming = SupportsStreaming,
				SupportsJsonMode = SupportsJsonMode,
				SupportsFunctionCalling = SupportsFunctionCalling,
				SupportsVision = SupportsVision
			};
		}
	}
}
