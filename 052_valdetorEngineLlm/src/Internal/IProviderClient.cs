using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Internal
{
	/// <summary>
	/// One implementation per ProviderType. The caller picks the client by matching Type against
	/// the provider's configured type.
	/// </summary>
	internal interface IProviderClient
	{
		/// <summary>
		/// Gets the provider type this client handles
		/// </summary>
		ProviderType Type { get; }

		/// <summary>
		/// Sends a chat completion request to the provider
		/// </summary>
		Task<LLMResponse> SendAsync(
			LLMProvider provider,
			string providerModelName,
			List<LLMMessage> messages,
			LLMOptions options,
			CancellationToken cancellationToken);

		/// <summary>
		/// Gets the list of available models from the provider (if supported)
		/// </summary>
		Task<IEnumerable<LLMModel>> GetAvailableModelsAsync(LLMProvider provider, CancellationToken cancellationToken);
	}
}
