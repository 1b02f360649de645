using System;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm
{
    /// <summary>
    /// Fluent builder for configuring the valdetor LLM Abstraction Layer.
    /// Enables programmatic configuration with method chaining.
    /// </summary>
    public class LLMConfigurationBuilder
    {
        /// <summary>
        /// Build returns this same instance rather than a copy, so calling any With or Add method
        /// after Build still changes the configuration already handed out.
        /// </summary>
        private readonly LLMConfiguration _configuration = new LLMConfiguration();

        /// <summary>
        /// Adds the valdetor proxy as an LLM provider.
        /// Routes requests through the valdetor proxy to access multiple LLM providers with unified API.
        /// </summary>
        /// <param name="licenseKey">The license key for authenticating with the valdetor proxy</param>
        /// <param name="proxyUrl">Optional proxy server URL. Defaults to LlmProxyConfiguration.ProxyApiUrl if not specified.</param>
        /// <returns>Builder for method chaining</returns>
        /// <example>
        /// <code>
        /// var config = new LLMConfigurationBuilder()
        ///     .AddValdetorProxy("your-license-key")
        ///     .WithDefaultModel("claude-opus")
        ///     .Build();
        /// </code>
        /// </example>
        public LLMConfigurationBuilder AddValdetorProxy(string licenseKey, string proxyUrl = null)
        {
            // Calling AddValdetorProxy twice adds a second provider with this same id; lookups by
            // id use FirstOrDefault and only ever find the first one.
            string providerId = "valdetor-proxy";
            // Only the provider is registered here, with no models, so a proxy request fails to
            // resolve unless models for "valdetor-proxy" are added by other means.
            _configuration.Providers.Add(new LLMProvider
            {
                ProviderId = providerId,
                Type = ProviderType.ValdetorProxy,
                ApiKey = licenseKey,
                BaseUrl = proxyUrl ?? LlmProxyConfiguration.ProxyApiUrl
            });

            // DefaultModelId is left untouched, so without WithDefaultModel it stays empty or
            // keeps whatever an earlier Add call set.
            return this;
        }

        /// <summary>
        /// Adds direct OpenAI API access as a provider (bypasses proxy).
        /// Use for direct API key access without valdetor proxy routing.
        /// </summary>
        /// <param name="apiKey">Your OpenAI API key</param>
        /// <param name="baseUrl">Optional custom API base URL. Use for alternatives to official OpenAI API.</param>
        /// <returns>Builder for method chaining</returns>
        /// <example>
        /// <code>
        /// var config = new LLMConfigurationBuilder()
        ///     .AddOpenAI("your-api-key")
        ///     .WithDefaultModel("gpt-4o")
        ///     .Build();
        /// </code>
        /// </example>
        public LLMConfigurationBuilder AddOpenAI(string apiKey, string baseUrl = null)
        {
            // Models added below carry this id as their ProviderId, so it has to match the
            // provider entry for model-to-provider resolution to succeed.
            string providerId = "openai";
            _configuration.Providers.Add(new LLMProvider
            {
                ProviderId = providerId,
                Type = ProviderType.OpenAI,
                ApiKey = apiKey,
                BaseUrl = baseUrl
            });

            // Add sample OpenAI models
            AddOpenAIModel("gpt-4-turbo", "GPT-4 Turbo", "gpt-4-turbo", providerId);
            // The configured id "gpt-4o" is sent to the API as the dated snapshot name, so callers
            // keep a stable id while the provider model is pinned.
            AddOpenAIModel("gpt-4o", "GPT-4o", "gpt-4o-2024-11-20", providerId);
            // Calling AddOpenAI twice adds these three models again, and GetModel returns the
            // first match for each id.
            AddOpenAIModel("gpt-4o-mini", "GPT-4o Mini", "gpt-4o-mini", providerId);

            // Set GPT-4o as default if not already set
            if (string.IsNullOrEmpty(_configuration.DefaultModelId))
                _configuration.DefaultModelId = "gpt-4o";

            // A default set earlier by WithDefaultModel survives, because gpt-4o is only filled in
            // when the default is null or empty.
            return this;
        }

        /// <summary>
        /// Sets the default model to use when one is not explicitly specified in a request.
        /// </summary>
        /// <param name="modelId">Model identifier</param>
        /// <returns>Builder for method chaining</returns>
        public LLMConfigurationBuilder WithDefaultModel(string modelId)
        {
            // The id is not checked against the registered models here, so a misspelled id only
            // fails later, when it is resolved.
            _configuration.DefaultModelId = modelId;
            return this;
        }

        /// <summary>
        /// Sets default request timeout.
        /// </summary>
        /// <param name="timeout">Timeout duration</param>
        /// <returns>Builder for method chaining</returns>
        public LLMConfigurationBuilder WithTimeout(TimeSpan timeout)
        {
            // The value is only stored here; whether it limits a request depends on how
            // RequestTimeout is read elsewhere.
            _configuration.RequestTimeout = timeout;
            return this;
        }

        /// <summary>
        /// Enables or disables usage metrics and cost tracking.
        /// </summary>
        /// <param name="enabled">True to enable usage logging</param>
        /// <returns>Builder for method chaining</returns>
        public LLMConfigurationBuilder WithUsageLogging(bool enabled)
        {
            _configuration.EnableUsageLogging = enabled;
            return this;
        }

        /// <summary>
        /// Builds the final LLMConfiguration object.
        /// </summary>
        /// <returns>Configured LLMConfiguration</returns>
        public LLMConfiguration Build()
        {
            // The returned object is the builder's own mutable instance, so repeated Build calls
            // return the same reference.
            return _configuration;
        }

        /// <summary>
        /// Helper to add a proxy model with default capabilities.
        /// </summary>
        private void AddProxyModel(string modelId, string displayName, ModelFamily family, string providerId)
        {
            // ProviderModelName equals ModelId here, so the id the caller uses is also the name
            // sent to the provider.
            _configuration.Models.Add(new LLMModel
            {
                ModelId = modelId,
                DisplayName = displayName,
                ProviderId = providerId,
                ProviderModelName = modelId,
                ModelFamily = family,
                Capabilities = GetDefaultCapabilities(family)
            });
        }

        /// <summary>
        /// Helper to add an OpenAI model.
        /// </summary>
        private void AddOpenAIModel(string modelId, string displayName, string providerModelName, string providerId)
        {
            // Every model added here gets the same GPT-4o family and capability set whatever its
            // name, including the 128000 context and 4096 output limits that ContextValidator
            // reads.
            _configuration.Models.Add(new LLMModel
            {
                ModelId = modelId,
                DisplayName = displayName,
                ProviderId = providerId,
                ProviderModelName = providerModelName,
                ModelFamily = ModelFamily.GPT4o, // Default to GPT-4o capabilities
                Capabilities = new ModelCapabilities
                {
                    SupportsTemperature = true,
                    SupportsTopP = true,
                    SupportsFrequencyPenalty = true,
                    SupportsPresencePenalty = true,
                    SupportsToolCalling = true,
                    SupportsVision = true,
                    SupportsJSONMode = true,
                    MaxContextTokens = 128000,
                    MaxOutputTokens = 4096
                }
            });
        }

        /// <summary>
        /// Gets default capabilities for known model families.
        /// </summary>
        private ModelCapabilities GetDefaultCapabilities(ModelFamily family)
        {
            // These limits feed ContextValidator, so changing MaxContextTokens or MaxOutputTokens
            // shifts its fit and severity results.
            switch (family)
            {
                // GPT5 falls through to the GPT4o case and shares its capability set.
                case ModelFamily.GPT5:
                case ModelFamily.GPT4o:
                    return new ModelCapabilities
                    {
                        SupportsTemperature = true,
                        SupportsTopP = true,
                        SupportsFrequencyPenalty = true,
                        SupportsPresencePenalty = true,
                        SupportsToolCalling = true,
                        SupportsVision = true,
                        SupportsJSONMode = true,
                        MaxContextTokens = 128000,
                        MaxOutputTokens = 4096
                    };

                // Frequency penalty, presence penalty and JSON mode are left unset, so the
                // capability adapter may strip those options for Claude models.
                case ModelFamily.Claude3_5:
                case ModelFamily.Claude3:
                    return new ModelCapabilities
                    {
                        SupportsTemperature = true,
                        SupportsTopP = true,
                        SupportsToolCalling = true,
                        SupportsVision = true,
                        MaxContextTokens = 200000,
                        MaxOutputTokens = 8192
                    };

                // Unknown families get a default ModelCapabilities; if its context limit is 0,
                // ContextUsagePercentage returns 0 and only the exceeded check can flag a prompt.
                default:
                    return new ModelCapabilities();
            }
        }
    }
}
