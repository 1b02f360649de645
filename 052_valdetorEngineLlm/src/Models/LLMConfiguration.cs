using System;
using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents the complete LLM configuration including providers and models.
	/// </summary>
	public class LLMConfiguration
	{
		public string DefaultModelId { get; set; }
		/// <summary>
		/// Providers and Models start as empty lists, so they are never null unless reassigned.
		/// </summary>
		public List<LLMProvider> Providers { get; set; } = new List<LLMProvider>();
		public List<LLMModel> Models { get; set; } = new List<LLMModel>();
		/// <summary>
		/// Nullable, so an unset timeout can be told apart from a zero one.
		/// </summary>
		public TimeSpan? RequestTimeout { get; set; }
		public bool EnableUsageLogging { get; set; }
	}
}
