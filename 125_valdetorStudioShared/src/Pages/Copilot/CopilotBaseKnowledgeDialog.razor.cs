/*
 * Shows a list of base-knowledge messages in a SuperDialog 90% wide, written into a single 12-row
 * textarea under a fixed heading. IsDialogShown is always passed as true, so hiding the dialog is
 * left to the parent reacting to OnClose, which the dialog's OnCloseDialog callback simply
 * invokes.
 */
using System.Collections.Generic;
using static System.Environment;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Copilot
{
	public class CopilotBaseKnowledgeDialog : ComponentBase
	{
		[Parameter]
		public List<string> BaseKnowledgeMessageList { get; set; }

		[Parameter]
		public EventCallback OnClose { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenComponent<SuperDialog>(0);
			__builder.AddComponentParameter(1, "IsDialogShown", (object)true);
			__builder.AddComponentParameter(2, "Width", (object)"90%");
			__builder.AddComponentParameter(3, "OnCloseDialog", (object)EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
			__builder.AddAttribute(4, "Body", new RenderFragment(delegate(RenderTreeBuilder __builder2)
			{
				__builder2.OpenElement(5, "div");
				__builder2.AddAttribute(6, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				__builder2.OpenElement(7, "div");
				__builder2.AddAttribute(8, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				__builder2.OpenElement(9, "div");
				__builder2.AddAttribute(10, "class", "tw-w-full tw-h-full tw-overflow-y-auto");
				// When the list is null, the heading and textarea are skipped and only the empty
				// scroll container renders. An empty list still shows the heading and an empty
				// textarea.
				if (BaseKnowledgeMessageList != null)
				{
					__builder2.AddMarkupContent(11, "<div class=\"tw-text-xl tw-font-bold  tw-pb-4 tw-text-primary\">CoPilot Base Knowledge</div>");
					__builder2.OpenElement(12, "textarea");
					__builder2.AddAttribute(13, "type", "text");
					__builder2.AddAttribute(14, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
					__builder2.AddAttribute(15, "rows", "12");
					// Each message is followed by Environment.NewLine, so the messages "a" and "b"
					// become "a", newline, "b", newline, including a trailing line break.
					foreach (string baseKnowledgeMessage in BaseKnowledgeMessageList)
					{
						__builder2.AddContent(16, baseKnowledgeMessage);
						__builder2.AddContent(17, NewLine);
					}
					__builder2.CloseElement();
				}
				__builder2.CloseElement();
				__builder2.CloseElement();
				__builder2.CloseElement();
			}));
			__builder.CloseComponent();
		}
	}
}
