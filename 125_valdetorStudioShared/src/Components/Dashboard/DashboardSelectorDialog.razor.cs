/*
 * Lets the user copy one dashboard panel onto several dashboards of the current project. On
 * initialization it loads the project's dashboards, lists them sorted by name, and narrows them by
 * a case-insensitive name search. Item toggles add dashboards to or remove them from a selection
 * set. Confirming clones the Panel parameter once per selected dashboard, attaches and saves each
 * clone, then raises OnDialogClose.
 */
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Shared.Components.SearchBar;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    public partial class DashboardSelectorDialog : ComponentBase
    {

        #region cascade

        /// <summary>
        /// gets or sets the valdetor application state
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        #endregion

        #region paramater
        [Parameter]
        public EventCallback OnDialogClose { get; set; }

        [Parameter]
        public DashboardPanelBase Panel { get; set; }
        #endregion

        #region inject
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        private ILogger<DashboardSelectorDialog> Log { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region property

        ValdetorSearchBar SearchBar { get; set; }

        public List<ValdetorDashboard> DashboardList { get; private set; }

        public List<ValdetorDashboard> FilteredDashboards { get; private set; }

        public DashboardPanelIO PanelIO { get; private set; }
        
        public HashSet<ValdetorDashboard> SelectedDashboards { get; private set; }

        #endregion

        #region methods
        protected override void OnInitialized()
        {
            // PanelIO wraps the injected database and is reused for every save in HandleAddPanel.
            PanelIO = new DashboardPanelIO(DbService.Database);
            SelectedDashboards = [];
            FilteredDashboards = [];
            DashboardList = [];

            DashboardList = ApplicationState.GetCurrentProjectDashboardsOrdered();

            // The null-conditional keeps a null result from throwing here, but FilteredDashboards
            // is then null as well.
            FilteredDashboards = DashboardList?.OrderBy(x => x.Name).ToList();
        }

        public void SearchDashboards(string args)
        {
            // A null term becomes an empty string, which every name contains, so clearing the
            // search shows all dashboards again. Matches keep DashboardList's order, not the name
            // order used at startup; for example "rep" matches both "Sales Report" and "REPORTS".
            var dashboards = DashboardList.Where(x => x.Name.Contains(args ?? string.Empty, StringComparison.OrdinalIgnoreCase));

            if (dashboards.Any())
            {
                FilteredDashboards = dashboards.ToList();
            }
            else
            {
                FilteredDashboards = new List<ValdetorDashboard>();
            }
        }

        /// <summary>
        /// Backs the item callbacks. Because SelectedDashboards is a HashSet, adding the same
        /// dashboard twice keeps one entry, and removing an absent one does nothing.
        /// </summary>
        private void HandleSelectedDashboard(ValdetorDashboard dashboard, bool addNew)
        {
            if (addNew )
            {
                SelectedDashboards.Add(dashboard);
            }
            else
            {
                SelectedDashboards.Remove(dashboard);
            }
        }

        private async Task HandleAddPanel()
        {
            try
            {
                foreach (var selectedDashboard in SelectedDashboards)
                {
                    // Each dashboard gets its own clone with its own Id, so no panel instance is
                    // shared between dashboards.
                    var clone = CloneDashboardPanel(Panel);

                    // A null clone means CloneDashboardPanel has already logged and shown the
                    // error, so that dashboard is skipped and the loop goes on.
                    if (clone != null)
                    {
                        selectedDashboard.AddDashboardPanel(clone, true);
                        PanelIO.Save(clone, false);
                    }
                }
                // The dialog closes only after the loop finishes. If an exception escapes the
                // loop, panels saved before it stay saved and the dialog stays open.
                await OnDialogClose.InvokeAsync(EventCallback.Empty);
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        public DashboardPanelBase CloneDashboardPanel(DashboardPanelBase panel)
        {
            try
            {
                var factory = new DashboardPanelFactory();
                // The factory is keyed by the runtime type name, so the clone has the same
                // concrete panel type as the source.
                var dashboardPanel = factory.CreateDashboardPanel(panel.GetType().Name);

                // The clone gets a new identity, a UTC creation time and the current user as its
                // creator, rather than those of the source panel.
                dashboardPanel.Id = Guid.NewGuid();
                dashboardPanel.Title = panel.Title;
                dashboardPanel.Description = panel.Description;
                dashboardPanel.InputBlockId = panel.InputBlockId;
                dashboardPanel.DateCreated = DateTime.UtcNow;
                dashboardPanel.CreatedByUserId = ApplicationState.GetCurrentUserId();
                dashboardPanel.CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
                dashboardPanel.SizeX = Panel.SizeX;
                dashboardPanel.SizeY = Panel.SizeY;
                dashboardPanel.ExtraOptions = Panel.ExtraOptions;

                return dashboardPanel;
            }
            catch (Exception e)
            {
                // Failures are turned into a null return, which HandleAddPanel checks.
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
                return null;
            }
        }

        #endregion
    }
}
