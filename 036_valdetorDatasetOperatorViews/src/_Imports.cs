/*
 * Declares a component class in this namespace whose render method adds nothing, so it emits no
 * markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
#pragma warning disable 1591

namespace valdetor.DatasetOperatorViews
{
    public partial class _Imports
    {
        protected void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
#pragma warning restore 1591
