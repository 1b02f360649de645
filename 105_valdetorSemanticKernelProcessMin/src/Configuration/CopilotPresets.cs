namespace valdetor.SemanticKernel.ProcessMining.Configuration;

/// <summary>
/// Preset configurations for different copilot variants.
/// </summary>
public static class CopilotPresets
{
    /// <summary>
    /// Dashboard Copilot - Configuration for /analysis/{id}/ui page.
    /// Handles data interrogation and discovery questions.
    /// </summary>
    public static ProcessMiningKernelConfig DashboardCopilot => new ProcessMiningKernelConfig
    {
        EnableDataQuestions = true,
        EnableDiscovery = true,
        EnableHelp = true,
        EnableBuilder = false
    };

    /// <summary>
    /// Analysis Copilot - Configuration for /analysis/{id}/notebook/{nbid} page.
    /// Full capabilities including filter application.
    /// </summary>
    public static ProcessMiningKernelConfig AnalysisCopilot => new ProcessMiningKernelConfig
    {
        EnableDataQuestions = true,
        EnableDiscovery = true,
        EnableHelp = true,
        EnableBuilder = true
    };

    /// <summary>
    /// Data Designer Copilot - Configuration for /datadesigner/{id} page.
    /// Focus on data questions and filter building.
    /// </summary>
    public static ProcessMiningKernelConfig DataDesignerCopilot => new ProcessMiningKernelConfig
    {
        EnableDataQuestions = true,
        EnableDiscovery = true,
        EnableHelp = false,
        EnableBuilder = true
    };

    /// <summary>
    /// Minimal Copilot - Only handles process mining data questions.
    /// </summary>
    public static ProcessMiningKernelConfig MinimalCopilot => new ProcessMiningKernelConfig
    {
        EnableDataQuestions = true,
        EnableDiscovery = false,
        EnableHelp = false,
        EnableBuilder = false
    };

    /// <summary>
    /// Full Copilot - All capabilities enabled.
    /// </summary>
    public static ProcessMiningKernelConfig FullCopilot => new ProcessMiningKernelConfig
    {
        EnableDataQuestions = true,
        EnableDiscovery = true,
        EnableHelp = true,
        EnableBuilder = true
    };

    /// <summary>
    /// Create a config with specific LLM settings.
    /// </summary>
    public static ProcessMiningKernelConfig WithLlmSettings(
        this ProcessMiningKernelConfig config,
        string modelId,
        string apiKey,
        string? proxyBaseUrl = null)
    {
        // Changes the instance in place and returns it, so calls can be chained onto a fresh
        // preset.
        config.ModelId = modelId;
        config.ApiKey = apiKey;
        config.ProxyBaseUrl = proxyBaseUrl;
        return config;
    }

    /// <summary>
    /// Set a custom system prompt (overrides default).
    /// </summary>
    public static ProcessMiningKernelConfig WithSystemPrompt(
        this ProcessMiningKernelConfig config,
        string systemPrompt)
    {
        // A non-null SystemPrompt replaces the generated prompt entirely rather than being
        // appended to it.
        config.SystemPrompt = systemPrompt;
        return config;
    }
}

/// <summary>
/// Configuration for the Semantic Kernel instance.
/// </summary>
public class ProcessMiningKernelConfig
{
    /// <summary>
    /// The model ID to use.
    /// Default: gpt-4o
    /// </summary>
    public string ModelId { get; set; } = "gpt-4o";

    /// <summary>
    /// The API key for the LLM provider.
    /// </summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Optional proxy URL for API calls.
    /// </summary>
    public string? ProxyBaseUrl { get; set; }

    /// <summary>
    /// Which LLM provider to use.
    /// </summary>
    public SemanticKernelProviderType Provider { get; set; }

    /// <summary>
    /// Azure OpenAI deployment name. Required when Provider is AzureOpenAI.
    /// </summary>
    public string? AzureDeploymentName { get; set; }

    /// <summary>
    /// Azure OpenAI endpoint URL. Required when Provider is AzureOpenAI.
    /// Example: https://myresource.openai.azure.com
    /// </summary>
    public string? AzureEndpoint { get; set; }

    /// <summary>
    /// Whether the model supports the temperature parameter.
    /// DeepSeek reasoning models do not.
    /// </summary>
    public bool SupportsTemperature { get; set; } = true;

    /// <summary>
    /// Display name for the model (shown in UI logs).
    /// Falls back to ModelId if not set.
    /// </summary>
    public string? ModelDisplayName { get; set; }

    /// <summary>
    /// Display provider name for UI logs.
    /// Falls back to Provider.ToString() if not set.
    /// </summary>
    public string? ProviderName { get; set; }

    /// <summary>
    /// Enable the Data Interrogator agent for answering questions about data.
    /// When enabled, can answer "What are my most common activities" type questions.
    /// </summary>
    public bool EnableDataQuestions { get; set; } = true;

    /// <summary>
    /// Enable the Filter Builder agent for creating filters.
    /// When enabled, can create filters like "Process all loans for John Smith".
    /// </summary>
    public bool EnableBuilder { get; set; } = true;

    /// <summary>
    /// Enable the Discovery agent for answering questions about valdetor capabilities.
    /// When enabled, can answer "What can valdetor do?" type questions.
    /// </summary>
    public bool EnableDiscovery { get; set; } = true;

    /// <summary>
    /// Enable the Help agent for valdetor documentation and feature explanation.
    /// When enabled, can answer "How do I publish my filter?" type questions.
    /// </summary>
    public bool EnableHelp { get; set; } = true;

    /// <summary>
    /// Enable automatic function/plugin calling.
    /// </summary>
    public bool EnableAutoFunctionCalling { get; set; } = true;

    /// <summary>
    /// Custom system prompt (overrides ProcessMiningSystemPromptBuilder).
    /// </summary>
    public string? SystemPrompt { get; set; }
}
