/*
 * Deletes a list of failed investigations through the injected database service inside a dialog,
 * then reports the outcome. HandleOnDelete removes each investigation in turn, sets a busy flag
 * while it works, and shows success and warning messages with counts. It then raises
 * OnInvestigationsDeleted for the parent. HandleOnClose only forwards to the parent's OnClose
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.SolutionIO;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Investigation
{
    public partial class DeleteFailedInvestigationsDialog : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback OnInvestigationsDeleted { get; set; }

        [Parameter]
        public required List<FailedInvestigation> FailedInvestigations { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<DeleteFailedInvestigationsDialog> Log { get; set; }

        public bool AcceptedDelete { get; set; } = false;

        /// <summary>
        /// Set to true before the deletion loop and back to false after it, or in the outer catch,
        /// so the busy state never stays set after a failure.
        /// </summary>
        public bool DeletingInvestigations { get; set; } = false;

        public async Task HandleOnClose()
        {
            await this.OnClose.InvokeAsync();
        }

        public async Task HandleOnDelete()
        {
            try
            {
                DeletingInvestigations = true;
                // Re-renders now, because the loop below runs synchronously and no render would
                // otherwise happen before it finishes.
                StateHasChanged();

                int successCount = 0;
                int failCount = 0;

                // Each deletion has its own try/catch, so one failing item is logged and counted
                // while the rest are still attempted.
                foreach (var investigation in FailedInvestigations)
                {
                    try
                    {
                        DbService.Database.Investigations.DeleteInvestigation(investigation.InvestigationId);
                        Log.LogInformation("Deleted corrupted investigation: {InvestigationName} ({InvestigationId})",
                            investigation.InvestigationName, investigation.InvestigationId);
                        successCount++;
                    }
                    catch (Exception ex)
                    {
                        Log.LogError(ex, "Failed to delete corrupted investigation: {InvestigationName} ({InvestigationId})",
                            investigation.InvestigationName, investigation.InvestigationId);
                        failCount++;
                    }
                }

                DeletingInvestigations = false;
                StateHasChanged();

                // Both messages can appear: with three items where one throws, the success message
                // gets 2 and the warning gets 1.
                if (successCount > 0)
                {
                    MessageService.ShowSuccess(L["Investigation.DeleteFailed.SuccessMessage", successCount].Value);
                }

                if (failCount > 0)
                {
                    MessageService.ShowWarning(L["Investigation.DeleteFailed.FailMessage", failCount].Value);
                }

                // Raised whenever the loop completes, even if every deletion failed and
                // successCount is 0.
                await OnInvestigationsDeleted.InvokeAsync();
            }
            catch (Exception error)
            {
                // Reached only for errors outside the per-item catch, such as a failure while
                // showing messages or running the callback.
                DeletingInvestigations = false;
                StateHasChanged();
                Log.LogError(error, "Error deleting corrupted investigations");
                MessageService.ShowError(L["Investigation.DeleteFailed.ErrorMessage"].Value, error);
            }
        }
    }
}
