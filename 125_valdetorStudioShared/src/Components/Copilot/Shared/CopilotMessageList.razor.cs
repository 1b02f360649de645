using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using valdetor.BlockViews.CommonViews.Markdown;
using valdetor.Studio.CoPilot;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Components.Copilot.Shared;

/// <summary>
/// Message list component that displays chat messages with markdown rendering.
/// Supports empty state, user/assistant message bubbles, and typing indicator.
/// </summary>
public class CopilotMessageList : ComponentBase, IDisposable
{
	/// <summary>
	/// Every selector uses !important so these sizes win over the MarkdownView's own styling; it
	/// only applies where the compact class is set, which is outside fullscreen mode.
	/// </summary>
	private const string CompactMessageStyles = """
		<style>
		    /* Override MarkdownView styling for compact copilot messages */
		    .copilot-compact-message {
		        font-size: 11px !important;
		        line-height: 1.4 !important;
		    }

		    .copilot-compact-message * {
		        font-size: 11px !important;
		        line-height: 1.4 !important;
		    }

		    .copilot-compact-message p {
		        margin-bottom: 0.25rem !important;
		        margin-top: 0 !important;
		    }

		    .copilot-compact-message ul,
		    .copilot-compact-message ol {
		        margin-top: 0.25rem !important;
		        margin-bottom: 0.25rem !important;
		        padding-left: 1.25rem !important;
		    }

		    .copilot-compact-message li {
		        margin-bottom: 0.125rem !important;
		    }

		    .copilot-compact-message h1,
		    .copilot-compact-message h2,
		    .copilot-compact-message h3,
		    .copilot-compact-message h4,
		    .copilot-compact-message h5,
		    .copilot-compact-message h6 {
		        font-size: 12px !important;
		        margin-top: 0.25rem !important;
		        margin-bottom: 0.25rem !important;
		        line-height: 1.4 !important;
		    }

		    .copilot-compact-message code {
		        font-size: 10px !important;
		        padding: 1px 3px !important;
		    }

		    .copilot-compact-message pre {
		        margin-top: 0.25rem !important;
		        margin-bottom: 0.25rem !important;
		        padding: 0.25rem !important;
		    }

		    .copilot-compact-message pre code {
		        font-size: 10px !important;
		        line-height: 1.3 !important;
		    }
		</style>
		""";

	/// <summary>
	/// Three dots with staggered animation delays of 0s, 0.2s and 0.4s, so they bounce one after
	/// another rather than together.
	/// </summary>
	private const string TypingDotsMarkup =
		"<div class=\"tw-flex tw-space-x-1\">" +
		"<div class=\"tw-w-2 tw-h-2 tw-bg-headertext-inactive tw-rounded-full tw-animate-bounce\" style=\"animation-delay: 0s\"></div>" +
		"<div class=\"tw-w-2 tw-h-2 tw-bg-headertext-inactive tw-rounded-full tw-animate-bounce\" style=\"animation-delay: 0.2s\"></div>" +
		"<div class=\"tw-w-2 tw-h-2 tw-bg-headertext-inactive tw-rounded-full tw-animate-bounce\" style=\"animation-delay: 0.4s\"></div>" +
		"</div>";

	private const string QuickActionButtonClass = "tw-px-6 tw-py-3 tw-bg-primary tw-text-white tw-font-medium tw-rounded-lg tw-shadow-md hover:tw-bg-primary/90 tw-transition-all hover:tw-shadow-lg tw-transform hover:tw-scale-105 tw-flex tw-items-center tw-gap-2";
	private const string MessageActionButtonClass = "tw-p-1.5 tw-rounded tw-text-bodytext hover:tw-text-headertext hover:tw-bg-containerwrapper tw-transition-colors";
	private const string ResponseTimeClass = "tw-absolute tw-top-1 tw-right-2 tw-text-[10px] tw-text-headertext-inactive";

	/// <summary>
	/// Only one message at a time can show the copied or applied check icon; a second click moves
	/// the icon to the new message.
	/// </summary>
	private Guid? _copiedMessageId;
	private Timer? _copiedIconTimer;
	private Guid? _appliedMessageId;
	private Timer? _appliedIconTimer;

	[Inject] private IJSRuntime JSRuntime { get; set; } = default!;
	[Inject] public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

	/// <summary>
	/// List of messages to display.
	/// </summary>
	[Parameter]
	public List<CopilotResponseMessage>? Messages { get; set; }

	/// <summary>
	/// Current user display name for avatar initials.
	/// </summary>
	[Parameter]
	public string CurrentUserDisplayName { get; set; } = string.Empty;

	/// <summary>
	/// Whether a message is currently being sent.
	/// </summary>
	[Parameter]
	public bool Sending { get; set; }

	/// <summary>
	/// Whether base knowledge is being refreshed.
	/// </summary>
	[Parameter]
	public bool BaseKnowledgeExecuting { get; set; }

	/// <summary>
	/// Tagline shown in empty state.
	/// </summary>
	[Parameter]
	public string CopilotTagLine { get; set; } = string.Empty;

	/// <summary>
	/// Custom message shown in empty state.
	/// </summary>
	[Parameter]
	public string? EmptyStateMessage { get; set; }

	/// <summary>
	/// Whether the chat is in fullscreen mode.
	/// </summary>
	[Parameter]
	public bool IsFullscreen { get; set; }

	/// <summary>
	/// Markdown pipeline for rendering messages.
	/// </summary>
	[Parameter]
	public Markdig.MarkdownPipeline? MarkdownPipe { get; set; }

	/// <summary>
	/// Whether dark mode is enabled.
	/// </summary>
	[Parameter]
	public bool DarkMode { get; set; }

	/// <summary>
	/// Callback when a quick action is selected (e.g., "help", "valdetor").
	/// </summary>
	[Parameter]
	public EventCallback<string> OnQuickAction { get; set; }

	/// <summary>
	/// Whether to show the apply-to-editor button on copilot messages.
	/// </summary>
	[Parameter]
	public bool ShowApplyToEditor { get; set; } = false;

	/// <summary>
	/// Callback when user clicks the apply-to-editor button on a copilot message.
	/// </summary>
	[Parameter]
	public EventCallback<CopilotResponseMessage> OnApplyToEditor { get; set; }

	// Fullscreen-dependent CSS classes
	private string EmptyStateSpacingClass => IsFullscreen ? "tw-space-y-3" : "tw-space-y-2";
	private string EmptyStateIconContainerClass => IsFullscreen ? "tw-w-16 tw-h-16" : "tw-w-10 tw-h-10";
	private string EmptyStateIconClass => IsFullscreen ? "tw-text-3xl" : "tw-text-lg";
	private string EmptyStateTitleClass => IsFullscreen ? "tw-text-lg" : "tw-text-sm";
	private string EmptyStateTitleMarginClass => IsFullscreen ? "tw-mb-2" : "tw-mb-1";
	private string EmptyStateTextClass => IsFullscreen ? "tw-text-sm" : "tw-text-xs";
	private string MessageContainerClass => IsFullscreen ? "tw-space-y-2 md:tw-space-y-3" : "tw-space-y-2";
	private string UserMessageOuterClass => IsFullscreen ? "tw-ml-6 tw-mr-2" : "tw-ml-6 tw-mr-2";
	/// <summary>
	/// Outside fullscreen the bubble gets the compact class, which switches on the smaller fonts
	/// and margins from CompactMessageStyles.
	/// </summary>
	private string UserMessageClass => IsFullscreen ? "tw-max-w-full" : "copilot-compact-message";
	private string UserMessagePaddingClass => IsFullscreen ? "tw-py-2 tw-px-2" : "tw-py-2 tw-px-2";
	private string UserNameClass => IsFullscreen ? "tw-text-xs" : "tw-text-xs";
	private string UserNameMarginClass => IsFullscreen ? "tw-mb-0.5 md:tw-mb-1" : "tw-mb-0.5";
	private string UserMessageTextClass => IsFullscreen ? "tw-text-xs md:tw-text-sm" : "tw-text-xs";
	private string AssistantMessageOuterClass => IsFullscreen ? "tw-ml-2 tw-mr-4" : "tw-ml-2 tw-mr-4";
	private string AssistantMessageClass => IsFullscreen ? "tw-max-w-full" : "copilot-compact-message";
	private string AssistantMessagePaddingClass => IsFullscreen ? "tw-py-2 tw-px-2" : "tw-py-2 tw-px-2";
	private string SendingIndicatorPaddingClass => IsFullscreen ? "tw-py-2" : "tw-py-1";
	private string SendingIndicatorMarginClass => IsFullscreen ? "tw-mt-3" : "tw-mt-2";

	/// <summary>
	/// Extracts code content from markdown code blocks.
	/// If text contains ```language ... ``` blocks, extracts just the code inside.
	/// </summary>
	private static string ExtractCodeFromMarkdown (string text)
	{
		// Null, empty or whitespace input is returned unchanged, so a null stays null.
		if (string.IsNullOrWhiteSpace (text))
			return text;

		// Match markdown code blocks: ```language\ncode\n```
		var pattern = @"```(?:\w+)?\s*\r?\n([\s\S]*?)\r?\n```";
		// Only the first fenced block is taken; with several blocks in one answer, the later ones
		// are not copied.
		var match = Regex.Match (text, pattern);

		// Without a closing fence there is no match, and the whole markdown text is copied as is.
		if (match.Success)
		{
			// Return just the code content, trimmed
			return match.Groups[1].Value.Trim ();
		}

		// No code blocks found, return original text
		return text;
	}

	/// <summary>
	/// Checks if the text contains markdown code blocks.
	/// </summary>
	private static bool ContainsCodeBlock (string text)
	{
		// Uses the same pattern as ExtractCodeFromMarkdown, so the copy button appears only when
		// extraction finds a block.
		if (string.IsNullOrWhiteSpace (text))
			return false;

		return Regex.IsMatch (text, @"```(?:\w+)?\s*\r?\n[\s\S]*?\r?\n```");
	}

	/// <summary>
	/// Copies message text to clipboard using browser's navigator.clipboard API.
	/// </summary>
	private async Task CopyToClipboard (string text)
	{
		try
		{
			// Find the message id to show visual feedback
			var message = Messages?.FirstOrDefault (m => m.Message == text);
			if (message != null)
			{
				_copiedMessageId = message.Id;
				// The icon is shown before the clipboard write, so it stays on for the 2 seconds
				// even if the write then throws.
				await InvokeAsync (StateHasChanged);

				// Extract code from markdown before copying
				var codeToClipboard = ExtractCodeFromMarkdown(text);
				await JSRuntime.InvokeVoidAsync ("navigator.clipboard.writeText", codeToClipboard);

				// Reset the icon after 2 seconds
				_copiedIconTimer?.Dispose ();
				_copiedIconTimer = new Timer ((_) =>
				{
					_copiedMessageId = null;
					// The timer fires on a thread-pool thread, so the re-render has to be
					// marshalled through InvokeAsync.
					InvokeAsync (StateHasChanged);
				}, null, 2000, System.Threading.Timeout.Infinite);
			}
		}
		catch (Exception)
		{
			// Silently fail if clipboard API is not available
		}
	}

	/// <summary>
	/// Gets the icon class for the copy button based on whether the message was recently copied.
	/// </summary>
	private string GetCopyIconClass (Guid messageId)
	{
		return _copiedMessageId == messageId ? "fas fa-check" : "far fa-copy";
	}

	/// <summary>
	/// Applies AI-generated code to the current editor.
	/// </summary>
	private async Task ApplyToEditor (CopilotResponseMessage message)
	{
		try
		{
			// The check icon appears before the callback runs and is cleared in the catch block if
			// the callback throws.
			_appliedMessageId = message.Id;
			await InvokeAsync (StateHasChanged);

			// Trigger callback to apply code to editor
			await OnApplyToEditor.InvokeAsync (message);
			
			// Reset the icon after 2 seconds
			_appliedIconTimer?.Dispose ();
			// One-shot timer: the due time is 2000 ms and the period is Timeout.Infinite, so it
			// fires once.
			_appliedIconTimer = new Timer ((_) =>
			{
				_appliedMessageId = null;
				InvokeAsync (StateHasChanged);
			}, null, 2000, System.Threading.Timeout.Infinite);
		}
		catch (Exception)
		{
			_appliedMessageId = null;
			await InvokeAsync (StateHasChanged);
		}
	}

	/// <summary>
	/// Gets the icon class for the apply button based on whether the message was recently applied.
	/// </summary>
	private string GetApplyIconClass (Guid messageId)
	{
		return _appliedMessageId == messageId ? "fas fa-check" : "fas fa-file-import";
	}

	/// <summary>
	/// Disposing the timers keeps their callbacks from re-rendering a component that has been
	/// removed.
	/// </summary>
	public void Dispose ()
	{
		_copiedIconTimer?.Dispose ();
		_appliedIconTimer?.Dispose ();
	}

	protected override void BuildRenderTree (RenderTreeBuilder builder)
	{
		// The style block is emitted on every render, including the empty state, so compact
		// styling does not depend on which branch runs.
		builder.AddMarkupContent (0, CompactMessageStyles);

		// A null list does not show the welcome screen; it renders an empty container instead,
		// while an empty list shows the welcome screen.
		if (Messages != null && !Messages.Any ())
		{
			RenderEmptyState (builder);
			return;
		}

		builder.OpenElement (1, "div");
		builder.AddAttribute (2, "class", MessageContainerClass);
		foreach (var message in Messages ?? new List<CopilotResponseMessage> ())
		{
			// System messages beginning with "#" or "**" go through markdown rendering; all others
			// are shown as plain text in the user layout.
			if (message.MessageType == CoPilotMessageType.System)
			{
				// Headed or bold system messages are shown as formatted responses
				if ((message.Message?.StartsWith ("#") ?? false) || (message.Message?.StartsWith ("**") ?? false))
					RenderAssistantMessage (builder, message, "tw-bg-success/10 tw-border-success/30");
				else
					RenderUserMessage (builder, message, "tw-bg-success/20 tw-border-success/40 tw-text-bodytext tw-font-medium", string.Empty);
			}
			else if (message.MessageType == CoPilotMessageType.User)
			{
				RenderUserMessage (builder, message, "tw-bg-primary/10 tw-text-bodytext tw-font-medium", " tw-border-primary/20");
			}
			else
			{
				RenderAssistantMessage (builder, message, "tw-bg-background tw-border-headertext/20");
			}
		}
		builder.CloseElement ();

		// Sequence numbers 3 to 5 stay distinct from the container's 1 and 2 so Blazor can diff
		// the indicator on its own.
		if (Sending)
		{
			builder.OpenElement (3, "div");
			builder.AddAttribute (4, "class", $"tw-flex tw-justify-start {SendingIndicatorPaddingClass} {SendingIndicatorMarginClass} {(IsFullscreen ? "tw-max-w-5xl tw-mx-auto" : "")}");
			builder.AddMarkupContent (5, TypingDotsMarkup);
			builder.CloseElement ();
		}
	}

	/// <summary>
	/// Renders the welcome screen with quick action buttons.
	/// </summary>
	private void RenderEmptyState (RenderTreeBuilder builder)
	{
		builder.OpenElement (0, "div");
		builder.AddAttribute (1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full " + EmptyStateSpacingClass);

		builder.OpenElement (2, "div");
		builder.AddAttribute (3, "class", EmptyStateIconContainerClass + " tw-rounded-full tw-bg-primary/10 tw-flex tw-items-center tw-justify-center");
		builder.OpenElement (4, "img");
		builder.AddAttribute (5, "src", "_content/valdetor.Studio.Shared/images/valdetorLogo/SVG/valdetorLogoDark.svg");
		builder.AddAttribute (6, "alt", "valdetor");
		builder.AddAttribute (7, "class", EmptyStateIconClass);
		builder.CloseElement ();
		builder.CloseElement ();

		builder.OpenElement (8, "div");
		builder.AddAttribute (9, "class", "tw-text-center");
		builder.OpenElement (10, "h3");
		builder.AddAttribute (11, "class", $"{EmptyStateTitleClass} tw-font-semibold tw-text-headertext {EmptyStateTitleMarginClass}");
		builder.AddContent (12, CopilotTagLine);
		builder.CloseElement ();
		builder.OpenElement (13, "p");
		builder.AddAttribute (14, "class", EmptyStateTextClass + " tw-text-bodytext");
		// A null EmptyStateMessage falls back to the localized default, but an empty string is
		// shown as it is.
		builder.AddContent (15, EmptyStateMessage ?? L["Copilot.Messages.EmptyStateDefault"].Value);
		builder.CloseElement ();
		builder.CloseElement ();

		builder.OpenElement (16, "div");
		builder.AddAttribute (17, "class", "tw-flex tw-gap-3 tw-justify-center tw-mt-4");

		builder.OpenElement (18, "button");
		// The quick-action keys "valdetor" and "help" are what the parent receives and must match
		// its handling.
		builder.AddAttribute (19, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, () => OnQuickAction.InvokeAsync ("valdetor")));
		builder.AddAttribute (20, "class", QuickActionButtonClass);
		builder.AddMarkupContent (21, "<i class=\"fas fa-building tw-text-lg\"></i>");
		builder.AddMarkupContent (22, "<span>valdetor</span>");
		builder.CloseElement ();

		builder.OpenElement (23, "button");
		builder.AddAttribute (24, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, () => OnQuickAction.InvokeAsync ("help")));
		builder.AddAttribute (25, "class", QuickActionButtonClass);
		builder.AddMarkupContent (26, "<i class=\"fas fa-circle-question tw-text-lg\"></i>");
		builder.OpenElement (27, "span");
		builder.AddContent (28, L["Copilot.Messages.HelpButton"].Value);
		builder.CloseElement ();
		builder.CloseElement ();

		builder.CloseElement ();

		// The readiness spinner is shown only on the welcome screen, never once messages exist.
		if (BaseKnowledgeExecuting)
		{
			builder.OpenElement (29, "div");
			builder.AddAttribute (30, "class", EmptyStateTextClass + " tw-text-warning tw-flex tw-items-center tw-space-x-2");
			builder.AddMarkupContent (31, "<i class=\"fas fa-spinner fa-spin\"></i>");
			builder.OpenElement (32, "span");
			builder.AddContent (33, L["Copilot.Messages.GettingReady"].Value);
			builder.CloseElement ();
			builder.CloseElement ();
		}

		builder.CloseElement ();
	}

	/// <summary>
	/// Renders a plain text bubble in the user message layout.
	/// </summary>
	private void RenderUserMessage (RenderTreeBuilder builder, CopilotResponseMessage message, string colorClass, string extraBorderClass)
	{
		builder.OpenElement (0, "div");
		builder.AddAttribute (1, "class", UserMessageOuterClass);
		builder.OpenElement (2, "div");
		builder.AddAttribute (3, "class", $"{UserMessageClass} {colorClass} {UserMessagePaddingClass} tw-rounded-lg tw-border{extraBorderClass}");
		builder.OpenElement (4, "div");
		builder.AddAttribute (5, "class", UserMessageTextClass);
		// AddContent encodes the text, so markdown or HTML in user messages appears literally.
		builder.AddContent (6, message.Message);
		builder.CloseElement ();
		builder.CloseElement ();
		builder.CloseElement ();
	}

	/// <summary>
	/// Renders a markdown response bubble with response time and code actions.
	/// </summary>
	private void RenderAssistantMessage (RenderTreeBuilder builder, CopilotResponseMessage message, string colorClass)
	{
		builder.OpenElement (0, "div");
		builder.AddAttribute (1, "class", AssistantMessageOuterClass);

		builder.OpenElement (2, "div");
		// The element id carries the message Guid, so every assistant bubble gets a distinct DOM
		// id.
		builder.AddAttribute (3, "id", $"copilotresponse-{message.Id}");
		builder.AddAttribute (4, "class", $"{AssistantMessageClass} {colorClass} {AssistantMessagePaddingClass} tw-rounded-lg tw-border tw-relative");
		if (message.ResponseTimeSeconds.HasValue)
		{
			builder.OpenElement (5, "div");
			builder.AddAttribute (6, "class", ResponseTimeClass);
			// One decimal place; for example, 3.456 seconds is shown as "3.5s".
			builder.AddContent (7, $"{message.ResponseTimeSeconds.Value:F1}s");
			builder.CloseElement ();
		}
		// A null message still draws an empty bubble, but without the MarkdownView.
		if (message.Message != null)
		{
			builder.OpenComponent<MarkdownView> (8);
			builder.AddComponentParameter (9, "Content", message.Message);
			builder.CloseComponent ();
		}
		builder.CloseElement ();

		// The copy and apply buttons sit below the bubble and appear only when the text has a
		// complete fenced code block.
		if (ContainsCodeBlock (message.Message))
		{
			builder.OpenElement (10, "div");
			builder.AddAttribute (11, "class", "tw-mt-1 tw-flex tw-items-center tw-gap-1");

			builder.OpenElement (12, "button");
			// The full message text is passed, and CopyToClipboard itself extracts the code from
			// it.
			builder.AddAttribute (13, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, () => CopyToClipboard (message.Message ?? string.Empty)));
			builder.AddAttribute (14, "class", MessageActionButtonClass);
			builder.AddAttribute (15, "title", L["Copilot.Messages.CopyCodeToClipboard"].Value);
			builder.OpenElement (16, "i");
			builder.AddAttribute (17, "class", GetCopyIconClass (message.Id) + " tw-text-sm");
			builder.CloseElement ();
			builder.CloseElement ();

			if (ShowApplyToEditor)
			{
				builder.OpenElement (18, "button");
				builder.AddAttribute (19, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, () => ApplyToEditor (message)));
				builder.AddAttribute (20, "class", MessageActionButtonClass);
				builder.AddAttribute (21, "title", L["Copilot.Messages.ApplyToCurrentFile"].Value);
				builder.OpenElement (22, "i");
				builder.AddAttribute (23, "class", GetApplyIconClass (message.Id) + " tw-text-sm");
				builder.CloseElement ();
				builder.CloseElement ();
			}

			builder.CloseElement ();
		}

		builder.CloseElement ();
	}
}
