namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents a chunk of data in a streaming LLM response.
	/// </summary>
	public class LLMStreamChunk
	{
		/// <summary>
		/// The content fragment in this chunk.
		/// </summary>
		public string Content { get; set; } = string.Empty;

		/// <summary>
		/// Indicates if this is the final chunk in the stream.
		/// </summary>
		public bool IsComplete { get; set; }

		/// <summary>
		/// Usage information (token counts) - only populated in the final chunk.
		/// </summary>
		public LLMUsage Usage { get; set; }
	}
}
