// Stand-in for package Microsoft.SemanticKernel.Agents.Core (ChatCompletionAgent), which no registry serves here.
// Called members only, written from the callers: an agent is a name, a description, its instructions and the
// served Kernel it works with; the callers run the chat themselves through that kernel's IChatCompletionService.
namespace Microsoft.SemanticKernel.Agents;

public sealed class ChatCompletionAgent
{
    public string? Name { get; init; }

    public string? Description { get; init; }

    public string? Instructions { get; init; }

    public Kernel Kernel { get; init; } = new();
}
