using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Pages.Notebook.Views;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Components.ChatBot;
using valdetor.Studio.Shared.Components.Copilot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Sections;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Notebook
{
    /// <summary>
    /// Page for one analysis (notebook), opened by notebook id and optionally by a block id to
    /// scroll to. It can load the tenant and project itself when the link points to a project that
    /// is not loaded yet.
    /// </summary>
    [Authorize(Policy = "AnalysisViewPolicy")]
	[Layout(typeof(InvestigationLayout))]
	[Route("/analysis/{NotebookId:guid}")]
	[Route("/analysis/{NotebookId:guid}/block/{BlockId:guid}")]
    public class NotebookPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Gets or sets the logger instance.
        /// </summary>
        [Inject] public required ILogger<NotebookPage> Log { get; set; }
        /// <summary>
        /// Gets or sets the session bus service. This is used to communicate across razor components
        /// </summary>
        [Inject] public required ISessionBus SessionBus { get; set; }
        /// <summary>
        /// Gets or sets the navigation manager service.
        /// </summary>
        [Inject] public required NavigationManager Navigator { get; set; }
	    /// <summary>
	    /// Represents the MessageService.
	    /// </summary>
	    [Inject] public required MessageService MessageService { get; set; }
        /// <summary>
        /// Represents the identifier of the Notebook belonging to the Notebook.
        /// </summary>
        [Parameter] public Guid NotebookId { get; set; }
		
        /// <summary>
        /// Represents the unique identifier of the Block associated with the Notebook.
        /// </summary>
        [Parameter] public Guid BlockId { get; set; }
        /// <summary>
        /// When true, restricts functionality for read-only permission.
        /// This is used for permission control
        /// </summary>
        [Parameter] public bool ReadOnlyMode { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is in dialog mode.
        /// </summary>
        [Parameter] public bool DialogMode { get; set; }

        /// <summary>
        /// Gets or sets the application state.
        /// This is the main data object for the Session. It holds all the basic variables such as selected tenant and project.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        /// <summary>
        /// Gets or sets the JavaScript runtime instance.
        /// This is a Blazor object that allows for the calling of Javascript functions.
        /// </summary>
        [Inject] public required IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Gets or sets the database service.
        /// This is the object that provides access to the valdetor internal database
        /// </summary>
        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Gets or sets the name of the tab (investigation, calculation, notebook, action, dashboard, explore)
        /// </summary>
        [SupplyParameterFromQuery(Name = "tab")]
        public string TabName { get; set; }


        [SupplyParameterFromQuery] public Guid? AppItemId { get; set; }
        /// <summary>
        /// Current Project the page object is associated with.
        /// </summary>
        public ValdetorProject CurrentProject { get; set; }
        /// <summary>
        /// This is the object that holds the current dashboard.
        /// If the Notebook is not a dashboard this variable will be null
        /// </summary>
        public ValdetorDashboard CurrentDashboard { get; set; }
        /// <summary>
        /// Gets or sets the current notebook.
        /// This variable holds the active (selected) Notebook associated with Analysis
        /// </summary>
        public ValdetorNotebook CurrentNotebook { get; set; }
        /// <summary>
        /// Gets the current investigation.
        /// This is the variable for the Investigation the Notebook (Analysis) is associated with, either directly or through the Main Notebook
        /// </summary>
        public ValdetorInvestigation CurrentInvestigation { get; private set; }
        /// <summary>
        /// Holds the identifiers of the session bus subscriptions made by this page.
        /// </summary>
        private List<Guid> SubscriptionId { get; set; }        
        public bool IsBaseKnowledge { get; private set; }

        public bool IsMainNotebook { get; set; }
        /// <summary>
        /// Represents a boolean value indicating whether the analysis is being reloaded.
        /// This is used to manage the indication of the Analysis status by other components,
        /// for example to turn a Spinner on and off
        /// </summary>
        private bool AnalysisReloading { get; set; }

        /// <summary>
        /// Determines whether the Investigation of notebooks contain any notebooks.
        /// </summary>
        private bool HasNotebooks { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the Notebook component should be rendered.
        /// This is used to hold any rendering of the page until all the components are loaded and available.
        /// </summary>
        private bool RenderNotebookComponent { get; set; }
        /// <summary>
        /// Determines whether the current notebook is accessed from a share link.
        /// </summary>
        private bool IsFromShareLink { get; set; }
        /// <summary>
        /// Gets a value indicating whether the current Notebook or Dashboard has been successfully executed.
        /// This is used to determine if the arrow on the explore view should be red or not.
        /// </summary>
        public bool HasExecuted { get; private set; }
        /// <summary>
        /// Gets the current notebook view type.
        /// This is the currently selected view type of among Explore, Dashboard, Notebook, Business Process, Action, Calculation, or Investigation
        /// </summary>
        public ENotebookViewType CurrentNotebookViewType { get; private set; }
        /// <summary>
        /// Gets or sets the reference to the DashboardView component.
        /// </summary>
        public DashboardView DashboardViewReference { get; set; }
        /// <summary>
        /// Gets or sets the reference to the NotebookView component.
        /// </summary>
        public NotebookView NotebookViewReference { get; set; }
        /// <summary>
        /// Gets or sets the reference to the ExploreView component.
        /// </summary>
        public ExploreView ExploreViewReference { get; set; }
        /// <summary>
        /// Gets the current process map settings.
        /// This object holds the state processing and log event settings (such as report interval) for Business Process view
        /// </summary>
        public ValdetorProcessMapSettings CurrentProcessMapSettings { get; private set; }

        /// <summary>
        /// Gets the CoPilot permission setting.
        /// </summary>
        public CoPilotSettingsEnum? CoPilotSetting { get; private set; } = null;

        /// <summary>
        /// Gets or sets a value indicating whether to show Valdetor Copilot integration.
        /// </summary>
        public bool ShowValdetorCopilot { get; private set; } = false;      

        private ValdetorChatBoxWrapper ValdetorChatBoxWrapperRef { get; set; }

        /// <summary>
        /// Gets a value indicating whether the sidebar has completed its full initialisation.
        /// </summary>
        public bool Ready { get; private set; }

        public bool Collapsed { get; private set; }
        public ValdetorNotebook InitialNotebook { get; private set; }


        /// <summary>
        /// Subscriptions are kept in SubscriptionId so Dispose can remove them. CurrentProject may
        /// still be null here; SwitchInvestigationIfNeeded loads it when the page comes from a
        /// link.
        /// </summary>
        protected override void OnInitialized()
        {            
            // The ReadOnlyMode parameter is overwritten from the current role, so a value passed
            // in by a caller does not last. SetCurrentNotebookAndDashboard overwrites it again.
            ReadOnlyMode = IsReadOnly();
            AnalysisReloading = false;
            IsFromShareLink = false;
         
            if (SessionBus != null)
            {
                SubscriptionId = new()
                {
                    SessionBus.Subscribe<AddDashboardPanelEvent>(async (AddDashboardPanelEvent x) => await OnDashboardPanelAdd(x)),
                    SessionBus.Subscribe<EditInvestigationFromAnalysisEvent>(HandleInvestigationEdit),
                    SessionBus.Subscribe<SearchNotebookBlockEvent>(RefreshExplorer),
                    SessionBus.Subscribe<GenerateThumbnailEvent>(GenerateThumbnail),
                    SessionBus.Subscribe<ToggleLeftSidebarEvent>(ToggleSidebar),
                    SessionBus.Subscribe<RefreshSidebarEvent>(async (RefreshSidebarEvent x) => await RefreshSidebar(x))
                };
            }

            CurrentProject = ApplicationState?.ApplicationStateContainer?.CurrentProject;
        }

        /// <summary>
        /// With no role loaded the page is read-only; otherwise it is read-only exactly when the
        /// role is USER.
        /// </summary>
        private bool IsReadOnly()
        {
            if (ApplicationState.ApplicationStateContainer.CurrentRole == null)
            {
                return true;
            }

            return ApplicationState.GetCurrentRole().IsCurrentRole((ValdetorRole)"USER");            
        }

        /// <summary>
        /// This is triggered by the SearchNotebookBlockEvent which is sent by the explorer when a new Notebook is selected
        /// </summary>
        /// <param name="args"></param>
        private void RefreshExplorer(SearchNotebookBlockEvent args)
        {
            // Only a selection of a different notebook counts. A null id is compared as
            // Guid.Empty, so it still triggers a sidebar refresh but leaves CurrentInvestigation
            // unchanged.
            if (CurrentNotebook != null && CurrentNotebook.NotebookId != (args.NotebookId ?? Guid.Empty))
            {
                if (args.NotebookId != null)
                    CurrentInvestigation = ApplicationState.ApplicationStateContainer.CurrentProject?.FindInvestigationFromNotebook((Guid)args.NotebookId);

                SessionBus?.Publish(new RefreshSidebarEvent());
            }
        }

        /// <summary>
        /// Queues every notebook of the current investigation for execution, then redraws the
        /// analysis.
        /// </summary>
        private async void InvestigationOutputBlock_ExecutedEvent(BaseBlock executedBlock)
        {
            CurrentInvestigation?.NotebookList?.ForEach(x =>
            {
                ExecutionQueue.Instance.AddToQueue(x);
            });

            await TriggerRefresh();
        }

        /// <summary>
        /// This handles the execution complete event from the OutputBlock for the Notebook
        /// </summary>
        /// <param name="executedBlock">This is the block that triggered the execution.</param>
        private async void OutputBlock_ExecutedEvent(BaseBlock executedBlock)
        {
            // HasExecuted is true only when a block is passed and the current notebook reports
            // itself executed. This handler also serves ClearedEvent, so a clear normally just
            // resets the flag without a refresh.
            if (executedBlock != null)
            {
                if (CurrentNotebook != null)
                {
                    HasExecuted = CurrentNotebook.IsExecuted;
                }
                else
                {
                    HasExecuted = false;
                }
            }
            else
            {
                HasExecuted = false;
            }

            if (HasExecuted)
            {
                await TriggerRefresh();
            }
        }

        private void HandleInvestigationEdit(EditInvestigationFromAnalysisEvent args)
        {
            // A changed dataset needs a full reload. The refresh link is built with the current
            // tenant and project ids, and forceLoad true bypasses client-side routing so the whole
            // application state is rebuilt. Nothing happens without both a tenant and a project.
            if (args.DatasetHasChanged && ApplicationState.HasTenant() && ApplicationState.HasProject())
            {                
				string pathUrl = TinyUrlGenerator.GenerateInternalRefreshLink($"{Navigator.BaseUri}analysis/{CurrentNotebook?.NotebookId}", ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentProjectId());
		        Navigator.NavigateTo(pathUrl, true);
            }
        }

        /// <summary>
		/// Handles the asynchronous event after the component has been rendered.
		/// </summary>
		/// <param name="firstRender">A boolean value indicating whether it is the first render of the component.</param>
		protected override async Task OnAfterRenderAsync(bool firstRender)
        {
	        // Rendering of ExploreView is held back until after the first paint. Until then the
	        // loading component shows.
	        if (firstRender)
	        {
                RenderNotebookComponent = true;

                CoPilotSetting = await ApplicationState.GetTenantCopilotLevel();
                // A null Copilot setting is compared as the enum's zero value.
                ShowValdetorCopilot = (CoPilotSetting ?? 0) != CoPilotSettingsEnum.Level_0;

                // Task.Delay(1) yields so the current render completes before another one is
                // requested. The same pattern is used throughout the page.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }

            // Runs on the first render, or after OnParametersSetAsync or TriggerRefresh set
            // AnalysisReloading. The load runs on a background task, and UI updates go back
            // through InvokeAsync. UpdateNotebookAsync does nothing when the notebook id is
            // unchanged, so passes started by TriggerRefresh do not reload the notebook again.
            if (firstRender || AnalysisReloading)
            {
                //Don't reload if no investigation is found
                if (CurrentInvestigation != null)
				{
					//Load everything in background and update sidebar when done				                    
                    _ = Task.Run(async () =>
                    {
                        await UpdateNotebookAsync(firstRender);

                        if (AnalysisReloading)
                        {
                            _ = Task.Run(SetSidebarContent);
                        }

                        AnalysisReloading = false;

                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    });
				}
	        }
        }        
        /// <summary>
        /// This is to switch tabs if a new panel is added
        /// </summary>
        private void SwitchTabsWhenPanelAdded()
        {
	        if (CurrentNotebookViewType != ENotebookViewType.Dashboard)
	        {
				SwitchViewType(ENotebookViewType.Dashboard);
	        }
        }

        /// <summary>
        /// AnalysisReloading is switched on and then off across two renders, so components bound to
        /// it see the transition, for example to show and hide a spinner. The explore view is
        /// updated only once it has been rendered and its reference captured.
        /// </summary>
        private async Task TriggerRefresh()
        {
            AnalysisReloading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            AnalysisReloading = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            if (ExploreViewReference != null)
            {
                await ExploreViewReference.UpdateOutput();
            }
        }

        /// <summary>
        /// This is triggered by a change in the current tab in the explore view.
        /// </summary>
        public async Task HandleTabUpdate(TabItem tab)
        {
            // The chosen tab is kept only for this session; HandlePinNotebook is what stores it on
            // the notebook.
            CurrentNotebookViewType = tab.View;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Stores the tab's view as the notebook's saved type. SetCurrentNotebookAndDashboard reads
        /// it the next time the analysis opens, and opens a saved Dashboard as Expanded.
        /// </summary>
        public void HandlePinNotebook(TabItem tab)
        {
            if(CurrentNotebook != null)
            {
                CurrentNotebook.NotebookType = (int?)tab.View;

                ApplicationState?.SaveNotebook(CurrentNotebook);
            }            
        }

        /// <summary>
        /// The event is broadcast, so a request for another notebook only produces a message here.
        /// Template thumbnails are captured only from the Dashboard or Expanded view. A template
        /// request for a dashboard without panels reports success with a null URL and captures
        /// nothing. Any exception is shown to the user and not rethrown.
        /// </summary>
        public void GenerateThumbnail(GenerateThumbnailEvent thumbnailEvent)
        {
            try
            {
                if (CurrentNotebook != null)
                {
                    if (CurrentNotebook.NotebookId != thumbnailEvent.NotebookId)
                    {
                        MessageService?.ShowInformation("First select target analysis. Then select generate thumbnail.");
                        return;
                    }

                    // Check if we're generating a dashboard template and if we're on the right view
                    if (thumbnailEvent.IsForTemplate)
                    {
                        // Allow both Dashboard and Expanded views
                        if (CurrentNotebookViewType != ENotebookViewType.Dashboard &&
                            CurrentNotebookViewType != ENotebookViewType.Expanded)
                        {
                            MessageService?.ShowInformation("To save this analysis as a template, please switch to the Dashboard tab first. The template thumbnail will be captured from your dashboard view.");

                            // Notify that thumbnail generation couldn't start
                            SessionBus?.Publish(new NotebookThumbnailUpdateEvent
                            {
                                NotebookId = CurrentNotebook.NotebookId,
                                Success = false,
                                ErrorMessage = "Not on Dashboard view"
                            });
                            return;
                        }

                        // Check if dashboard has panels
                        if (CurrentNotebook.NotebookDashboard?.DashboardPanels == null || CurrentNotebook.NotebookDashboard.DashboardPanels.Length == 0)
                        {
                            // Empty dashboard - no need to wait
                            SessionBus?.Publish(new NotebookThumbnailUpdateEvent
                            {
                                NotebookId = CurrentNotebook.NotebookId,
                                Success = true,
                                ThumbnailUrl = null
                            });
                            return;
                        }
                    }

                    // Get the container ID from the current view
                    string containerId = ExploreViewReference?.GetThumbnailContainerId();

                    // The capture needs the DOM container that ExploreView exposes, which exists
                    // only after the view has rendered.
                    if (string.IsNullOrEmpty(containerId))
                    {
                        MessageService?.ShowError("Unable to generate thumbnail. The view container could not be found. Please ensure the analysis is fully loaded before generating a thumbnail.", null);
                        return;
                    }

                    // Create thumbnail event with appropriate type based on what's visible
                    var genericThumbnailEvent = new GenerateAndSaveThumbnailEvent
                    {
                        ContainerId = containerId,
                        EntityId = CurrentNotebook.NotebookId
                    };

                    // Determine thumbnail type based on what's currently visible
                    switch (CurrentNotebookViewType)
                    {
                        // Expanded is captured as a template so the whole expanded view is
                        // included. Values not listed in this switch keep the event's default
                        // ThumbnailType.
                        case ENotebookViewType.Notebook:
                        case ENotebookViewType.BusinessProcess:
                        case ENotebookViewType.Expanded:
                        case ENotebookViewType.Action:
                        case ENotebookViewType.Calculation:
                            // For regular thumbnails, just capture the current view
                            genericThumbnailEvent.ThumbnailType = EThumbnailType.Dashboard;
                            // For expanded view, treat as dashboard template to capture the full expanded view
                            if (CurrentNotebookViewType == ENotebookViewType.Expanded)
                            {
                                genericThumbnailEvent.ThumbnailType = EThumbnailType.DashboardTemplate;
                            }
                            break;

                        case ENotebookViewType.Dashboard:
                            // For dashboards, force dashboard template type
                            genericThumbnailEvent.ThumbnailType = EThumbnailType.DashboardTemplate;
                            break;
                    }

                    SessionBus?.Publish(genericThumbnailEvent);
                }
                else
                {
                    MessageService?.ShowError("Unable to generate thumbnail", null);
                }
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs on every navigation to this route, including a change of id while the page stays
        /// mounted. The investigation is resolved first so that the tenant and project are in place
        /// before the notebook is compared. On a first visit CurrentNotebook is still null, and the
        /// first render does the load.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
	        await SwitchInvestigationIfNeeded();
	        
            if (CurrentNotebook != null)
	        {
                // A different notebook: apply the query tab and flag a reload, which
                // OnAfterRenderAsync carries out.
                if (CurrentNotebook.NotebookId != NotebookId)
                {
                    // A new process was selected
                    SwitchToTabIfNeeded();
                
                    AnalysisReloading = true;                 
                    await Task.Delay(1);                  
                    await InvokeAsync(StateHasChanged);                  
                } 
                else
                {
                    // Same notebook: only the block part of the route can have changed, so just
                    // scroll to it.
                    ScrollToBlockIfPresent();
                }
	        }
        }

        /// <summary>
        /// In app mode with an app item id and no app loaded, navigation is handed to the
        /// application state and the investigation is not resolved here. Otherwise the
        /// investigation is looked up in the loaded project. If it is not there, the project is
        /// found by analysis id, then the tenant and project are loaded. Both an unknown analysis
        /// and a tenant missing from the user's tenant list lead to /notfound.
        /// </summary>
        private async Task SwitchInvestigationIfNeeded()
        {
	        // Handle app mode navigation first
	        if (ApplicationState.ValdetorAppMode && 
	            AppItemId.HasValue && 
	            AppItemId.Value != Guid.Empty && 
	            ApplicationState.CurrentApp == null)
	        {
		        await ApplicationState.NavigateToAppItem(AppItemId.Value);
		        return;
	        }
	        
            var investigation = ApplicationState.ApplicationStateContainer?.CurrentProject?.FindInvestigationFromNotebook(NotebookId);

            if (investigation == null)
            {
                //Not loaded. Check if this is a share link and project is not loaded
                var project = DbService?.Database.Projects.FindByAnalysis(NotebookId);

                if (project != null)
                {
                    if (!ApplicationState.HasTenant() || ApplicationState.GetCurrentTenantId() != project.TenantId)
                    {
                        var tenant = DbService?.Database.Permissions.TenantList.FirstOrDefault(x => x.TenantId == project.TenantId);

                        if (tenant == null)
                        {
                            // This is not a valid tenant for the user
                            Navigator.NavigateTo("/notfound", false, replace: false);
                            return;
                        }

                        // The tenant must be loaded before its project.
                        await ApplicationState.LoadTenant(project.TenantId, false);
	                }

	                await ApplicationState.LoadProjectWithProgress(project.ProjectId);
	                CurrentProject = ApplicationState.ApplicationStateContainer?.CurrentProject;

	                investigation = CurrentProject?.FindInvestigationFromNotebook(NotebookId);
                }
            }

            if (investigation != null)
            {
                //Loaded
                if (CurrentInvestigation?.InvestigationId != investigation.InvestigationId)
                {
                    CurrentInvestigation = investigation;
                    // An empty dataset id means no dataset, so the investigation cannot be the
                    // base-knowledge one. This flag is only recomputed when the investigation
                    // changes.
                    if (investigation.DatasetId != Guid.Empty)
                    {
                        var baseKnowledgeInvestigation = DbService?.Database.Investigations.GetBaseKnowledgeInvestigation(investigation.DatasetId);
                        IsBaseKnowledge = baseKnowledgeInvestigation?.InvestigationId == investigation.InvestigationId;
                    }
                    else
                    {
                        IsBaseKnowledge = false;
                    }
                }
                
            }
            else
            {
                Navigator.NavigateTo("/notfound", false, replace:false);
            }            
        }

        /// <summary>
        /// This handles the UI updates to support changes in the parameters that were supplied with the page.
        /// </summary>
        private async Task UpdateNotebookAsync(bool firstRender = false)
        {
            try
            {
	            // Reloads only on the first render or when the route's notebook differs from the
	            // loaded one. The order matters: load, refresh, scroll, then apply the query tab
	            // so that it overrides the notebook's saved view.
	            if (firstRender || CurrentNotebook == null || CurrentNotebook.NotebookId != NotebookId)
	            {
		            if (CurrentNotebook != null)
		            {
		                CurrentNotebook.OutputBlock.ExecutedEvent -= OutputBlock_ExecutedEvent;
		                CurrentNotebook.OutputBlock.ClearedEvent -= OutputBlock_ExecutedEvent;
		            }

		            CurrentDashboard = null;
		            CurrentNotebook = null;

		            await SetCurrentNotebookAndDashboard();
		            await TriggerRefresh();
		            ScrollToBlockIfPresent();
		            SwitchToTabIfNeeded();
	            }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }
        }

        /// <summary>
        /// The tab query value is matched against ENotebookViewType names, case-sensitively. A
        /// missing or unrecognised value leaves the current view unchanged.
        /// </summary>
        private void SwitchToTabIfNeeded()
        {
            if (!string.IsNullOrWhiteSpace(TabName))
            {
                if (Enum.TryParse(TabName, out ENotebookViewType view))
                {
                    SwitchViewType(view);
                }
            }
        }

        /// <summary>
        /// Block elements use the id pattern block-{id}. The scroll is requested only when that id
        /// appears in the current URI.
        /// </summary>
        private void ScrollToBlockIfPresent()
        {
            if (Navigator.Uri.Contains($"{BlockId}"))
            {
                SessionBus?.Publish(new ScrollToElementEvent() { ElementId = $"block-{BlockId}" });
            }
        }

        /// <summary>
        /// Ready goes false and then true across two renders, so sidebar content bound to it is
        /// rebuilt.
        /// </summary>
        private async Task RefreshSidebar(RefreshSidebarEvent args)
        {
            Ready = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            Ready = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The handler is synchronous, so the render is requested without waiting for it.
        /// </summary>
        private void ToggleSidebar(ToggleLeftSidebarEvent args)
        {
            Collapsed = args.Collapsed;
            _ = Task.Delay(1);
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Process map settings are reset on every switch. The notebook is first looked up among
        /// the notebooks of every investigation in the project. Only non-USER roles fall back to an
        /// investigation's main notebook, and IsMainNotebook marks that case.
        /// </summary>
        private async Task SetCurrentNotebookAndDashboard()
        {
            CurrentProcessMapSettings = new ValdetorProcessMapSettings();
            var notebookList = CurrentProject
                ?.Investigations
                ?.SelectMany(n => n.NotebookList);
            ReadOnlyMode = IsReadOnly();
            
            if (CurrentNotebook != null)
            {
                // Unhooked before CurrentNotebook is replaced, so the previous notebook's output
                // block no longer calls this page.
                CurrentNotebook.OutputBlock.ExecutedEvent -= OutputBlock_ExecutedEvent;
                CurrentNotebook.OutputBlock.ClearedEvent -= OutputBlock_ExecutedEvent;
            }

            CurrentNotebook = notebookList?.FirstOrDefault(x => x.NotebookId == NotebookId);

            if (CurrentNotebook == null)
            {
	            if (ApplicationState.GetCurrentRole().IsCurrentRole((ValdetorRole)"USER"))
	            {
		            HasNotebooks = false;
	            }
	            else
	            {
		            CurrentNotebook = CurrentProject
			            ?.Investigations
			            ?.Select(n => n.MainNotebook)
			            ?.FirstOrDefault(x => x.NotebookId == NotebookId);
	            }
                
                if (CurrentNotebook != null)
                {
					IsMainNotebook = true;
                }
            }
            else
            {
                IsMainNotebook = false;
            }

            if (CurrentNotebook != null)
            {
                CurrentNotebook.OutputBlock.ExecutedEvent += OutputBlock_ExecutedEvent;
                CurrentNotebook.OutputBlock.ClearedEvent += OutputBlock_ExecutedEvent;

	            // A dashboard shares its id with the notebook it belongs to.
	            CurrentDashboard = CurrentProject?.Dashboards?.FirstOrDefault(x => x.DashboardId == CurrentNotebook.NotebookId);

                // A missing saved type opens as Explore. The normalised value is written back onto
                // the notebook object but is not saved here.
                if (CurrentNotebook.NotebookType == null)
                {
                    CurrentNotebookViewType = ENotebookViewType.Explore;
                    CurrentNotebook.NotebookType = (int?)ENotebookViewType.Explore;
                }
                else
                {
                    // The enum's zero value maps to Explore and Dashboard maps to Expanded; every
                    // other value is kept. For example, a notebook saved as Dashboard opens in the
                    // Expanded view.
                    var noteBookType = (ENotebookViewType)CurrentNotebook.NotebookType.Value;
                    noteBookType = noteBookType switch
                    {
                        default(ENotebookViewType) => ENotebookViewType.Explore,
                        ENotebookViewType.Dashboard => ENotebookViewType.Expanded,
                        _ => noteBookType
                    };
                    CurrentNotebookViewType = noteBookType;
                    CurrentNotebook.NotebookType = (int?)CurrentNotebookViewType;
                }
                SwitchToTabIfNeeded();
            }

            if (CurrentInvestigation?.MainNotebook?.OutputBlock != null)
            {
                // The investigation's main notebook also drives refreshes of this page when it
                // executes or is cleared.
                CurrentInvestigation.MainNotebook.OutputBlock.ExecutedEvent -= OutputBlock_ExecutedEvent;
                CurrentInvestigation.MainNotebook.OutputBlock.ClearedEvent -= OutputBlock_ExecutedEvent;
                CurrentInvestigation.MainNotebook.OutputBlock.ExecutedEvent += OutputBlock_ExecutedEvent;
                CurrentInvestigation.MainNotebook.OutputBlock.ClearedEvent += OutputBlock_ExecutedEvent;
            }

            // Ensure notebook is in executing list and priority is given to this notebook
            if (CurrentNotebook?.IsExecuted == false)
            {
                ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(CurrentNotebook);
            }

            // Clear the prompt when the analysis changes
            if (ValdetorChatBoxWrapperRef?.ChatBotPromptBoxRef != null)
            {
                await ValdetorChatBoxWrapperRef.ChatBotPromptBoxRef.ClearChatPrompt();
            }

            // Published even when no notebook was found, in which case the id is null.
            SessionBus?.Publish(new AnalysisSelectedEvent(CurrentNotebook?.NotebookId));
            SetSidebarContent();
        }

        /// <summary>
        /// InitialNotebook is the explorer's starting selection. The main notebook is used only
        /// when the current notebook is not in the investigation's regular list. The three bar
        /// events are published even when the values are null.
        /// </summary>
        private void SetSidebarContent()
        {
            if (CurrentNotebook != null)
            {
                InitialNotebook = CurrentInvestigation?.NotebookList
                    ?.FirstOrDefault(x => x.NotebookId == CurrentNotebook.NotebookId);

                if (InitialNotebook == null 
                    && CurrentNotebook.NotebookId == CurrentInvestigation?.MainNotebook?.NotebookId)
                {
                    InitialNotebook = CurrentInvestigation.MainNotebook;
                    IsMainNotebook = true;
                }
                else
                {
                    IsMainNotebook = false;
                }
            }
            else
            {
                InitialNotebook = null;
            }

            SessionBus.Publish(new UpdateInvestigationInformationBarEvent { Investigation = CurrentInvestigation});
            SessionBus.Publish(new UpdateDatasetInformationBarEvent { Dataset = GetInvestigationDataset(CurrentInvestigation?.DatasetId) });
            SessionBus.Publish(new UpdateExplorerSelectedEvent { Selected = CurrentNotebook?.NotebookId });
        }

        /// <summary>
        /// A null dataset id returns null without touching the database.
        /// </summary>
        private TblDataset GetInvestigationDataset(Guid? datasetId) 
        {
            if (datasetId != null)
            {
                return DbService?.Database?.Datasets?.Get((Guid)datasetId);
            }
            return null;
        }

		/// <summary>
		/// Any added panel switches this page to the Dashboard view. Scrolling the left layout body
		/// to the top happens only when the panel belongs to this page's dashboard.
		/// </summary>
		private async Task OnDashboardPanelAdd(AddDashboardPanelEvent args)
        {
	        SwitchTabsWhenPanelAdded();
	        
            if (CurrentDashboard != null 
                && CurrentNotebookViewType == ENotebookViewType.Dashboard 
                && CurrentDashboard.DashboardId == args.DashboardId
                && JSRuntime != null)
            {
	            await JSRuntime.InvokeVoidAsync("scrollToTop", "left-layout-body");				
            }
        }

        /// <summary>
        /// Release resources if no longer needed
        /// </summary>
        public void Dispose()
        {
            // Removes block event handlers and session bus subscriptions so a disposed page is no
            // longer called.
            if (CurrentNotebook != null)
            {
                CurrentNotebook.OutputBlock.ExecutedEvent -= OutputBlock_ExecutedEvent;
                CurrentNotebook.OutputBlock.ClearedEvent -= OutputBlock_ExecutedEvent;
            }

            if (CurrentInvestigation?.MainNotebook?.OutputBlock != null)
            {
                CurrentInvestigation.MainNotebook.OutputBlock.ExecutedEvent -= OutputBlock_ExecutedEvent;
                CurrentInvestigation.MainNotebook.OutputBlock.ClearedEvent -= OutputBlock_ExecutedEvent;
            }

            SubscriptionId?.ForEach(x => SessionBus?.Unsubscribe(x));
        }

        private void SaveProcessMapSettings(ValdetorProcessMapSettings processMapSettings)
        {
            CurrentProcessMapSettings = processMapSettings;
        }

        /// <summary>
        /// Switches the notebook type of the analysis.
        /// </summary>
        /// <param name="notebookType">The notebook type.</param>
        public void SwitchViewType(ENotebookViewType notebookType)
        {
	        if (notebookType == ENotebookViewType.Investigation)
	        {				
		        // Investigation is no longer a valid view
				CurrentNotebookViewType = ENotebookViewType.Notebook;
	        }
	        else
	        {
		        CurrentNotebookViewType = notebookType;
	        }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor can diff renders; changing them per render
        /// breaks component reuse. The main area stays empty until a notebook is set, and shows the
        /// loading component until the first render completes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-space-y-2 tw-flex tw-flex-col tw-overflow-hidden tw-justify-between");

            if (CurrentNotebook != null)
            {
                if (RenderNotebookComponent)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "tw-flex-1 tw-w-full tw-overflow-y-auto tw-flex tw-items-center tw-space-x-3");

                    builder.OpenComponent<ExploreView>(4);
                    builder.AddComponentParameter(5, "Notebook", CurrentNotebook);
                    builder.AddComponentParameter(6, "InitialViewType", (ENotebookViewType?)CurrentNotebookViewType);
                    builder.AddComponentParameter(7, "OnTabUpdated", EventCallback.Factory.Create<TabItem>(this, HandleTabUpdate));
                    builder.AddComponentParameter(8, "ProcessMapSettings", CurrentProcessMapSettings);
                    builder.AddComponentParameter(9, "OnNotebookPinned", EventCallback.Factory.Create<TabItem>(this, HandlePinNotebook));
                    builder.AddComponentParameter(10, "ReadOnly", ReadOnlyMode);
                    builder.AddComponentParameter(11, "IsBaseKnowledge", IsBaseKnowledge);
                    builder.AddComponentParameter(12, "OnProcessMapSettingsChanged", EventCallback.Factory.Create<ValdetorProcessMapSettings>(this, SaveProcessMapSettings));
                    // This reference is used by TriggerRefresh and by thumbnail capture; it stays
                    // null until ExploreView has rendered.
                    builder.AddComponentReferenceCapture(13, value => ExploreViewReference = (ExploreView)value);
                    builder.CloseComponent();

                    // While the setting is still null the panel is rendered and receives
                    // FullAccess.
                    if (CoPilotSetting != CoPilotSettingsEnum.Level_0)
                    {
                        builder.OpenComponent<AnalysisCopilotPanel>(14);
                        builder.AddComponentParameter(15, "NotebookId", (Guid?)NotebookId);
                        builder.AddComponentParameter(16, "CoPilotSetting", CoPilotSetting ?? CoPilotSettingsEnum.Level_4);
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "tw-h-full tw-w-full tw-flex tw-justify-center tw-items-center");
                    builder.OpenComponent<SuperLoadingComponent>(19);
                    builder.AddComponentParameter(20, "Text", L["Common.Loading"].Value);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            // Outside app mode the explorer is placed into the layout's sidebar section rather
            // than inside this page's markup.
            if (!ApplicationState.ValdetorAppMode)
            {
                builder.OpenComponent<SectionContent>(21);
                builder.AddComponentParameter(22, "SectionId", ValdetorUISections.InvestigationLayoutSideBar);
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(sidebarBuilder =>
                {
                    sidebarBuilder.OpenElement(24, "div");
                    sidebarBuilder.OpenComponent<ValdetorSidebar>(25);
                    sidebarBuilder.AddComponentParameter(26, "Collapsed", Collapsed);
                    sidebarBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(explorerBuilder =>
                    {
                        explorerBuilder.OpenComponent<InvestigationExplorer>(28);
                        explorerBuilder.AddComponentParameter(29, "InitialNotebook", InitialNotebook);
                        explorerBuilder.AddComponentParameter(30, "CurrentInvestigation", CurrentInvestigation);
                        explorerBuilder.CloseComponent();
                    }));
                    sidebarBuilder.CloseComponent();
                    sidebarBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }   
}
