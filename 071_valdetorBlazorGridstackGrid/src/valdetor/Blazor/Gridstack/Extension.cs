/*
 * Adds an IJSRuntime extension that loads the grid's JavaScript module through the JS "import"
 * call and returns its object reference. The type argument T is only constrained and does not
 * change the module path. _Imports renders nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text;

namespace valdetor.Blazor.Gridstack
{
  public static class Extensions
  {
    public static async ValueTask<IJSObjectReference> ComponentModule<T>(this IJSRuntime js)
        where T : Microsoft.AspNetCore.Components.ComponentBase
    {
      var jsInTree = new StringBuilder($"./_content/valdetor/Blazor.Gridstack/js/Grid/GridStackGrid.js");

      return await js.InvokeAsync<IJSObjectReference>("import", jsInTree.ToString()).AsTask();
    }
	}
  
  public class _Imports : ComponentBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
  }
}
