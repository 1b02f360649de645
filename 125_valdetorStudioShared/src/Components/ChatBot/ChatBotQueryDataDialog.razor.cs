/*
 * Shows the current tenant's chatbot results in a sortable, filterable grid, newest first, and
 * lets the user jump to the notebook block a result points to. Data loads only after the first
 * render, so the body shows a loading component until ChatbotResults is set and a re-render is
 * requested. The render tree is built by hand: BuildRenderTree wraps BuildBody in a SuperDialog,
 * BuildBody chooses grid or loader, and BuildColumns adds one expression column per field plus an
 * action column whose link calls ViewBlock, which navigates and then raises OnClose.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.ChatBot
{
    public class ChatBotQueryDataDialog : ComponentBase
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject] public ValdetorDbService DbService { get; set; }

        [Inject] public ILogger<ChatBotPromptErrorDialog> Logger { get; set; }

        [Inject] public MessageService MessageService { get; set; }

        [Inject] public NavigationManager Navigator { get; set; }

        [Parameter] public EventCallback<bool> OnClose { get; set; }

        public List<TblChatbotResult> ChatbotResults { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading runs only on the first render, and is skipped if the database service or the
            // cascaded application state is missing, which leaves the loader on screen.
            if (firstRender && DbService != null && ApplicationState != null)
            {
                var tenantId = ApplicationState.GetCurrentTenantId();
                // Sorting by descending Id puts the highest Id first, so Ids 3, 7, 5 show as 7, 5,
                // 3. If Database is null the list stays null and the loader remains.
                ChatbotResults = DbService.Database?.ChatbotResults.GetChatPromptsByTenantId(tenantId).OrderByDescending(a => a.Id).ToList();
                await Task.Delay(1);

                // The list is assigned after rendering has finished, so a re-render must be
                // requested explicitly for the grid to replace the loader.
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task ViewBlock(TblChatbotResult chatbotResult)
        {
            var project = ApplicationState.GetCurrentProject();
            // Both a current project and a result linked to an entity are required; otherwise
            // nothing happens and the dialog stays open.
            if (project != null && chatbotResult?.EntityId != null)
            {
                // EntityId is nullable but was checked just above, so the cast yields the Guid
                // used to find the notebook that holds the block.
                var notebook = project.FindParentNotebook((System.Guid)chatbotResult.EntityId);

                if (notebook != null)
                {
                    // Navigation happens first, then the parent is told to close; if no parent
                    // notebook is found, neither step runs.
                    Navigator?.NavigateTo(
                        $"analysis/{notebook.NotebookId}/block/{chatbotResult?.EntityId}");
                    await OnClose.InvokeAsync();
                  
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Height", "95%");
            builder.AddComponentParameter(2, "Width", "90%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            // InvokeAsync with no argument on an EventCallback<bool> passes default, which is
            // false. ViewBlock closes the dialog the same way.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
            builder.AddAttribute(5, "Body", (RenderFragment)BuildBody);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-y-auto");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-hidden");

            // Null means the load has not finished. An empty list still renders the grid, just
            // with no rows.
            if (ChatbotResults != null)
            {
                builder.OpenComponent<SuperDataGrid<TblChatbotResult>>(4);
                builder.AddComponentParameter(5, "Items", (ICollection<TblChatbotResult>)ChatbotResults);
                builder.AddComponentParameter(6, "GridSelectionMode", ESuperDataGridSelectionMode.None);
                builder.AddComponentParameter(7, "GridDataType", ESuperDataGridType.Object);
                builder.AddComponentParameter(8, "AllowSorting", true);
                builder.AddComponentParameter(9, "AllowFiltering", true);
                builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildColumns);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SuperLoadingComponent>(11);
                builder.AddComponentParameter(12, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            // These numbers become region sequences in AddColumn, and the action column continues
            // with 9 and 10.
            AddColumn(builder, 0, x => x.Id);
            AddColumn(builder, 1, x => x.Prompt);
            AddColumn(builder, 2, x => x.CompletionResult);
            AddColumn(builder, 3, x => x.EntityResult);
            AddColumn(builder, 4, x => x.ValidationResult);
            AddColumn(builder, 5, x => x.ValidationChangelog);
            AddColumn(builder, 6, x => x.ErrorMessage);
            AddColumn(builder, 7, x => x.PromptSent);
            AddColumn(builder, 8, x => x.PromptUserId);

            builder.OpenComponent<SuperDataGridColumn<TblChatbotResult>>(9);
            // Rows without an EntityId get an empty cell here, so only linked results offer the
            // view link.
            builder.AddAttribute(10, "ChildContent", (RenderFragment<TblChatbotResult>)(item => itemBuilder =>
            {
                if (item?.EntityId != null)
                {
                    itemBuilder.OpenElement(0, "div");
                    itemBuilder.AddAttribute(1, "class", "tw-text-xs hover:tw-text-primary tw-cursor-pointer tw-font-semibold");
                    // Each row's callback captures its own item, so clicking a row opens that
                    // row's block.
                    itemBuilder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewBlock(item)));
                    itemBuilder.AddContent(3, L["ChatBot.QueryData.ViewBlock"].Value);
                    itemBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        private static void AddColumn(RenderTreeBuilder builder, int sequence, Expression<Func<TblChatbotResult, object>> expression)
        {
            // Wrapping each column in a region keyed by the caller's sequence lets every column
            // reuse inner sequence numbers 0 and 1 without clashing. This keeps the render diff
            // able to match columns across renders.
            builder.OpenRegion(sequence);
            builder.OpenComponent<SuperDataGridColumn<TblChatbotResult>>(0);
            builder.AddComponentParameter(1, "Expression", expression);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
