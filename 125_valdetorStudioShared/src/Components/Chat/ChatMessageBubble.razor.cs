/*
 * Blazor component that turns one ChatBubbleMessage into markup, choosing a layout first by the
 * message's Role and then by Theme. BuildRenderTree holds all the logic. It returns early when
 * there is no message and matches Role against five exact lowercase strings. For user, assistant
 * and error it then picks either an AlwaysDark layout with an icon column or a lighter left- or
 * right-aligned layout. Assistant bodies go through the caller's Markdig pipeline when one is
 * supplied, and caller flags decide whether the timestamp and a token-usage footer appear.
 */
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Chat;

/// <summary>
/// Renders a single chat message bubble. Unified shape across all chat-like UIs
/// in the product.
///
/// Theme-specific chrome is driven by <see cref="Theme"/>.
/// Caller-specific differences (tokens shown, timestamps shown, max context size)
/// are explicit parameters so adapters remain declarative.
/// </summary>
public class ChatMessageBubble : ComponentBase
{
    [Parameter]
    public ChatBubbleMessage? Message { get; set; }

    [Parameter]
    public ChatBubbleTheme Theme { get; set; }

    /// <summary>
    /// Defaults to true. The dark user, dark assistant, tool and dark error layouts honour it; the
    /// light layouts never print a time.
    /// </summary>
    [Parameter]
    public bool ShowTimestamp { get; set; } = true;

    /// <summary>
    /// Off by default. Only the dark assistant layout reads it, and the token span also needs
    /// TotalTokens above zero.
    /// </summary>
    [Parameter]
    public bool ShowTokens { get; set; }

    /// <summary>
    /// Context window size used as the denominator of the usage percentage; zero or less makes the
    /// percentage show 0.0.
    /// </summary>
    [Parameter]
    public int MaxContextTokens { get; set; }

    /// <summary>
    /// Optional Markdig pipeline for assistant messages. When null, assistant
    /// content is rendered as preserved-whitespace plain text.
    /// </summary>
    [Parameter]
    public MarkdownPipeline? MarkdownPipeline { get; set; }

    /// <summary>
    /// Optional capability badge content rendered above the message body for
    /// assistant messages. Callers control the markup so we don't impose a
    /// CapabilityDefinition dependency here.
    /// </summary>
    [Parameter]
    public RenderFragment? CapabilityBadge { get; set; }

    /// <summary>
    /// Resolves the prompt, completion and tokens labels used in the assistant usage footer.
    /// </summary>
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Each layout uses its own block of sequence numbers. When Role or Theme changes between
    /// renders, the renderer therefore sees different frames and replaces the subtree instead of
    /// diffing unrelated elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Message == null) return;

        // Role matching is exact and case-sensitive. A value such as "User", or anything outside
        // the five handled strings, falls through every branch and renders nothing.
        if (Message.Role == "user")
        {
            if (Theme == ChatBubbleTheme.AlwaysDark)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-items-start tw-gap-2");
                // The icon and trailing whitespace are emitted as one fixed markup string, since
                // nothing in them depends on the message.
                builder.AddMarkupContent(2, "<i class=\"fas fa-user tw-text-blue-400 tw-mt-1\"></i>\r\n            ");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-bg-blue-900/40 tw-rounded-lg tw-px-3 tw-py-2 tw-max-w-[80%]");
                // A pre element keeps the user's line breaks and spacing, and tw-font-sans
                // replaces the default monospace font.
                builder.OpenElement(5, "pre");
                builder.AddAttribute(6, "class", "tw-whitespace-pre-wrap tw-text-sm tw-font-sans");
                // AddContent encodes the text, so user content is shown literally rather than
                // interpreted as HTML.
                builder.AddContent(7, Message.Content);
                builder.CloseElement();

                if (ShowTimestamp)
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "tw-text-[10px] tw-text-neutral-500 tw-text-right tw-mt-1");
                    // Shown as 24-hour time with seconds, for example 14:05:09; the date is not
                    // shown.
                    builder.AddContent(10, Message.Timestamp.ToString("HH:mm:ss"));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The light layout right-aligns the user bubble. It has no icon and never prints
                // the timestamp, whatever ShowTimestamp says.
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tw-flex tw-justify-end");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-max-w-[85%]");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-rounded-lg tw-px-4 tw-py-2 tw-bg-primary tw-text-white");
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "tw-whitespace-pre-wrap");
                builder.AddContent(19, Message.Content);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (Message.Role == "assistant")
        {
            if (Theme == ChatBubbleTheme.AlwaysDark)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-flex tw-items-start tw-gap-2");
                builder.AddMarkupContent(22, "<i class=\"fas fa-robot tw-text-green-400 tw-mt-1\"></i>\r\n            ");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-bg-neutral-800 tw-rounded-lg tw-px-3 tw-py-2 tw-max-w-[80%] mdd-markdown");

                // In the dark layout the badge sits inside the bubble, above the body; in the
                // light layout it sits above the bubble itself.
                if (CapabilityBadge != null)
                {
                    builder.AddContent(25, CapabilityBadge);
                }

                if (MarkdownPipeline != null)
                {
                    // Markdig's HTML output is wrapped in MarkupString so Blazor inserts it as
                    // elements instead of escaping it into visible tags. The conversion runs again
                    // on every render.
                    builder.AddContent(26, new MarkupString(Markdig.Markdown.ToHtml(Message.Content, MarkdownPipeline)));
                }
                else
                {
                    builder.OpenElement(27, "pre");
                    builder.AddAttribute(28, "class", "tw-whitespace-pre-wrap tw-text-sm tw-font-sans");
                    builder.AddContent(29, Message.Content);
                    builder.CloseElement();
                }

                // The footer div is opened whenever either flag is set. With ShowTokens on,
                // ShowTimestamp off and zero tokens, it is therefore emitted empty.
                if (ShowTimestamp || ShowTokens)
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "tw-text-[10px] tw-text-neutral-500 tw-text-right tw-mt-1");

                    if (ShowTimestamp)
                    {
                        builder.AddContent(32, Message.Timestamp.ToString("HH:mm:ss"));
                    }

                    if (ShowTokens && Message.TotalTokens > 0)
                    {
                        // Share of the context window used, in percent. Example: 3,000 total
                        // tokens against 128,000 gives 2.34375, which the "0.0" format below
                        // prints as 2.3. A MaxContextTokens of 0 skips the division and shows 0.0.
                        var contextPercent = MaxContextTokens > 0
                            ? (double)Message.TotalTokens / MaxContextTokens * 100
                            : 0;

                        builder.OpenElement(33, "span");
                        builder.AddAttribute(34, "class", "tw-ml-2 tw-text-teal-400");
                        // The hover title splits the total into prompt and completion counts, each
                        // with thousands separators from N0 in the current culture.
                        builder.AddAttribute(35, "title",
                            $"{L["Chat.Message.Prompt"]}: {Message.PromptTokens:N0} | {L["Chat.Message.Completion"]}: {Message.CompletionTokens:N0}");
                        // The visible text is the total, the localized tokens label and the
                        // percentage in parentheses, for example "3,000 <tokens label> (2.3%)".
                        builder.AddContent(36, Message.TotalTokens.ToString("N0"));
                        builder.AddContent(37, " ");
                        builder.AddContent(38, L["Chat.Message.Tokens"]);
                        builder.AddContent(39, " (");
                        builder.AddContent(40, contextPercent.ToString("0.0"));
                        builder.AddMarkupContent(41, "%)\r\n                            ");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "tw-flex tw-justify-start");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-max-w-[85%]");

                if (CapabilityBadge != null)
                {
                    builder.AddContent(46, CapabilityBadge);
                }

                builder.OpenElement(47, "div");
                // This bubble carries prose classes for the rendered body, where the dark layout
                // carries mdd-markdown instead. Neither light assistant layout shows the timestamp
                // or token usage.
                builder.AddAttribute(48, "class", "tw-rounded-lg tw-px-4 tw-py-2 tw-bg-containerwrapper tw-text-headertext prose prose-sm max-w-none");

                if (MarkdownPipeline != null)
                {
                    builder.AddContent(49, new MarkupString(Markdig.Markdown.ToHtml(Message.Content, MarkdownPipeline)));
                }
                else
                {
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "tw-whitespace-pre-wrap");
                    builder.AddContent(52, Message.Content);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (Message.Role == "tool")
        {
            // Tool output has one layout for both themes: indented by tw-ml-6 relative to the
            // other bubbles, in smaller yellow text, with the timestamp when enabled.
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-flex tw-items-start tw-gap-2 tw-ml-6");
            builder.AddMarkupContent(55, "<i class=\"fas fa-wrench tw-text-yellow-500 tw-text-xs tw-mt-1\"></i>\r\n        ");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "tw-bg-yellow-900/30 tw-border tw-border-yellow-700/50 tw-rounded tw-px-2 tw-py-1 tw-text-xs tw-text-yellow-300 tw-max-w-[80%]");
            builder.OpenElement(58, "pre");
            builder.AddAttribute(59, "class", "tw-whitespace-pre-wrap tw-font-sans tw-m-0");
            builder.AddContent(60, Message.Content);
            builder.CloseElement();

            if (ShowTimestamp)
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "tw-text-[10px] tw-text-yellow-600 tw-text-right tw-mt-0.5");
                builder.AddContent(63, Message.Timestamp.ToString("HH:mm:ss"));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Message.Role == "gate")
        {
            // Gate messages ignore Theme and ShowTimestamp and render as a centered pill with a
            // check icon; the content is encoded as plain text.
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "tw-flex tw-items-center tw-justify-center tw-my-4");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "tw-bg-green-900/30 tw-border tw-border-green-700/50 tw-rounded-full tw-px-4 tw-py-1 tw-text-sm tw-text-green-300");
            builder.AddMarkupContent(68, "<i class=\"fas fa-check-circle tw-mr-1\"></i>\r\n            ");
            builder.AddContent(69, Message.Content);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Message.Role == "error")
        {
            // Error content is always encoded plain text and never goes through the Markdown
            // pipeline.
            if (Theme == ChatBubbleTheme.AlwaysDark)
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "tw-flex tw-items-start tw-gap-2");
                builder.AddMarkupContent(72, "<i class=\"fas fa-exclamation-circle tw-text-red-400 tw-mt-1\"></i>\r\n            ");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "tw-bg-red-900/30 tw-border tw-border-red-700/50 tw-rounded-lg tw-px-3 tw-py-2 tw-text-red-300");
                builder.OpenElement(75, "pre");
                builder.AddAttribute(76, "class", "tw-whitespace-pre-wrap tw-text-sm tw-font-sans");
                builder.AddContent(77, Message.Content);
                builder.CloseElement();

                if (ShowTimestamp)
                {
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "tw-text-[10px] tw-text-red-500 tw-text-right tw-mt-1");
                    builder.AddContent(80, Message.Timestamp.ToString("HH:mm:ss"));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "tw-flex tw-justify-start");
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "tw-max-w-[85%]");
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "tw-rounded-lg tw-px-4 tw-py-2 tw-bg-red-100 tw-text-red-800");
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "tw-whitespace-pre-wrap");
                builder.AddContent(89, Message.Content);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
