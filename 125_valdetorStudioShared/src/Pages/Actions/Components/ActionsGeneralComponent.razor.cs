/*
 * Code-behind for a Blazor component that copies the Action's ActionId to the browser clipboard
 * through injected JS interop.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Actions.Components;

public partial class ActionsGeneralComponent
{
    [Inject]
    public IJSRuntime JSRuntime { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    private async Task CopyActionIdToClipboard()
    {
        // Sends nothing to the browser when the Action, its ActionId or the JS runtime is null.
        if (Action?.ActionId != null && JSRuntime != null)
        {
            // The awaited call throws if the browser rejects the clipboard write.
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", Action.ActionId.ToString());
        }
    }
}
