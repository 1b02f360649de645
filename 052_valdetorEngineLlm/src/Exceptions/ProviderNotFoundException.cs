namespace valdetor.Engine.Llm.Exceptions
{
	/// <summary>
	/// Exception thrown when a requested provider is not found in configuration
	/// </summary>
	public class ProviderNotFoundException : LLMException
	{
		/// <summary>
		/// The id that was looked up, kept so callers can report it without parsing the message.
		/// </summary>
		public string ProviderId { get; }

		public ProviderNotFoundException(string providerId) : base($"Provider '{providerId}' not found in configuration")
		{
			ProviderId = providerId;
		}
	}
}
