/*
 * Wraps ChildContent in a single div. Any attribute the caller sets that matches no declared
 * parameter, such as class or id, is captured and copied onto that div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Super.Components.Dropdown
{
    public class SuperDropdownItemsContainer : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // With no extra attributes the dictionary is null, and the div is rendered without
            // attributes.
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }
}
