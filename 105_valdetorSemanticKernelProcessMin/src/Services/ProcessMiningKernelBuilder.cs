using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Plugins;

namespace valdetor.SemanticKernel.ProcessMining.Services;

/// <summary>
/// Builds a kernel for one process mining context: the chat completion service of the configured
/// provider, the optional tool invocation filter, and the plugins the config enables, each bound to
/// the given context.
/// </summary>
public partial class ProcessMiningKernelBuilder : IProcessMiningKernelBuilder
{
    public Kernel BuildKernel(
        ProcessMiningKernelConfig config,
        IProcessMiningContext context,
        IFunctionInvocationFilter functionInvocationFilter = null)
    {
        var builder = Kernel.CreateBuilder();
        AddChatCompletion(builder, config);

        if (functionInvocationFilter != null)
        {
            builder.Services.AddSingleton(functionInvocationFilter);
        }

        var kernel = builder.Build();

        if (config.EnableDataQuestions)
        {
            kernel.Plugins.AddFromObject(new DataQuestionsPlugin(context), "DataQuestions");
        }
        if (config.EnableBuilder)
        {
            AddBuilderPlugin(kernel, context);
        }
        if (config.EnableDiscovery)
        {
            kernel.Plugins.AddFromObject(new DiscoveryPlugin(context), "Discovery");
        }
        if (config.EnableHelp)
        {
            kernel.Plugins.AddFromObject(new HelpPlugin(), "Help");
        }

        return kernel;
    }

    public Kernel BuildKernelFromPreset(
        ProcessMiningKernelConfig preset,
        IProcessMiningContext context,
        string modelId,
        string apiKey,
        string proxyBaseUrl = null,
        IFunctionInvocationFilter functionInvocationFilter = null)
    {
        return BuildKernel(preset.WithLlmSettings(modelId, apiKey, proxyBaseUrl), context, functionInvocationFilter);
    }

    /// <summary>
    /// Adds the notebook builder plugin (ProcessMiningKernelBuilder.Builder.cs).
    /// </summary>
    partial void AddBuilderPlugin(Kernel kernel, IProcessMiningContext context);

    private static void AddChatCompletion(IKernelBuilder builder, ProcessMiningKernelConfig config)
    {
        switch (config.Provider)
        {
            case SemanticKernelProviderType.AzureOpenAI:
                if (string.IsNullOrEmpty(config.AzureEndpoint))
                {
                    throw new InvalidOperationException(
                        "Azure OpenAI endpoint is required. Please configure it in Settings.");
                }
                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: config.AzureDeploymentName ?? config.ModelId,
                    endpoint: config.AzureEndpoint,
                    apiKey: config.ApiKey);
                break;

            case SemanticKernelProviderType.OpenAICompatible:
                if (string.IsNullOrEmpty(config.ProxyBaseUrl))
                {
                    throw new InvalidOperationException(
                        "Proxy base URL is required for OpenAI-compatible providers.");
                }
                builder.AddOpenAIChatCompletion(
                    modelId: config.ModelId,
                    apiKey: config.ApiKey,
                    httpClient: ClientFor(config.ProxyBaseUrl));
                break;

            case SemanticKernelProviderType.OpenAI:
            default:
                // A proxy URL, when set, takes the OpenAI calls too.
                if (!string.IsNullOrEmpty(config.ProxyBaseUrl))
                {
                    builder.AddOpenAIChatCompletion(
                        modelId: config.ModelId,
                        apiKey: config.ApiKey,
                        httpClient: ClientFor(config.ProxyBaseUrl));
                }
                else
                {
                    builder.AddOpenAIChatCompletion(
                        modelId: config.ModelId,
                        apiKey: config.ApiKey);
                }
                break;
        }
    }

    private static HttpClient ClientFor(string baseUrl) =>
        new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
}
