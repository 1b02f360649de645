/*
 * Empty component that carries the namespace imports shared by the library's Razor files. Its
 * render method adds nothing to the page.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Studio.Blazor.NaturalLanguageComponents;
#pragma warning restore 1591
namespace valdetor.Studio.Blazor.NaturalLanguageComponents {
    public class _Imports : Microsoft.AspNetCore.Components.ComponentBase {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        }
    }
}
