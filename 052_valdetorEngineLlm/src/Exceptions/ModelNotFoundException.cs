namespace valdetor.Engine.Llm.Exceptions
{
	/// <summary>
	/// Exception thrown when a requested model is not found in configuration
	/// </summary>
	public class ModelNotFoundException : LLMException
	{
		/// <summary>
		/// The id that was looked up, kept so callers can report it without parsing the message.
		/// </summary>
		public string ModelId { get; }

		public ModelNotFoundException(string modelId) : base($"Model '{modelId}' not found in configuration")
		{
			ModelId = modelId;
		}
	}
}
