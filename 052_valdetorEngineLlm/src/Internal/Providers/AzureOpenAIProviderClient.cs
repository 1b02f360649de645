using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Exceptions;

namespace valdetor.Engine.Llm.Internal.Providers
{
    /// <summary>
    /// Client for Azure OpenAI. Uses the OpenAI chat completions client because Azure OpenAI
    /// exposes a v1-compatible endpoint: the configured base url (the resource endpoint) plus
    /// the /openai/v1 path, with the resource key sent as a Bearer token by the OpenAI SDK.
    /// Deployments are addressed as models by name.
    /// </summary>
    internal class AzureOpenAIProviderClient : IProviderClient
    {
        /// <summary>
        /// Appended to the resource endpoint. The deployment name is then sent as the model name on
        /// this path.
        /// </summary>
        public const string V1Path = "/openai/v1";

        private readonly OpenAIProviderClient _openAiClient;

        public AzureOpenAIProviderClient()
        {
            _openAiClient = new OpenAIProviderClient();
        }

        public ProviderType Type => ProviderType.AzureOpenAI;

        public Task<LLMResponse> SendAsync(
            LLMProvider provider,
            string providerModelName,
            List<LLMMessage> messages,
            LLMOptions options,
            CancellationToken cancellationToken)
        {
            // The caller's provider is never modified; only the copy carries the /openai/v1 url.
            ArgumentNullException.ThrowIfNull(provider);

            var v1Provider = CreateV1Provider(provider);
            return _openAiClient.SendAsync(v1Provider, providerModelName, messages, options, cancellationToken);
        }

        /// <summary>
        /// Always throws, so the deployment names entered in settings are the only model list.
        /// </summary>
        public Task<IEnumerable<LLMModel>> GetAvailableModelsAsync(LLMProvider provider, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(provider);

            // Azure OpenAI does not expose an OpenAI-compatible model listing endpoint on the v1 surface.
            throw new ProviderException(provider.ProviderId, Type.ToString(),
                "Model discovery is not supported for Azure OpenAI. Enter the deployment names " +
                "as the provider's models in AI settings.");
        }

        private LLMProvider CreateV1Provider(LLMProvider provider)
        {
            // Unlike Anthropic there is no default host, so a resource endpoint is required. It is
            // checked before the key, so a provider missing both reports the url first.
            if (string.IsNullOrWhiteSpace(provider.BaseUrl))
            {
                throw new ProviderException(provider.ProviderId, Type.ToString(),
                    "The provider has no base URL. Set it to the Azure OpenAI resource endpoint " +
                    "in AI settings.");
            }

            if (string.IsNullOrWhiteSpace(provider.ApiKey))
            {
                throw new ProviderException(provider.ProviderId, Type.ToString(),
                    "The provider has no API key. Set the Azure OpenAI resource key in AI settings.");
            }

            // A url ending in "/openai/v1/" and a bare resource endpoint both end with a single
            // "/openai/v1". The suffix match ignores case.
            var baseUrl = provider.BaseUrl.Trim().TrimEnd('/');

            // Tolerate a configured base url that already carries the v1 suffix.
            if (baseUrl.EndsWith(V1Path, StringComparison.OrdinalIgnoreCase))
                baseUrl = baseUrl[..^V1Path.Length];

            baseUrl += V1Path;

            return new LLMProvider
            {
                ProviderId = provider.ProviderId,
                Type = provider.Type,
                ApiKey = provider.ApiKey,
                BaseUrl = baseUrl,
                OrganizationId = provider.OrganizationId,
                ApiVersion = provider.ApiVersion,
                Settings = provider.Settings
            };
        }
    }
}
