/*
 * Renders the PanelType text inside a full-width, full-height div styled as large bold text, after
 * a fixed leading markup character; with no state or events, the output changes only when
 * PanelType does.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    public class DashboardPlaceholderPanel : ComponentBase
    {
        [Parameter]
        public string PanelType { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "\uFEFF");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "tw-w-full tw-h-full tw-text-2xl tw-font-bold");
            __builder.AddContent(3, PanelType);
            __builder.CloseElement();
        }
    }
}
