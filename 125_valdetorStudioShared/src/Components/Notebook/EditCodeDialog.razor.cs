using Microsoft.AspNetCore.Components;
using valdetor.Studio.Shared.Components.Copilot;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.Notebook
{
    /// <summary>
    /// Valdetor is 0, so an unassigned tab value selects it.
    /// </summary>
    public enum TemplateTab
    {
        Valdetor,
        Custom,
        BaseKnowledge
    }
}
