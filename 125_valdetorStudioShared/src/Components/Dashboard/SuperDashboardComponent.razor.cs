/*
 * Renders one dashboard as a grid of panels, with a toolbar for image export, layout editing and
 * notes, and keeps that grid in step with events that other components publish on the session bus.
 * On initialization it subscribes handlers for panel add, update, remove, edit, selector edit and
 * copilot status events. Each handler ignores events for other dashboard ids. It also builds a
 * content generator from the current project, tenant and user. After the first render it queues
 * the notebooks that feed the panels for execution, generates each panel's content, marks the view
 * ready and then loads the copilot settings. Panel changes flow into the in-memory Dashboard, into
 * the SuperDashboard child captured by reference, and into the database through DashboardPanelIO;
 * the edit dialogs share CurrentDashboardPanel and their visibility flags.
 */
using valdetor.Actions;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Roles;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Dashboard;
using valdetor.Studio.Dashboard.Panels.Alert;
using valdetor.Studio.Dashboard.Panels.Note;
using valdetor.Studio.Shared.Components.Alerts;
using valdetor.Studio.Shared.Components.Copilot;
using valdetor.Studio.Shared.Components.Recommendation;
using valdetor.Studio.Shared.Pages.Dashboards;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.SolutionIO;
using valdetor.Studio.Helpers;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    public class SuperDashboardComponent : ComponentBase, IDisposable
    {
        private const string CONTAINER_DIRECTORY = "thumbnails/analysis";

        #region Events

        /// <summary>
        /// Session bus callbacks are void-returning wrappers around the Task-based handlers further
        /// down, so the bus cannot await them. Each one only starts its handler, and the handler
        /// itself decides whether the event concerns this dashboard by comparing DashboardId.
        /// </summary>
        async void HandleOnAddDashboardPanelEvent(AddDashboardPanelEvent x) => await AddDashboardPanel(x);

        async void HandleOnUpdateDashboardPanelEvent(UpdateDashboardPanelEvent x) => await UpdateDashboardPanel(x);

        async void HandleOnRemoveDashboardPanelEvent(RemoveDashboardPanelEvent x) => await RemoveDashboardPanel(x);

        async void HandleOnAddCustomDashboardPanelEvent(AddCustomDashboardPanelEvent x) => await AddCustomDashboardPanel(x);

        async void HandleOnEditDashboardPanelEvent(EditDashbaordPanelEvent e) => await HandleOnDashboardPanelHeaderSelected(e);

        async void HandleEditSelectorEventWrapper(EditSelectorEvent e) => await HandleEditSelectorEvent(e);

        async void HandleOnRemovedDashboardPanelEventGlobal(RemovedDashboardPanelEvent x) => await DashboardPanelRemoved(x);

        async void HandleOnEditDashboardNoteEvent(EditDashboardNoteEvent e) => await HandleOnDashboardNotePanelHeaderSelected(e);

        async void HandleOnDashboardStatusChangedWrapper(UpdateDashboardCopilotStatusEvent e) => await HandleOnDashboardStatusChanged(e);

        #endregion

        #region Parameters

        /// <summary>
        /// The Application State
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Parameter that outlines the dashboard to display.
        /// </summary>
        [Parameter] public required ValdetorDashboard Dashboard { get; set; }

        /// <summary>
        /// Parameter that outlines the view type of the dashboard (for PDF or PDF).
        /// </summary>
        [Parameter] public EDashboardType DashboardType { get; set; } = EDashboardType.General;

        /// <summary>
        /// The title of the this dashboard instance, typically this is also the dashboard title. However if this dashboard
        /// is used inside the explorer then this title could be the title of the parent notebook.
        /// </summary>
        [Parameter] public string? Title { get; set; }

        /// <summary>
        /// The class name / markup of the panel content drag handle.
        /// </summary>
        public string PanelDragHandleClassName { get; set; } = "panel-drag-handle";

        /// <summary>
        /// Show Add Dashboard Panel Icon
        /// </summary>
        [Parameter] public bool ShowAddDashboardPanelIcon { get; set; }

        /// <summary>
        /// Show Add Templated Dashboard Panel Icon
        /// </summary>
        [Parameter] public bool ShowAddTemplatedDashboardPanelIcon { get; set; }

        /// <summary>
        /// On add panel dialog submit, returns true if event args are not null.
        /// </summary>
        [Parameter] public EventCallback<bool> OnAddPanelClicked { get; set; }

        /// <summary>
        /// On add templated panel dialog submit, returns true if event args are not null.
        /// </summary>
        [Parameter] public EventCallback<bool> OnAddTemplatedPanelClicked { get; set; }

        /// <summary>
        /// API Enable Dashboard Copilot flag
        /// </summary>
        [Parameter] public bool EnableDashboardCoPilot { get; set; } = false;

        /// <summary>
        /// On update dashboard page
        /// </summary>
        [Parameter] public EventCallback UpdatePage { get; set; }

        /// <summary>
        /// Disables editing of the dashboard completely.
        /// </summary>
        [Parameter] public bool DisableControls { get; set; } = false;

        /// <summary>
        /// Removes the default empty state.
        /// </summary>
        [Parameter] public bool DisableEmptyState { get; set; } = false;

        /// <summary>
        /// Message to display when the default empty state is disabled.
        /// </summary>
        [Parameter] public string? DisableEmptyStateMessage { get; set; }

        /// <summary>
        /// Notebook The notebook can be empty if not in a notebook scope.
        /// </summary>
        /// <value></value>
        [Parameter] public ValdetorNotebook? Notebook { get; set; }

        #endregion

        #region Injections

        /// <summary>
        /// Used both to subscribe the handlers in OnInitializedAsync and to publish
        /// RefreshDashboardPanelEvent and ExportDashboardImageEvent.
        /// </summary>
        [Inject] required public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Its Database is handed to a new DashboardPanelIO on every save, and to a BlockIO when a
        /// selector block is saved.
        /// </summary>
        [Inject] required public ValdetorDbService DbService { get; set; }

        [Inject] required public ILogger<SuperDashboardComponent> Log { get; set; }

        [Inject] required public MessageService MessageService { get; set; }

        /// <summary>
        /// Wraps the first-render load in OnAfterRenderAsync in a logged action that is marked as a
        /// success or failure.
        /// </summary>
        [Inject] required public ActionLogScopedService ActionLogScoped { get; set; }

        [Inject] required public NavigationManager Navigator { get; set; }

        [Inject] required public IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Supplies the toolbar, loading and dialog texts by resource key during rendering.
        /// </summary>
        [Inject] required public IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        public string Status { get; set; }

        /// <summary>
        /// Given a fresh Guid suffix in OnInitializedAsync and used as the DOM id of the grid area,
        /// so two dashboard instances on one page never share an id.
        /// </summary>
        public string SuperdashboardContainerId { get; private set; } = string.Empty;

        /// <summary>
        /// Passed unchanged to the update panel dialog; this class only creates the dictionary.
        /// </summary>
        private Dictionary<Guid, string> CurrentDashboardPanelNames { get; set; } = new Dictionary<Guid, string>();

        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it stays null until the grid has
        /// rendered once, which happens only when the dashboard is non-empty and Ready. Most
        /// callers test it for null; the two removal handlers throw instead, which lands in their
        /// catch blocks.
        /// </summary>
        public SuperDashboard SuperDashboardRef { get; set; }

        /// <summary>
        /// Created in OnInitializedAsync and replaced with a new instance on each call to
        /// SavePanelsToDatabase.
        /// </summary>
        public DashboardPanelIO DashboardPanelIO { get; private set; } = null!;

        /// <summary>
        /// Holds the ids returned by SessionBus.Subscribe so Dispose can unsubscribe them; it stays
        /// null when no session bus was injected.
        /// </summary>
        public List<Guid> Subscriptions { get; private set; }

        /// <summary>
        /// Set only by CheckEmpty. It starts false, so before the first check the component treats
        /// the dashboard as non-empty and shows the loading overlay rather than the empty state.
        /// </summary>
        public bool IsEmpty { get; set; } = false;

        /// <summary>
        /// True when at least one panel reads from an input block; it decides whether the
        /// investigation filter and the divider for unauthorized users are drawn.
        /// GetDashboardInvestigations can reset it to false as a side effect.
        /// </summary>
        public bool HasPanels { get; private set; } = false;

        /// <summary>
        /// True when the blocks behind the panels belong to more than one investigation; while it
        /// is true the copilot panel is not rendered.
        /// </summary>
        public bool HasMultipleInvestigationPanels { get; private set; } = false;

        /// <summary>
        /// Set in HandleDashboardLoaded; until then a non-empty dashboard is covered by a loading
        /// overlay.
        /// </summary>
        public bool InitialLoad { get; set; } = false;

        /// <summary>
        /// Formed from the dashboard id in OnInitializedAsync, used as the id of the scrolling div
        /// around the grid, and returned by GetContainerId.
        /// </summary>
        public string DashboardContainerId { get; set; } = string.Empty;

        /// <summary>
        /// Set after the first-render panel content generation; the grid component is not rendered
        /// before this is true.
        /// </summary>
        public bool Ready { get; private set; } = false;

        public bool ShowAddRecommendationPanelDialog { get; private set; }

        public bool ShowAddAlertPanelDialog { get; private set; }

        /// <summary>
        /// Layout edit state. The grid receives its negation as StaticMode, and the toolbar shows
        /// either the finish or the edit layout button depending on it.
        /// </summary>
        public bool EditMode { get; private set; }

        /// <summary>
        /// Read only when a new DashboardContentGenerator is constructed, so toggling it changes
        /// panel content only after the generator is rebuilt in LoadDashboardPanels or
        /// HandleEditPanel.
        /// </summary>
        public bool DebugMode { get; private set; }

        public bool NoteDialogVisible { get; private set; }

        /// <summary>
        /// Becomes true only after the shared-link scroll in OnAfterRenderAsync has run; while it
        /// is false, each render starts the background scroll check again.
        /// </summary>
        public bool Scrolled { get; private set; }

        /// <summary>
        /// Shows the investigation notebook dialog for FilterInvestigation's main notebook; closing
        /// that dialog goes through OnCloseInvestigationDialog.
        /// </summary>
        public bool ShowInvestigationNotebook { get; private set; }

        public ValdetorInvestigation? FilterInvestigation { get; private set; }

        /// <summary>
        /// Shared by the note, update and selector dialogs. Each of their close methods resets it
        /// to null, so code that still needs the panel after closing must capture it first, as
        /// HandleSelectorBlockUpdated does.
        /// </summary>
        public DashboardPanelBase? CurrentDashboardPanel { get; private set; }

        public bool UpdateDashboardPanelDialogVisible { get; private set; }

        /// <summary>
        /// This flag and the two fields below are set together when the multi-column selector
        /// editor opens and are cleared together in CloseEditSelectorDialog; the editor dialog is
        /// rendered only when this flag is true and a block is present.
        /// </summary>
        public bool EditSelectorDialogVisible { get; private set; }

        public DashboardBlock? CurrentBlockForSelectorEdit { get; private set; }

        public ValdetorNotebook? CurrentNotebookForSelectorEdit { get; private set; }

        /// <summary>
        /// Rebuilt in OnInitializedAsync, LoadDashboardPanels and HandleEditPanel with the current
        /// project, tenant, user and DebugMode; CreatePanelWithContent throws when it is null.
        /// </summary>
        public DashboardContentGenerator? DashboardContentGenerator { get; private set; }

        /// <summary>
        /// Tenant copilot level read from the application state; Level_0 hides the copilot whatever
        /// else is configured.
        /// </summary>
        public CoPilotSettingsEnum CoPilotSetting { get; private set; }

        /// <summary>
        /// Combined result of the tenant level, the EnableDashboardCoPilot parameter and the
        /// dashboard's initial copilot status, recomputed by LoadCoPilotSettings and by copilot
        /// status events.
        /// </summary>
        public bool ShowValdetorCopilot { get; set; }

        /// <summary>
        /// The null-conditional calls make disposal a no-op when initialization never subscribed,
        /// for example when SessionBus was missing or Dashboard was null.
        /// </summary>
        public void Dispose() {
            Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
        }

        /// <summary>
        /// Runs once before the first render. A null Dashboard throws inside the try, so the error
        /// is shown and no subscriptions or generator are created; BuildRenderTree then shows the
        /// not available message.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            // Assigned before the try so the grid area always has an id, even when initialization
            // fails.
            SuperdashboardContainerId = $"super_dashboard_Container_{Guid.NewGuid()}";
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                DashboardContainerId = $"dashboard-container-{Dashboard.DashboardId}";
                DashboardPanelIO = new DashboardPanelIO(DbService.Database);

                // Every handler subscribed here receives events for all dashboards on the session
                // and filters by id itself.
                if (SessionBus != null) {
                    Subscriptions = new List<Guid> {
                        SessionBus.Subscribe<AddDashboardPanelEvent>(HandleOnAddDashboardPanelEvent),
                        SessionBus.Subscribe<UpdateDashboardPanelEvent>(HandleOnUpdateDashboardPanelEvent),
                        SessionBus.Subscribe<RemoveDashboardPanelEvent>(HandleOnRemoveDashboardPanelEvent),
                        SessionBus.Subscribe<AddCustomDashboardPanelEvent>(HandleOnAddCustomDashboardPanelEvent),
                        SessionBus.Subscribe<EditDashbaordPanelEvent>(HandleOnEditDashboardPanelEvent),
                        SessionBus.Subscribe<EditSelectorEvent>(HandleEditSelectorEventWrapper),
                        SessionBus.Subscribe<RemovedDashboardPanelEvent>(HandleOnRemovedDashboardPanelEventGlobal),
                        SessionBus.Subscribe<EditDashboardNoteEvent>(HandleOnEditDashboardNoteEvent),
                        SessionBus.Subscribe<UpdateDashboardCopilotStatusEvent>(HandleOnDashboardStatusChangedWrapper),
                    };
                }

                // The generator receives DebugMode as it is at construction, which is false at
                // this point.
                DashboardContentGenerator = new DashboardContentGenerator(
                    ApplicationState.GetCurrentProjectId(),
                    ApplicationState.GetCurrentTenantId(),
                    ApplicationState.GetCurrentUserId(),
                    ApplicationState.GetCurrentUserDisplayName(),
                    DebugMode
                );
            } catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Re-reads the tenant level on every event. Level_0 always hides the copilot; otherwise
        /// the event status picks the outcome: for example CopilotCollapsed with a non-zero level
        /// shows the panel and sets the collapsed flag to true, while NoCopilot hides it. Unlike
        /// LoadCoPilotSettings, this path does not consult EnableDashboardCoPilot.
        /// </summary>
        private async Task HandleOnDashboardStatusChanged(UpdateDashboardCopilotStatusEvent e) {
            if (e.DashboardId == Dashboard.DashboardId) {
                CoPilotSetting = await ApplicationState.GetTenantCopilotLevel();
                if (CoPilotSetting != CoPilotSettingsEnum.Level_0) {
                    switch (e.Status) {
                        case CopilotInitialStatusEnum.CopilotExpanded:
                            ShowValdetorCopilot = true;
                            ApplicationState.CopilotPanelCollapsed = false;
                            // The short delay yields before the render request, and InvokeAsync
                            // moves StateHasChanged onto the renderer's context, because bus
                            // events can arrive from outside it. The same pair closes most
                            // handlers in this class.
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                            break;

                        case CopilotInitialStatusEnum.CopilotCollapsed:
                            ShowValdetorCopilot = true;
                            ApplicationState.CopilotPanelCollapsed = true;
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                            break;

                        case CopilotInitialStatusEnum.NoCopilot:
                            ShowValdetorCopilot = false;
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                            break;
                    }
                } else {
                    ShowValdetorCopilot = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Applies three rules in order: the tenant level must not be Level_0,
        /// EnableDashboardCoPilot must be true, and the dashboard's InitialCopilotStatus must not
        /// be NoCopilot. Example: a non-zero level, the parameter set and status CopilotCollapsed
        /// gives a visible, collapsed copilot; Level_0 gives a hidden one whatever the other two
        /// are.
        /// </summary>
        private async Task LoadCoPilotSettings() {
            CoPilotSetting = await ApplicationState.GetTenantCopilotLevel();
            ShowValdetorCopilot = CoPilotSetting != CoPilotSettingsEnum.Level_0;

            if (ShowValdetorCopilot) {
                // Only narrows the result: a tenant at Level_0 stays hidden even when the
                // parameter is true.
                ShowValdetorCopilot = EnableDashboardCoPilot;
            }

            // Overrides both earlier rules for this dashboard.
            if (Dashboard.InitialCopilotStatus == CopilotInitialStatusEnum.NoCopilot) {
                ShowValdetorCopilot = false;
            }

            // The collapsed flag is written even when the copilot ends up hidden; any other status
            // leaves ApplicationState.CopilotPanelCollapsed unchanged.
            if (Dashboard.InitialCopilotStatus == CopilotInitialStatusEnum.CopilotCollapsed) {
                ApplicationState.CopilotPanelCollapsed = true;
            } else if (Dashboard.InitialCopilotStatus == CopilotInitialStatusEnum.CopilotExpanded) {
                ApplicationState.CopilotPanelCollapsed = false;
            }

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called by the Singleton service when the dashboard panel has been removed.
        /// </summary>
        /// <param name="removedEvent"></param>
        /// <returns></returns>
        private async Task DashboardPanelRemoved(RemovedDashboardPanelEvent removedEvent) {
            // Removes the panel from both the in-memory dashboard and the rendered grid. Each
            // removal is guarded by an existence check, so a repeated event for the same panel
            // does nothing except re-run CheckEmpty.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                if (removedEvent == null) {
                    Log.LogWarning("Remove dashboard panel event args are null.");
                    return;
                }

                // Events for other dashboards fall through without any change.
                if (Dashboard.DashboardId == removedEvent.DashboardId) {
                    bool panelExists = Dashboard.DashboardPanels.Any(x => x.Id == removedEvent.PanelId);

                    if (panelExists) {
                        Dashboard.RemoveDashboardPanel(removedEvent.PanelId);
                    }

                    // When the grid has not rendered yet, this throws after the model removal
                    // above has already happened, and CheckEmpty is not reached; the catch shows
                    // the error.
                    ArgumentNullException.ThrowIfNull(SuperDashboardRef, "SuperDashboardRef");
                    ArgumentNullException.ThrowIfNull(SuperDashboardRef.DashboardPanels, "SuperDashboardRef.DashboardPanels");

                    bool searchPanel = SuperDashboardRef.DashboardPanels.Any(x => x.Id == removedEvent.PanelId);

                    if (searchPanel) {
                        await SuperDashboardRef.RemovePanel(removedEvent.PanelId);
                    }

                    // Recomputes IsEmpty, so removing the last panel switches the view to the
                    // empty state.
                    await CheckEmpty();
                }
            } catch(Exception ex) {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens the note dialog for the selected note panel.
        /// </summary>
        /// 
        /// <param name="args"></param>
        /// <returns></returns>
        private async Task HandleOnDashboardNotePanelHeaderSelected(EditDashboardNoteEvent args) {
            // A null Dashboard makes the comparison false. When no panel matches the id,
            // CurrentDashboardPanel is null and the note dialog opens without an input panel.
            if (Dashboard?.DashboardId == args.DashboardId) {
                CurrentDashboardPanel = Dashboard.DashboardPanels.FirstOrDefault((DashboardPanelBase d) => d.Id == args.PanelId);
                NoteDialogVisible = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Callback from the note dialog. The dialog is closed first, which clears
        /// CurrentDashboardPanel, and then the returned panel's content is regenerated and pushed
        /// to the grid through HandleEditPanel.
        /// </summary>
        private async Task OnNotePanelUpdate(DashboardPanelBase panel) {
            if (panel == null) {
                return;
            }

            await CloseDashboardNoteDialog();
            await HandleEditPanel(new List<DashboardPanelBase> { panel });
        }

        /// <summary>
        /// Hides the note dialog and drops the selected panel so the next open starts from whatever
        /// the opener sets.
        /// </summary>
        private async Task CloseDashboardNoteDialog() {
            NoteDialogVisible = false;
            CurrentDashboardPanel = null!;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Opens the matching edit dialog for the selected panel.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private async Task HandleOnDashboardPanelHeaderSelected(EditDashbaordPanelEvent args) {
            // Check notebook dashboard block panel if this is for this dashboard.
            if (Dashboard?.DashboardId == args.DashboardId) {
                // Chooses one of three dialogs. Note panels are forwarded to the note dialog.
                // Panels whose block uses SelectorMultiColumns, with a loaded parent block, parent
                // output and parent notebook, open the selector editor. Every other case,
                // including a panel id that matches nothing, opens the general update dialog.
                CurrentDashboardPanel = Dashboard.DashboardPanels?.FirstOrDefault((DashboardPanelBase d) => d.Id == args.PanelId);
                // Note panels are recognized by their display component type and re-dispatched as
                // an EditDashboardNoteEvent carrying the same dashboard, notebook and panel ids.
                if (CurrentDashboardPanel != null && CurrentDashboardPanel.GetDisplayComponentType() == typeof(DashboardNoteComponent)) {
                    var newEvent = new EditDashboardNoteEvent {
                        DashboardId = args.DashboardId,
                        NotebookId = args.NotebookId,
                        PanelId = args.PanelId
                    };
                    await HandleOnDashboardNotePanelHeaderSelected(newEvent);
                } else {
                    // Check if this panel has a SelectorMultiColumns that allows column selection.
                    if (CurrentDashboardPanel != null && CurrentDashboardPanel.InputBlockId != Guid.Empty) {
                        // The as cast yields null when the block is missing or is not a
                        // DashboardBlock, and the null-conditional test below then falls through
                        // to the update dialog.
                        var blockProject = ApplicationState.GetCurrentProject();
                        var dashboardBlock = blockProject?.FindBlockById(CurrentDashboardPanel.InputBlockId) as DashboardBlock;
                        
                        // Only multi-column selectors get the selector editor; other selector
                        // types use the update dialog.
                        if (dashboardBlock?.DataSelector is SelectorMultiColumns) {
                            // Validate parent block exists before attempting to edit
                            if (dashboardBlock.ParentBlock == null) {
                                // The editor is given the parent block and its OutputCaseView as
                                // parameters, so both must exist before it opens; each missing
                                // piece ends the handler with a message and no dialog.
                                MessageService.ShowError("Cannot edit panel: Parent calculator block not found. The analysis data may not be loaded.");
                                return;
                            }
                            
                            // Validate parent block has output data
                            if (dashboardBlock.ParentBlock.OutputCaseView == null) {
                                MessageService.ShowError("Cannot edit panel: Calculator output data not available. Please ensure the analysis has been executed and the data is loaded.");
                                return;
                            }
                            
                            // Set before the notebook lookup; when the notebook is not found the
                            // block stays assigned but the dialog flag remains false, so nothing
                            // renders.
                            CurrentBlockForSelectorEdit = dashboardBlock;
                            CurrentNotebookForSelectorEdit = blockProject?.FindParentNotebook(CurrentDashboardPanel.InputBlockId);
                            
                            if (CurrentNotebookForSelectorEdit != null) {
                                EditSelectorDialogVisible = true;
                                await Task.Delay(1);
                                await InvokeAsync(StateHasChanged);
                                return;
                            } else {
                                MessageService.ShowError("Cannot edit panel: Notebook not found.");
                                return;
                            }
                        }
                    }
                    
                    // Reached for non-note panels that do not qualify for the selector editor, and
                    // also when CurrentDashboardPanel is null, in which case the dialog receives a
                    // null InputPanel.
                    UpdateDashboardPanelDialogVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Handles multi-column selector edit requests from panels.
        /// </summary>
        private async Task HandleEditSelectorEvent(EditSelectorEvent args) {
            // Opened from the panel itself rather than from the header. The block comes with the
            // event instead of being looked up, and the notebook is found by the event's
            // NotebookId. The same parent block and output checks as the header path apply.
            try {
                if (Dashboard?.DashboardId != args.DashboardId) {
                    return;
                }

                CurrentDashboardPanel = Dashboard.DashboardPanels?.FirstOrDefault((DashboardPanelBase d) => d.Id == args.PanelId);
                // A block that is not a DashboardBlock becomes null here and is rejected just
                // below.
                CurrentBlockForSelectorEdit = args.DashboardBlock as DashboardBlock;

                if (CurrentBlockForSelectorEdit == null) {
                    MessageService.ShowError("Cannot edit selector: Dashboard block not found.");
                    return;
                }

                // Validate parent block exists
                if (CurrentBlockForSelectorEdit.ParentBlock == null) {
                    MessageService.ShowError("Cannot edit selector: Parent calculator block not found. The analysis data may not be loaded.");
                    return;
                }

                // Validate parent block has output data
                if (CurrentBlockForSelectorEdit.ParentBlock.OutputCaseView == null) {
                    MessageService.ShowError("Cannot edit selector: Calculator output data not available. Please ensure the analysis has been executed and the data is loaded.");
                    return;
                }

                // The lookup runs only for an id that differs from Guid.Empty; when it is skipped,
                // the null check below tests whatever value the field already holds.
                if (args.NotebookId != Guid.Empty) {
                    CurrentNotebookForSelectorEdit = ApplicationState.GetCurrentProject()?.FindNotebookById(args.NotebookId.GetValueOrDefault());
                }

                if (CurrentNotebookForSelectorEdit == null) {
                    MessageService.ShowError("Cannot edit selector: Notebook not found.");
                    return;
                }

                EditSelectorDialogVisible = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            } catch (Exception ex) {
                Log.LogError(ex, "Error handling edit selector event");
                MessageService.ShowError("Error opening selector editor: " + ex.Message);
            }
        }

        /// <summary>
        /// Callback from the block editor. A DashboardBlock is saved under the notebook held for
        /// editing; this must happen before CloseEditSelectorDialog, which clears that notebook.
        /// The panel is then re-rendered with the new column selection.
        /// </summary>
        private async Task HandleSelectorBlockUpdated(BaseBlock updatedBlock) {
            try {
                if (updatedBlock is DashboardBlock dashboardBlock && CurrentNotebookForSelectorEdit != null) {
                    var blockIO = new BlockIO(DbService.Database);
                    // BlockIO.SaveBlock is called directly and not awaited as a task here; a
                    // failure is caught below and reported as a save error.
                    blockIO.SaveBlock(dashboardBlock, CurrentNotebookForSelectorEdit.NotebookId);
                    
                    Log.LogInformation("Selector block {BlockId} updated successfully", dashboardBlock.BlockId);
                }
                
                // Capture the panel before closing the dialog (which resets CurrentDashboardPanel to null)
                var panelToRefresh = CurrentDashboardPanel;
                
                // Clears the dialog state, including CurrentDashboardPanel, which is why the panel
                // was captured above.
                await CloseEditSelectorDialog();
                
                // Execute the panel edit process to refresh the content with new column selection
                // using the same logic as HandleEditPanel
                if (panelToRefresh != null) {
                    await HandleEditPanel(new List<DashboardPanelBase> { panelToRefresh });
                }
            } catch (Exception ex) {
                Log.LogError(ex, "Error updating selector block");
                MessageService.ShowError("Error saving selector changes: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets all four selector edit fields together so a later open cannot reuse a stale block
        /// or notebook.
        /// </summary>
        private async Task CloseEditSelectorDialog() {
            EditSelectorDialogVisible = false;
            CurrentDashboardPanel = null!;
            CurrentBlockForSelectorEdit = null;
            CurrentNotebookForSelectorEdit = null;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Edits the panel after user confirmed the property changes.
        /// </summary>
        /// <param name="panels"></param>
        /// <returns></returns>
        private async Task HandleEditPanel(List<DashboardPanelBase> panels) {
            // Closes the update dialog first, then regenerates content for each panel and pushes
            // it into the grid by id. Nothing is regenerated when the grid reference is null. A
            // panel whose input block no longer resolves to a DashboardBlock keeps its old
            // content, and that old content is still pushed.
            await CloseUpdateDashboardPanel();
            ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
            // Rebuilt so the new content reflects the current project, user and DebugMode.
            DashboardContentGenerator = new DashboardContentGenerator(ApplicationState.GetCurrentProjectId(), ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentUserDisplayName(), DebugMode);
            if (SuperDashboardRef != null) {
                var project = ApplicationState.GetCurrentProject();
                foreach (DashboardPanelBase panel in panels) {
                    if (!Dashboard.DashboardPanels.Any((panel) => panel.Id == panel.Id)) {
                       continue;
                    }
                    Dictionary<string, object> extraParameters = new Dictionary<string, object>();
                    // Alert panels receive every alert block in the project under the Alerts key,
                    // taken from GetAlertBlocks.
                    if (panel.GetDisplayComponentType() == typeof(AlertDashboardComponent)) {
                        List<AlertBlock> alertBlocks = GetAlertBlocks();
                        extraParameters.Add("Alerts", alertBlocks);
                    }

                    // Block-backed panels pass their parent notebook and DashboardBlock with the
                    // custom flag false; panels without an input block pass no notebook or block
                    // and the flag true, matching the customPanel argument of
                    // CreatePanelWithContent.
                    if (panel.InputBlockId != Guid.Empty) {
                        ValdetorNotebook valdetorNotebook = ApplicationState.GetCurrentProject().FindParentNotebook(panel.InputBlockId);
                        if (project.FindBlockById(panel.InputBlockId) is DashboardBlock dashboardBlock) {
                            panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, Dashboard, DashboardType, valdetorNotebook, dashboardBlock, null, false, false, extraParameters);
                        }
                    } else {
                        panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, Dashboard, DashboardType, null, null, null, false, true, extraParameters);
                    }

                    // The grid swaps in the new content for the panel with this id.
                    await SuperDashboardRef.UpdatePanelContent(panel.Id, panel.Content);
                }
            }
        }

        /// <summary>
        /// Cleans up after the panel edit dialog.
        /// </summary>
        /// <returns></returns>
        private async Task CloseUpdateDashboardPanel() {
            // Hides the update dialog and drops the selected panel; it is used for submit, close
            // and cancel alike.
            UpdateDashboardPanelDialogVisible = false;
            CurrentDashboardPanel = null!;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Adds a custom panel as a panel.
        /// </summary>
        /// 
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private async Task AddCustomDashboardPanel(AddCustomDashboardPanelEvent eventArgs) {
            // Places the incoming panel at the first free grid spot for its size, generates its
            // content as a custom panel, adds it to the model, saves it, and refreshes the grid.
            // For example a panel with SizeX 4 and SizeY 3 is passed as 4 and 3 to FindEmptySpace,
            // and the returned column and row become its position.
            if (eventArgs.DashboardId == Dashboard?.DashboardId) {
                // The size is read from the incoming panel, so the free-space search must come
                // before the panel is added to Dashboard.DashboardPanels.
                int sizeX = eventArgs.DashboardPanel.SizeX;
                int sizeY = eventArgs.DashboardPanel.SizeY;
                (int Column, int Row) emptySpace = DashboardHelper.FindEmptySpace(Dashboard.DashboardPanels, sizeX, sizeY);
                eventArgs.DashboardPanel.Column = emptySpace.Column;
                eventArgs.DashboardPanel.Row = emptySpace.Row;
                DashboardPanelBase createdPanel = CreatePanelWithContent(eventArgs.DashboardPanel, null, customPanel: true);
                Dashboard.AddDashboardPanel(createdPanel);
                List<DashboardPanelBase> newPanels = new List<DashboardPanelBase>();
                newPanels.Add(createdPanel);
                await SavePanelsToDatabase(newPanels);
                // Clears the recommendation dialog flag so that dialog is no longer rendered after
                // the panel is added.
                ShowAddRecommendationPanelDialog = false;
                await CheckEmpty();
                // When the dashboard was empty before, the grid does not exist yet; CheckEmpty has
                // flipped IsEmpty, and the next render creates the grid with the new panel list.
                if (SuperDashboardRef != null) {
                    await SuperDashboardRef.UpdateDashboard();
                }
            }
        }

        /// <summary>
        /// The first render drives the load. Notebooks are queued, panel content is generated on a
        /// pool thread, Ready is set and rendered, the action is logged as a success, and the
        /// copilot settings are read. On every render the shared-link scroll check is started again
        /// until it has run once.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender) {
            // Logged with the dashboard id and name, either of which is null when Dashboard is
            // null.
            var actionItems = ActionLogScoped?.StartLogAction("Load", $"{nameof(SuperDashboardComponent)}.{nameof(OnAfterRenderAsync)}", "Dashboard", Dashboard?.DashboardId, Dashboard?.Name);
            try {
                if (firstRender) {
                    await HandleDashboardLoaded();
                    // Runs on a pool thread, which is why LoadDashboardPanels requests its render
                    // through InvokeAsync.
                    await Task.Run(LoadDashboardPanels);
                    Ready = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ActionLogScoped?.OutcomeSuccess(actionItems);

                    // Read after Ready so the copilot decision is applied to an already rendered
                    // dashboard.
                    await LoadCoPilotSettings();
                }

                // Fire-and-forget task. For a URL containing ?shared=true on a dashboard that is
                // not notebook scoped, it waits one second, calls the JavaScript function
                // scrollToComponent with the dashboard's notebook-thumbnail element id, waits
                // another second, sets Scrolled and navigates to the plain dashboard route. In
                // every other case Scrolled stays false and the next render runs the check again.
                if (!Scrolled) {
                    _ = Task.Run(async () => {
                        if (Dashboard != null) {
                            // Notebook-scoped dashboards, those with a Notebook parameter, never
                            // take the scroll path.
                            if (Navigator.Uri.Contains("?shared=true") && !IsNotebookDashboard()) {
                                await Task.Delay(1000);

                                await JSRuntime.InvokeVoidAsync("scrollToComponent", $"notebook-thumbnail-{Dashboard.DashboardId}");

                                await Task.Delay(1000);
                                Scrolled = true;

                                // The target route has no shared query, so after this navigation
                                // the Contains test no longer matches.
                                Navigator.NavigateTo($"dashboards/{Dashboard.DashboardId}");
                                await Task.Delay(1);
                            } else {
                                Scrolled = false;
                            }
                        } else {
                            Scrolled = false;
                        }
                    });
                }
            } catch(Exception ex) {
                // Errors from the first-render path are logged through ILogger and marked as a
                // failed action; they are not shown to the user.
                ActionLogScoped?.OutcomeNotSuccess(actionItems);
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
            }
        }

        /// <summary>
        /// Replays the first-render path: notebooks are queued again, all panel content is
        /// regenerated and the copilot settings are reloaded. The bus subscriptions are not
        /// touched.
        /// </summary>
        public async Task RefreshDashboard() {
            await OnAfterRenderAsync(true);
        }

        /// <summary>
        /// Set by the grid's OnDashboardLoaded callback. Until then the grid wrapper carries the
        /// invisible class and a loading overlay covers it.
        /// </summary>
        public bool UILoaded { get; private set; } = false;

        /// <summary>
        /// Handles the UI load event, shows the UI
        /// </summary>
        /// <returns></returns>
        private async Task HandleDashboardUILoaded() {
            // Invoked by the SuperDashboard child once it has finished loading.
            UILoaded = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Marks the dashboard as loaded and queues the notebooks that feed its panels.
        /// </summary>
        /// <returns></returns>
        private async Task HandleDashboardLoaded() {
            // Sets InitialLoad, which removes the first loading overlay, and then queues the
            // notebooks behind the panels. It is also called after a filter submit so cleared
            // notebooks are queued again.
            InitialLoad = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            
            #region Queue Notebooks With Executing Panels
            try {
                if (Dashboard?.DashboardPanels != null) {
                    // The alert notebooks are queued first and passed on, so ExecuteOther does not
                    // queue the same notebooks a second time.
                    var blockNotebookMapping = ExecuteAlertPanelNotebooks();
                    ExecuteOther(blockNotebookMapping);
                }
            } catch(Exception ex) {
                MessageService?.ShowError(ex);
            }
            #endregion
        }

        /// <summary>
        /// Generates the content of all the dashboard panels.
        /// </summary>
        /// <returns></returns>
        private async Task LoadDashboardPanels() {
            // Generates content for every panel in place without touching the grid, since the grid
            // has not rendered yet and reads Dashboard.DashboardPanels when it does. CheckEmpty
            // runs before the null checks, so the empty state is decided even when there are no
            // panels or no project.
            try {
                DashboardContentGenerator = new DashboardContentGenerator(ApplicationState.GetCurrentProjectId(), ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentUserDisplayName(), DebugMode);
                // Runs before the project check, so a dashboard with panels but no current project
                // is still marked non-empty; its panels then keep their existing content.
                await CheckEmpty();
                if (Dashboard?.DashboardPanels == null) {
                    return;
                }

                var project = ApplicationState.GetCurrentProject();
                // Returning here still lets the caller set Ready, so the grid renders with
                // whatever content the panels already hold.
                if (project == null) {
                    return;
                }

                // Uses the same rules as HandleEditPanel: alert panels get the Alerts list, block
                // panels use their notebook and DashboardBlock, and panels without a block are
                // generated as custom.
                foreach (DashboardPanelBase panel in Dashboard.DashboardPanels) {
                    Dictionary<string, object> extraParameters = new Dictionary<string, object>();
                    if (panel.GetDisplayComponentType() == typeof(AlertDashboardComponent)) {
                        List<AlertBlock> alertBlocks = GetAlertBlocks();
                        extraParameters.Add("Alerts", alertBlocks);
                    }

                    if (panel.InputBlockId != Guid.Empty) {
                        ValdetorNotebook valdetorNotebook = ApplicationState.GetCurrentProject().FindParentNotebook(panel.InputBlockId);
                        if (project.FindBlockById(panel.InputBlockId) is DashboardBlock dashboardBlock) {
                            panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, Dashboard, DashboardType, valdetorNotebook, dashboardBlock, null, false, false, extraParameters);
                        }
                    } else {
                        panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, Dashboard, DashboardType, null, null, null, false, true, extraParameters);
                    }
                }

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            } catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Executes other panels, for now handles recommendations and data viewer panels
        /// Recommendation panels are not executable but create an input map from the notebook blocks.
        /// Data Viewer panels execute when the notebook executes and only if it is a dashboard execution
        /// </summary>
        /// <param name="alertNotebooks"></param>
        private void ExecuteOther(List<ValdetorNotebook> alertNotebooks) {
            // Collects the distinct input block ids of all panels and finds the notebooks that
            // hold them, minus the alert notebooks already handled. Each one that has not executed
            // is queued. Example: panels on blocks A, A and B give the ids A and B. If B's
            // notebook also holds an alert block, it is in alertNotebooks and is skipped here. A
            // null argument throws into the caller's catch.
            ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
            ArgumentNullException.ThrowIfNull(ApplicationState, "ApplicationState");

            // Any block that has an input area (panels) need to run.
            var blocks = Dashboard.DashboardPanels.Where(panel => panel.InputBlockId != Guid.Empty).Select(panel => panel.InputBlockId).Distinct().ToArray();

            if (blocks.Any()) {
                // Except compares notebooks with the default equality of ValdetorNotebook.
                var notebooks = ApplicationState.GetCurrentProject().GetAllNotebooksForBlocks(blocks).Except(alertNotebooks).ToList();
                foreach (var notebook in notebooks) {
                    if (!notebook.IsExecuted) {
                        ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(notebook);
                    }
                }
            }
        }

        /// <summary>
        /// Execute all Alert Panels
        /// </summary>
        /// <returns></returns>
        private List<ValdetorNotebook> ExecuteAlertPanelNotebooks() {
            // Acts only when at least one panel's exact runtime type is DashboardPanelAlert. It
            // then queues every unexecuted notebook in the project that holds an alert block, not
            // only those feeding panels. The full list, executed or not, is returned so
            // ExecuteOther can exclude it. It returns an empty list when there is no alert panel
            // or on error.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                ArgumentNullException.ThrowIfNull(Dashboard.DashboardPanels, "Dashboard.DashboardPanels");

                // GetType equality matches DashboardPanelAlert itself and not types derived from
                // it.
                if (Dashboard.DashboardPanels.Where(x => x.GetType() == typeof(DashboardPanelAlert)).Any()) {
                    List<ValdetorNotebook> notebookProfiles = GetAlertNotebooks();
                    foreach (ValdetorNotebook notebookProfile in notebookProfiles) {
                        if (!notebookProfile.IsExecuted) {
                            ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(notebookProfile);
                        }
                    }
                    // Already executed notebooks are included, so ExecuteOther skips them as well.
                    return notebookProfiles;
                }
                return new List<ValdetorNotebook>();
            }
            catch (Exception ex) {
                MessageService.ShowError(ex);
                return new List<ValdetorNotebook>();
            }
        }

        /// <summary>
        /// Set the dashboard to the edit mode where the layout is to be edited.
        /// The editing of the dashboard items is not enabled in this mode.
        /// </summary>
        /// <returns></returns>
        private async Task SetDashboardToEditMode() {
            // Renders the edit state first, then puts every panel's content component into forced
            // edit mode, and finally passes EditMode, true here, to the grid's SetStaticMode.
            // Panels whose ContainerReference is not a PanelContentComponent are left as they are.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                EditMode = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // ContainerReference is filled by the grid's own rendering, so panels not yet
                // rendered are skipped.
                foreach (var panel in Dashboard.DashboardPanels) {
                    if (panel.ContainerReference is PanelContentComponent component) {
                        component.ForceEditMode = true;
                        component.SetEditMode(true);
                    }
                }

                // The grid also receives StaticMode as !EditMode on the next render; this call
                // applies the change to the current grid immediately.
                if (SuperDashboardRef != null) {
                    await SuperDashboardRef.SetStaticMode(EditMode);
                }
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Set the dashboard to debug mode, showing extra information on the panels and the actual input BLock ID
        /// </summary>
        private async Task SetDashboardToDebugMode() {
            // Toggles DebugMode and then reapplies the current mode. From static mode this means
            // the static path runs again, which saves every panel. The new DebugMode reaches panel
            // content only when the content generator is next rebuilt.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");

                // Flips on each call, so two calls restore the previous value.
                DebugMode = !DebugMode;

                if (EditMode) {
                    await SetDashboardToEditMode();
                } else {
                    // going from edit mode to static mode is handled on this event.
                    await SetDashboardToStaticMode();
                }

            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Set the dashboard to the static read only mode, this to to review the layout. Once in this modeonly the panel size can be changed.
        /// </summary>
        private async Task SetDashboardToStaticMode() {
            // Leaves edit mode, saves all panels so positions and sizes changed during editing are
            // written, releases each panel component from forced edit mode, and passes EditMode,
            // false here, to the grid.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                // The save below is started but not awaited to completion, as SavePanelsToDatabase
                // runs the write on a pool thread.
                EditMode = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // save the panels to the database.
                await SavePanelsToDatabase(Dashboard.DashboardPanels);
                foreach (var panel in Dashboard.DashboardPanels) {
                    if (panel.ContainerReference is PanelContentComponent component) {
                        component.ForceEditMode = false;
                        component.SetEditMode(false);
                    }
                }

                if (SuperDashboardRef != null) {
                    await SuperDashboardRef.SetStaticMode(EditMode);
                }
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Verify state of empty.
        /// </summary>
        /// <returns></returns>
        private async Task CheckEmpty() {
            // Three cases: no panel array gives empty with no flags; a non-empty array clears
            // IsEmpty and computes HasPanels and the investigation count; an empty array gives
            // empty. Example: one block panel whose blocks map to two investigations ends with
            // IsEmpty false, HasPanels true and HasMultipleInvestigationPanels true.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                if (Dashboard?.DashboardPanels == null) {
                    IsEmpty = true;
                    HasPanels = false;
                    HasMultipleInvestigationPanels = false;
                } else if (Dashboard.DashboardPanels.Length != 0) {
                    IsEmpty = false;
                    HasPanels = CheckIfAnyDashboardBlockPanels(Dashboard.DashboardPanels);
                    // GetDashboardInvestigations can set HasPanels back to false when the blocks
                    // map to no investigation, overriding the value set on the line above. A null
                    // result compares as false.
                    HasMultipleInvestigationPanels = GetDashboardInvestigations()?.Count > 1 ? true : false;
                } else {
                    // This branch leaves HasMultipleInvestigationPanels at its previous value.
                    IsEmpty = true;
                    HasPanels = false;
                }
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            } catch(Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// True when at least one panel reads from an input block; an empty array gives false.
        /// </summary>
        private bool CheckIfAnyDashboardBlockPanels(DashboardPanelBase[] dashboardPanels) => dashboardPanels.Any(x => x.InputBlockId != Guid.Empty);

        #region Events Previous

        /// <summary>
        /// Adds a newly created panel from the panel builder.
        /// </summary>
        ///
        /// <param name="panelEvent"></param>
        ///
        /// <returns></returns>
        private async Task AddDashboardPanel(AddDashboardPanelEvent panelEvent) {
            // Acts only when the event targets this dashboard and carries a DashboardBlock; any
            // other block type is ignored without a message. After the panel is created, the empty
            // state is rechecked and the grid refreshed.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");

                if (panelEvent.DashboardId == Dashboard.DashboardId) {
                    // CreateDashboardPanel reports its own validation errors, so a block without a
                    // selector or panel type adds nothing here.
                    if (panelEvent.DashboardBlock is DashboardBlock dashboardBlock) {
                        await CreateDashboardPanel(dashboardBlock);
                        await CheckEmpty();
                        if (SuperDashboardRef != null) {
                            await SuperDashboardRef.UpdateDashboard();
                        }
                    }
                }
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Invoked when a dashboard panel is changed within a notebook.
        /// </summary>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task UpdateDashboardPanel(UpdateDashboardPanelEvent panelEvent) {
            // Regenerates the content of a panel changed elsewhere, saves it with the current user
            // as modifier, and publishes a refresh event for it. A panel whose input block
            // resolves to a DashboardBlock keeps the block; any other panel is regenerated as
            // custom.
            try {
                if (panelEvent.DashboardId == Dashboard?.DashboardId) {
                    // Events whose payload is not a DashboardPanelBase are dropped.
                    if (panelEvent.Panel is not DashboardPanelBase panelBase) {
                        return;
                    }
                    BaseBlock? inputBlock = null;
                    if (panelBase.InputBlockId != Guid.Empty) {
                        inputBlock = ApplicationState?.GetCurrentProject()?.FindBlockById(panelBase.InputBlockId);
                    }
                    DashboardPanelBase createdPanel = null;
                    if (inputBlock is DashboardBlock dashboardBlock) {
                        // CreatePanelWithContent mutates and returns the same object, so
                        // createdPanel and panelBase refer to one panel.
                        createdPanel = CreatePanelWithContent(panelBase, dashboardBlock);
                    } else {
                        createdPanel = CreatePanelWithContent(panelBase, null, customPanel: true);
                    }
                    // HandleOnDashboardPanelsChanged is async void, so the refresh event below is
                    // published without waiting for the save.
                    HandleOnDashboardPanelsChanged(new List<DashboardPanelBase> { createdPanel });
                    // The panel's own component refreshes in response to this event; this class
                    // does not push the content into the grid here.
                    SessionBus.Publish(new RefreshDashboardPanelEvent() { Panel = panelBase });
                }
                // Runs for every event, including those for other dashboards, because it sits
                // outside the id check.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Event handler for Remove Dashboard Panel signal, refresh the dashboard
        /// </summary>
        /// <param name="removeEvent"></param>
        /// <returns></returns>
        private async Task RemoveDashboardPanel(RemoveDashboardPanelEvent removeEvent) {
            // Same steps as DashboardPanelRemoved for the RemoveDashboardPanelEvent type: model
            // removal, grid removal and an empty check, each removal guarded by an existence test.
            // This handler changes only the in-memory dashboard and the grid; nothing here writes
            // to the database.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                if (removeEvent == null) {
                    Log.LogWarning("Remove dashboard panel event args are null.");
                    return;
                }

                // A null event was already rejected above with a warning; events for other
                // dashboards fall through.
                if (Dashboard.DashboardId == removeEvent.DashboardId) {
                    bool panelExists = Dashboard.DashboardPanels.Any(x => x.Id == removeEvent.PanelId);

                    if (panelExists) {
                        Dashboard.RemoveDashboardPanel(removeEvent.PanelId);
                    }

                    ArgumentNullException.ThrowIfNull(SuperDashboardRef, "SuperDashboardRef");
                    ArgumentNullException.ThrowIfNull(SuperDashboardRef.DashboardPanels, "SuperDashboardRef.DashboardPanels");

                    bool searchPanel = SuperDashboardRef.DashboardPanels.Any(x => x.Id == removeEvent.PanelId);

                    if (searchPanel) {
                        await SuperDashboardRef.RemovePanel(removeEvent.PanelId);
                    }

                    await CheckEmpty();
                }
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }


        /// <summary>
        /// Event handler that removes a panel from a notebook.
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private async Task RemoveNotebookDashboardPanel(RemoveDashboardPanelEvent eventArgs) {
            try {
                ArgumentNullException.ThrowIfNull(Notebook, "Notebook");
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                if (eventArgs.NotebookId == Notebook.NotebookId) {
                    DashboardPanelBase currentDashboardPanel = Dashboard.DashboardPanels.FirstOrDefault((DashboardPanelBase d) => d.Id == eventArgs.PanelId);
                    ArgumentNullException.ThrowIfNull(currentDashboardPanel, "currentDashboardPanel");
                    await ApplicationState.DeleteDashboardPanel(currentDashboardPanel, Dashboard);
                }
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Handles the add new panel when the dashboard is empty.
        /// </summary>
        /// <returns></returns>
        private async Task HandleEmptyDashboardAddNewPanel() {
            // Passes true to the parent's callbacks. When both flags are set, both callbacks run,
            // the plain panel one first.
            if (ShowAddDashboardPanelIcon) {
                await HandleOnAddDashboardPanelIconClicked();
            }
            if (ShowAddTemplatedDashboardPanelIcon) {
                await HandleOnAddTemplatedDashboardPanelIconClicked();
            }
        }

        /// <summary>
        /// On dashboard panels changed, save dashboard panels to db.
        /// </summary>
        /// <param name="panels"></param>
        private async void HandleOnDashboardPanelsChanged(List<DashboardPanelBase>? panels) {
            // Wired to the grid as an Action, hence async void. Every changed panel is stamped
            // with the current user as modifier before the batch is saved; a null or empty list
            // does nothing.
            if (panels != null && panels.Any()) {
                foreach (DashboardPanelBase panel in panels) {
                    // The stamp is applied in memory first so the saved rows carry it.
                    panel.ModifiedByUserId = ApplicationState.GetCurrentUserId();
                    panel.ModifiedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
                }
                await SavePanelsToDatabase(panels);
            }
        }

        /// <summary>
        /// Event handler for panel size change and save panels to DB
        /// </summary>
        /// <param name="panel"></param>
        /// <returns></returns>
        private async Task HandleOnPanelResized(DashboardPanelBase panel) {
            // Called by the grid when a panel's size changes. The panel body is refreshed so its
            // content lays out at the new size, and then only this panel is saved.
            if (panel == null) {
                return;
            }

            // Panels without a rendered PanelContentComponent skip the refresh but are still
            // saved.
            if (panel.ContainerReference is PanelContentComponent component) {
                await component.RefreshPanelBody();
            }

            await SavePanelsToDatabase(new List<DashboardPanelBase> { panel });
        }

        /// <summary>
        /// Handles dashboard filter compoenent submit event, if investigations are available then clear execution results of all corresponding notebooks
        /// </summary>
        /// <param name="investigations">Selected investigations as result of filter submit event</param>
        /// <returns></returns>
        private async Task HandleDashboardFilterDialogSubmit(List<ValdetorInvestigation> investigations) {
            // Clears the execution results of each selected investigation's main notebook and then
            // reruns HandleDashboardLoaded, which queues those now unexecuted notebooks again. A
            // null list does nothing; an empty list still reruns the load.
            if (investigations != null) {
                // Investigations without a main notebook are skipped by the null-conditional call.
                investigations.Select(x => x.MainNotebook).ToList().ForEach(x => x?.ClearExecuteAll());
                await HandleDashboardLoaded();
            }
        }

        /// <summary>
        /// Gets all the investigation blocks for the dashboard display
        /// </summary>
        /// <returns></returns>
        private List<ValdetorInvestigation> GetDashboardInvestigations() {
            // Maps the panels' input block ids to the investigations that own them. As a side
            // effect HasPanels is set to false when there is no panel array or no matching
            // investigation. Because the toolbar calls this while rendering, a render can change
            // HasPanels.
            try {
                if (Dashboard?.DashboardPanels != null) {
                    var blocks = Dashboard.DashboardPanels.Where(x => x.InputBlockId != Guid.Empty).Select(x => x.InputBlockId);
                    if (blocks != null) {
                        List<ValdetorInvestigation>? investigations = ApplicationState.GetCurrentProject().FindInvestigationsByBlockIds(blocks);
                        if (investigations != null) {
                            if (!investigations.Any()) {
                                // An empty result still returns the empty list; only the flag
                                // changes.
                                HasPanels = false;
                            }
                            return investigations;
                        }
                    }
                }
                HasPanels = false;
                return new List<ValdetorInvestigation>();
            } catch (Exception ex) {
                // Errors are logged through MessageService rather than shown, return an empty list
                // and leave HasPanels untouched.
                MessageService.LogError("GetDashboardInvestigations", ex);
                return new List<ValdetorInvestigation>();
            }
        }

        /// <summary>
        /// Creates a dashboard panel from the given dashboard block and saves it.
        /// </summary>
        /// <param name="dashboardBlock"></param>
        private async Task CreateDashboardPanel(DashboardBlock? dashboardBlock) {
            // Stops with a message when the block is null, has no data selector, or its selector
            // has no DefaultPanelType. Otherwise it builds a panel of that type, sizes and titles
            // it, positions it in free space, generates its content, adds it to the dashboard and
            // saves it.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");

                // The null case only reports; the else chain keeps the code below from touching a
                // null block.
                if (dashboardBlock == null) {
                    MessageService?.ShowError("DashboardBlock cannot be null.");
                }
                else if (dashboardBlock.DataSelector == null) {
                    string errorMessage = $"Cannot add panel: block '{dashboardBlock.Title}' (Id {dashboardBlock.BlockId}) has no data selector loaded yet. Try again in a moment or reload the dashboard.";
                    Log?.LogError(errorMessage + " | GetType=" + dashboardBlock.GetType().Name);
                    MessageService?.ShowError(errorMessage);
                }
                else if (string.IsNullOrEmpty(dashboardBlock.DataSelector.DefaultPanelType)) {
                    string errorMessage = $"Cannot add panel: block '{dashboardBlock.Title}' (Id {dashboardBlock.BlockId}) has no default panel type. The block's data selector ({dashboardBlock.DataSelector.GetType().Name}) must set DefaultPanelType.";
                    Log?.LogError(errorMessage);
                    MessageService?.ShowError(errorMessage);
                }
                else {
                    // The factory turns the selector's DefaultPanelType string into a concrete
                    // panel type.
                    var panel = DashboardPanelFactory.Instance.CreateDashboardPanel(dashboardBlock.DataSelector.DefaultPanelType);
                    // A type the factory does not know gives null, which throws here and is shown
                    // by the catch.
                    ArgumentNullException.ThrowIfNull(panel, "panel");
                    // A block with an error gets a panel of the panel type's default size, with
                    // no title, settings or options of its own.
                    panel.SizeX = panel.DefaultSizeX;
                    // Default sizes apply first, so a block with an error keeps them and skips
                    // everything in the block below.
                    panel.SizeY = panel.DefaultSizeY;

                    // Saved display settings override the size only with positive values. Example:
                    // PanelSizeX 6 and PanelSizeY 0 give SizeX 6 and SizeY equal to DefaultSizeY.
                    if (!dashboardBlock.HasError) {
                        if (!string.IsNullOrEmpty(dashboardBlock.DisplaySettings)) {
                            // A JSON result of null leaves the default size in place.
                            PanelSettings settings = JsonConvert.DeserializeObject<PanelSettings>(dashboardBlock.DisplaySettings);
                            if (settings != null) {
                                panel.SizeX = settings.PanelSizeX > 0 ? settings.PanelSizeX : panel.DefaultSizeX;
                                panel.SizeY = settings.PanelSizeY > 0 ? settings.PanelSizeY : panel.DefaultSizeY;
                            }
                        }

                        panel.Title = dashboardBlock.Title;
                        panel.Description = dashboardBlock.Description;
                        panel.CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
                        panel.CreatedByUserId = ApplicationState.GetCurrentUserId();

                        // Reloads the selector from the block's serialized operator settings
                        // before its FormatText and related values are copied below.
                        dashboardBlock.DataSelector.LoadSettingsFromText(dashboardBlock.SaveOperatorSettingsToString());
                        if (dashboardBlock.DataSelector is SelectorSingleValue selectorValue) {
                            panel.ExtraOptions = new Dictionary<string, object>() {
                                {"FormatText", selectorValue.FormatText}
                            };
                        }
                        // Each matching selector test replaces ExtraOptions entirely, so if more
                        // than one test matches, the last match wins.
                        if (dashboardBlock.DataSelector is SelectorSingleValueFromLabel selectorValueFromLabel) {
                            panel.ExtraOptions = new Dictionary<string, object>() {
                                {"FormatText", selectorValueFromLabel.FormatText ?? ""}
                            };
                        }
                        // Multi-column panels also carry the Reversed option taken from the
                        // selector's PanelDataReversed.
                        if (dashboardBlock.DataSelector is SelectorMultiColumns selectorMultiColumns) {
                            panel.ExtraOptions = new Dictionary<string, object>() {
                                {
                                    "FormatText", selectorMultiColumns.FormatText ?? "" 
                                },
                                {
                                    "Reversed", selectorMultiColumns.PanelDataReversed
                                }
                            };
                        }
                    }

                    // Every new panel gets a fresh id and is tied to this dashboard and to its
                    // source block.
                    panel.Id = Guid.NewGuid();
                    panel.DashboardId = Dashboard.DashboardId;
                    panel.InputBlockId = dashboardBlock.BlockId;

                    // The search uses the final size, after any display settings override, and
                    // runs before the panel joins the list, so it cannot collide with itself.
                    var emptySpace = DashboardHelper.FindEmptySpace(Dashboard.DashboardPanels, panel.SizeX, panel.SizeY);
                    panel.Column = emptySpace.Column;
                    panel.Row = emptySpace.Row;

                    // Content is generated with the DashboardBlock and no custom flag, and the
                    // panel is then both added and saved; a save failure does not remove it from
                    // the model.
                    DashboardPanelBase createdPanel = CreatePanelWithContent(panel, dashboardBlock);
                    Dashboard.AddDashboardPanel(createdPanel);
                    await SavePanelsToDatabase(new List<DashboardPanelBase> { createdPanel });
                }
            } catch (Exception ex) {
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Persists dashboard panel setting changes to DB
        /// </summary>
        /// <param name="panels">List of DashboardPanelBases to be saved. Ex: position, size changes</param>
        /// <returns></returns>
        private async Task SavePanelsToDatabase(IEnumerable<DashboardPanelBase> panels) {
            // Does nothing for an empty sequence. Otherwise it creates a fresh DashboardPanelIO,
            // starts SaveAll on a pool thread without awaiting it, and requests a render. The
            // method returns before the write finishes, and the catch here covers only the
            // argument checks and scheduling.
            try {
                ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
                ArgumentNullException.ThrowIfNull(panels, "panels");

                if (panels.Any()) {
                    // Replaces the instance made in OnInitializedAsync on every save.
                    DashboardPanelIO = new DashboardPanelIO(DbService.Database);
                    // The sequence is enumerated by SaveAll on the pool thread, after this method
                    // has moved on.
                    _ = Task.Run(() => {
                        DashboardPanelIO.SaveAll(panels);
                    });
                    // The render request follows immediately, not after the save.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            } catch (Exception e) {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Lets the parent open its add panel dialog; true is always passed.
        /// </summary>
        private async Task HandleOnAddDashboardPanelIconClicked() {
            await OnAddPanelClicked.InvokeAsync(true);
        }

        private async Task HandleOnAddTemplatedDashboardPanelIconClicked() {
            await OnAddTemplatedPanelClicked.InvokeAsync(true);
        }

        /// <summary>
        /// Responsible for creating to the passed in panel the content components, also saves these settings to the panel object to be persisted in the database if required.
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="dashboardBlock"></param> if null assume custom panel.
        /// <param name="customPanel"></param>
        /// <returns></returns>
        private DashboardPanelBase CreatePanelWithContent(DashboardPanelBase panel, DashboardBlock? dashboardBlock, bool customPanel = false) {
            // Mutates and returns the same panel. The parent notebook is resolved only when the
            // panel has an input block. Unlike HandleEditPanel, no extra parameters are passed, so
            // an alert panel created here gets no Alerts entry.
            ValdetorNotebook? valdetorNotebook = null;
            if (panel.InputBlockId != Guid.Empty) {
                valdetorNotebook = ApplicationState.GetCurrentProject().FindParentNotebook(panel.InputBlockId);
            }
            ArgumentNullException.ThrowIfNull(DashboardContentGenerator, "DashboardContentGenerator");
            ArgumentNullException.ThrowIfNull(Dashboard, "Dashboard");
            // Both a null generator and a null Dashboard throw before this call.
            panel.Content = DashboardContentGenerator.GeneratePanelContent(panel, Dashboard, DashboardType, valdetorNotebook, dashboardBlock, null, false, customPanel);

            return panel;
        }

        /// <summary>
        /// Only sets the flag; the dialog itself is rendered near the end of BuildRenderTree and
        /// clears the flag when it closes.
        /// </summary>
        private void HandleOnAddRecommendationPanel() {
            ShowAddRecommendationPanelDialog = true;
        }

        private void HandleOnAddAlertPanel() {
            ShowAddAlertPanelDialog = true;
        }

        /// <summary>
        /// Walks every notebook of every investigation in the current project and picks blocks
        /// whose runtime type name equals AlertBlock's. Duplicates are removed through a HashSet,
        /// which uses AlertBlock's default equality. Any error shows a message and yields an empty
        /// list.
        /// </summary>
        public List<AlertBlock> GetAlertBlocks() {
            try {
                List<AlertBlock> alertBlocks = new List<AlertBlock>();
                foreach (ValdetorInvestigation investigation in ApplicationState.GetCurrentProject().Investigations) {
                    foreach (ValdetorNotebook notebook in investigation.NotebookList) {
                        if (notebook.Blocks.Any()) {
                            // Blocks are matched by type name rather than with an is test, and
                            // then cast to AlertBlock.
                            IEnumerable<AlertBlock> collection = from b in notebook.Blocks where b.GetType().Name == typeof(AlertBlock).Name select (AlertBlock)b;
                            alertBlocks.AddRange(collection);
                        }
                    }
                }
                // The same block reached through two notebooks or investigations appears once.
                return alertBlocks.ToHashSet().ToList();
            } catch (Exception ex) {
                MessageService.ShowError(ex);
                return new List<AlertBlock>();
            }
        }

        /// <summary>
        /// Returns each notebook that holds at least one block whose type name is AlertBlock's;
        /// unlike GetAlertBlocks, no deduplication is done.
        /// </summary>
        public List<ValdetorNotebook> GetAlertNotebooks() {
            try {
                List<ValdetorNotebook> alertNotebooks = new List<ValdetorNotebook>();
                foreach (ValdetorInvestigation investigation in ApplicationState.GetCurrentProject().Investigations) {
                    foreach (ValdetorNotebook notebook in investigation.NotebookList) {
                        // The first Any only tests for a non-empty list; the second does the type
                        // name match.
                        if (notebook.Blocks.Any() && notebook.Blocks.Any(b => b.GetType().Name == typeof(AlertBlock).Name)) {
                            alertNotebooks.Add(notebook);
                        }
                    }
                }
                return alertNotebooks;
            } catch (Exception ex) {
                MessageService.ShowError(ex);
                return new List<ValdetorNotebook>();
            }
        }

        #endregion

        /// <summary>
        /// True only when the dashboard is shown inside a notebook; such dashboards skip the
        /// shared-link scroll.
        /// </summary>
        public bool IsNotebookDashboard() {
            return Notebook != null;
        }

        /// <summary>
        /// Opens the note dialog without changing CurrentDashboardPanel.
        /// </summary>
        public void HandleShowAddDashboardNote() {
            NoteDialogVisible = true;
        }

        public string GetContainerId() {
            return DashboardContainerId;
        }

        /// <summary>
        /// Queues every notebook of the filtered investigation with AddToQueue, which unlike the
        /// load path does not move them to the front, and then hides the dialog.
        /// </summary>
        public async Task OnCloseInvestigationDialog() {
            if (FilterInvestigation != null) {
                foreach (ValdetorNotebook notebook in FilterInvestigation.NotebookList) {
                    // Notebooks are queued whether or not they have already executed.
                    ExecutionQueue.Instance.AddToQueue(notebook);
                }
            }
            ShowInvestigationNotebook = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Publishes the whole dashboard on the session bus; the image is produced by whichever
        /// subscriber handles the event.
        /// </summary>
        public void ExportAsImage() {
            SessionBus.Publish(new ExportDashboardImageEvent(Dashboard));
        }

        /// <summary>
        /// Lays out a row with the dashboard column and an optional copilot panel, or a not
        /// available message when Dashboard is null. The column holds the toolbar, the divider and
        /// the grid area. The dialogs follow, each gated by its own flag. The integer arguments are
        /// Blazor sequence numbers: each call site keeps its own fixed, unique number so the
        /// renderer can diff trees, so new calls need new numbers.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Dashboard != null) {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-flex tw-space-x-3");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-3 tw-overflow-hidden");
                // DisableControls removes the toolbar and the divider together.
                if (!DisableControls) {
                    __builder.OpenElement(4, "div");
                    __builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-between tw-w-full tw-p-3 tw-space-x-3 tw-overflow-hidden");
                    // The filter column appears only for the General view of a non-empty
                    // dashboard, and its filter component only when HasPanels is true.
                    if (!IsEmpty && DashboardType == EDashboardType.General) {
                        __builder.OpenElement(6, "div");
                        __builder.AddAttribute(7, "class", "tw-flex-1 tw-flex tw-overflow-hidden");
                        // The filter gets the investigations computed during this render, the
                        // panels as a new list, and HandleDashboardFilterDialogSubmit as its
                        // submit callback.
                        if (HasPanels) {
                            __builder.OpenComponent<DashboardSimpleFilter>(8);
                            __builder.AddComponentParameter(9, "Investigations", GetDashboardInvestigations());
                            __builder.AddComponentParameter(10, "DashboardPanels", Dashboard.DashboardPanels?.ToList());
                            __builder.AddComponentParameter(11, "OnUpdateFilters", EventCallback.Factory.Create<List<ValdetorInvestigation>>(this, HandleDashboardFilterDialogSubmit));
                            __builder.CloseComponent();
                        }
                        __builder.CloseElement();
                    }
                    // Only users meeting DashboardManagePolicy see the export, layout and note
                    // buttons.
                    __builder.OpenComponent<AuthorizeView>(12);
                    __builder.AddComponentParameter(13, "Policy", "DashboardManagePolicy");
                    __builder.AddAttribute(14, "Authorized", (RenderFragment<AuthenticationState>)(context => (RenderFragment)delegate(RenderTreeBuilder __builder2) {
                        __builder2.OpenElement(15, "div");
                        __builder2.AddAttribute(16, "class", "tw-flex tw-items-center tw-justify-end tw-grow tw-shrink-0 tw-space-x-3");
                        // Export and layout editing need at least one panel, while the note button
                        // below is shown even on an empty dashboard.
                        if (!IsEmpty) {
                            __builder2.OpenElement(17, "div");
                            __builder2.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => {
                                ExportAsImage();
                            }));
                            __builder2.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-group");
                            __builder2.AddAttribute(20, "title", L["Dashboard.ExportImage"]);
                            __builder2.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6.827 6.175A2.31 2.31 0 0 1 5.186 7.23c-.38.054-.757.112-1.134.175C2.999 7.58 2.25 8.507 2.25 9.574V18a2.25 2.25 0 0 0 2.25 2.25h15A2.25 2.25 0 0 0 21.75 18V9.574c0-1.067-.75-1.994-1.802-2.169a47.865 47.865 0 0 0-1.134-.175 2.31 2.31 0 0 1-1.64-1.055l-.822-1.316a2.192 2.192 0 0 0-1.736-1.039 48.774 48.774 0 0 0-5.232 0 2.192 2.192 0 0 0-1.736 1.039l-.821 1.316Z\"></path>\r\n                                                <path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.5 12.75a4.5 4.5 0 1 1-9 0 4.5 4.5 0 0 1 9 0ZM18.75 10.5h.008v.008h-.008V10.5Z\"></path></svg>\r\n\r\n                                            ");
                            __builder2.OpenElement(22, "div");
                            __builder2.AddAttribute(23, "class", "tw-text-sm tw-font-bold");
                            __builder2.AddContent(24, L["Dashboard.ExportImage"]);
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            // The layout toggle calls SetDashboardToStaticMode while editing and
                            // SetDashboardToEditMode otherwise.
                            if (EditMode) {
                                __builder2.OpenElement(25, "div");
                                __builder2.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => {
                                    await SetDashboardToStaticMode();
                                }));
                                __builder2.AddAttribute(27, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-group");
                                __builder2.AddAttribute(28, "title", L["Dashboard.FinishLayoutEdits"]);
                                __builder2.AddMarkupContent(29, "<svg fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>\r\n\r\n                                            ");
                                __builder2.OpenElement(30, "div");
                                __builder2.AddAttribute(31, "class", "tw-text-sm tw-font-bold");
                                __builder2.AddContent(32, L["Dashboard.Finished"]);
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            } else {
                                __builder2.OpenElement(33, "div");
                                __builder2.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => {
                                    await SetDashboardToEditMode();
                                }));
                                __builder2.AddAttribute(35, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-group");
                                __builder2.AddAttribute(36, "title", L["Dashboard.EditDashboard"]);
                                __builder2.AddMarkupContent(37, "<svg fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>\r\n\r\n\r\n                                            ");
                                __builder2.OpenElement(38, "div");
                                __builder2.AddAttribute(39, "class", "tw-text-sm tw-font-bold");
                                __builder2.AddContent(40, L["Dashboard.EditLayout"]);
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }
                        }
                        // Opens the note dialog with no new panel selection.
                        __builder2.OpenElement(41, "div");
                        __builder2.AddAttribute(42, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this,
                                async () => { HandleShowAddDashboardNote(); })
                        );

                        __builder2.AddAttribute(43, "class", "tw-flex tw-items-center tw-space-x-1 tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-group");
                        __builder2.AddAttribute(44, "title", L["Dashboard.AddNote"]);
                        __builder2.AddMarkupContent(45, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zm.75-11.25a.75.75 0 00-1.5 0v2.5h-2.5a.75.75 0 000 1.5h2.5v2.5a.75.75 0 001.5 0v-2.5h2.5a.75.75 0 000-1.5h-2.5v-2.5z\" clip-rule=\"evenodd\"></path></svg>\r\n                                    ");
                        __builder2.OpenElement(46, "div");
                        __builder2.AddAttribute(47, "class", "tw-text-sm tw-font-bold");
                        __builder2.AddContent(48, L["Dashboard.Note"]);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(49, "\r\n                ");
                    // Authorized users always get the divider; others get it only for a non-empty
                    // General dashboard with block panels.
                    __builder.OpenComponent<AuthorizeView>(50);
                    __builder.AddComponentParameter(51, "Policy", "DashboardManagePolicy");
                    __builder.AddAttribute(52, "Authorized", (RenderFragment<AuthenticationState>)(context => (RenderFragment)delegate(RenderTreeBuilder __builder2) {
                        __builder2.AddMarkupContent(53, "<div class=\"tw-w-full tw-flex tw-items-center tw-px-3\"><div class=\"tw-w-full tw-h-px tw-border-b-2 \"></div></div>");
                    }));
                    __builder.AddAttribute(54, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => (RenderFragment)delegate(RenderTreeBuilder __builder2) {
                        if (DashboardType == EDashboardType.General && HasPanels && !IsEmpty) {
                            __builder2.AddMarkupContent(55, "<div class=\"tw-w-full tw-flex tw-items-center tw-px-3\"><div class=\"tw-w-full tw-h-px tw-border-b-2 \"></div></div>");
                        }
                    }));
                    __builder.CloseComponent();
                }
                // The grid area gets the per-instance container id assigned in OnInitializedAsync.
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "id", SuperdashboardContainerId);
                __builder.AddAttribute(58, "class", "tw-flex-1 tw-flex tw-overflow-hidden");

                __builder.OpenElement(59, "div");
                __builder.AddAttribute(60, "class", "tw-flex-1 tw-flex tw-block tw-overflow-hidden");
                __builder.OpenElement(61, "div");
                __builder.AddAttribute(62, "class", "tw-flex tw-flex-1 tw-h-full tw-w-full tw-overflow-hidden tw-relative tw-isolate");
                // A non-empty dashboard shows the grid once Ready and the loading overlay until
                // the grid reports loaded; an empty one shows the empty state instead.
                if (!IsEmpty) {
                    if (Ready) {
                        __builder.OpenElement(63, "div");
                        // The grid is rendered but hidden until UILoaded, so it can lay itself out
                        // behind the overlay.
                        __builder.AddAttribute(64, "class", "tw-h-auto tw-min-h-full tw-w-full tw-overflow-y-auto " + (UILoaded ? "tw-visible" : "tw-invisible"));
                        __builder.AddAttribute(65, "id", DashboardContainerId);
                        __builder.OpenComponent<SuperDashboard>(66);
                        __builder.AddComponentParameter(67, "Gap", "5");
                        // A new list is built from the panel array on every render.
                        __builder.AddComponentParameter(68, "DashboardPanels", Dashboard.DashboardPanels.ToList());
                        __builder.AddComponentParameter(69, "AllowFloatingPanels", true);
                        __builder.AddComponentParameter(70, "EnableOneColumnMode", false);
                        // Editing the layout means a non-static grid, so the grid gets the
                        // negation of EditMode.
                        __builder.AddComponentParameter(71, "StaticMode", !EditMode);
                        __builder.AddComponentParameter(72, "OnDashboardLoaded", EventCallback.Factory.Create(this, HandleDashboardUILoaded));
                        __builder.AddComponentParameter(73, "OnDashboardPanelSizeChanged", EventCallback.Factory.Create<DashboardPanelBase>(this, HandleOnPanelResized));
                        // The cast to Action picks the EventCallback overload for the async void
                        // handler.
                        __builder.AddComponentParameter(74, "OnDashboardPanelsChanged", EventCallback.Factory.Create<List<DashboardPanelBase>>(this, (Action<List<DashboardPanelBase>>)HandleOnDashboardPanelsChanged));
                        // Each render refreshes SuperDashboardRef, which the handlers use to push
                        // content and removals into the grid.
                        __builder.AddComponentReferenceCapture(75, delegate(object __value) {
                            SuperDashboardRef = (SuperDashboard)__value;
                        });
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    // This overlay sits over the grid area until the grid's OnDashboardLoaded
                    // callback sets UILoaded.
                    if (!UILoaded) {
                        __builder.OpenElement(76, "div");
                        __builder.AddAttribute(77, "class", "tw-absolute tw-z-50 tw-inset-0 tw-bg-containerwrapper-alternate tw-flex tw-items-center tw-rounded-lg tw-justify-center tw-h-full tw-w-full tw-py-8 tw-overflow-hidden");
                        __builder.OpenComponent<SuperLoadingComponent>(78);
                        __builder.AddComponentParameter(79, "Text", (string)L["Common.Loading"]);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                } else {
                    // With DisableEmptyState set, a static illustration and the caller's message
                    // replace the interactive empty component.
                    if (DisableEmptyState) {
                        __builder.OpenElement(80, "div");
                        __builder.AddAttribute(81, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-border tw-border-dashed tw-border-primary tw-rounded-lg tw-flex-col tw-space-y-8 tw-py-8");
                        __builder.AddMarkupContent(82, "<svg class=\"tw-h-28 tw-w-28\" viewBox=\"0 0 200 200\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><g opacity=\"0.3\"><path d=\"M200 193.333H0V200H200V193.333Z\" fill=\"#A1A8C2\"></path>\r\n                                        <path d=\"M13.3333 186.667H46.6667C48.5075 186.667 50 185.174 50 183.333V123.333C50 121.492 48.5075 120 46.6667 120H13.3333C11.4925 120 10 121.492 10 123.333V183.333C10 185.174 11.4925 186.667 13.3333 186.667ZM16.6667 126.667H43.3333V180H16.6667V126.667Z\" fill=\"#A1A8C2\"></path>\r\n                                        <path d=\"M106.667 186.667H140C141.841 186.667 143.333 185.174 143.333 183.333V83.3333C143.333 81.4925 141.841 80 140 80H106.667C104.826 80 103.333 81.4925 103.333 83.3333V183.333C103.333 185.174 104.826 186.667 106.667 186.667ZM110 86.6667H136.667V180H110V86.6667Z\" fill=\"#A1A8C2\"></path>\r\n                                        <path d=\"M60 186.667H93.3333C95.1742 186.667 96.6667 185.174 96.6667 183.333V43.3333C96.6667 41.4925 95.1742 40 93.3333 40H60C58.1592 40 56.6667 41.4925 56.6667 43.3333V183.333C56.6667 185.174 58.1592 186.667 60 186.667ZM63.3333 46.6667H90V180H63.3333V46.6667Z\" fill=\"#A1A8C2\"></path>\r\n                                        <path d=\"M153.333 186.667H186.667C188.507 186.667 190 185.174 190 183.333V3.33333C190 1.4925 188.507 0 186.667 0H153.333C151.492 0 150 1.4925 150 3.33333V183.333C150 185.174 151.492 186.667 153.333 186.667ZM156.667 6.66667H183.333V180H156.667V6.66667Z\" fill=\"#A1A8C2\"></path></g></svg>\r\n                                ");
                        __builder.OpenElement(83, "div");
                        __builder.AddAttribute(84, "class", "tw-flex tw-space-x-4 tw-items-center justify-content-center");
                        __builder.OpenElement(85, "span");
                        __builder.AddAttribute(86, "class", "tw-font-Roboto tw-font-bold tw-text-secondary tw-text-sm");
                        __builder.AddContent(87, DisableEmptyStateMessage);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    } else {
                        // The empty component's add action goes to
                        // HandleEmptyDashboardAddNewPanel, which forwards to the parent's
                        // callbacks.
                        __builder.OpenComponent<EmptyDashbaordComponent>(88);
                        __builder.AddComponentParameter(89, "OnAddDashboardPanelIconClicked", EventCallback.Factory.Create(this, HandleEmptyDashboardAddNewPanel));
                        __builder.CloseComponent();
                    }
                }
                // Covers a non-empty dashboard until HandleDashboardLoaded sets InitialLoad.
                if (!InitialLoad && !IsEmpty) {
                    __builder.OpenElement(90, "div");
                    __builder.AddAttribute(91, "class", "tw-absolute tw-z-50 tw-inset-0 tw-bg-containerwrapper-alternate tw-rounded-lg tw-flex tw-items-center tw-justify-center tw-h-full tw-w-full tw-py-8 tw-overflow-hidden");
                    __builder.OpenComponent<SuperLoadingComponent>(92);
                    __builder.AddComponentParameter(93, "Text", (string)L["Common.Loading"]);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                // The copilot is hidden whenever the panels span more than one investigation, even
                // if the settings allow it.
                if (!HasMultipleInvestigationPanels && ShowValdetorCopilot) {
                    __builder.OpenComponent<DashboardCopilotPanel>(94);
                    __builder.AddComponentParameter(95, "CoPilotSetting", CoPilotSetting);
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            } else {
                __builder.OpenElement(96, "div");
                __builder.AddAttribute(97, "class", "tw-flex tw-bg-background tw-text-primary tw-rounded-md tw-overflow-hidden tw-items-center tw-justify-center tw-w-full tw-h-full tw-min-h-[75vh]");
                __builder.OpenElement(98, "div");
                __builder.AddAttribute(99, "class", "tw-font-Poppins tw-font-medium tw-text-lg tw-text-secondary");
                __builder.AddContent(100, L["Dashboard.NotAvailable"]);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Each dialog below renders only while its flag is set and clears that flag or calls a
            // close method when it closes.
            if (ShowAddRecommendationPanelDialog) {
                __builder.OpenComponent<AddRecommendationPanelDialog>(101);
                __builder.AddComponentParameter(102, "DashboardId", Dashboard.DashboardId);
                __builder.AddComponentParameter(103, "OnCloseDialog", EventCallback.Factory.Create<bool>(this, () => {
                    ShowAddRecommendationPanelDialog = false;
                }));
                __builder.CloseComponent();
            }
            if (ShowAddAlertPanelDialog) {
                __builder.OpenComponent<AddAlertDashboardPanelDialog>(104);
                __builder.AddComponentParameter(105, "DashboardId", Dashboard.DashboardId);
                __builder.AddComponentParameter(106, "OnCloseDialog", EventCallback.Factory.Create<bool>(this, () => {
                    ShowAddAlertPanelDialog = false;
                }));
                __builder.CloseComponent();
            }
            // Shows the filtered investigation's main notebook with the add and thumbnail buttons
            // hidden; closing it runs OnCloseInvestigationDialog.
            if (ShowInvestigationNotebook) {
                __builder.OpenComponent<SuperDialog>(107);
                __builder.AddComponentParameter(108, "IsDialogShown", true);
                __builder.AddComponentParameter(109, "Width", "90%");
                __builder.AddComponentParameter(110, "Height", "95%");
                __builder.AddComponentParameter(111, "OnCloseDialog", EventCallback.Factory.Create(this, OnCloseInvestigationDialog));
                __builder.AddAttribute(112, "Body", (RenderFragment)delegate(RenderTreeBuilder __builder2) {
                    __builder2.OpenElement(113, "div");
                    __builder2.AddAttribute(114, "class", "tw-h-full tw-w-full tw-flex tw-flex-col");
                    __builder2.OpenElement(115, "div");
                    __builder2.AddAttribute(116, "class", "tw-flex-1 tw-grow tw-w-full tw-h-full tw-flex tw-overflow-y-auto");
                    __builder2.OpenComponent<NotebookWrapperComponent>(117);
                    __builder2.AddComponentParameter(118, "InMemory", false);
                    __builder2.AddComponentParameter(119, "Notebook", FilterInvestigation?.MainNotebook);
                    __builder2.AddComponentParameter(120, "HideAddAlertButton", true);
                    __builder2.AddComponentParameter(121, "HideAddCalculatorButton", true);
                    __builder2.AddComponentParameter(122, "HideDatasetButton", true);
                    __builder2.AddComponentParameter(123, "HideGenerateThumbnailButton", true);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                });
                __builder.CloseComponent();
            }
            // Submitting regenerates the edited panels through HandleEditPanel; close and cancel
            // both run CloseUpdateDashboardPanel.
            if (UpdateDashboardPanelDialogVisible) {
                __builder.OpenComponent<UpdateDashboardPanelDialogComponent>(124);
                __builder.AddComponentParameter(125, "Id", "RenameDashboardPanelDialog");
                __builder.AddComponentParameter(126, "IsDialogVisible", true);
                __builder.AddComponentParameter(127, "InputPanel", CurrentDashboardPanel);
                __builder.AddComponentParameter(128, "OnUpdate", EventCallback.Factory.Create<List<DashboardPanelBase>>(this, (Func<List<DashboardPanelBase>, Task>)HandleEditPanel));
                __builder.AddComponentParameter(129, "CurrentDashboardPanelNames", CurrentDashboardPanelNames);
                __builder.AddComponentParameter(130, "OnDialogClose", EventCallback.Factory.Create(this, CloseUpdateDashboardPanel));
                __builder.AddComponentParameter(131, "OnCancel", EventCallback.Factory.Create(this, CloseUpdateDashboardPanel));
                __builder.CloseComponent();
            }
            // A note update goes through OnNotePanelUpdate, which closes this dialog before
            // regenerating the panel.
            if (NoteDialogVisible) {
                __builder.OpenComponent<AddDashboardNoteDialog>(132);
                __builder.AddComponentParameter(133, "Dashboard", Dashboard);
                __builder.AddComponentParameter(134, "InputPanel", CurrentDashboardPanel);
                __builder.AddComponentParameter(135, "Visible", NoteDialogVisible);
                __builder.AddComponentParameter(136, "OnPanelUpdated", EventCallback.Factory.Create<DashboardPanelBase>(this, (Func<DashboardPanelBase, Task>)OnNotePanelUpdate));
                __builder.AddComponentParameter(137, "OnCloseDialog", EventCallback.Factory.Create<bool>(this, CloseDashboardNoteDialog));
                __builder.CloseComponent();
            }
            // Requires both the flag and the block, so a failed notebook lookup that left the
            // block set still renders nothing.
            if (EditSelectorDialogVisible && CurrentBlockForSelectorEdit != null) {
                __builder.OpenComponent<SuperDialog>(138);
                __builder.AddComponentParameter(139, "Width", "70%");
                __builder.AddComponentParameter(140, "Height", "80%");
                __builder.AddComponentParameter(141, "IsDialogShown", true);
                __builder.AddComponentParameter(142, "OnCloseDialog", EventCallback.Factory.Create(this, CloseEditSelectorDialog));
                __builder.AddAttribute(143, "Header", (RenderFragment)delegate(RenderTreeBuilder __builder2) {
                    __builder2.OpenElement(144, "div");
                    __builder2.AddAttribute(145, "class", "tw-text-lg tw-font-semibold");
                    __builder2.AddContent(146, L["Dashboard.EditSelectorSettings"]);
                    __builder2.CloseElement();
                });
                __builder.AddAttribute(147, "Body", (RenderFragment)delegate(RenderTreeBuilder __builder2) {
                    __builder2.OpenComponent<ValdetorBlockEditorView>(148);
                    // The editor gets the block, its parent block and the parent's output case
                    // view, the same values that the open handlers checked for null beforehand.
                    __builder2.AddComponentParameter(149, "OperatorName", CurrentBlockForSelectorEdit.GetOperatorTypeName());
                    __builder2.AddComponentParameter(150, "BlockToEdit", (BaseBlock)CurrentBlockForSelectorEdit);
                    __builder2.AddComponentParameter(151, "ParentBlock", CurrentBlockForSelectorEdit.ParentBlock);
                    __builder2.AddComponentParameter(152, "Notebook", CurrentNotebookForSelectorEdit);
                    __builder2.AddComponentParameter(153, "CaseView", CurrentBlockForSelectorEdit.ParentBlock?.OutputCaseView);
                    __builder2.AddComponentParameter(154, "ProjectId", ApplicationState.GetCurrentProjectId());
                    __builder2.AddComponentParameter(155, "TenantId", ApplicationState.GetCurrentTenantId());
                    __builder2.AddComponentParameter(156, "OnUpdate", EventCallback.Factory.Create<BaseBlock>(this, HandleSelectorBlockUpdated));
                    __builder2.AddComponentParameter(157, "OnCancel", EventCallback.Factory.Create(this, CloseEditSelectorDialog));
                    __builder2.CloseComponent();
                });
                __builder.CloseComponent();
            }
        }
    }
}
