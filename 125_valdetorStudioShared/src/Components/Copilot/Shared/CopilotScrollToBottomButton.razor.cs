using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Components.Copilot.Shared;

/// <summary>
/// Floating button to scroll chat to bottom.
/// Shows as an overlay button when not at the bottom of the chat.
/// </summary>
public class CopilotScrollToBottomButton : ComponentBase
{
	/// <summary>
	/// Whether to show the button.
	/// </summary>
	[Parameter]
	public bool Show { get; set; }

	/// <summary>
	/// Callback when button is clicked.
	/// </summary>
	[Parameter]
	public EventCallback OnClick { get; set; }

	/// <summary>
	/// Whether the chat is in fullscreen mode.
	/// </summary>
	[Parameter]
	public bool IsFullscreen { get; set; }

	/// <summary>
	/// CSS classes based on fullscreen mode.
	/// </summary>
	private string SizeClass => IsFullscreen ? "tw-w-10 tw-h-10" : "tw-w-8 tw-h-8";
	/// <summary>
	/// In fullscreen no size class is added, so the icon keeps its inherited font size.
	/// </summary>
	private string IconSizeClass => IsFullscreen ? "" : "tw-text-sm";

	protected override void BuildRenderTree (RenderTreeBuilder builder)
	{
		// When hidden, nothing is rendered at all, so the layout holds no placeholder space for
		// the button.
		if (!Show)
			return;

		builder.OpenElement (0, "div");
		builder.AddAttribute (1, "class", "tw-flex tw-justify-center");
		builder.OpenElement (2, "button");
		// Wraps the parent's callback so the click also re-renders this component's owner.
		builder.AddAttribute (3, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, OnClick));
		builder.AddAttribute (4, "class", $"tw-bg-background tw-border tw-border-headertext/20 tw-rounded-full {SizeClass} tw-flex tw-items-center tw-justify-center tw-shadow-md hover:tw-bg-containerwrapper tw-transition-colors");
		builder.OpenElement (5, "i");
		builder.AddAttribute (6, "class", "fas fa-arrow-down tw-text-bodytext " + IconSizeClass);
		builder.CloseElement ();
		builder.CloseElement ();
		builder.CloseElement ();
	}
}
