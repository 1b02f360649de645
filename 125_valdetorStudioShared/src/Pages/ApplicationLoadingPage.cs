/*
 * Routable page at /applicationload, shown in BlankLayout, that renders nothing but one
 * parameterless LoadingLayoutComponent.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;

namespace valdetor.Studio.Shared.Pages
{
	[Route("/applicationload")]
	[Layout(typeof(BlankLayout))]
	public class ApplicationLoadingPage : ComponentBase
	{
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sequence number 0 lets the renderer match this frame across renders, and
            // CloseComponent must follow.
            __builder.OpenComponent<LoadingLayoutComponent>(0);
            __builder.CloseComponent();
        }
	}
}
