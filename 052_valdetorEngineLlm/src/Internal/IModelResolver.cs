/*
 * Maps a model id to the model and its owning provider.
 */
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Internal
{
	internal interface IModelResolver
	{
		(LLMModel model, LLMProvider provider) Resolve(string modelId);
	}
}
