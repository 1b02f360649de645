/*
 * Chrome-free layout that calls a page JavaScript function to hide a chat button once its first
 * render completes.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Layout
{
	public partial class BlankLayout : LayoutComponentBase
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Interop calls need a rendered component, and this guard runs the call once per
            // instance.
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("hideZohoChatButton");
            }
        }
    }
}
