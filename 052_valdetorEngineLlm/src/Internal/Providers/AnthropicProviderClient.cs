/*
 * Forwards Anthropic chat requests to a wrapped OpenAI client after rewriting the provider so its
 * base url ends in the v1 path. SendAsync builds that copy through CreateV1Provider, which also
 * requires an API key, and passes the other arguments on unchanged. Model discovery always throws
 * instead of querying the service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Exceptions;

namespace valdetor.Engine.Llm.Internal.Providers
{
    /// <summary>
    /// Client for Anthropic models, reached through Anthropic's OpenAI-compatible v1 endpoint.
    /// It reuses the OpenAI chat completions client. The SDK sends the "Authorization: Bearer"
    /// header, which the compat endpoint also accepts.
    /// </summary>
    internal class AnthropicProviderClient : IProviderClient
    {
        public const string DefaultBaseUrl = "https://api.anthropic.com";
        public const string V1Path = "/v1";

        private readonly OpenAIProviderClient _openAiClient;

        public AnthropicProviderClient()
        {
            _openAiClient = new OpenAIProviderClient();
        }

        public ProviderType Type => ProviderType.Anthropic;

        public Task<LLMResponse> SendAsync(
            LLMProvider provider,
            string providerModelName,
            List<LLMMessage> messages,
            LLMOptions options,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(provider);

            // The caller's provider is left untouched. The copy carries only the fields listed
            // below, with BaseUrl rewritten.
            var v1Provider = CreateV1Provider(provider);
            return _openAiClient.SendAsync(v1Provider, providerModelName, messages, options, cancellationToken);
        }

        public Task<IEnumerable<LLMModel>> GetAvailableModelsAsync(LLMProvider provider, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(provider);

            // Anthropic does not expose OpenAI-style model discovery on the v1 endpoint.
            throw new ProviderException(provider.ProviderId, Type.ToString(),
                "Model discovery is not supported for Anthropic. Enter the Anthropic model names " +
                "(for example claude-sonnet-5-5) as the provider's models in AI settings.");
        }

        private LLMProvider CreateV1Provider(LLMProvider provider)
        {
            // Checked first, so a keyless provider fails here with a ProviderException before any
            // request is sent.
            if (string.IsNullOrWhiteSpace(provider.ApiKey))
            {
                throw new ProviderException(provider.ProviderId, Type.ToString(),
                    "The provider has no API key. Set the Anthropic API key in AI settings.");
            }

            // A blank url falls back to the default endpoint. Otherwise whitespace and trailing
            // slashes are stripped so the suffix check sees the bare url.
            var baseUrl = string.IsNullOrWhiteSpace(provider.BaseUrl)
                ? DefaultBaseUrl
                : provider.BaseUrl.Trim().TrimEnd('/');

            // Tolerate a configured base url that already carries the /v1 suffix.
            if (baseUrl.EndsWith(V1Path, StringComparison.OrdinalIgnoreCase))
                baseUrl = baseUrl[..^V1Path.Length];

            // Example: a configured value of host/V1/ trims to host/V1, the case-insensitive check
            // cuts it to host, and this line yields host/v1, so the suffix is never doubled.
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
