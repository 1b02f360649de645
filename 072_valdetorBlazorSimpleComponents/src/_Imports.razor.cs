/*
 * Gathers namespace imports in one scope and declares an empty component whose render tree method
 * adds nothing, so rendering it produces no output.
 */
namespace valdetor.Blazor.SimpleComponents
{
    using System.Collections.Concurrent;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using valdetor.Blazor.Components.CompressedFileUploader;
    using valdetor.ComponentBus;

    public class _Imports : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
