using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Plugins;

namespace valdetor.SemanticKernel.ProcessMining.Services;

public partial class ProcessMiningKernelBuilder
{
    partial void AddBuilderPlugin(Kernel kernel, IProcessMiningContext context)
    {
        kernel.Plugins.AddFromObject(new BuilderPlugin(context), "Builder");
    }
}
