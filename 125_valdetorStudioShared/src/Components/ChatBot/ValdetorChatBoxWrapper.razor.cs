/*
 * Renders a panel that, unless HideChat is set, shows a prompt box beside a recommendations box,
 * and, if Collapsible is set, adds a caret row that shows or hides that pair. CaseView goes to
 * both children, while ExistingTitles and OnAddChatBlock go only to the prompt box, whose block
 * results are handed straight up to the parent. A suggestion chosen in the recommendations box
 * comes back through TryPrompt and is written into the prompt box through the captured component
 * reference, so that reference must exist first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Shared.Services.ChatBot;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.ChatBot
{
    public class ValdetorChatBoxWrapper : ComponentBase
    {
        /// <summary>
        /// Used only for the label text in the collapsible header row.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        // Event callback for adding a chat block
        [Parameter] public EventCallback<ValdetorChatBotBlockResults> OnAddChatBlock { get; set; }

        // The current case view used for chat block creation
        [Parameter] public SuperCaseView CaseView { get; set; }

        // A list of existing titles for block validation
        [Parameter] public List<string> ExistingTitles { get; set; }

        // Whether the chat box wrapper is collapsible
        [Parameter] public bool Collapsible { get; set; }

        // Reference to the prompt box component
        public ChatBotPromptBox ChatBotPromptBoxRef { get; set; }

        // Whether the chat section is hidden (collapsed)
        [Parameter] public bool HideChat { get; set; } = false;

        [Parameter] public bool SimpleStyle { get; set; } = false;

        // Passes a suggested prompt to the prompt box
        private async Task TryPrompt(string prompt)
        {
            // The reference is assigned only after the prompt box has rendered at least once, so a
            // suggestion arriving before then is dropped without error.
            if (ChatBotPromptBoxRef != null)
            {
                await ChatBotPromptBoxRef.UpdatePromptText(prompt);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Each sequence number is a fixed constant for its call, and the renderer matches
            // frames between renders by these numbers, so they must stay unique and unchanged for
            // each call.
            __builder.OpenElement(0, "div");
            // SimpleStyle picks the lighter look: true gives "tw-px-3 tw-py-1" with no shadow, and
            // false gives "tw-p-3 tw-shadow-inner".
            __builder.AddAttribute(1, "class", "tw-w-full tw-rounded-lg tw-bg-containerwrapper-alternate " + (SimpleStyle ? "tw-px-3 tw-py-1" : "tw-p-3 tw-shadow-inner") + "  tw-flex tw-flex-col tw-space-y-1");

            // When HideChat is true, neither child component is rendered, so the prompt box and
            // recommendations box are not created for that render.
            if (!HideChat)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "tw-w-full tw-flex tw-space-x-3");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "tw-flex-1");
                __builder.OpenComponent<ChatBotPromptBox>(6);
                __builder.AddComponentParameter(7, "CaseView", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SuperCaseView>(CaseView));
                __builder.AddComponentParameter(8, "ExistingTitles", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<string>>(ExistingTitles));
                // The prompt box's result is forwarded to the parent's OnAddChatBlock unchanged,
                // and binding the callback to this component re-renders the wrapper afterwards.
                __builder.AddComponentParameter(9, "OnAddChatBlock", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<ValdetorChatBotBlockResults>>(EventCallback.Factory.Create<ValdetorChatBotBlockResults>(this, async (block) =>
                {
                    await OnAddChatBlock.InvokeAsync(block);
                })));
                // Stores the live prompt box instance so that TryPrompt can push text into it.
                __builder.AddComponentReferenceCapture(10, (__value) =>
                {
                    ChatBotPromptBoxRef = (ChatBotPromptBox)__value;
                });
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n            ");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "tw-flex-1");
                __builder.OpenComponent<ChatBotPromptRecommendationsBox>(14);
                // Binding the callback to TryPrompt routes a chosen recommendation into the
                // sibling prompt box rather than to the parent.
                __builder.AddComponentParameter(15, "OnTryQuery", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, TryPrompt)));
                __builder.AddComponentParameter(16, "CaseView", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SuperCaseView>(CaseView));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            if (Collapsible)
            {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "tw-w-full tw-flex tw-items-center tw-justify-start tw-space-x-2 tw-text-secondary tw-px-1");
                __builder.OpenElement(19, "i");
                // The caret points up while the chat is hidden and down while it is shown.
                __builder.AddAttribute(20, "class", "fas " + (HideChat ? "fa-caret-up" : "fa-caret-down") + " tw-text-sm tw-cursor-pointer hover:tw-text-primary");
                // The click flips HideChat on this instance, which re-renders the panel, but a
                // HideChat value the parent passes on its next render replaces this local value.
                __builder.AddAttribute<MouseEventArgs>(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HideChat = !HideChat));
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n\r\n            ");
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "tw-font-semibold tw-text-xs tw-font-Poppins");
                __builder.AddContent(25, L["ChatBot.Wrapper.AiChat"]);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
