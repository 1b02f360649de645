/*
 * Declares an empty render method for the _Imports partial class, so it outputs nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.SuperCharts
{
    public partial class _Imports
    {
        protected void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
