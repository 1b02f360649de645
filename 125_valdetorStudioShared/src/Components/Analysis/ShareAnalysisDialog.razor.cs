/*
 * Builds a short share link for an analysis when the dialog opens, lets the user copy it and then
 * closes the dialog. OnInitializedAsync starts an action log entry and asks TinyUrlGenerator,
 * built from the current user id and the database, for a link carrying the analysis and tenant
 * ids. The result is stored in ShareLink. CopyLinkToClipboard writes that link to the clipboard
 * and calls CloseShareLinkDialog, which clears the link and reports the hidden state to the parent
 * through the two-way ShareLinkVisible binding.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.Shared.Services;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Components.Analysis
{
    public partial class ShareAnalysisDialog : ComponentBase
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }

        [Inject] private ILogger<ShareAnalysisDialog>? Log { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required ClipboardService Clipboard { get; set; }

        [Inject] public required NavigationManager Navigator { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter] public Guid AnalysisId { get; set; }

        private string ShareLink { get; set; }

        /// <summary>
        /// This and ShareLinkVisibleChanged form a two-way binding pair, so the parent can open the
        /// dialog and be told when it closes.
        /// </summary>
        [Parameter] public bool ShareLinkVisible { get; set; }

        [Parameter] public EventCallback<bool> ShareLinkVisibleChanged { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Started before the try block so that the catch can record an error outcome against
            // the same action. The name is looked up in the current project and is null when no
            // notebook matches AnalysisId.
            var actionItems = ActionLogScoped.StartLogAction(
                "Share",
                $"{System.Reflection.MethodBase.GetCurrentMethod()}",
                "Notebook",
                AnalysisId,
                ApplicationState.ApplicationStateContainer.CurrentProject.FindNotebookById(AnalysisId)?.Name);

            try
            {
                var generator = new TinyUrlGenerator(ApplicationState.GetCurrentUserId(), DbService.Database);
                // Both ids are turned into strings, so the link carries the analysis and the
                // tenant it belongs to.
                var parameters = new Dictionary<string, string>
                {
                    { "analysisId", $"{AnalysisId}" },
                    { "tenantId", $"{ApplicationState.GetCurrentTenantId()}" }
                };

                // The link is built on the application's base URI and the "analysis" route.
                var tinyUrl = await generator.GenerateTinyLinkAsync(Navigator.BaseUri,
                    "analysis",
                    ETinyUrlSourceType.NotebookId,
                    parameters,
                    true);

                // ShareLink is only set on success and stays null when generation throws.
                ShareLink = tinyUrl;
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                ActionLogScoped.OutcomeError(actionItems, e);
                // The user sees a localized message, not the exception text, which only goes to
                // the log.
                MessageService.ShowError(L["Analysis.ShareLinkError"]);
            }
        }

        private async Task CopyLinkToClipboard()
        {
            try
            {
                // The copy comes first, so a failed write leaves the dialog open and jumps to the
                // catch.
                await Clipboard.WriteTextAsync(ShareLink);
                await CloseShareLinkDialog();
                MessageService.ShowToast(new ToastMessage
                {
                    Content = L["Analysis.LinkCopied"],
                    Type = EToastType.Success,
                    Timeout = 3000
                });
            }
            catch
            {
                // Any exception from the copy or the close ends up here with the clipboard message
                // and is not logged.
                MessageService.ShowError(L["Analysis.ClipboardError"]);
            }
        }

        private async Task CloseShareLinkDialog()
        {
            // The link is cleared before the parent is told the dialog is hidden.
            ShareLink = null;
            this.ShareLinkVisible = false;
            await this.ShareLinkVisibleChanged.InvokeAsync(this.ShareLinkVisible);
        }
    }
}
