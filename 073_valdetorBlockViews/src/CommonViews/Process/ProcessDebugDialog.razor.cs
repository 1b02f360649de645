/*
 * Shows a modal dialog with up to two read-only text areas of debug text, one for the engine and
 * one for the process map. The dialog is always requested as shown, and closing it just forwards
 * to the OnClose callback, so the parent decides when to stop rendering this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Dialog;

namespace valdetor.BlockViews.CommonViews.Process
{
	public class ProcessDebugDialog : ComponentBase
	{
		[Parameter] public EventCallback OnClose { get; set; }
		[Parameter] public string EngineDebugText { get; set; }
		[Parameter] public string ProcessMapDebugText { get; set; }

		/// <summary>
		/// The render tree is built by hand, so each sequence number must stay fixed for its source
		/// position, or Blazor's diffing will mismatch elements across renders.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "IsDialogShown", true);
			builder.AddComponentParameter(2, "Width", "90%");
			// The close request is wrapped in a new callback bound to this component, so the
			// parent's OnClose runs in this component's context.
			builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
			builder.AddAttribute(4, "Body", (RenderFragment)(bodyBuilder =>
			{
				bodyBuilder.OpenElement(5, "div");
				bodyBuilder.AddAttribute(6, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				bodyBuilder.OpenElement(7, "div");
				bodyBuilder.AddAttribute(8, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				bodyBuilder.OpenElement(9, "div");
				bodyBuilder.AddAttribute(10, "class", "tw-w-full tw-h-full tw-overflow-y-auto");

				// A null or empty text skips the heading and the text area entirely, so with both
				// texts empty the dialog body is three empty nested divs.
				if (!string.IsNullOrEmpty(EngineDebugText))
				{
					bodyBuilder.AddMarkupContent(11, "<div class=\"tw-text-xl tw-font-bold  tw-pb-4 tw-text-primary\">Engine Debug Info</div>");
					bodyBuilder.OpenElement(12, "textarea");
					bodyBuilder.AddAttribute(13, "type", "text");
					bodyBuilder.AddAttribute(14, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
					bodyBuilder.AddAttribute(15, "rows", "12");
					bodyBuilder.AddContent(16, EngineDebugText);
					bodyBuilder.CloseElement();
				}

				if (!string.IsNullOrEmpty(ProcessMapDebugText))
				{
					bodyBuilder.AddMarkupContent(17, "<div class=\"tw-text-xl tw-font-bold  tw-pb-4 tw-text-primary\">Map Debug Info</div>");
					bodyBuilder.OpenElement(18, "textarea");
					bodyBuilder.AddAttribute(19, "type", "text");
					bodyBuilder.AddAttribute(20, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
					bodyBuilder.AddAttribute(21, "rows", "12");
					bodyBuilder.AddContent(22, ProcessMapDebugText);
					bodyBuilder.CloseElement();
				}

				// These three closes match the three divs opened at the top of the body, so both
				// optional sections must stay balanced inside them.
				bodyBuilder.CloseElement();
				bodyBuilder.CloseElement();
				bodyBuilder.CloseElement();
			}));
			builder.CloseComponent();
		}
	}
}
