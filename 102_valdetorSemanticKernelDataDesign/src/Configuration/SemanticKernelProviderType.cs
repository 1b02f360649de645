namespace valdetor.SemanticKernel.DataDesigner.Configuration;

/// <summary>
/// Which language-model provider the Data Designer agent is built against.
/// </summary>
public enum SemanticKernelProviderType
{
    OpenAI,

    AzureOpenAI,

    /// <summary>The valdetor LLM proxy, reached with the licence key.</summary>
    ValdetorProxy,

    /// <summary>The local GGUF model (valdetor.LocalLlm), no network.</summary>
    Local
}
