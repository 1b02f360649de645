/*
 * Fills its area with ConformancePage, passing no parameters, inside a full-height div that clips
 * overflow; all visible content comes from that page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Detect
{
	public class ConformanceSection : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "tw-h-full tw-overflow-hidden");
			__builder.OpenComponent<valdetor.Studio.Shared.Pages.Conformance.ConformancePage>(2);
			__builder.CloseComponent();
			__builder.CloseElement();
		}
	}
}
