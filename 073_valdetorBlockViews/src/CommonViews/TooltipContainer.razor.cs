/*
 * Renders a hover tooltip: an outer wrapper holds a hidden popup showing Title then Description,
 * followed by the Icon fragment. The popup stays hidden until the pointer rests over the wrapper,
 * through Tailwind group-hover classes with a tw- prefix.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.CommonViews
{
    public class TooltipContainer : ComponentBase
    {
        [Parameter]
        public RenderFragment Icon { get; set; }

        [Parameter]
        public RenderFragment Title { get; set; }

        [Parameter]
        public RenderFragment Description { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The wrapper's tw-group class lets the popup's group-hover:tw-block react to hovering
            // anywhere over it, icon included.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-relative tw-group");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-absolute tw-z-50 tw-hidden tw-flex tw-flex-col tw-space-y-2 tw-bottom-0 tw-ml-5 tw-p-3 tw-rounded-sm tw-bg-black tw-text-white tw-bg-opacity-80 tw-max-w-sm tw-w-max tw-shadow-lg\r\n                group-hover:tw-block");
            builder.AddContent(4, Title);
            builder.AddMarkupContent(5, "\r\n        ");
            builder.AddContent(6, Description);
            builder.CloseElement();

            builder.AddMarkupContent(7, "\r\n    ");
            // Icon sits outside the popup, so it stays visible.
            builder.AddContent(8, Icon);
            builder.CloseElement();
        }
    }
}
