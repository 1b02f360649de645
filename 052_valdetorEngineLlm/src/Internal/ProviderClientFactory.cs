using System.Collections.Generic;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Internal.Providers;
using valdetor.Engine.Llm.Exceptions;

namespace valdetor.Engine.Llm.Internal
{
    internal class ProviderClientFactory
    {
        /// <summary>
        /// Holds one client per provider type, built once and shared by every request of that type,
        /// so clients must keep no per-request state.
        /// </summary>
        private readonly Dictionary<ProviderType, IProviderClient> _clients = new Dictionary<ProviderType, IProviderClient>();

        public ProviderClientFactory()
        {
            var openAiClient = new OpenAIProviderClient();
            _clients[ProviderType.OpenAI] = openAiClient;

            // ValdetorProxy is an OpenAI-compatible proxy, so it uses OpenAI client
            var valdetorProxyClient = new ValdetorProxyProviderClient();
            _clients[ProviderType.ValdetorProxy] = valdetorProxyClient;

            // Azure OpenAI exposes the v1-compatible endpoint, so it uses the OpenAI client
            var azureOpenAiClient = new AzureOpenAIProviderClient();
            _clients[ProviderType.AzureOpenAI] = azureOpenAiClient;

            // Anthropic exposes an OpenAI-compatible /v1 endpoint, so it uses the OpenAI client
            var anthropicClient = new AnthropicProviderClient();
            _clients[ProviderType.Anthropic] = anthropicClient;
        }

        public IProviderClient GetClient(ProviderType providerType)
        {
            if (_clients.TryGetValue(providerType, out var client))
                return client;

            // Any ProviderType not registered in the constructor ends here, so a new type needs an
            // entry there.
            throw new LLMException($"No client available for provider type: {providerType}");
        }
    }
}
