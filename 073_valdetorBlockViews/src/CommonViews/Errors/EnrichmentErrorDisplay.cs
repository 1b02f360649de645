/*
 * Blazor view shown in place of a dataset operator block view when that view cannot be loaded; it
 * renders only a fixed heading.
 */
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.BlockViews.CommonViews.Errors
{
    public class EnrichmentErrorDisplay : ValdetorDatasetOperatorViewBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Error Loading this Block View</h3>");
        }
    }
}
