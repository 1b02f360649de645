/*
 * Layout that places the routed page body in a single container div and adds an inline style block
 * giving that container a white background with zero padding and margin.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Website.Components.Layout
{
    public class EmptyLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "empty-layout-container");
            __builder.AddContent(2, Body);
            __builder.CloseElement();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.AddMarkupContent(4, "<style>\r\n    .empty-layout-container {\r\n        background: white;\r\n        padding: 0;\r\n        margin: 0;\r\n    }\r\n</style>");
        }
    }
}
