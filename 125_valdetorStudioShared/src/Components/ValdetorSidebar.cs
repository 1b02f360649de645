/*
 * Renders a sidebar as an aside element whose width classes follow Collapsed and which, when
 * Hidden, gets a hidden class and omits its child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Components
{
    public class ValdetorSidebar : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public bool Hidden { get; set; } = false;
        [Parameter]
        public bool Collapsed { get; set; } = false;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "aside");
            __builder.AddAttribute(1, "class", $"{(Collapsed ? "tw-w-auto" : "tw-w-56 tw-shrink-0")} {(Hidden ? "tw-hidden" : "")} tw-h-full");
            // Skipping the content means hidden children are not rendered at all, not merely
            // hidden by CSS.
            if (!Hidden)
                __builder.AddContent(2, ChildContent);
            __builder.CloseElement();
        }
    }
}
