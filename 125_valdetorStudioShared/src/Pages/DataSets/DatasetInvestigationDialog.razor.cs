/*
 * Dialog logic that opens the first analysis of an investigation chosen for a dataset.
 * NavigateToInvestigation resolves the investigation in the current project, asks
 * GetOrderedNotebooks for the notebooks the current role may see, sorted by NotebookOrder, and
 * navigates to the first one. Role, group and user data come from the cascaded application state,
 * and every outcome closes the dialog through OnClose with true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;
using Microsoft.JSInterop;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid;
using valdetor.Studio.ApplicationState;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Engine.Enrichment;
using valdetor.Shared;
using valdetor.Engine.Blocks;
using valdetor.Engine.IO.Package;
using valdetor.Studio.SettingService;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Pages.DataSets
{
    public partial class DatasetInvestigationDialog : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }


        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public TblDataset Dataset { get; set; }

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        [Inject]
        public required NavigationManager Navigator
        {
            get;
            set;
        }

        [Inject]
        public required MessageService MessageService
        {
            get;
            set;
        }

        [Inject]
        public required ValdetorDbService DbService
        {
            get;
            set;
        }

        [Inject]
        private ILogger<DatasetInvestigationDialog> Log { get; set; }

        private bool Loaded { get; set; }

        /// <summary>
        /// Loaded becomes true only after the first render, and StateHasChanged is queued through
        /// InvokeAsync so the component renders again with that value.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                Loaded = true;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The passed row supplies only its InvestigationId; the investigation and its notebooks
        /// come from the current project in application state.
        /// </summary>
        private async Task NavigateToInvestigation(TblInvestigation investigation)
        {
            try
            {
                var foundInvestigation = ApplicationState.ApplicationStateContainer.CurrentProject.FindInvestigationById(investigation.InvestigationId);
                if (foundInvestigation != null)
                {
                    var firstAnalysis = GetOrderedNotebooks(foundInvestigation).FirstOrDefault();
                    if (firstAnalysis != null)
                    {
                        // The route uses the notebook id, so with notebooks ordered 1, 2, 3 the
                        // user lands on the one with NotebookOrder 1.
                        Navigator.NavigateTo($"analysis/{firstAnalysis.NotebookId}");
                        await OnClose.InvokeAsync(true);
                        return;
                    }
                }
                // Reached when the investigation is not in the current project or no notebook is
                // visible, such as a USER with no matching group; the dialog closes before the
                // error appears.
                await OnClose.InvokeAsync(true);
                MessageService.ShowError("Unable to navigate to investigation.", null);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                await OnClose.InvokeAsync(true);
                MessageService.ShowError("Unable to navigate to investigation.", null);
            }
        }

        /// <summary>
        /// Returns an empty list when the investigation or its notebook list is null; roles other
        /// than USER get the full list, only sorted.
        /// </summary>
        private List<ValdetorNotebook> GetOrderedNotebooks(ValdetorInvestigation investigation)
        {
            try
            {
                List<ValdetorNotebook> analysisList = new List<ValdetorNotebook>();
                if (investigation == null || investigation.NotebookList == null)
                    return analysisList;

                analysisList = investigation.NotebookList;

                if (ApplicationState.GetCurrentRole().IsCurrentRole((ValdetorRole)"USER"))
                {
                    var filteredNotebookList = new List<ValdetorNotebook>();

                    // A match on the investigation id alone decides this branch; the current
                    // user's membership is tested only per notebook below.
                    var entityGroup = ApplicationState.EntityGroups.FirstOrDefault(x => x.EntityId == investigation.InvestigationId);
                    if (entityGroup != null)
                    {
                        // The investigation is associated to a group, so all analyses are visible
                        filteredNotebookList = investigation.NotebookList;
                    }
                    else
                    {
                        // Check if the analysis is associated to a group and the user is in this group, if so it can be shown
                        foreach (var analysis in analysisList)
                        {
                            var analysisEntityGroup = ApplicationState.EntityGroups.FirstOrDefault(x => x.EntityId == analysis.NotebookId);
                            // A notebook needs both a group entry for its NotebookId and the
                            // current user in that group; notebooks without a group entry are left
                            // out.
                            if (analysisEntityGroup != null
                                && ApplicationState.IsUserInGroup(analysisEntityGroup.GroupId, ApplicationState.GetCurrentUserId()))
                            {
                                filteredNotebookList.Add(analysis);
                            }
                        }
                    }

                    analysisList = filteredNotebookList;
                }

                // OrderBy with ToList builds a new list, so the investigation's NotebookList keeps
                // its order; orders 3, 1, 2 come back as 1, 2, 3.
                return analysisList?.OrderBy(notebook => notebook.NotebookOrder).ToList();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                // Failures are logged with class and method name and returned as null rather than
                // an empty list.
                return null;
            }
        }
    }
}
