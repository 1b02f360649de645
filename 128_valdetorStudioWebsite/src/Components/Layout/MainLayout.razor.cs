/*
 * Layout that renders the shared MessageComponent above the routed page body. It shows an offline
 * badge when the static offline flag is set. It also emits the blazor-error-ui element, which
 * Blazor's client script reveals when an unhandled error occurs; that element has a reload link
 * and a dismiss link.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Website.Components.Layout
{
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::valdetor.Studio.Shared.Components.MessageComponent>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n");
            __builder.AddContent(2, Body);
            // IsOfflineMode is read on each render of this layout, so the badge appears or
            // disappears only when the layout renders again.
            if (global::valdetor.Studio.Types.CyraNexStaticInfo.IsOfflineMode)
            {
                __builder.AddMarkupContent(3, "<div class=\"offline-indicator\" b-s2b8xbfjs6>Offline Mode</div>");
            }
            __builder.AddMarkupContent(4, "<div id=\"blazor-error-ui\" b-s2b8xbfjs6>\r\n    An unhandled error has occurred.\r\n    <a href class=\"reload\" b-s2b8xbfjs6>Reload</a>\r\n    <a class=\"dismiss\" b-s2b8xbfjs6>X</a></div>\r\n\r\n");
            __builder.AddMarkupContent(5, "<style b-s2b8xbfjs6>\r\n    .offline-indicator {\r\n        position: fixed;\r\n        bottom: 8px;\r\n        right: 12px;\r\n        background-color: #f0ad4e;\r\n        color: #000;\r\n        padding: 4px 10px;\r\n        border-radius: 4px;\r\n        font-size: 11px;\r\n        font-weight: 500;\r\n        z-index: 1000;\r\n        opacity: 0.9;\r\n    }\r\n</style>");
        }
    }
}
