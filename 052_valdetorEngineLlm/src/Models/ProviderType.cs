/*
 * Provider kinds. OpenAIProviderClient reports OpenAI as its type.
 */
namespace valdetor.Engine.Llm.Models
{
	public enum ProviderType
	{
		OpenAI,

		AzureOpenAI,

		OpenRouter,

		Anthropic,

		ValdetorProxy
	}
}
