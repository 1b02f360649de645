/*
 * Chooses one of two router trees depending on the current URL path. Paths starting with /render
 * get a bare Router whose pages default to EmptyLayout and skip any authorization check. Every
 * other path is nested inside LatencyTest, ValdetorApplicationState and
 * ApplicationThemeColorsComponent, and is routed through AuthorizeRouteView, which defaults to
 * ValdetorLayout and renders RedirectToLogin for unauthorized users. Both routers scan the website
 * assembly plus the same three additional assemblies for routable pages. As a result, any page in
 * those assemblies can be reached through either tree.
 */
using valdetor.Studio.Website.Components;
using valdetor.Studio.Website.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace valdetor.Studio.Website.Components
{
    public class Routes : ComponentBase
    {
        /// <summary>
        /// Read only by IsRenderPath to obtain the absolute URI of the current location.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The branch is picked each time Routes itself runs BuildRenderTree, using the
            // location at that moment.
            if (IsRenderPath())
            {
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(0);
                // The extra assemblies listed here must match the list in the authenticated
                // branch. Otherwise a page would resolve under one path prefix and fail to match
                // under the other.
                __builder.AddComponentParameter(1, "AppAssembly", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Reflection.Assembly>(typeof(global::valdetor.Studio.Website.Program).Assembly));
                __builder.AddComponentParameter(2, "AdditionalAssemblies", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Reflection.Assembly>>((System.Collections.Generic.IEnumerable<System.Reflection.Assembly>)new System.Reflection.Assembly[3]
                {
                    typeof(global::valdetor.Studio.Shared.Layout.ValdetorLayout).Assembly,
                    typeof(global::valdetor.DataDesigner.Blazor.Components.Layout.MddLayout).Assembly,
                    typeof(global::valdetor.BpmnStudio.Resources.BpmnStudioResources).Assembly
                }));
                // When the route matches, RouteView renders the page with no authorization check.
                // It uses EmptyLayout unless the page declares its own layout.
                __builder.AddAttribute(3, "Found", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((Microsoft.AspNetCore.Components.RouteData routeData) => (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<Microsoft.AspNetCore.Components.RouteView>(4);
                    __builder2.AddComponentParameter(5, "RouteData", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                    __builder2.AddComponentParameter(6, "DefaultLayout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(global::valdetor.Studio.Website.Components.Layout.EmptyLayout)));
                    __builder2.CloseComponent();
                })));
                __builder.CloseComponent();
            }
            else
            {
                // Nesting is built through ChildContent fragments: LatencyTest contains
                // ValdetorApplicationState. That in turn contains ErrorUIComponent, followed by
                // ApplicationThemeColorsComponent wrapping the Router. ErrorUIComponent is a
                // sibling placed before the themed router, not a wrapper around it.
                __builder.OpenComponent<global::valdetor.Studio.Shared.Components.LatencyTest>(7);
                __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<global::valdetor.Studio.Shared.ValdetorApplicationState>(9);
                    __builder2.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<global::valdetor.Studio.Shared.Components.Connection.ErrorUIComponent>(11);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(12, "\r\n            ");
                        __builder3.OpenComponent<global::valdetor.Studio.Shared.Components.ApplicationThemeColorsComponent>(13);
                        __builder3.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(15);
                            __builder4.AddComponentParameter(16, "AppAssembly", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Reflection.Assembly>(typeof(global::valdetor.Studio.Website.Program).Assembly));
                            __builder4.AddComponentParameter(17, "AdditionalAssemblies", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Reflection.Assembly>>((System.Collections.Generic.IEnumerable<System.Reflection.Assembly>)new System.Reflection.Assembly[3]
                            {
                        typeof(global::valdetor.Studio.Shared.Layout.ValdetorLayout).Assembly,
                        typeof(global::valdetor.DataDesigner.Blazor.Components.Layout.MddLayout).Assembly,
                        typeof(global::valdetor.BpmnStudio.Resources.BpmnStudioResources).Assembly
                            }));
                            __builder4.AddAttribute(18, "Found", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((Microsoft.AspNetCore.Components.RouteData routeData) => (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                // AuthorizeRouteView checks the matched page's authorization
                                // requirements against the current AuthenticationState. Pages with
                                // no requirement render normally inside ValdetorLayout.
                                __builder5.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(19);
                                __builder5.AddComponentParameter(20, "RouteData", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                                __builder5.AddComponentParameter(21, "DefaultLayout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(global::valdetor.Studio.Shared.Layout.ValdetorLayout)));
                                // This fragment replaces the page when the authorization check
                                // fails. The AuthenticationState context it receives is not passed
                                // on, since RedirectToLogin is given no parameters here.
                                __builder5.AddAttribute(22, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.OpenComponent<global::valdetor.Studio.Website.Components.Account.Shared.RedirectToLogin>(23);
                                    __builder6.CloseComponent();
                                })));
                                __builder5.CloseComponent();
                            })));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }
        }

        /// <summary>
        /// Tests only the path of the parsed URI, so host, query string and fragment are ignored.
        /// The match is a case-insensitive prefix: /render, /Render/page and /renderer all return
        /// true, while /app/render returns false.
        /// </summary>
        private bool IsRenderPath()
        {
            Uri uri = new Uri(NavigationManager.Uri);
            return uri.AbsolutePath.StartsWith("/render", StringComparison.OrdinalIgnoreCase);
        }
    }
}
