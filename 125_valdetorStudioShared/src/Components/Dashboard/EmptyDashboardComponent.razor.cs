/*
 * Renders a clickable placeholder for an empty dashboard: a full-size wrapper whose click invokes
 * the parent's callback, holding a dashed-border box with a faded SVG icon.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Components.Dashboard
{
	public class EmptyDashbaordComponent : ComponentBase
	{
		/// <summary>
		/// Set by the parent; if none is supplied, the callback has no delegate and clicking does
		/// nothing.
		/// </summary>
		[Parameter]
		public EventCallback OnAddDashboardPanelIconClicked { get; set; }

		/// <summary>
		/// Sequence numbers must be fixed literals, not computed, because Blazor's diff pairs
		/// frames by them. The drawing is one static markup frame inside a wrapper whose click calls
		/// OnAddDashboardPanelIconClicked, so it is never diffed piece by piece.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			// Full width and height make the whole placeholder area the click target.
			builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-cursor-pointer");
			// Passing the EventCallback rather than a plain delegate lets Blazor re-render the
			// component that owns the callback after the click.
			builder.AddAttribute(2, "onclick", OnAddDashboardPanelIconClicked);
			// The string is inserted as raw markup without escaping, so it must stay well-formed
			// HTML; its inner div also fills the wrapper so the dashed border frames the whole
			// area.
			builder.AddMarkupContent(3, "<div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-border tw-border-dashed tw-border-primary tw-rounded-lg tw-flex-col tw-space-y-8 tw-py-8\"><svg class=\"tw-h-28 tw-w-28\" viewBox=\"0 0 200 200\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><g opacity=\"0.3\"><path d=\"M200 193.333H0V200H200V193.333Z\" fill=\"#A1A8C2\"></path>\r\n            <path d=\"M13.3333 186.667H46.6667C48.5075 186.667 50 185.174 50 183.333V123.333C50 121.492 48.5075 120 46.6667 120H13.3333C11.4925 120 10 121.492 10 123.333V183.333C10 185.174 11.4925 186.667 13.3333 186.667ZM16.6667 126.667H43.3333V180H16.6667V126.667Z\" fill=\"#A1A8C2\"></path>\r\n            <path d=\"M106.667 186.667H140C141.841 186.667 143.333 185.174 143.333 183.333V83.3333C143.333 81.4925 141.841 80 140 80H106.667C104.826 80 103.333 81.4925 103.333 83.3333V183.333C103.333 185.174 104.826 186.667 106.667 186.667ZM110 86.6667H136.667V180H110V86.6667Z\" fill=\"#A1A8C2\"></path>\r\n            <path d=\"M60 186.667H93.3333C95.1742 186.667 96.6667 185.174 96.6667 183.333V43.3333C96.6667 41.4925 95.1742 40 93.3333 40H60C58.1592 40 56.6667 41.4925 56.6667 43.3333V183.333C56.6667 185.174 58.1592 186.667 60 186.667ZM63.3333 46.6667H90V180H63.3333V46.6667Z\" fill=\"#A1A8C2\"></path>\r\n            <path d=\"M153.333 186.667H186.667C188.507 186.667 190 185.174 190 183.333V3.33333C190 1.4925 188.507 0 186.667 0H153.333C151.492 0 150 1.4925 150 3.33333V183.333C150 185.174 151.492 186.667 153.333 186.667ZM156.667 6.66667H183.333V180H156.667V6.66667Z\" fill=\"#A1A8C2\"></path></g></svg></div>");
			// Closes the wrapper div; each OpenElement needs a matching CloseElement or the render
			// tree is malformed.
			builder.CloseElement();
		}
	}
}
