/*
 * Empty component in the library's namespace; its render tree builds no content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

#pragma warning disable 1591
namespace valdetor.Studio.ExportData;

public class _Imports : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}
#pragma warning restore 1591
