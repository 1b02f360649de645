/*
 * Provider failures carry a message formatted as "Provider '<id>' (<type>) error: <message>", and
 * keep the provider id and type as properties that callers can read. The second constructor also
 * keeps the underlying exception.
 */
using System;

namespace valdetor.Engine.Llm.Exceptions
{
	/// <summary>
	/// Exception thrown when a provider-specific error occurs
	/// </summary>
	public class ProviderException : LLMException
	{
		public string ProviderId { get; }
		public string ProviderType { get; }

		public ProviderException(string providerId, string providerType, string message)
			: base($"Provider '{providerId}' ({providerType}) error: {message}")
		{
			ProviderId = providerId;
			ProviderType = providerType;
		}

		public ProviderException(string providerId, string providerType, string message, Exception innerException)
			: base($"Provider '{providerId}' ({providerType}) error: {message}", innerException)
		{
			ProviderId = providerId;
			ProviderType = providerType;
		}
	}
}
