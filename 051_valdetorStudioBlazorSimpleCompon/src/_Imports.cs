/*
 * Brings the listed namespaces into scope across the component library, and gives _Imports a
 * render method that renders nothing.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using valdetor.Studio.Blazor.SimpleComponents;

namespace valdetor.Studio.Blazor.SimpleComponents
{
    public partial class _Imports
    {
        /// <summary>
        /// The body is empty, so rendering _Imports produces no output.
        /// </summary>
        protected void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
