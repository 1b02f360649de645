/*
 * Copilot service state for theme pages: Enabled is 0 and OFF is 99.
 */
using valdetor.Studio.Shared.Components.Copilot;
using valdetor.Engine.Llm;
using valdetor.Studio.Helpers;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public enum CopilotServiceStatus
    {
        Enabled,
        OFF = 99
    }
}
