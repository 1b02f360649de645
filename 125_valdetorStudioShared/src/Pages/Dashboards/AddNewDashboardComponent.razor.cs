/*
 * Code-behind for a dialog that creates a new dashboard in the current project. On initialization
 * it logs the start of the action, clears the name and description fields, and loads the tenant's
 * copilot level. On submit it checks the name, builds the dashboard from the bound fields, gives
 * it an order value at the end of the list, saves it, logs success, closes the dialog and
 * publishes the new dashboard as the explorer's selection. Loading is set while the submit runs
 * and cleared again on every path that sets it, including the exception path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Helpers;
using valdetor.Shared.Events;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.SuperLogging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.CoPilot;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
	public partial class AddNewDashboardComponent : ComponentBase
	{
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }
        
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        MessageService MessageService { get; set; }

        [Inject]
        ILogger<AddNewDashboardComponent> Log { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ActionLogScopedService ActionLogScoped { get; set; }
        
        
        [Parameter]
        public bool ShowNewDashboardDialog { get; set; }

        [Parameter]
        public EventCallback<bool> OnCloseDialog { get; set; }

        [Parameter]
        public List<ValdetorDashboard> Dashboards { get; set; }
        /// <summary>
        /// Gets or sets the initial copilot status for the dashboard
        /// </summary>
        private CopilotInitialStatusEnum SelectedCopilotStatus { get; set; } = CopilotInitialStatusEnum.CopilotExpanded;
       

        /// <summary>
        /// List of valid copilot status options for the dropdown
        /// </summary>
        public List<CopilotInitialStatusEnum> ValidCopilotStatusOptions { get; set; } =
            Enum.GetValues(typeof(CopilotInitialStatusEnum))
                .Cast<CopilotInitialStatusEnum>()
                .ToList();

        /// <summary>
        /// Bound to the name input; it is reset to empty on initialization, so the Length check on
        /// submit starts from a non-null value.
        /// </summary>
        public string DashboardName { get; set; }

        public string DashboardDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this dashboard is an Operation Center Investigation
        /// </summary>
        public bool OperationCenterInvestigation { get; set; }

        public bool IsValdetorOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the apply button is clicked and loading the data
        /// </summary>
        public bool Loading { get; private set; }

        /// <summary>
        /// Tenant copilot level, fetched once from the application state during initialization.
        /// </summary>
        public CoPilotSettingsEnum CopilotLevel { get; private set; }

		protected override async Task OnInitializedAsync()
		{
            // Logged once when the component first initializes, before the fields are reset.
            ActionLogScoped.LogSimpleAction("AddBegin", "TriggerFileSelect", "Dashboard");
                
			DashboardName = string.Empty;
			DashboardDescription = string.Empty;
            // Because this is awaited, the first render can happen before CopilotLevel is set.
            CopilotLevel = await this.ApplicationState.GetTenantCopilotLevel();
		}

		/// <summary>
		/// Saves the new dashboard
		/// </summary>
		public void HandleFormSubmit()
		{
            var action = ActionLogScoped.StartLogAction("Save", "HandleFormSubmit", "Dashboard");
            try
            {
                // This runs before Loading is set, so the early return leaves Loading unchanged. A
                // name of exactly 100 characters passes.
                if (DashboardName.Length > 100)
                {
                    MessageService?.ShowWarning("Ensure name is less than 100 characters.");
                    return;
                }
                Loading = true;

                if (!string.IsNullOrEmpty(DashboardName))
                {

                    // The comparison ignores case, so an existing "Sales" dashboard blocks the
                    // name "sales".
                    if (this.ApplicationState.GetCurrentProjectDashboardsOrdered().Any(d => string.Equals(d.Name, DashboardName, StringComparison.OrdinalIgnoreCase)))
                        {
                        MessageService.ShowWarning($"Dashboard with name, \"{DashboardName}\" already exists");
                            Loading = false;
                            return;
                        }

					var dashboard = new ValdetorDashboard(DashboardName)
					{
						Description = DashboardDescription,
						IsOperationCenter = OperationCenterInvestigation,
						InitialCopilotStatus = SelectedCopilotStatus
					};
					// The order values are taken in the same order as the dashboards list below,
					// so index i in both refers to the same dashboard in the reset loop.
					var dashboardOrderList = this.ApplicationState.GetCurrentProjectDashboardsOrdered().Select(x => x.DashboardOrder).ToList();
					var dashboards = this.ApplicationState.GetCurrentProjectDashboardsOrdered();
					// When the existing order values need resetting, each current dashboard is
					// saved with a fresh value (0, 10000, 20000, ...) in its place, so the new
					// dashboard's order is computed from the stored values.
					if (SuperListOrdering.ShouldListBeReset(dashboardOrderList))
					{
						dashboardOrderList = SuperListOrdering.CreateListItems(dashboards.Count()).ToList();
						// Each existing dashboard is saved one at a time before the new one, so
						// the stored orders match the reset list that AddLast uses.
						for (int i = 0; i < dashboards.Count(); i++)
						{
							dashboards[i].DashboardOrder = dashboardOrderList[i];
							this.ApplicationState.SaveDashboardAndPanels(dashboards[i], false);
						}
					}
					// AddLast works on the current order list, which holds the fresh values if the
					// reset ran.
					var newDashboardOrder = SuperListOrdering.AddLast(dashboardOrderList);
					dashboard.DashboardOrder = newDashboardOrder;

					this.ApplicationState.SaveDashboardAndPanels(dashboard, false);
                    // The logged action gets the new dashboard's id and name before it is marked
                    // successful.
                    action.EntityId = dashboard.DashboardId;
                    action.EntityName = dashboard.Name;
                    ActionLogScoped.OutcomeSuccess(action);
					OnCloseDialog.InvokeAsync(false);
                    // The new dashboard's id is published on the session bus as the selected
                    // explorer item.
                    SessionBus.Publish(new UpdateExplorerSelectedEvent
                    {
                        Selected = dashboard.DashboardId
                    });
                    Loading = false;
                }
                else
                {
                    MessageService.ShowWarning("A dashboard name is required");
                    Loading = false;
                }
            }

            catch (Exception ex)
            {
                // Any exception, including one from a save, clears Loading and shows the error,
                // and the action is never marked successful.
                Loading = false;
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Dropdown callback; the stored status is copied into the dashboard when it is built on
        /// submit.
        /// </summary>
        private void HandleOnCopilotStatusChanged(CopilotInitialStatusEnum selectedStatus)
        {
			SelectedCopilotStatus = selectedStatus;
        }
	}
}
