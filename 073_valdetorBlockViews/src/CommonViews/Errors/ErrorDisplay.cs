/*
 * Fallback block view that renders only a fixed error heading and holds no state.
 */
namespace valdetor.BlockViews.CommonViews.Errors
{
    public class ErrorDisplay : ValdetorViewBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Error Loading this Block View</h3>");
        }
    }
}
