/*
 * Declares the service contract: send requests by model id, look up configured models and
 * providers, discover a provider's models, validate a message context, run a basic model test and
 * detect capabilities. Every asynchronous operation takes an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Testing;
using valdetor.Engine.Llm.Validation;

namespace valdetor.Engine.Llm
{
	public interface ILLMService
	{
		Task<LLMResponse> SendAsync(LLMRequest request, CancellationToken cancellationToken = default);

		LLMModel GetModel(string modelId);
		IEnumerable<LLMModel> GetAllModels();

		LLMProvider GetProvider(string providerId);

		Task<IEnumerable<LLMModel>> DiscoverModelsAsync(string providerId, CancellationToken cancellationToken = default);

		Task<ContextValidationResult> ValidateContextAsync(string modelId, List<LLMMessage> messages, LLMOptions options = null);

		Task<BasicModelTestReport> TestModelBasicAsync(string modelId, BasicTestOptions options = null, CancellationToken cancellationToken = default);

		Task<ModelCapabilities> DetectCapabilitiesAsync(string modelId, CancellationToken cancellationToken = default);
	}
}
