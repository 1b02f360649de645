/*
 * Looks up a model id in the configuration and then the provider that model names. Resolve throws
 * a not-found exception when either lookup fails, so callers get a matched pair or an exception.
 */
using System.Linq;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Exceptions;

namespace valdetor.Engine.Llm.Internal
{
    internal class ModelResolver : IModelResolver
    {
        private readonly LLMConfiguration _configuration;

        public ModelResolver(LLMConfiguration configuration)
        {
            _configuration = configuration;
        }

        public (LLMModel model, LLMProvider provider) Resolve(string modelId)
        {
            // Ids match exactly and case-sensitively, and with duplicate ids the first entry in
            // the list wins.
            var model = _configuration.Models.FirstOrDefault(m => m.ModelId == modelId);
            if (model == null)
                throw new ModelNotFoundException(modelId);

            var provider = _configuration.Providers.FirstOrDefault(p => p.ProviderId == model.ProviderId);
            if (provider == null)
                throw new ProviderNotFoundException(model.ProviderId);

            return (model, provider);
        }
    }
}
