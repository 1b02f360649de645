using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Pages.Settings.Components;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    /// <summary>
    /// The server-wide API keys (Application settings &gt; Global API Keys): the tenant page's key
    /// list over the keys stored under the repository's global tenant.
    /// </summary>
    public class GlobalApiKeyComponent : APIKeyComponent
    {
        protected override string Title => "Global API Keys";

        protected override TblApiKey[] GetKeys() => DbService.Database.ApiKeys.GetAllGlobalKeys();

        protected override TblApiKey AddKey(string name) => DbService.Database.ApiKeys.CreateAndAddGlobalKey(name, ApplicationState?.GetCurrentUserId());
    }
}
