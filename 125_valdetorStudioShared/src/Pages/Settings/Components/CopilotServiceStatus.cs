/*
 * Copilot service state: Enabled is 0, while OFF is pinned to 99.
 */
using valdetor.Studio.Shared.Components.Copilot;
using valdetor.Engine.Llm;
using valdetor.Studio.Helpers;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public enum CopilotServiceStatus
    {
        Enabled,
        OFF = 99
    }
}
