using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Sections;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Components.Dashboard;
using valdetor.Studio.Types;
using valdetor.Studio.TenantCache;
namespace valdetor.Studio.Shared.Pages.Dashboards
{
	/// <summary>
	/// Represents the Dashboard component in the valdetor Studio application.
	/// </summary>
	[Authorize(Policy = "LoggedInPolicy")]
	[Microsoft.AspNetCore.Components.Layout(typeof(DashboardLayout))]
	[Route("/dashboards")]
	[Route("/dashboards/{DashboardId:guid}")]
	public class Dashboard : ComponentBase, IDisposable
	{
		/// <summary>
		/// Localization service for this component.
		/// </summary>
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; } = default!;

		/// <summary>
		/// Dashboard Logger
		/// </summary>
		[Inject]
		public required ILogger<Dashboard> Log { get; set; } = default!;

		/// <summary>
		/// Injects the session bus for publishing and subscribing to events.
		/// </summary>
		[Inject]
		public required ISessionBus SessionBus { get; set; } = default!;

		/// <summary>
		/// Injects the NavigationManager for navigation purposes.
		/// </summary>
		[Inject]
		public required NavigationManager Navigator { get; set; } = default!;

		/// <summary>
		/// Injects the message service for displaying alert messages.
		/// </summary>
		[Inject]
		public required MessageService MessageService { get; set; } = default!;

		/// <summary>
		/// Service for accessing the application's database.
		/// </summary>
		[Inject]
		public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; } = default!;

		/// <summary>
		/// Cascading parameter representing the state of the valdetor application.
		/// It holds the current, project-based state of the valdetor studio/designer application.
		/// </summary>
		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		/// <summary>
		/// Gets or sets the application item's unique ID from the query string.
		/// </summary>
		[SupplyParameterFromQuery]
		public Guid? AppItemId { get; set; }

		/// <summary>
		/// Project ID supplied in the query string when using a claim ticket link.
		/// </summary>
		[SupplyParameterFromQuery(Name = "projectId")]
		public Guid? ProjectIdParam { get; set; }

		/// <summary>
		/// Gets or sets the current dashboard ID.
		/// </summary>
		[Parameter]
		public Guid? DashboardId { get; set; }

		/// <summary>
		/// Gets or sets the current dashboard.
		/// </summary>
		public ValdetorDashboard CurrentDashboard { get; set; }

		/// <summary>
		/// Whether to show the dialog to add a new dashboard.
		/// </summary>
		private bool ShowAddDashboardPanelDialog { get; set; }

		/// <summary>
		/// Controls the visibility of UpdateDashboardPanelDialog.
		/// </summary>
		private bool UpdateDashboardPanelDialogVisible { get; set; }

		/// <summary>
		/// Gets or sets the list of subscriptions for the Dashboard component.
		/// </summary>
		public List<Guid> Subscriptions { get; set; }

		/// <summary>
		/// Reference to the SuperDashboardComponent.
		/// </summary>
		public SuperDashboardComponent SuperDashboardComponentRef { get; set; }

		/// <summary>
		/// Gets the registration identifier for the Navigator.
		/// </summary>
		public IDisposable NavigatorRegistration { get; private set; }

		/// <summary>
		/// Indicates whether the dashboard is currently refreshing.
		/// </summary>
		public bool Refreshing { get; private set; }

		/// <summary>
		/// Gets the current project.
		/// </summary>
		public ValdetorProject CurrentProject { get; private set; }

		/// <summary>
		/// Gets the current tenant.
		/// </summary>
		public valdetor.DatabaseRepository.Models.TblTenant CurrentTenant { get; private set; }

		/// <summary>
		/// List of dataset IDs that need to be updated.
		/// </summary>
		public List<Guid> DatasetsToUpdate { get; private set; } = new List<Guid>();

		/// <summary>
		/// Gets or sets a value indicating whether to show the new dashboard dialog.
		/// </summary>
		public bool ShowNewDashboardDialog { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to show the dialog to add an AI dashboard.
		/// </summary>
		public bool ShowAddAiDashboardDialog { get; set; }

		/// <summary>
		/// Build the relative URL that the embedded iframe points at for an AI-generated dashboard.
		/// Empty Guid placeholders are used when the current tenant or project context is unavailable so that
		/// the iframe load simply 404s rather than breaking the surrounding component render.
		/// </summary>
		private string BuildAiDashboardIframeSrc(Guid dashboardId)
		{
			// Empty GUIDs stand in for a missing tenant or project, so the URL keeps its shape and
			// render never throws. The other two URL builders follow the same rule.
			var tenantId = ApplicationState.HasTenant() ? ApplicationState.GetCurrentTenantId() : Guid.Empty;
			var projectId = ApplicationState.HasProject() ? ApplicationState.GetCurrentProjectId() : Guid.Empty;
			return $"/internal/ai-dashboard/{tenantId}/{projectId}/{dashboardId}/files/index.html";
		}

		/// <summary>
		/// Builds the relative URL for the HTML download endpoint of an AI-generated dashboard.
		/// </summary>
		private string BuildAiDashboardHtmlDownloadUrl(Guid dashboardId)
		{
			var tenantId = ApplicationState.HasTenant() ? ApplicationState.GetCurrentTenantId() : Guid.Empty;
			var projectId = ApplicationState.HasProject() ? ApplicationState.GetCurrentProjectId() : Guid.Empty;
			return $"/internal/ai-dashboard/{tenantId}/{projectId}/{dashboardId}/download/html";
		}

		/// <summary>
		/// Builds the relative URL for the PDF download endpoint of an AI-generated dashboard.
		/// </summary>
		private string BuildAiDashboardPdfDownloadUrl(Guid dashboardId)
		{
			var tenantId = ApplicationState.HasTenant() ? ApplicationState.GetCurrentTenantId() : Guid.Empty;
			var projectId = ApplicationState.HasProject() ? ApplicationState.GetCurrentProjectId() : Guid.Empty;
			return $"/internal/ai-dashboard/{tenantId}/{projectId}/{dashboardId}/download/pdf";
		}

		/// <summary>
		/// Indicates whether the dataset has changes.
		/// </summary>
		public bool DatasetHasChanges { get; set; } = false;

		/// <summary>
		/// Gets or sets the PeriodicTimer instance used for updating the dataset.
		/// </summary>
		public PeriodicTimer DatasetUpdateTimer { get; private set; }

		/// <summary>
		/// The interval at which the dashboard updates.
		/// </summary>
		public TimeSpan UpdateInterval = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Indicates whether the system is ready.
		/// </summary>
		public bool Ready { get; private set; } = false;

		/// <summary>
		/// Indicates whether the sidebar is collapsed or not.
		/// </summary>
		public bool Collapsed { get; private set; }

		/// <summary>
		/// Method invoked when the component is initialized.
		/// </summary>
		protected override void OnInitialized()
		{
			var isDesktop = CyraNexStaticInfo.IsDesktop;

			UpdateDashboardPanelDialogVisible = false;

			if (SessionBus != null)
			{
				// Subscriptions are created only when a bus is injected. Dispose removes each ID
				// listed here.
				Subscriptions = new List<Guid>
				{
					SessionBus.Subscribe<RefreshDashboardPageEvent>(async (x) => { await RefreshDashboardPage(x.DashboardId); }),
					SessionBus.Subscribe<ToggleLeftSidebarEvent>(ToggleSidebar),
					SessionBus.Subscribe<RefreshSidebarEvent>(async (x) => { await RefreshSidebar(x); })
				};
			}
		}

		private async Task RefreshSidebar(RefreshSidebarEvent args)
		{
			// Ready is cycled through false and then true, with a render for each state. This
			// makes dependent content rebuild when the sidebar is refreshed.
			Ready = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			Ready = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		private void ToggleSidebar(ToggleLeftSidebarEvent args)
		{
			Collapsed = args.Collapsed;
			// This delay is discarded and not awaited, so it does not order anything. The
			// re-render is queued without waiting.
			_ = Task.Delay(1);
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Method invoked after each time the component has been rendered.
		/// </summary>
		/// <param name="firstRender">Indicates whether this is the first time the component is being rendered.</param>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			try
			{
				if (firstRender)
				{
					this.NavigatorRegistration = this.Navigator?.RegisterLocationChangingHandler(LocationChangingHandler);

					// If the cached tenant/project already matches the link, skip the reload (performance fast-path)
					var currentProjectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
					// The switch happens only when the link names a non-empty project that differs
					// from the one already loaded. A link to the current project skips all
					// loading.
					if (ProjectIdParam.HasValue && ProjectIdParam.Value != Guid.Empty && currentProjectId != ProjectIdParam.Value)
					{
						// The cache is tried first. The database lookup and tenant load below run
						// only when the cache cannot supply the project.
						var loaded = await ApplicationState.TryLoadProjectFromCache(ProjectIdParam.Value);
						if (!loaded)
						{
							var link = DbService?.Database.Projects.GetById(ProjectIdParam.Value);
							if (link != null)
							{
								var currentTenantId = ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId;
								// The tenant must be loaded before the project, because the
								// project load runs against the current tenant.
								if (currentTenantId != link.TenantId)
								{
									var tenant = DbService?.Database.Permissions.TenantList.FirstOrDefault(x => x.TenantId == link.TenantId);
									// A project whose tenant is not in the permission tenant list
									// is treated as not found. This gives no hint that the project
									// exists.
									if (tenant == null)
									{
										Navigator.NavigateTo("/notfound");
										return;
									}
									await ApplicationState.LoadTenant(link.TenantId, false);
								}
								await ApplicationState.LoadProjectWithProgress(link.ProjectId);
							}
						}
					}

					// This runs after the shared-link project switch above, so LoadDashboard sees
					// the project named in the link rather than the previously cached one.
					await LoadDashboard();
					this.SetSidebarContent();
					this.Ready = true;
					this.StateHasChanged();
				}
			}
			catch (Exception ex)
			{
				MessageService.ShowError("Unable to load dashboards page.", ex);
			}
		}

		/// <summary>
		/// Handles an event to update the dataset for a dashboard object.
		/// </summary>
		/// <returns>A Task representing the asynchronous operation.</returns>
		private async Task HandleUpdateDataset()
		{
			try
			{
				// The flag is cleared before the update runs, so the button disappears even if the
				// update later fails.
				DatasetHasChanges = false;

				// This sends the datasets found by the most recent check. An empty list is still
				// passed on.
				if (CurrentDashboard != null && DatasetsToUpdate != null)
				{
					await this.ApplicationState.UpdateDatasets(DatasetsToUpdate, false);
				}
				DatasetsToUpdate = new List<Guid>();
			}
			catch (Exception ex)
			{
				MessageService.ShowError("Unable to update dataset", ex);
				DatasetsToUpdate = new List<Guid>();
				DatasetHasChanges = false;
			}
		}

		/// <summary>
		/// Updates the dashboard page with the specified dashboard ID.
		/// </summary>
		/// <param name="dashboardId">The ID of the dashboard to be displayed.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		private async Task RefreshDashboardPage(Guid? dashboardId)
		{
			// A null ID clears the shown dashboard. A non-null ID only updates DashboardId here;
			// the dashboard itself is resolved when LoadDashboard runs again.
			this.DashboardId = dashboardId;
			if (!dashboardId.HasValue)
				this.CurrentDashboard = null;
			await this.UpdatePage();
		}


		/// <summary>
		/// Handles the location changing event and navigates to the specified URI.
		/// </summary>
		/// <param name="context">The context containing information about the event.</param>
		private ValueTask LocationChangingHandler(LocationChangingContext context)
		{
			try
			{
				// This is a substring test on the whole target URL, so any target containing
				// "dashboards" anywhere is checked.
				if (context.TargetLocation.Contains("dashboards", StringComparison.OrdinalIgnoreCase))
				{
					var cUri = new Uri(Navigator?.Uri);
					var id = cUri?.Segments?.LastOrDefault();
					if (id != null)
					{
						// A segment that is not a GUID leaves gId as Guid.Empty. The guard then
						// applies only while the current page shows a specific dashboard.
						Guid.TryParse(id, out var gId);
						if (gId != Guid.Empty)
						{
							var tUri = new Uri(Navigator?.BaseUri + context.TargetLocation);
							var tId = tUri?.Segments?.LastOrDefault();
							// Navigation from a specific dashboard to a target whose last segment
							// is not a GUID is cancelled, for example from /dashboards/{id} to
							// /dashboards. Moves between dashboard IDs are allowed.
							if (!Guid.TryParse(tId, out var tgId))
							{
								// prevent user clicking browser button to navigate away from the page
								context.PreventNavigation();
							}
						}
					}
				}


				return ValueTask.CompletedTask;
			}
			catch (Exception)
			{
				return ValueTask.CompletedTask;
			}
		}

		/// <summary>
		/// Loads the dashboard based on the specified DashboardId.
		/// </summary>
		/// <returns>A Task representing the asynchronous operation.</returns>
		private async Task LoadDashboard()
		{
			try
			{
				// Disposing the previous timer makes its pending WaitForNextTickAsync return
				// false. That ends the polling loop started by an earlier LoadDashboard call, so
				// at most one loop per component keeps checking datasets.
				DatasetUpdateTimer?.Dispose();

				if (ApplicationState.HasProject())
					CurrentProject = this.ApplicationState.GetCurrentProject();
				else
					CurrentProject = null!;

				// When launched via a claim ticket (ValdetorAppMode), reroute the app state to the requested project
				if (this.ApplicationState.ValdetorAppMode && this.AppItemId.HasValue && this.AppItemId.Value != Guid.Empty && this.ApplicationState.CurrentApp == null)
				{
					await this.ApplicationState.NavigateToAppItem(this.AppItemId.Value);
					return;
				}

				// If the project couldn't be obtained from the URL's AppItemId, try to load the project from the database.
				if (this.CurrentProject == null && DashboardId.HasValue && DashboardId.Value != Guid.Empty)
				{
					var project = this.DbService?.Database.Projects.FindByDashboard(DashboardId.Value);
					if (project != null)
					{
						// Load the tenant for this project...
						if (!this.ApplicationState.HasTenant() || this.ApplicationState.GetCurrentTenantId() != project.TenantId)
						{
							var tenant = this.DbService?.Database.Permissions.TenantList.FirstOrDefault(x => x.TenantId == project.TenantId);
							if (tenant == null)
							{
								Navigator.NavigateTo("/notfound");
								return;
							}
							await this.ApplicationState.LoadTenant(project.TenantId, false);
						}

						// Load the project for this dashboard...
						await this.ApplicationState.LoadProjectWithProgress(project.ProjectId);
						this.CurrentProject = this.ApplicationState.GetCurrentProject();
					}
				}

				// Load the tenant, somehow.
				if (this.ApplicationState.HasTenant())
					this.CurrentTenant = this.ApplicationState.GetCurrentTenant();
				else
					this.CurrentTenant = null!;


				// Reaching this point without a project means the dashboard ID matched no project,
				// or the tenant lookup had already failed.
				if (this.CurrentProject == null)
				{
					//User has hacked the URL by changing the GUID, or the dashboard has been deleted, so show the notfound page.
					Navigator.NavigateTo("/notfound");
					return;
				}

				List<ValdetorDashboard> dashboards = this.ApplicationState.GetCurrentProjectDashboardsOrdered();

				// When DashboardId is null this comparison is true, and the lookup matches no
				// dashboard, which clears CurrentDashboard.
				if (this.DashboardId != Guid.Empty)
				{
					//Dashboard ID supplied by the user in the URL. e.g. /dashboards/DashboardId
					this.CurrentDashboard = dashboards.FirstOrDefault(x => x.DashboardId == this.DashboardId);
				}

				this.DatasetHasChanges = false;

				if (CurrentDashboard != null)
				{
					await CheckAllDatasetsIfChanged(CurrentDashboard);

					// The timer is created just before StartDatasetUpdateTimer is started. The
					// polling loop runs in the background until the timer is disposed, which
					// happens when LoadDashboard runs again or when Dispose runs.
					DatasetUpdateTimer = new PeriodicTimer(UpdateInterval);
					_ = StartDatasetUpdateTimer(CurrentDashboard);
				}

				// This runs once polling has started, or when no dashboard was matched. With a
				// null dashboard, GetLastExtractionTime returns null, and the event still goes out
				// with a null DashboardId.
				var lastExtract = await GetLastExtractionTime(CurrentDashboard);
				SessionBus.Publish(new DashboardsLastDatasetExtractionEvent()
				{
					ExtractionDate = lastExtract,
					DashboardId = CurrentDashboard?.DashboardId
				});
			}
			catch (Exception ex)
			{
				MessageService.ShowError("Unable to load dashboard.", ex);
			}
		}

		/// <summary>
		/// Gets the last extraction time for a dashboard.
		/// </summary>
		/// <param name="dashboard">The dashboard to get the last extraction time for.</param>
		/// <returns>The last extraction time.</returns>
		private async Task<DateTime?> GetLastExtractionTime(ValdetorDashboard dashboard)
		{
			try
			{
				if (dashboard == null)
					return default;

				var investigations = this.GetDashboardInvestigations(dashboard);
				var datasets = this.GetInvestigationDatasets(investigations);
				var logs = new List<DateTime>();
				// Get all used datasets for current dashboard
				foreach (var datasetId in datasets)
				{
					// Get data from log
					var log = await GenerateLog(datasetId);
					if (log != null)
					{
						var time = log.GetLastExtractionLocalTime();
						// Duplicate times are skipped, and only the latest time is returned. For
						// example, logs at 09:00, 09:00 and 10:30 give 10:30. If no dataset has a
						// log, the result is null.
						if (time.HasValue && !logs.Contains(time.Value))
						{
							logs.Add(time.Value);
						}
					}
				}
				if (logs.Any())
				{
					return logs.Max();
				}
				return default;
			}
			catch (Exception ex)
			{
				MessageService.LogError($"Cannot get GetLastExtractionTime Dashboard: {dashboard?.DashboardId}", ex);
				return default;
			}
		}

		/// <summary>
		/// Gets a list of dataset IDs from investigations.
		/// </summary>
		/// <param name="investigations">The list of investigations.</param>
		/// <returns>A list of dataset IDs.</returns>
		private List<Guid> GetInvestigationDatasets(List<ValdetorInvestigation> investigations)
		{
			if (investigations == null)
				return new List<Guid>();
			if (!investigations.Any())
				return new List<Guid>();
			// A dataset shared by several investigations appears more than once here. Callers
			// remove the duplicates.
			return investigations.Select(x => x.DatasetId).ToList();
		}

		/// <summary>
		/// Retrieves the investigations associated with the specified dashboard.
		/// </summary>
		/// <param name="dashboard">The dashboard for which to retrieve the investigations.</param>
		/// <returns>A list of ValdetorInvestigation objects representing the investigations associated with the dashboard.</returns>
		private List<ValdetorInvestigation> GetDashboardInvestigations(ValdetorDashboard dashboard)
		{
			try
			{
				//Get data from investigations used in dashboard panels
				if (dashboard?.DashboardPanels != null)
				{
					// Panels without an input block use Guid.Empty and are left out before the
					// investigations are looked up.
					var ids = dashboard.DashboardPanels.Where(x => x.InputBlockId != Guid.Empty).Select(x => x.InputBlockId);
					if (ids != null)
					{
						var investigations = this.ApplicationState.GetCurrentProject().FindInvestigationsByBlockIds(ids);
						if (investigations != null)
							return investigations;
					}
				}

				return new List<ValdetorInvestigation>();
			}
			catch (Exception ex)
			{
				// If dashboard is null here, this line would throw inside the catch. The method
				// returns normally only when the dashboard is non-null.
				this.MessageService.LogError($"Error retrieving investigation for dashboard: {dashboard.DashboardId}.", ex);
				return new List<ValdetorInvestigation>();
			}
		}

		/// <summary>
		/// Starts the periodic timer associated with the PeriodicTimer field.
		/// </summary>
		/// <param name="currentDashboard">The current dashboard.</param>
		private async Task StartDatasetUpdateTimer(ValdetorDashboard currentDashboard)
		{
			try
			{
				if (DatasetUpdateTimer != null && currentDashboard != null)
				{
					DatasetsToUpdate = new List<Guid>();
					// The loop runs every UpdateInterval (10 seconds by default) until the timer
					// is disposed. WaitForNextTickAsync then returns false, and the loop exits
					// without throwing.
					while (await DatasetUpdateTimer.WaitForNextTickAsync())
					{
						await CheckAllDatasetsIfChanged(currentDashboard);
					}
				}
				else
				{
					DatasetsToUpdate = new List<Guid>();
					DatasetHasChanges = false;
				}
			}
			catch (Exception ex)
			{
				MessageService.LogWarning("Dashboard dataset checker exception.", ex);
			}
		}

		/// <summary>
		/// Asynchronously checks each dataset for updates and adds them to the list of datasets to update if changes are detected.
		/// </summary>
		/// <param name="currentDashboard">The current dashboard.</param>
		private async Task CheckAllDatasetsIfChanged(ValdetorDashboard currentDashboard)
		{
			var investigations = GetDashboardInvestigations(currentDashboard);
			var datasets = GetInvestigationDatasets(investigations);
			if (datasets != null)
			{
				// The list is rebuilt on every check, so datasets that no longer report a change
				// drop out. HandleUpdateDataset also reads this list, and it can be replaced
				// underneath it between ticks.
				DatasetsToUpdate = new List<Guid>();
				// Get all used datasets for current dashboard
				foreach (var datasetId in datasets)
				{
					if (await CheckDatasetUpdateAvailable(datasetId))
					{
						if (!DatasetsToUpdate.Contains(datasetId))
						{
							DatasetsToUpdate.Add(datasetId);
						}
					}
				}
				// The flag is recomputed each tick, so a later tick with no changes hides the
				// update button again without any user action.
				DatasetHasChanges = DatasetsToUpdate.Count > 0;
				// The event is published only when changes exist. A tick that clears the flag also
				// skips re-rendering, so the button can stay visible until some other render
				// happens.
				if (DatasetHasChanges)
				{
					SessionBus.Publish(new DatasetsHasChangesEvent()
					{
						EntityId = CurrentDashboard?.DashboardId,
						DatasetIds = DatasetsToUpdate,
						HasChanges = DatasetHasChanges
					});
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
			}
		}

		/// <summary>
		/// Checks if a dataset update is available.
		/// </summary>
		/// <param name="datasetId">The ID of the dataset.</param>
		/// <returns>A Task representing the asynchronous operation, with a boolean value indicating whether a dataset update is available.</returns>
		private async Task<bool> CheckDatasetUpdateAvailable(Guid? datasetId)
		{
			try
			{
				// With no tenant loaded, the check always reports no change, because the cache
				// comparison is keyed by tenant name.
				if (datasetId != null && CurrentTenant != null)
				{
					// Get data from log
					var log = await GenerateLog(datasetId.Value);
					if (log != null)
					{
						// Compare changes from cached log and current log - which is in the memory cache
						var datasetChanged = ValdetorCache.HasDatasetChanged(CurrentTenant.Name, datasetId.Value, log);
						Log.LogInformation($"CheckDatasetUpdateAvailable - datasetChanged = {datasetChanged}");
						if (datasetChanged)
						{
							return true;
						}
					}

				}
				return false;
			}
			catch (Exception ex)
			{
				MessageService.LogError("Unable to check for updated dataset", ex);
				return false;
			}
		}

		/// <summary>
		/// Generate a Super log for the given dataset id.
		/// </summary>
		private async Task<valdetor.Engine.Model.Super.SuperLog> GenerateLog(Guid? datasetId)
		{
			try
			{
				if (!datasetId.HasValue)
					return null;

				// Get or load log - the cache will handle both cases
				return await ValdetorCache.GetOrLoadLogAsync(datasetId.Value);
			}
			catch (valdetor.DatabaseRepository.DatasetFileMissingException missingEx)
			{
				MessageService.ShowError(
					$"Dataset file missing: '{missingEx.DatasetName}'. The data file for this dashboard cannot be found on disk (dataset id {missingEx.DatasetId}). Please contact your administrator.",
					missingEx);
				return null;
			}
			catch (Exception ex)
			{
				MessageService.ShowError("Unable to generate log", ex);
				return null;
			}
		}

		/// <summary>
		/// Updates the page by refreshing the state and invoking any pending tasks.
		/// </summary>
		/// <returns>A Task representing the asynchronous operation.</returns>
		private async Task UpdatePage()
		{
			// Toggling Refreshing off for one render removes the dashboard component, and turning
			// it back on recreates it. This forces the dashboard to rebuild fully. The
			// one-millisecond delays let each state render separately.
			this.Refreshing = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
			this.Refreshing = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		/// <inheritdoc/>
		protected override async Task OnParametersSetAsync()
		{
			try
			{
				// This runs on every parameter change, including the first. On the first render
				// OnAfterRenderAsync also calls LoadDashboard, so the page loads twice; the second
				// call disposes the timer created by the first.
				await LoadDashboard();
			}
			catch (Exception ex)
			{
				MessageService.ShowError(ex);
			}
		}


		/// <summary>
		/// Sets the content of the sidebar component by publishing an UpdateSidebarEvent for the dashboard explorer.
		/// </summary>
		private void SetSidebarContent()
		{
			var content = new UpdateSidebarEvent()
			{
				ComponentType = typeof(DashboardExplorer),
				ComponentParameters = new Dictionary<string, object>()
				{
					{ nameof(DashboardExplorer.RedirectDashboard), CurrentDashboard }
				}
			};
			SessionBus.Publish(content);
		}

		private void HandleOnAddPanelClicked()
		{
			ShowAddDashboardPanelDialog = true;
			StateHasChanged();
		}

		private void HandleOnAddDashboardPanel(DashboardBlock block)
		{
			try
			{
				// Adding a panel requires a selected dashboard. Otherwise the error is shown and
				// the dialog stays open.
				ArgumentNullException.ThrowIfNull(CurrentDashboard, nameof(CurrentDashboard));

				SessionBus.Publish(new AddDashboardPanelEvent()
				{
					DashboardId = CurrentDashboard.DashboardId,
					DashboardBlock = block
				});

				ShowAddDashboardPanelDialog = false;
				_ = InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				MessageService.ShowError("Unable to add dashboard panel", ex);
			}
		}

		private void HandleOnCancelAddPanelDialog()
		{
			ShowAddDashboardPanelDialog = false;
			StateHasChanged();
		}

		/// <summary>
		/// Returns the panel input blocks already used on the dashboard, excluding empty IDs. This
		/// lets the add-panel dialog tell which blocks are already present.
		/// </summary>
		private List<Guid> GetExistingBlockIds()
		{
			if (CurrentDashboard != null)
			{
				if (CurrentDashboard.DashboardPanels == null || CurrentDashboard.DashboardPanels.Length == 0)
					return new List<Guid>();

				return CurrentDashboard.DashboardPanels
					.Select(p => p.InputBlockId)
					.Where(i => i != Guid.Empty)
					.ToList();
			}
			return new List<Guid>();
		}

		/// <summary>
		/// Dispose of the data.
		/// </summary>
		public void Dispose()
		{
			// The location handler is released first, so a navigation during teardown cannot call
			// back into a disposed component. Disposing the timer also ends any polling loop that
			// is still running.
			this.NavigatorRegistration?.Dispose();
			this.Subscriptions?.ForEach(x =>
			{
				this.SessionBus?.Unsubscribe(x);
			});
			this.DatasetUpdateTimer?.Dispose();
		}

		/// <summary>
		/// Builds the markup of the dashboards page.
		/// </summary>
		/// <param name="builder">The render tree builder.</param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<AuthorizeView>(0);
			builder.AddComponentParameter(1, nameof(AuthorizeView.Policy), "DashboardViewPolicy");
			builder.AddAttribute(2, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => page =>
			{
				if (!ApplicationState.ValdetorAppMode)
				{
					page.OpenComponent<SectionContent>(3);
					page.AddComponentParameter(4, nameof(SectionContent.SectionId), ValdetorUISections.DashboardLayoutTitleBar);
					page.AddAttribute(5, nameof(SectionContent.ChildContent), (RenderFragment)(titleBar =>
					{
						titleBar.OpenComponent<TitleBarHeader>(6);
						titleBar.AddComponentParameter(7, "Title", L["Dashboard.Dashboards"].Value);
						titleBar.AddAttribute(8, "TitleIconContent", (RenderFragment)(icon =>
						{
							icon.AddMarkupContent(9, "<svg fill=\"currentColor\" class=\"tw-object-contain tw-h-5 tw-fill-current\" viewBox=\"0 0 25 25\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M23.0469 13.2812H14.4531C13.8059 13.2812 13.2812 13.8059 13.2812 14.4531V23.0469C13.2812 23.6941 13.8059 24.2188 14.4531 24.2188H23.0469C23.6941 24.2188 24.2188 23.6941 24.2188 23.0469V14.4531C24.2188 13.8059 23.6941 13.2812 23.0469 13.2812Z\" fill=\"currentColor\"></path>\r\n                            <path d=\"M10.5469 13.2812H1.95312C1.30592 13.2812 0.78125 13.8059 0.78125 14.4531V23.0469C0.78125 23.6941 1.30592 24.2188 1.95312 24.2188H10.5469C11.1941 24.2188 11.7188 23.6941 11.7188 23.0469V14.4531C11.7188 13.8059 11.1941 13.2812 10.5469 13.2812Z\" fill=\"currentColor\"></path>\r\n                            <path d=\"M23.0469 0.78125H14.4531C13.8059 0.78125 13.2812 1.30592 13.2812 1.95312V10.5469C13.2812 11.1941 13.8059 11.7188 14.4531 11.7188H23.0469C23.6941 11.7188 24.2188 11.1941 24.2188 10.5469V1.95312C24.2188 1.30592 23.6941 0.78125 23.0469 0.78125Z\" fill=\"currentColor\"></path>\r\n                            <path d=\"M10.5469 0.78125H1.95312C1.30592 0.78125 0.78125 1.30592 0.78125 1.95312V10.5469C0.78125 11.1941 1.30592 11.7188 1.95312 11.7188H10.5469C11.1941 11.7188 11.7188 11.1941 11.7188 10.5469V1.95312C11.7188 1.30592 11.1941 0.78125 10.5469 0.78125Z\" fill=\"currentColor\"></path></svg>");
						}));
						titleBar.AddAttribute(10, "ButtonContent", (RenderFragment)(buttons =>
						{
							if (DatasetHasChanges)
							{
								buttons.OpenElement(11, "div");
								buttons.AddAttribute(12, "class", "tw-flex tw-items-center");
								buttons.OpenElement(13, "div");
								buttons.AddAttribute(14, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
								buttons.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUpdateDataset));
								buttons.AddMarkupContent(16, "<span class=\"tw-relative tw-flex tw-h-3 tw-w-3 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-animate-ping tw-absolute tw-inline-flex tw-h-full tw-w-full tw-rounded-full tw-bg-primary tw-opacity-75\"></span>\r\n                                        <span class=\"tw-relative tw-inline-flex tw-rounded-full tw-h-2 tw-w-2 tw-bg-primary\"></span></span>\r\n                                    ");
								buttons.OpenElement(17, "div");
								buttons.AddAttribute(18, "class", "tw-text-xs tw-font-bold");
								buttons.AddContent(19, L["Dashboard.UpdateDataset"].Value);
								buttons.CloseElement();
								buttons.CloseElement();
								buttons.CloseElement();
							}

							buttons.OpenComponent<AuthorizeView>(20);
							buttons.AddComponentParameter(21, nameof(AuthorizeView.Policy), "DashboardManagePolicy");
							buttons.AddAttribute(22, nameof(AuthorizeView.ChildContent), (RenderFragment<AuthenticationState>)(newDashboard => button =>
							{
								button.OpenElement(23, "div");
								button.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowNewDashboardDialog = true; }));
								button.AddAttribute(25, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
								button.AddMarkupContent(26, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2c5.518 0 9.998 4.48 9.998 9.998 0 5.517-4.48 9.997-9.998 9.997-5.517 0-9.997-4.48-9.997-9.997 0-5.518 4.48-9.998 9.997-9.998zm-.747 9.25h-3.5c-.414 0-.75.336-.75.75s.336.75.75.75h3.5v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5h3.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3.5v-3.5c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>\r\n                                ");
								button.OpenElement(27, "div");
								button.AddAttribute(28, "class", "tw-text-xs tw-font-bold");
								button.AddContent(29, L["Dashboard.AddNewDashboard"].Value);
								button.CloseElement();
								button.CloseElement();
							}));
							buttons.CloseComponent();

							if (this.ApplicationState?.IsPreReleaseEnabled() ?? false)
							{
								buttons.OpenComponent<AuthorizeView>(30);
								buttons.AddComponentParameter(31, nameof(AuthorizeView.Policy), "DashboardManagePolicy");
								buttons.AddAttribute(32, nameof(AuthorizeView.ChildContent), (RenderFragment<AuthenticationState>)(newAiDashboard => button =>
								{
									button.OpenElement(33, "div");
									button.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowAddAiDashboardDialog = true; }));
									button.AddAttribute(35, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
									button.AddAttribute(36, "title", "Add a pre-rendered HTML dashboard (*)");
									button.AddMarkupContent(37, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path></svg>\r\n                                    ");
									button.AddMarkupContent(38, "<div class=\"tw-text-xs tw-font-bold\">Add AI Dashboard (*)</div>");
									button.CloseElement();
								}));
								buttons.CloseComponent();
							}
						}));
						titleBar.CloseComponent();
					}));
					page.CloseComponent();
				}

				// While Refreshing is true, the dashboard body is left out of the render tree.
				if (CurrentDashboard != null && !Refreshing)
				{
					// Type 2 is shown as a prebuilt HTML page in an iframe with HTML and PDF
					// download links. Every other value, including null, uses
					// SuperDashboardComponent.
					if (CurrentDashboard.DashboardType.GetValueOrDefault() == 2)
					{
						// Pre-rendered AI dashboard with download links
						page.OpenElement(39, "div");
						page.AddAttribute(40, "class", "tw-rounded-lg tw-bg-containerwrapper-alternate tw-h-full tw-w-full tw-overflow-hidden tw-flex tw-flex-col");
						page.OpenElement(41, "div");
						page.AddAttribute(42, "class", "tw-flex tw-justify-end tw-items-center tw-gap-2 tw-px-3 tw-py-2 tw-border-b tw-border-headertext/10 tw-bg-background");

						page.OpenElement(43, "a");
						page.AddAttribute(44, "href", BuildAiDashboardHtmlDownloadUrl(CurrentDashboard.DashboardId));
						page.AddAttribute(45, "download");
						page.AddAttribute(46, "class", "tw-flex tw-items-center tw-gap-1 tw-text-xs tw-font-medium tw-text-bodytext hover:tw-text-headertext-hover hover:tw-bg-containerwrapper tw-px-2 tw-py-1 tw-rounded tw-cursor-pointer tw-transition-colors");
						page.AddAttribute(47, "aria-label", "Download AI Dashboard as HTML");
						page.AddAttribute(48, "title", "Download HTML");
						page.AddMarkupContent(49, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M12 2.25a.75.75 0 0 1 .75.75v11.69l3.22-3.22a.75.75 0 1 1 1.06 1.06l-4.5 4.5a.75.75 0 0 1-1.06 0l-4.5-4.5a.75.75 0 1 1 1.06-1.06l3.22 3.22V3a.75.75 0 0 1 .75-.75Zm-9 13.5a.75.75 0 0 1 .75.75v2.25a1.5 1.5 0 0 0 1.5 1.5h13.5a1.5 1.5 0 0 0 1.5-1.5V16.5a.75.75 0 0 1 1.5 0v2.25a3 3 0 0 1-3 3H5.25a3 3 0 0 1-3-3V16.5a.75.75 0 0 1 .75-.75Z\" clip-rule=\"evenodd\"></path></svg>\r\n                                ");
						page.AddMarkupContent(50, "<span>Download HTML</span>");
						page.CloseElement();
						page.AddMarkupContent(51, "\r\n                            ");

						page.OpenElement(52, "a");
						page.AddAttribute(53, "href", BuildAiDashboardPdfDownloadUrl(CurrentDashboard.DashboardId));
						page.AddAttribute(54, "download");
						page.AddAttribute(55, "class", "tw-flex tw-items-center tw-gap-1 tw-text-xs tw-font-medium tw-text-bodytext hover:tw-text-headertext-hover hover:tw-bg-containerwrapper tw-px-2 tw-py-1 tw-rounded tw-cursor-pointer tw-transition-colors");
						page.AddAttribute(56, "aria-label", "Download AI Dashboard as PDF");
						page.AddAttribute(57, "title", "Download PDF (may take a few seconds to generate)");
						page.AddMarkupContent(58, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M12 2.25a.75.75 0 0 1 .75.75v11.69l3.22-3.22a.75.75 0 1 1 1.06 1.06l-4.5 4.5a.75.75 0 0 1-1.06 0l-4.5-4.5a.75.75 0 1 1 1.06-1.06l3.22 3.22V3a.75.75 0 0 1 .75-.75Zm-9 13.5a.75.75 0 0 1 .75.75v2.25a1.5 1.5 0 0 0 1.5 1.5h13.5a1.5 1.5 0 0 0 1.5-1.5V16.5a.75.75 0 0 1 1.5 0v2.25a3 3 0 0 1-3 3H5.25a3 3 0 0 1-3-3V16.5a.75.75 0 0 1 .75-.75Z\" clip-rule=\"evenodd\"></path></svg>\r\n                                ");
						page.AddMarkupContent(59, "<span>Download PDF</span>");
						page.CloseElement();

						page.CloseElement();
						page.AddMarkupContent(60, "\r\n                        ");

						page.OpenElement(61, "iframe");
						page.AddAttribute(62, "class", "tw-w-full tw-flex-1 tw-border-0");
						page.AddAttribute(63, "src", BuildAiDashboardIframeSrc(CurrentDashboard.DashboardId));
						// The sandbox allows scripts but not same-origin access, so the embedded
						// page runs its own scripts in an isolated origin.
						page.AddAttribute(64, "sandbox", "allow-scripts allow-forms allow-popups");
						page.AddAttribute(65, "referrerpolicy", "no-referrer");
						page.AddAttribute(66, "title", CurrentDashboard.Name);
						page.CloseElement();
						page.CloseElement();
					}
					else
					{
						page.OpenElement(67, "div");
						page.AddAttribute(68, "class", "tw-shadow-inner tw-rounded-lg tw-bg-containerwrapper-alternate tw-p-4 tw-h-full tw-w-full tw-overflow-hidden");
						page.OpenComponent<SuperDashboardComponent>(69);
						page.AddComponentParameter(70, "Title", CurrentDashboard.Name);
						page.AddComponentParameter(71, "Dashboard", CurrentDashboard);
						page.AddComponentParameter(72, "DashboardType", default(EDashboardType));
						page.AddComponentParameter(73, "ShowAddDashboardPanelIcon", true);
						page.AddComponentParameter(74, "EnableDashboardCoPilot", true);
						page.AddComponentParameter(75, "OnAddPanelClicked", EventCallback.Factory.Create<bool>(this, HandleOnAddPanelClicked));
						page.AddComponentParameter(76, "UpdatePage", EventCallback.Factory.Create(this, UpdatePage));
						// Keying by dashboard ID makes Blazor create a new component when the
						// dashboard changes, instead of reusing the old one with new parameters.
						page.SetKey(CurrentDashboard.DashboardId);
						page.AddComponentReferenceCapture(77, value => SuperDashboardComponentRef = (SuperDashboardComponent)value);
						page.CloseComponent();
						page.CloseElement();
					}
				}

				if (ShowAddDashboardPanelDialog)
				{
					page.OpenComponent<AddDashboardPanelDialogComponent>(78);
					page.AddComponentParameter(79, "Id", "AddPanelDialog");
					page.AddComponentParameter(80, "ExistingBlocks", GetExistingBlockIds());
					page.AddComponentParameter(81, "OnAdd", EventCallback.Factory.Create<DashboardBlock>(this, HandleOnAddDashboardPanel));
					page.AddComponentParameter(82, "OnCancel", EventCallback.Factory.Create(this, HandleOnCancelAddPanelDialog));
					page.AddComponentParameter(83, "IsDialogVisible", ShowAddDashboardPanelDialog);
					page.CloseComponent();
				}
			}));
			builder.CloseComponent();

			if (!ApplicationState.ValdetorAppMode)
			{
				builder.OpenComponent<SectionContent>(84);
				builder.AddComponentParameter(85, nameof(SectionContent.SectionId), ValdetorUISections.DashboardLayoutSideBar);
				builder.AddAttribute(86, nameof(SectionContent.ChildContent), (RenderFragment)(sidebar =>
				{
					sidebar.OpenElement(87, "div");
					sidebar.OpenComponent<ValdetorSidebar>(88);
					sidebar.AddComponentParameter(89, "Collapsed", Collapsed);
					sidebar.AddAttribute(90, "ChildContent", (RenderFragment)(explorer =>
					{
						explorer.OpenComponent<DashboardExplorer>(91);
						explorer.AddComponentParameter(92, nameof(DashboardExplorer.RedirectDashboard), CurrentDashboard);
						explorer.CloseComponent();
					}));
					sidebar.CloseComponent();
					sidebar.CloseElement();
				}));
				builder.CloseComponent();
			}

			if (ShowNewDashboardDialog)
			{
				builder.OpenComponent<AddNewDashboardComponent>(93);
				builder.AddComponentParameter(94, "Dashboards", ApplicationState.GetCurrentProjectDashboardsOrdered());
				builder.AddComponentParameter(95, "ShowNewDashboardDialog", ShowNewDashboardDialog);
				builder.AddComponentParameter(96, "OnCloseDialog", EventCallback.Factory.Create<bool>(this, () => { ShowNewDashboardDialog = false; }));
				builder.CloseComponent();
			}

			if (ShowAddAiDashboardDialog)
			{
				builder.OpenComponent<AddAiDashboardComponent>(97);
				builder.AddComponentParameter(98, "ShowDialog", ShowAddAiDashboardDialog);
				builder.AddComponentParameter(99, "OnCloseDialog", EventCallback.Factory.Create<bool>(this, () => { ShowAddAiDashboardDialog = false; }));
				builder.CloseComponent();
			}
		}
	}
}
