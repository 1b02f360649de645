using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents a request to an LLM model.
	/// </summary>
	public class LLMRequest
	{
		public string ModelId { get; set; } = string.Empty;
		public List<LLMMessage> Messages { get; set; } = new List<LLMMessage>();
		/// <summary>
		/// Options may be null. Messages starts as an empty list.
		/// </summary>
		public LLMOptions Options { get; set; }
		public Dictionary<string, object> Metadata { get; set; }
	}
}
