/*
 * Names twenty settings items, from logo and colours through regional formats, messaging, copilot,
 * web search, security and API keys to templates, support and copilot settings. Their values run
 * from 0 to 19 in declaration order.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.Shared.Components.Copilot;
using valdetor.Engine.Project;

namespace valdetor.Studio.Shared.Pages.Settings
{
    public enum SettingItems
    {
        Logo,
        ApplicationColors,
        Regional,
        Time,
        Currency,
        NumberFormat,
        DateFormat,
        Email,
        MicrosoftTeams,
        valdetorCopilot,
        WebSearch,
        SecuritySettings,
        ApplicationTimeout,
        ApiKey,
        PreReleaseFeatures,
        ExecuteInBackground,
        ProcessMapNodeType,
        Templates,
        Support,
        CopilotSettings
    }
}
