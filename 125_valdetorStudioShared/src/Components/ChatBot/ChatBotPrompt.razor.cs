/*
 * Shows or hides a chat prompt box beside a block and reports each change to the parent through
 * one callback, carrying the insert side, the visibility flag and the block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Components.ChatBot
{
    public partial class ChatBotPrompt : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public BaseBlock? TargetBlock { get; set; }

        [Parameter]
        public bool InsertBefore { get; set; }

        /// <summary>
        /// Set only by the handlers below, so the parent learns its value through the callback
        /// rather than by setting it.
        /// </summary>
        public bool ShowPromptBox { get; private set; }

        [Parameter]
        public EventCallback<(bool InsertBefore, bool Show, BaseBlock? Target)> OnSetInsertBlockPosition { get; set; }

        async Task InsertChatText()
        {
            ShowPromptBox = true;
            // The parent receives the current TargetBlock and InsertBefore to position the
            // insertion.
            await OnSetInsertBlockPosition.InvokeAsync((InsertBefore, ShowPromptBox, TargetBlock));
        }

        async Task CancelChatPrompt()
        {
            ShowPromptBox = false;
            // Target goes out as null on cancel, though the TargetBlock parameter keeps its value.
            await OnSetInsertBlockPosition.InvokeAsync((InsertBefore, ShowPromptBox, null));
        }

        async Task SubmitChatPrompt()
        {

            return;
        }

    }
}
