/*
 * Renders a byte-order-mark character and a static PersonaEditor heading. It takes no parameters
 * and holds no state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.Copilot
{
	public class PersonaEditor : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.AddMarkupContent(0, "\ufeff");
			__builder.AddMarkupContent(1, "<h3>PersonaEditor</h3>");
		}
	}
}
