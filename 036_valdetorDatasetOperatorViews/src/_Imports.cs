using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
#pragma warning disable 1591

namespace valdetor.DatasetOperatorViews
{
    public class _Imports : ComponentBase
    {
        /// <summary>
        /// Deliberately renders nothing; it exists only so components can derive from this shared
        /// base.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
#pragma warning restore 1591
