/*
 * Code-behind for a dialog that reports how a dataset upload turned out, based on a
 * LogCreationResult. OnInitialized picks the localized title from IsReUpload, so both parameters
 * must be set before the component initializes. The text helpers build localized summaries of
 * issues, case and event counts, and case reduction. Any exception in them is reported through
 * MessageService, and the helper then returns an empty string. The button handlers forward to the
 * parent's callbacks, and one also navigates to the dataset management page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Shared.Services;
using System.Linq;
using System.Text;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    public partial class UploadResultDialog : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public required LogCreationResult Results { get; set; }

        [Parameter]
        public bool IsReUpload { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback OnNavigateClose { get; set; }

        [Parameter]
        public EventCallback OnContinueDatasetUpload { get; set; }

        #region Private Properties
        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        public string Title { get; private set; }
        #region Warnings/Errors
        public bool ShowErrors { get; set; } = false;

        public bool ShowWarnings { get; set; } = false;

        #endregion

        public bool ShowPurchaseDialog { get; set; } = false;

        #endregion

        protected override void OnInitialized()
        {
            if (IsReUpload)
            {
                // A null DatasetName is passed as an empty string, so the format still receives an
                // argument.
                Title = L["Dataset.Upload.DatasetUpdated", Results.DatasetName ?? ""];
            }
            else
            {
                Title = L["Dataset.Upload.DatasetCreated", Results.DatasetName ?? ""];
            }
        }

        public async Task FinishDatasetUpload()
        {
            await OnContinueDatasetUpload.InvokeAsync();
        }

        private async Task NavigateToDatasetScreen()
        {
            await OnNavigateClose.InvokeAsync();

            // Navigation runs only after the parent's callback has completed, so the parent reacts
            // first.
            Navigator.NavigateTo("manage-datasets");
        }

        private string GetDisplayTextResult()
        {
            try
            {
                // These checks throw into the catch below, so a missing FinalLog becomes an error
                // message and empty text instead of failing the render.
                ArgumentNullException.ThrowIfNull(Results, nameof(Results));
                ArgumentNullException.ThrowIfNull(Results.FinalLog, nameof(Results.FinalLog));

                StringBuilder sb = new StringBuilder();

                // The issue line is added only when ErrorMessageList has entries, while the counts
                // line below is always added.
                if (Results.ErrorMessageList.Any())
                {
                    sb.AppendLine(L["Dataset.Upload.DetectedIssues", Results.ErrorMessageList.Count]);
                }

                // Cases are the rows of FinalLog's CaseView, and events are counted by enumerating
                // GetAllEvents. For example, 3 cases with 5 events each give 3 and 15.
                sb.AppendLine(L["Dataset.Upload.DatasetCasesEvents", Results.FinalLog.CaseView.Rows.Count, Results.FinalLog.CaseView.GetAllEvents().Count()]);

                return sb.ToString();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
                return string.Empty;
            }
        }

        private string GetCaseReductionText()
        {
            try
            {
                // Without a FinalLog no reduction text is shown, even when CaseCountWasReduced is
                // set.
                if (Results.FinalLog == null)
                {
                    return string.Empty;
                }
                if (Results.CaseCountWasReduced)
                {
                    ArgumentNullException.ThrowIfNull(Results, nameof(Results));
                    ArgumentNullException.ThrowIfNull(Results.EventLog, nameof(Results.EventLog));
                    ArgumentNullException.ThrowIfNull(Results.EventLog.CaseView, nameof(Results.EventLog.CaseView));

                    // The count comes from EventLog's CaseView rather than FinalLog's, and it is
                    // shown next to MaxAllowedCases.
                    return L["Dataset.Upload.CaseCountReduced", Results.EventLog.CaseView.Rows.Count(), Results.MaxAllowedCases];
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }

            return string.Empty;
        }

        private async Task CloseResultDialog()
        {
            await OnClose.InvokeAsync(EventCallback.Empty);
        }
    }
}
