/*
 * Renders a centered status panel: an hourglass icon with StatusMessage as its tooltip, and the
 * same message as bold text below it. CssClass is appended to the container's fixed classes so
 * callers can add their own styling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;

namespace valdetor.Studio.Blazor.SimpleComponents.Status;

public class GeneralStatusComponent : ComponentBase
{
	[Inject]
	public required ISessionBus SessionBus { get; set; }

	[Parameter]
	public string StatusMessage { get; set; }

	[Parameter]
	public string? CssClass { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		// A null CssClass concatenates as an empty string, which leaves only the fixed classes
		// plus trailing spaces.
		__builder.AddAttribute(1, "class", "valdetorLoading tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-1 tw-h-full tw-p-4 tw-w-full " + CssClass + " ");
		__builder.OpenElement(2, "i");
		__builder.AddAttribute(3, "class", "fas fa-hourglass-start tw-text-lg tw-mx-4 tw-text-primary tw-cursor-help");
		__builder.AddAttribute(4, "title", StatusMessage);
		__builder.CloseElement();
		__builder.AddMarkupContent(5, "\r\n    ");
		__builder.OpenElement(6, "div");
		__builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold");
		__builder.AddContent(8, StatusMessage);
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
