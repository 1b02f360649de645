/*
 * Builds a Semantic Kernel Kernel bound to a process-mining context, either from a full config or
 * from a preset completed by model id, API key and optional proxy base URL.
 */
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Configuration;

namespace valdetor.SemanticKernel.ProcessMining.Services;

public interface IProcessMiningKernelBuilder
{
    Kernel BuildKernel(
        ProcessMiningKernelConfig config,
        IProcessMiningContext context,
        IFunctionInvocationFilter functionInvocationFilter = null);

    Kernel BuildKernelFromPreset(
        ProcessMiningKernelConfig preset,
        IProcessMiningContext context,
        string modelId,
        string apiKey,
        string proxyBaseUrl = null,
        IFunctionInvocationFilter functionInvocationFilter = null);
}
