/*
 * Lists three provider kinds: OpenAI, Azure OpenAI and OpenAI-compatible services.
 */
namespace valdetor.SemanticKernel.ProcessMining.Configuration;

public enum SemanticKernelProviderType
{
    OpenAI,
    AzureOpenAI,
    OpenAICompatible
}
