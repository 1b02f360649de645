/*
 * Blazor component that shows an animated three-dot indicator followed by a localized sentence
 * naming the agent, in one of two layouts chosen by Theme. AlwaysDark gives a bare row with blue
 * dots. Any other theme wraps the same content in a left-aligned bubble with primary-coloured
 * dots. Both layouts format the same localized string, so changing its wording changes both.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Chat;

/// <summary>
/// Renders the "agent is thinking" indicator shown while the assistant is
/// processing. Styling is driven by the <see cref="Theme"/> parameter.
/// </summary>
public class ChatThinkingIndicator : ComponentBase
{
    /// <summary>
    /// Supplies the format string that string.Format fills with AgentName.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResources> L { get; set; } = default!;

    [Parameter]
    public ChatBubbleTheme Theme { get; set; }

    /// <summary>Agent display name substituted into the "agent is thinking" message.</summary>
    [Parameter]
    public string AgentName { get; set; } = "Agent";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Theme == ChatBubbleTheme.AlwaysDark)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400");
            // The three dots differ only in the chat-thinking-dot-delay-1 and
            // chat-thinking-dot-delay-2 classes on the second and third dots.
            builder.AddMarkupContent(2, "<span class=\"tw-flex tw-space-x-1\"><span class=\"chat-thinking-dot tw-w-2 tw-h-2 tw-bg-blue-400 tw-rounded-full\"></span>\r\n            <span class=\"chat-thinking-dot tw-w-2 tw-h-2 tw-bg-blue-400 tw-rounded-full chat-thinking-dot-delay-1\"></span>\r\n            <span class=\"chat-thinking-dot tw-w-2 tw-h-2 tw-bg-blue-400 tw-rounded-full chat-thinking-dot-delay-2\"></span></span>\r\n        ");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "tw-text-sm");
            // The LocalizedString converts to its string value before formatting. If the resource
            // text has no placeholder, the name simply does not appear.
            builder.AddContent(5, string.Format(L["Chat.Thinking.AgentIsThinking"], AgentName));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-justify-start");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-bg-containerwrapper tw-rounded-lg tw-px-4 tw-py-2 tw-text-bodytext");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(12, "<span class=\"tw-flex tw-space-x-1\"><span class=\"chat-thinking-dot tw-w-2 tw-h-2 tw-bg-primary tw-rounded-full\"></span>\r\n                    <span class=\"chat-thinking-dot tw-w-2 tw-h-2 tw-bg-primary tw-rounded-full chat-thinking-dot-delay-1\"></span>\r\n                    <span class=\"chat-thinking-dot tw-w-2 tw-h-2 tw-bg-primary tw-rounded-full chat-thinking-dot-delay-2\"></span></span>\r\n                ");
            builder.OpenElement(13, "span");
            builder.AddContent(14, string.Format(L["Chat.Thinking.AgentIsThinking"], AgentName));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
