using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Internal;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Testing;
using valdetor.Engine.Llm.Validation;

namespace valdetor.Engine.Llm
{
    /// <summary>
    /// Central service for executing LLM requests with provider-agnostic normalization.
    /// Handles model resolution, capability adaptation, and provider routing.
    /// </summary>
    public class LLMService : ILLMService
    {
        private readonly LLMConfiguration _configuration;
        private readonly IModelResolver _modelResolver;
        private readonly ICapabilityAdapter _capabilityAdapter;
        private readonly ProviderClientFactory _providerClientFactory;

        /// <summary>
        /// Initializes a new instance of the LLMService class.
        /// </summary>
        /// <param name="configuration">LLM configuration</param>
        public LLMService(LLMConfiguration configuration)
        {
            // The resolver is built from this same configuration object, so changes made to it
            // later are visible to the service.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            _modelResolver = new ModelResolver(configuration);
            _capabilityAdapter = new CapabilityAdapter();
            _providerClientFactory = new ProviderClientFactory();
        }

        #region Core LLM Operations

        /// <summary>
        /// Sends a chat completion request to the specified LLM model.
        /// </summary>
        public async Task<LLMResponse> SendAsync(LLMRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // ModelId is required here even though the configuration holds a DefaultModelId; this
            // method never falls back to it.
            if (string.IsNullOrWhiteSpace(request.ModelId))
                throw new ArgumentException("ModelId is required", nameof(request));

            if (request.Messages == null || request.Messages.Count == 0)
                throw new ArgumentException("At least one message is required", nameof(request));

            // Resolve model and provider
            var (model, provider) = _modelResolver.Resolve(request.ModelId);

            // Adapt options based on model capabilities
            var adaptedOptions = _capabilityAdapter.AdaptOptions(request.Options, model.Capabilities);

            // Get provider client
            var client = _providerClientFactory.GetClient(provider.Type);

            // Send request to provider
            var response = await client.SendAsync(
                provider,
                model.ProviderModelName,
                request.Messages,
                adaptedOptions,
                cancellationToken
            ).ConfigureAwait(false);

            // Set ModelId from the request (provider may return ProviderModelName)
            response.ModelId = request.ModelId;

            // The returned ModelId is the caller's configured id, not the provider model name, so
            // results can be matched back to GetModel.
            return response;
        }

        #endregion

        #region Configuration and Discovery

        /// <summary>
        /// Gets information about a specific model.
        /// </summary>
        /// <param name="modelId">Model identifier from configuration</param>
        /// <returns>Model configuration or null if not found</returns>
        public LLMModel GetModel(string modelId)
        {
            // Returns null rather than throwing for an unknown id; ContextValidator relies on that
            // null to report a missing model.
            return _configuration.Models.FirstOrDefault(m => m.ModelId == modelId);
        }

        /// <summary>
        /// Gets information about all configured models.
        /// </summary>
        /// <returns>List of configured models</returns>
        public System.Collections.Generic.IEnumerable<LLMModel> GetAllModels()
        {
            // The live list is returned, so a caller that casts it back can change the service's
            // configuration.
            return _configuration.Models;
        }

        /// <summary>
        /// Gets information about a specific provider.
        /// </summary>
        /// <param name="providerId">Provider identifier from configuration</param>
        /// <returns>Provider configuration or null if not found</returns>
        public LLMProvider GetProvider(string providerId)
        {
            return _configuration.Providers.FirstOrDefault(p => p.ProviderId == providerId);
        }

        /// <summary>
        /// Discovers available models from a provider.
        /// </summary>
        /// <param name="providerId">Provider to discover models from</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of available models</returns>
        public async Task<System.Collections.Generic.IEnumerable<LLMModel>> DiscoverModelsAsync(
            string providerId,
            CancellationToken cancellationToken = default)
        {
            var provider = _configuration.Providers.FirstOrDefault(p => p.ProviderId == providerId);
            // An unknown id throws here, whereas GetProvider returns null for the same input.
            if (provider == null)
                throw new valdetor.Engine.Llm.Exceptions.ProviderNotFoundException(providerId);

            var client = _providerClientFactory.GetClient(provider.Type);
            return await client.GetAvailableModelsAsync(provider, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates that a context will fit within a model's limits before sending a request.
        /// </summary>
        /// <param name="modelId">The model identifier</param>
        /// <param name="messages">System and user messages</param>
        /// <param name="options">Options containing MaxTokens</param>
        /// <returns>Validation result with token counts and warnings</returns>
        public Task<Validation.ContextValidationResult> ValidateContextAsync(
            string modelId,
            System.Collections.Generic.List<LLMMessage> messages,
            LLMOptions options = null)
        {
            // A new validator is created on each call; it reads model limits through GetModel on
            // this service.
            var validator = new Validation.ContextValidator(this);
            return validator.ValidateContextAsync(modelId, messages, options);
        }

        #endregion

        #region Testing Methods

        /// <summary>
        /// Tests basic functionality of a specific LLM model.
        /// </summary>
        /// <param name="modelId">The model identifier to test</param>
        /// <param name="options">Testing configuration options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Comprehensive testing report</returns>
        public Task<Testing.BasicModelTestReport> TestModelBasicAsync(
            string modelId,
            Testing.BasicTestOptions options = null,
            CancellationToken cancellationToken = default)
        {
            // Each test run uses a new tester that sends its requests back through this service,
            // so it goes through the same resolution and capability adaptation as SendAsync.
            var tester = new Testing.BasicModelTester(this);
            return tester.TestModelAsync(modelId, options, cancellationToken);
        }

        /// <summary>
        /// Detects capabilities of a specific model through testing.
        /// </summary>
        /// <param name="modelId">The model identifier to detect capabilities for</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Detected capabilities</returns>
        public Task<ModelCapabilities> DetectCapabilitiesAsync(
            string modelId,
            CancellationToken cancellationToken = default)
        {
            var tester = new Testing.BasicModelTester(this);
            return tester.DetectCapabilitiesAsync(modelId, cancellationToken);
        }

        #endregion
    }
}
