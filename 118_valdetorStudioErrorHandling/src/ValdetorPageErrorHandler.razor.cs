using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.ErrorHandling
{
    /// <summary>
    /// Runtime support for the ValdetorPageErrorHandler Razor component
    /// </summary>
    public partial class ValdetorPageErrorHandler : ComponentBase
    {
        /// <summary>
        /// Page content rendered by the handler
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Renders the page content unchanged with no error boundary, so exceptions propagate to
        /// any outer handler.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent);
        }
    }
}
