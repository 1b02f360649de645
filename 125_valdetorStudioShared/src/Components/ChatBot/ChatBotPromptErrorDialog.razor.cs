/*
 * Blazor dialog component that loads a chatbot result record by the ChatBotPromptId parameter
 * through the injected database service after its first render, then asks for a re-render so the
 * markup can show it.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.DatabaseRepository;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Super.Components;
using valdetor.Shared.Services;
using valdetor.DatabaseRepository.Models;
using System.Threading.Tasks;
using System;
using valdetor.Studio.Shared.Services.ChatBot;

namespace valdetor.Studio.Shared.Components.ChatBot
{
    public partial class ChatBotPromptErrorDialog : ComponentBase
    {

        #region ParameterInject

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject] public ValdetorDbService DbService { get; set; }
        [Inject] public ILogger<ChatBotPromptErrorDialog> Logger { get; set; }
        [Inject] public MessageService MessageService { get; set; }

        #endregion

        #region Parameter

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        [Parameter]
        public int? ChatBotPromptId { get; set; }

        [Parameter]
        public ValdetorChatBotBlockResults? QueryResult { get; set; }

        /// <summary>
        /// Stays null until the first render finishes, and also when no id is given or the lookup
        /// finds nothing.
        /// </summary>
        public TblChatbotResult? ChatBotPrompt { get; private set; }

        #endregion

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Limiting the work to the first render keeps the StateHasChanged call below from
            // triggering endless re-render loops.
            if (firstRender)
            {
                if (DbService is not null)
                {
                    // With no id, no lookup runs, yet the component still re-renders.
                    if (ChatBotPromptId.HasValue)
                    {
                        ChatBotPrompt = DbService?.Database?.ChatbotResults?.GetChatPromptById(ChatBotPromptId.Value);
                    }
                }

                await Task.Delay(1);

                // OnAfterRenderAsync does not re-render on its own, so the loaded record only
                // appears after this explicit request.
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
