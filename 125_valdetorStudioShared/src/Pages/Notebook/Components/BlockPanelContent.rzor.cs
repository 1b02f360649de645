/*
 * Renders the given child content inside a relatively positioned wrapper div, with a scrollable,
 * padded inner div that is left out when the panel is collapsed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
	/// <summary>
	/// A panel content that has no title or border.
	/// </summary>
	public class BlockPanelContent : ComponentBase
	{
		[Parameter]
		public RenderFragment ChildContent { get; set; }

		[Parameter]
		public bool IsCollapsed { get; set; } = false;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-relative");
			// When collapsed, the inner div and ChildContent are not rendered at all, so the outer
			// div is output empty.
			if (!IsCollapsed)
			{
				builder.OpenElement(2, "div");
				builder.AddAttribute(3, "class", "tw-overflow-y-auto tw-overflow-x-hidden tw-p-4");
				builder.AddContent(4, ChildContent);
				builder.CloseElement();
			}
			builder.CloseElement();
		}
	}
}
