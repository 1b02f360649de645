/*
 * Renders a collapsible sidebar that lists the current project's dashboards sorted by
 * DashboardOrder. Each dashboard has a menu for edit, share, design, add-to-app and delete, and
 * those actions are wired to dialogs and session bus events. OnInitialized subscribes to bus
 * events for outside selection, drag reordering, thumbnail callbacks and list changes, and Dispose
 * removes those subscriptions. Selection runs through the SidebarNavigationList reference captured
 * while rendering: OnItemSelected sets CurrentDashboard and navigates to its page, while
 * OnAfterRenderAsync and the other handlers push a dashboard back into the list. Menu actions
 * store TargetDashboard and raise a visibility flag that BuildRenderTree turns into the matching
 * dialog, while copy and paste go through the clipboard, a dataset selection dialog and
 * DashboardIO, and thumbnail regeneration walks a queue of dashboard ids one bus round trip at a
 * time.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Helpers;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Types;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Studio.Datasets;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Pages.Dashboards;
using valdetor.Studio.Shared.Components.Copy;
using valdetor.Studio.TenantCache;
using valdetor.DatabaseRepository.Models;
using valdetor.Services.Thumbnails;
using valdetor.Shared.Services.Copy;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Super.Components.Toast;
using valdetor.SolutionIO;
using valdetor.DatabaseRepository.Implementation.Repositories;
using Microsoft.AspNetCore.Components.Forms;
using ValdetorApplicationState = valdetor.Studio.Shared.ValdetorApplicationState;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Implements IDisposable so the SessionBus subscriptions made in OnInitialized can be released
    /// when the component is disposed.
    /// </summary>
    public class DashboardExplorer : ComponentBase, IDisposable
    {
        /// <summary>
        /// Id that OnItemSelected records for the last dashboard the list reported as selected. It
        /// starts as Guid.Empty, so on the first render any CurrentDashboard differs from it, and
        /// OnAfterRenderAsync uses such a mismatch to decide when the list's selection must be
        /// pushed again.
        /// </summary>
        private Guid _prevSelectedDashboard;

        /// <summary>
        /// Source of the loaded project, its dashboards and the tenant and user ids; dashboard
        /// reads go through HasProject first, and without a project GetOrderedDashboards returns an
        /// empty list.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Used both to receive explorer events and to publish loading, header, sidebar and
        /// thumbnail events; every subscription id is kept in SubscriptionIds.
        /// </summary>
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ILogger<DashboardExplorer> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ClipboardService Clipboard { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required valdetor.Shared.Services.EntityCopyService EntityCopyService { get; set; }

        [Inject]
        public required ThumbnailService ThumbnailService { get; set; }

        /// <summary>
        /// The dashboard treated as open. OnInitialized, OnItemSelected, SwitchCurrentDashboard and
        /// HandleDashboardListChangedAsync assign it; it is null when no project is loaded or the
        /// project has no dashboards.
        /// </summary>
        public ValdetorDashboard? CurrentDashboard { get; set; } = null;

        /// <summary>
        /// The dashboard a menu action applies to. Each opener sets it before raising its dialog
        /// flag, and the dialogs in BuildRenderTree read it; only the delete cancel handler and the
        /// edit update handler reset it to null.
        /// </summary>
        public ValdetorDashboard? TargetDashboard { get; set; }

        /// <summary>
        /// When set, OnInitialized makes this dashboard current instead of the first one by order.
        /// </summary>
        [Parameter]
        public ValdetorDashboard? RedirectDashboard { get; set; }

        // Main entities
        public List<ValdetorDashboard> DashboardList
        {
            // Each read calls GetOrderedDashboards, which builds a new list with ToList, so
            // nothing is cached and separate reads inside one method return separate list
            // instances built from the state at that moment.
            get { return GetOrderedDashboards(); }
        }

        /// <summary>
        /// Set by the add button; while true, BuildRenderTree adds AddNewDashboardComponent, and
        /// that dialog's OnCloseDialog callback sets it back to false.
        /// </summary>
        private bool ShowNewDashboardDialog { get; set; } = false;

        /// <summary>
        /// Filled by the component reference capture at the end of the list markup, so it is null
        /// until the first render has run; OnAfterRenderAsync checks for null, while the selection,
        /// toggle, reorder and thumbnail handlers call it directly and depend on that first render
        /// having happened.
        /// </summary>
        private SidebarNavigationList<ValdetorDashboard> DashboardNavigationList { get; set; } = null;

        /// <summary>
        /// Ids returned by SessionBus.Subscribe in OnInitialized; Dispose hands each one to
        /// Unsubscribe.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        /// <summary>
        /// Read by BuildRenderTree like the other dialog flags; the share dialog closes through its
        /// ShareLinkVisibleChanged callback, which writes the new value back here.
        /// </summary>
        private bool ShareDashboardDialogVisible { get; set; } = false;

        /// <summary>
        /// Raised by HandleOnDeleteConfirmDashboard and lowered by the cancel handler or by
        /// DeleteDashboard after a successful delete; when deletion throws it stays true, leaving
        /// the confirmation open.
        /// </summary>
        private bool DeleteDashboardDialogVisible { get; set; } = false;

        // Collapsed is the collapse the main body
        public bool Collasped { get; private set; }

        /// <summary>
        /// Lowered either by HandleOnEditUpdateDashboard when the edit dialog reports an update or
        /// by the dialog's VisibleChanged callback.
        /// </summary>
        private bool EditDashboardDialogVisible { get; set; } = false;

        /// <summary>
        /// Raised by HandleOnDesignDashboard and lowered only through the design dialog's
        /// VisibleChanged callback; TargetDashboard is not reset when that dialog closes.
        /// </summary>
        private bool DesignDashboardDialogVisible { get; set; } = false;

        /// <summary>
        /// A fresh GUID string per component instance, passed to the list as ContainerId;
        /// HandleReorderDashboard compares it with each SortableJSEvent's ListId so drops in other
        /// sortable lists do not change dashboard order.
        /// </summary>
        public string DashboardContainerId { get; set; } = null;

        /// <summary>
        /// HandleOnPasteDashboard sets this to false when it moves on to the dataset selection
        /// step.
        /// </summary>
        private bool PasteDashboardDialogVisible { get; set; }

        /// <summary>
        /// Datasets used by the source dashboard's panels, keyed by DatasetId so each appears once;
        /// HandleOnPasteDashboard fills it, the selection dialog shows its values, and
        /// HandleOnSaveCopyDashboard clears it.
        /// </summary>
        private Dictionary<Guid, Datasets.Dataset> CopyDashboardDatasets { get; set; }

        /// <summary>
        /// Id of the dashboard read from the clipboard, kept between the dataset selection step and
        /// the copy; HandleOnSaveCopyDashboard resets it to Guid.Empty when it finishes.
        /// </summary>
        private Guid CopyDashboardId { get; set; }

        /// <summary>
        /// While true, BuildRenderTree adds the PasteEntityDatasetSelectionDialog for the pending
        /// paste.
        /// </summary>
        private bool PasteDashboardDatasetSelectionDialogVisible { get; set; }

        /// <summary>
        /// Queue of dashboard ids still waiting for a thumbnail during a regeneration run; it is
        /// null until HandleRegenerateThumbnails first runs, and AutoGenerateMoveNext removes ids
        /// from it and treats the first remaining id as the next one.
        /// </summary>
        public List<Guid> AutoUpdateThumbnailList { get; private set; }

        /// <summary>
        /// Subscriptions are made before the first render, so events can arrive while
        /// DashboardNavigationList is still null; the initial CurrentDashboard chosen here is
        /// pushed into the list later by OnAfterRenderAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            // The reorder, thumbnail callback and list change handlers are async methods started
            // from lambdas; all four ids are collected in one list so Dispose can remove every
            // subscription.
            SubscriptionIds = new List<Guid>()
            {
                SessionBus.Subscribe<UpdateExplorerSelectedEvent>(UpdateSelectedItem),
                SessionBus.Subscribe<SortableJSEvent>( async x => await HandleReorderDashboard(x)),
                SessionBus.Subscribe<TriggerDashboardThumbnailUpdateCallback>(async x => await AutoGenerateMoveNext(x.DashboardId)),
                SessionBus.Subscribe<DashboardListChangedSessionEvent>(async x => await HandleDashboardListChangedAsync(x)),
            };

            // Without a redirect the lowest DashboardOrder wins; with no project loaded, or a
            // project with no dashboards, CurrentDashboard stays null and the first render selects
            // nothing.
            if (RedirectDashboard == null)
            {
                CurrentDashboard = ApplicationState.HasProject() ? GetOrderedDashboards().FirstOrDefault() : null;
            }
            else
            {
                CurrentDashboard = RedirectDashboard;
            }

            // Both the container id and the dataset dictionary are created here, before the first
            // render, so BuildRenderTree and HandleOnPasteDashboard never see them null.
            DashboardContainerId = Guid.NewGuid().ToString();
            CopyDashboardDatasets = new Dictionary<Guid, Datasets.Dataset>();
        }

        /// <summary>
        /// True outside the Valdetor navigation mode, where list items are told to hide their
        /// thumbnails. A missing application state also counts as false.
        /// </summary>
        private bool ValidateViewMode()
        {
            return ApplicationState != null && ApplicationState.NavigationViewMode != ENavigationViewMode.Valdetor;
        }

        /// <summary>
        /// Continues a thumbnail run each time a TriggerDashboardThumbnailUpdateCallback arrives
        /// for dashboardId. It drops that id from the queue; if ids remain and the first one still
        /// exists, it selects that dashboard, waits, publishes the thumbnail trigger for it and
        /// returns, so the next callback repeats the step. Example: queue [A, B, C] and a callback
        /// for A leaves [B, C] and triggers B; callbacks for B and C follow, and the one for C
        /// empties the queue and reaches the closing steps.
        /// </summary>
        public async Task AutoGenerateMoveNext(Guid dashboardId)
        {
            // When no run has started the queue is null, so a callback goes straight to the
            // closing steps below.
            if (AutoUpdateThumbnailList != null)
            {
                AutoUpdateThumbnailList.Remove(dashboardId);

                if (AutoUpdateThumbnailList.Any())
                {
                    Guid nextId = AutoUpdateThumbnailList.FirstOrDefault();
                    var next = DashboardList.FirstOrDefault(x => x.DashboardId == nextId);
                    // If the head id no longer matches a dashboard in the list, the method falls
                    // through to the closing steps, which clear every id still queued.
                    if (next != null)
                    {
                        await DashboardNavigationList.SelectItem(next);
                        // Same 8000 ms pause as in HandleRegenerateThumbnails, placed between
                        // selecting a dashboard and asking for its thumbnail.
                        await Task.Delay(8000);
                        SessionBus.Publish(new TriggerUpdateDashboardThumbnailEvent()
                        {
                            DashboardId = next.DashboardId
                        });
                        return;
                    }
                }
            }

            // Reached when the queue is missing, empty or its head was not found; clearing it ends
            // the run.
            AutoUpdateThumbnailList?.Clear();

            // After a run the list returns to the first dashboard in order, or keeps its selection
            // when the project has none.
            var initialDashboard = DashboardList.FirstOrDefault();
            if (initialDashboard != null)
            {
                await DashboardNavigationList.SelectItem(initialDashboard);
            }

            // Turns off the loading indicator that HandleRegenerateThumbnails switched on at the
            // start of the run.
            SessionBus.Publish(new LoadingEvent()
            {
                IsLoading = false
            });
            // Bus callbacks may arrive outside the renderer's synchronization context, and
            // InvokeAsync schedules the re-render on it.
            await InvokeAsync(StateHasChanged);
        }

        private void Update()
        {
            Task.Delay(1);
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles UpdateExplorerSelectedEvent from other components. Nothing happens when the id
        /// already is current or is not in the current project's list; otherwise the matching
        /// dashboard is selected in the list component.
        /// </summary>
        private async void UpdateSelectedItem(UpdateExplorerSelectedEvent args)
        {
            if (CurrentDashboard != null && CurrentDashboard.DashboardId == args.Selected)
            {
                return;
            }

            var dashboard = DashboardList.FirstOrDefault(x => x.DashboardId.Equals(args.Selected));
            if (dashboard != null)
            {
                await DashboardNavigationList.SelectItem(dashboard);
            }
        }

        /// <summary>
        /// Returns early unless the event's ProjectId is the loaded project. When the current
        /// dashboard is no longer in the list, the first remaining one becomes current, or null
        /// when the list is now empty; a current dashboard that is already null stays null. The
        /// re-render always runs so the list shows the changed set of dashboards.
        /// </summary>
        private async Task HandleDashboardListChangedAsync(DashboardListChangedSessionEvent args)
        {
            if (!ApplicationState.HasProject() || ApplicationState.GetCurrentProjectId() != args.ProjectId)
            {
                return;
            }

            if (CurrentDashboard != null && DashboardList.All(x => x.DashboardId != CurrentDashboard.DashboardId))
            {
                CurrentDashboard = DashboardList.FirstOrDefault();
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// DashboardNavigationList exists only after a render, so selection is synchronized here
        /// rather than in OnInitialized. The condition reads as (firstRender and current not null)
        /// or (current not null and its id differs from _prevSelectedDashboard). Example: an
        /// initial current X with _prevSelectedDashboard still Guid.Empty selects X on the first
        /// render; once OnItemSelected records X, later renders skip this; when
        /// SwitchCurrentDashboard assigns Y, the ids differ again and the next render selects Y.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (DashboardNavigationList != null)
            {
                if (firstRender && CurrentDashboard != null || CurrentDashboard != null && _prevSelectedDashboard != CurrentDashboard.DashboardId)
                {
                    await DashboardNavigationList.SelectItem(CurrentDashboard);
                }

                if (firstRender)
                {
                    // Reorder setup runs only once, after the list has rendered for the first
                    // time.
                    await DashboardNavigationList.InitReorderService();
                }
            }
        }

        /// <summary>
        /// Callback for the list's OnSelectionChanged; null selections are ignored.
        /// NavigationManager resolves the relative path dashboards/{id} against the app base URI.
        /// </summary>
        private void OnItemSelected(ValdetorDashboard dashboard)
        {
            if(dashboard != null)
            {
                CurrentDashboard = dashboard;

                Navigator.NavigateTo($"dashboards/{dashboard.DashboardId}");
                // Records the id so OnAfterRenderAsync stops re-selecting this dashboard on later
                // renders.
                if (_prevSelectedDashboard != dashboard.DashboardId)
                {
                    _prevSelectedDashboard = dashboard.DashboardId;
                }
            } 
        }

        /// <summary>
        /// Flips between the thin collapsed strip and the full body and publishes
        /// ToggleLeftSidebarEvent with the new state so other subscribers can follow the layout
        /// change.
        /// </summary>
        private async Task ToggleCollaspePanel()
        {
            Collasped = !Collasped;

            SessionBus.Publish(new ToggleLeftSidebarEvent
            {
                Collapsed = Collasped
            });

            if (!Collasped)
            {
                // Expanding sidebar – keep list in sync with active dashboard.
                await DashboardNavigationList.SelectItem(CurrentDashboard);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Confirm callback of the delete dialog, acting on TargetDashboard. Panels are deleted
        /// from the database one at a time before the dashboard is removed through
        /// ApplicationState. If any panel delete throws, DeletePanel logs and rethrows and the
        /// catch below reports it. The later panels and the dashboard itself are left in place, and
        /// the dialog stays open.
        /// </summary>
        private async Task DeleteDashboard()
        {
            try
            {
                ValdetorDashboard dashboard = TargetDashboard;
                if (dashboard == null)
                {
                    return;
                }
                
                foreach (var panel in dashboard.DashboardPanels)
                {
                    await DeletePanel(panel);
                }
              
                DashboardList.Remove(dashboard);
                await ApplicationState.DeleteDashboard(dashboard);

                DeleteDashboardDialogVisible = false;
                // Deleting the open dashboard moves to the first remaining one; deleting any other
                // keeps the current view.
                if (IsCurrentDashboard(dashboard))
                {
                    SwitchCurrentDashboard();
                }

                // Published after every successful delete so header subscribers can refresh.
                SessionBus.Publish(new UpdateValdetorHeaderEvent());
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }
         
        /// <summary>
        /// Opened from an item's Delete menu entry; stores the dashboard so the confirmation text
        /// and DeleteDashboard act on it.
        /// </summary>
        private void HandleOnDeleteConfirmDashboard(ValdetorDashboard dashboard)
        {
            TargetDashboard = dashboard;
            DeleteDashboardDialogVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Used for both closing and cancelling the confirmation, clearing TargetDashboard so a
        /// later open starts clean.
        /// </summary>
        private void HandleOnDeleteCancelDashboard()
        {
            TargetDashboard = null;
            DeleteDashboardDialogVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Deletes one panel row by id; the exception is logged and rethrown so DeleteDashboard
        /// stops before deleting the dashboard.
        /// </summary>
        private async Task DeletePanel(DashboardPanelBase panel)
        {
            try
            {
                await DbService.Database.DashboardPanels.Delete(panel.Id);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                throw;
            }

        }

        /// <summary>
        /// Called after the open dashboard has been deleted; the next current dashboard is the
        /// first one by DashboardOrder.
        /// </summary>
        private void SwitchCurrentDashboard()
        {
            CurrentDashboard = GetOrderedDashboards()?.FirstOrDefault();
            if (CurrentDashboard == null)
            {
                // Refresh Dashboard Page if there is no valdetorDashboard available.
                SessionBus.Publish(new RefreshDashboardPageEvent());
                return;
            }

            // Navigation happens here directly, and OnAfterRenderAsync later selects the new
            // current dashboard in the list because its id differs from _prevSelectedDashboard.
            Navigator.NavigateTo($"dashboards/{CurrentDashboard.DashboardId}");
        }
        
        /// <summary>
        /// Relies on OnInitialized having set SubscriptionIds; each id is handed to
        /// SessionBus.Unsubscribe.
        /// </summary>
        public void Dispose()
        {
            SubscriptionIds.ForEach(SessionBus.Unsubscribe);
        }

        /// <summary>
        /// Compares by DashboardId rather than by object reference; returns false when nothing is
        /// current.
        /// </summary>
        private bool IsCurrentDashboard(ValdetorDashboard valdetorDashboard)
        {
            if (CurrentDashboard == null)
            {
                return false;
            }
            return valdetorDashboard.DashboardId == CurrentDashboard.DashboardId;
        }

        /// <summary>
        /// Stores the dashboard for EditDashboardComponent and shows it; StateHasChanged queues the
        /// render that adds the dialog.
        /// </summary>
        private void HandleOnEditDashboard(ValdetorDashboard dashboard)
        {
            TargetDashboard = dashboard;
            EditDashboardDialogVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// OnUpdate callback of the edit dialog: hides it and clears TargetDashboard, and the
        /// dashboard argument of the callback is not read.
        /// </summary>
        private void HandleOnEditUpdateDashboard()
        {
            TargetDashboard = null;
            EditDashboardDialogVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Stores the dashboard for ShareDashboardLinkDialog, which reads
        /// TargetDashboard.DashboardId, and shows it.
        /// </summary>
        private void HandleOnShareDashboard(ValdetorDashboard dashboard)
        {
            TargetDashboard = dashboard;
            ShareDashboardDialogVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Stores the dashboard for DashboardDesignDialog and shows it; an exception while queuing
        /// the render is logged with the component name and shown to the user.
        /// </summary>
        private void HandleOnDesignDashboard(ValdetorDashboard dashboard)
        {
            try
            {
                TargetDashboard = dashboard;
                DesignDashboardDialogVisible = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to open Design dialog in {Component}", nameof(DashboardExplorer));
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Sorts the state's dashboards again by DashboardOrder; OrderBy is stable, so equal order
        /// values keep the order the state returned. Without a project it returns an empty list
        /// instead of null, so callers can use FirstOrDefault and Count directly.
        /// </summary>
        private List<ValdetorDashboard> GetOrderedDashboards()
        {
            return ApplicationState.HasProject()
                ? ApplicationState.GetCurrentProjectDashboardsOrdered().OrderBy(x => x.DashboardOrder).ToList()
                : new List<ValdetorDashboard>();
        }

        /// <summary>
        /// Applies a drag-and-drop result. args.ListId names the container, args.DataId the moved
        /// dashboard and args.ListData the ids in their new visual order. Only the moved dashboard
        /// gets a new DashboardOrder, computed from one neighbour: the dashboard after it when it
        /// lands first, otherwise the dashboard before it. Example: dragging C to the top gives
        /// ListData [C, A, B], pos 0, and A's order goes to InsertBefore; dropping C between A and
        /// B gives [A, C, B], pos 1, and A's order goes to InsertAfter.
        /// </summary>
        private async Task HandleReorderDashboard(SortableJSEvent args)
        {
            try
            {
                if (DashboardContainerId == args.ListId)
                {
                    ValdetorDashboard dashboard = DashboardList.FirstOrDefault(x => $"{x.DashboardId}" == args.DataId);
                    // Unknown dashboards and lists with fewer than two entries have no neighbour
                    // to place against; returning here also skips the refresh below.
                    if (dashboard == null || args.ListData.Length == 0 || args.ListData.Length == 1)
                    {
                        return;
                    }

                    List<decimal> existingOrder = DashboardList.Select(x => x.DashboardOrder).ToList();
                    // When SuperListOrdering reports that the stored values must be reset, every
                    // dashboard first gets a new value from CreateListItems, matched by list
                    // position, and is saved before the moved item is placed.
                    if (SuperListOrdering.ShouldListBeReset(existingOrder))
                    {
                        existingOrder = SuperListOrdering.CreateListItems(existingOrder.Count()).ToList();
                        // Index i pairs the i-th dashboard of the ordered list with the i-th new
                        // value, so the existing sequence is kept while its values are replaced.
                        List<ValdetorDashboard> resetList = DashboardList;
                        for (int i = 0; i < resetList.Count(); i++)
                        {
                            resetList[i].DashboardOrder = existingOrder[i];
                            ApplicationState.SaveDashboardAndPanels(resetList[i], false);
                        }
                    }

                    // The new position comes from the client's order in ListData, not from the
                    // stored DashboardOrder values.
                    int pos = Array.IndexOf(args.ListData, dashboard.DashboardId.ToString());
                    if (pos == 0)
                    {
                        // pos is 0 and the list has at least two ids here, so index 1 exists.
                        string elementAfterId = args.ListData[pos + 1];
                        ValdetorDashboard elementAfterId2 = DashboardList.FirstOrDefault(x => $"{x.DashboardId}" == elementAfterId);
                        if (elementAfterId2 != null)
                        {
                            decimal newValue = SuperListOrdering.InsertBefore(DashboardList.Select(x => x.DashboardOrder),
                                elementAfterId2.DashboardOrder);
                            dashboard.DashboardOrder = newValue;
                            ApplicationState.SaveDashboardAndPanels(dashboard, false);
                        } else
                        {
                            MessageService.ShowError($"Cannot find the next element in position {pos + 1}");
                        }
                    }
                    else
                    {
                        // For any later position, pos - 1 is the id directly above the drop point.
                        string elementBeforeId = args.ListData[pos - 1];
                        ValdetorDashboard elementBeforeId2 = DashboardList.FirstOrDefault(x => $"{x.DashboardId}" == elementBeforeId);
                        if (elementBeforeId2 != null)
                        {
                            decimal newValue = SuperListOrdering.InsertAfter(DashboardList.Select(x => x.DashboardOrder),
                                elementBeforeId2.DashboardOrder);
                            dashboard.DashboardOrder = newValue;
                            ApplicationState.SaveDashboardAndPanels(dashboard, false);
                        } else
                        {
                            MessageService.ShowError($"Cannot find the previous element in position {pos - 1}");
                        }
                    }
                }

                // Runs for every event that passes the early return, including events from other
                // containers, so the list re-reads its items.
                await DashboardNavigationList.Refresh();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex) {
                MessageService.ShowError(ex.Message);
            };
        }

        /// <summary>
        /// Writes a CopyEntitySettings carrying the dashboard id and the Dashboard entity type to
        /// the clipboard as text; HandleOnDirectPaste reads that text back. Any failure, including
        /// clipboard access, ends in a danger toast without the exception details.
        /// </summary>
        private async Task HandleOnCopyDashboard(ValdetorDashboard dashboard)
        {
            try
            {
                var args = new CopyEntitySettings()
                {
                    Id = dashboard.DashboardId,
                    Type = CopyEntity.Dashboard
                };
                await Clipboard.WriteTextAsync(args.SaveAsString());
                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Dashboard Copied!",
                    Type = EToastType.Success,
                    Timeout = 3000
                });
            }
            catch (Exception)
            {
                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Error Generating Dashboard String.",
                    Type = EToastType.Danger,
                    Timeout = 3000
                });
            }
        }

        /// <summary>
        /// Paste entry point: shows a loading indicator, reads clipboard text and lets
        /// EntityCopyService turn it into CopyEntitySettings of the Dashboard type. A null result
        /// skips the paste. The outer finally turns the indicator off and re-renders whether the
        /// paste succeeded, returned nothing or threw.
        /// </summary>
        private async Task HandleOnDirectPaste()
        {
            try
            {
                try
                {
                    SessionBus.Publish(new LoadingEvent()
                    {
                        IsLoading = true,
                        Message = "Pasting..."
                    });
                    string text = await Clipboard.ReadTextAsync();
                    CopyEntitySettings args = await EntityCopyService.GetCopyEntityFromClipboard(text, CopyEntity.Dashboard, MessageService);
                    if (args != null)
                    {
                        await HandleOnPasteDashboard(args);
                    }
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(ex);
                }
            }
            finally
            {
                SessionBus.Publish(new LoadingEvent()
                {
                    IsLoading = false
                });
                // Yields once before queuing the re-render; the same pair of calls closes the
                // other paste handlers.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        // Launch the dataset selection dialog
        private async Task HandleOnPasteDashboard(CopyEntitySettings args)
        {
            try
            {
                // Clears datasets left from an earlier paste and loads the source dashboard row
                // from the database by the copied id rather than from ApplicationState.
                CopyDashboardDatasets.Clear();
                CopyDashboardId = args.Id;
                TblDashboard copyDashboard = this.DbService.Database.Dashboards.Find(CopyDashboardId);
                if (copyDashboard != null)
                {
                    if (copyDashboard.TblDashboardPanels != null)
                    {
                        DatasetIO datasetIO = new DatasetIO(this.DbService.Database);
                        // Each panel's dataset is looked up by its BlockId; panels with no dataset
                        // are skipped and repeats are kept once. Example: three panels on datasets
                        // D1, D1 and D2 leave two entries, D1 and D2.
                        foreach (TblDashboardPanel panel in copyDashboard.TblDashboardPanels)
                        {
                            Datasets.Dataset dataset = datasetIO.LoadByBlock(panel.BlockId);
                            if (dataset != null && !CopyDashboardDatasets.ContainsKey(dataset.DatasetId))
                            {
                                CopyDashboardDatasets.Add(dataset.DatasetId, dataset);
                            }
                        }
                    }

                    // Moves to the dataset selection step, whose OnPaste callback leads to
                    // HandleOnSaveCopyDashboard.
                    this.PasteDashboardDialogVisible = false;
                    this.PasteDashboardDatasetSelectionDialogVisible = true;
                }
                else
                {
                    // No row exists for the copied id, so no dialog opens and an error toast is
                    // shown.
                    MessageService.ShowToast(new ToastMessage()
                    {
                        Content = "Unable to paste investigation",
                        Type = EToastType.Danger,
                        Timeout = 3000
                    });
                }

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        // Start the copy paste process
        private async void HandleOnSaveCopyDashboard(Dictionary<Guid, Guid> args)
        {
            // Runs when the selection dialog confirms. The dataset mapping from the dialog goes to
            // DashboardIO.CopyDashboard together with the stored source id and the current user.
            // The returned id is loaded into ApplicationState with the mapping's values as its
            // datasets. A null mapping copies nothing, and the finally block resets the paste
            // state and hides the dialog in every case.
            try
            {
                if (args != null)
                {
                    DashboardIO dashboardIO = new DashboardIO(this.ApplicationState.GetCurrentProjectId(), this.DbService.Database);
                    GuidMapList idChangeList = new GuidMapList();
                    Guid dashboardId = dashboardIO.CopyDashboard(CopyDashboardId, args, this.ApplicationState.GetCurrentUserId(), idChangeList);
                    await this.ApplicationState.LoadDashboard(dashboardId, args.Values);
                    this.ApplicationState.GetAllEntityGroups();
                    foreach (Guid dataset in args.Values)
                    {
                        // Only datasets whose log is already loaded in ValdetorCache get their
                        // activity info refreshed.
                        if (ValdetorCache.IsLogLoaded(dataset))
                        {
                            await this.ApplicationState.RefreshActivityInfoList(dataset);
                        }
                    }
                    MessageService.ShowToast(new ToastMessage()
                    {
                        Content = $"Dashboard Paste Success",
                        Type = EToastType.Success,
                        Timeout = 3000
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures show both a short toast and the full error.
                MessageService.ShowToast(new ToastMessage()
                {
                    Content = $"Error in copying dashboard",
                    Type = EToastType.Danger,
                    Timeout = 3000
                });
                MessageService.ShowError(ex);
            }
            finally
            {
                // Clearing the source id and datasets here means a failed paste leaves no stale
                // state for the next one.
                CopyDashboardId = Guid.Empty;
                CopyDashboardDatasets.Clear();
                PasteDashboardDatasetSelectionDialogVisible = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private void GenerateDirectLink(ValdetorDashboard dashboard)
        {
            Dictionary<string, string> routeParameters = new()
            {
                { "dashboardId", $"{dashboard.DashboardId}" },
                { "tenantId", $"{this.ApplicationState?.GetCurrentTenantId()}" }
            };

            var directLink = TinyUrlGenerator.GenerateInternalLink(
                Navigator.BaseUri,
                "dashboard",
                ETinyUrlSourceType.Dashboard,
                routeParameters);

            Console.WriteLine(directLink);
        }

        /// <summary>
        /// Publishes the dashboard's id, its name and the Dashboard entity type code as a byte for
        /// whichever component handles OpenValdetorAppSelectorEvent; nothing else changes here.
        /// </summary>
        private void OpenValdetorAppSelector(ValdetorDashboard dashboard)
        {
            SessionBus.Publish(new OpenValdetorAppSelectorEvent()
            {
                EntityId = dashboard.DashboardId,
                EntityTitle = dashboard.Name,
                EntityType = (byte)valdetor.DatabaseRepository.Implementation.Repositories.EntityType.Dashboard
            });
        }

        /// <summary>
        /// Regenerates thumbnails triggered from the bottom bar. Rotates through dashboards and records a thumbnail for each dashboard.
        /// </summary>
        public async Task HandleRegenerateThumbnails()
        {
            if (DashboardList != null)
            {
                // Selection Recording order is based on OrderOfDashboards
                AutoUpdateThumbnailList = DashboardList.Select(x => x.DashboardId).ToList();
                
                // An empty project starts nothing: no loading indicator and no trigger.
                if (AutoUpdateThumbnailList.Any())
                {
                    // Initial Dashboard is the one with smallest DashboardOrder.
                    var initialDashboard = DashboardList.OrderBy(i => i.DashboardOrder).FirstOrDefault();
                    // DashboardList is already sorted by DashboardOrder, so this dashboard is also
                    // the first id in the queue. Example: orders A = 2 and B = 1 give the queue
                    // [B, A], and B is selected first.
                    if (initialDashboard != null)
                    {
                        // Turned off again by AutoGenerateMoveNext when the run ends.
                        SessionBus.Publish(new LoadingEvent()
                        {
                            IsLoading = true,
                            Message = "Generating Thumbnails"
                        });
                        await DashboardNavigationList.SelectItem(initialDashboard);
                        await Task.Delay(8000);
                        // Starts the chain: the callback for this id makes AutoGenerateMoveNext
                        // remove it and move on to the next queued dashboard.
                        SessionBus.Publish(new TriggerUpdateDashboardThumbnailEvent()
                        {
                            DashboardId = initialDashboard.DashboardId
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the markup by hand. The literal numbers are Blazor sequence numbers that the diff
        /// uses to match frames between renders; each call needs its own fixed number, so new calls
        /// get new literals rather than computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole list sits inside an AuthorizeView for DashboardViewPolicy, while the
            // dialogs added after it are outside that check.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "DashboardViewPolicy");
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => explorer =>
            {
                // Collapsed side bar
                explorer.OpenElement(3, "div");
                // The collapsed strip and the expanded body are both always rendered; Collasped
                // only decides which one gets tw-hidden, so the list component stays in the tree
                // while collapsed.
                explorer.AddAttribute(4, "class", "tw-flex tw-flex-col tw-items-center tw-pr-2 tw-space-y-4 tw-h-full tw-border-r " + (!Collasped ? "tw-hidden" : ""));
                explorer.OpenElement(5, "svg");
                // Both arrow icons call ToggleCollaspePanel; this one is rotated 180 degrees.
                explorer.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollaspePanel));
                explorer.AddAttribute(7, "class", "tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-w-6 tw-h-6 tw-rotate-180");
                explorer.AddAttribute(8, "fill", "currentColor");
                explorer.AddAttribute(9, "clip-rule", "evenodd");
                explorer.AddAttribute(10, "fill-rule", "evenodd");
                explorer.AddAttribute(11, "stroke-linejoin", "round");
                explorer.AddAttribute(12, "stroke-miterlimit", "2");
                explorer.AddAttribute(13, "viewBox", "0 0 24 24");
                explorer.AddAttribute(14, "xmlns", "http://www.w3.org/2000/svg");
                explorer.AddMarkupContent(15, "<path d=\"m13.789 7.155c.141-.108.3-.157.456-.157.389 0 .755.306.755.749v8.501c0 .445-.367.75-.755.75-.157 0-.316-.05-.457-.159-1.554-1.203-4.199-3.252-5.498-4.258-.184-.142-.29-.36-.29-.592 0-.23.107-.449.291-.591 1.299-1.002 3.945-3.044 5.498-4.243z\"></path>");
                explorer.CloseElement();
                explorer.OpenElement(17, "span");
                explorer.AddAttribute(18, "class", "tw-vertical-lr tw-font-Poppins tw-font-bold tw-text-headertext");
                // Labels come from the shared resources through L, here and for every menu entry.
                explorer.AddContent(19, L["Dashboard.Dashboards"].Value);
                explorer.CloseElement();
                explorer.CloseElement();

                // Expanded main body
                explorer.OpenElement(21, "div");
                // Hidden while collapsed, the opposite of the strip above.
                explorer.AddAttribute(22, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-p-3 tw-space-y-3 tw-font-Poppins tw-rounded-lg tw-bg-containerwrapper tw-shadow-inner  " + (Collasped ? "tw-hidden" : ""));
                explorer.OpenElement(23, "div");
                explorer.AddAttribute(24, "class", "tw-flex tw-items-center tw-justify-between");
                explorer.OpenElement(25, "svg");
                explorer.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollaspePanel));
                explorer.AddAttribute(27, "class", "tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-w-6 tw-h-6");
                explorer.AddAttribute(28, "fill", "currentColor");
                explorer.AddAttribute(29, "clip-rule", "evenodd");
                explorer.AddAttribute(30, "fill-rule", "evenodd");
                explorer.AddAttribute(31, "stroke-linejoin", "round");
                explorer.AddAttribute(32, "stroke-miterlimit", "2");
                explorer.AddAttribute(33, "viewBox", "0 0 24 24");
                explorer.AddAttribute(34, "xmlns", "http://www.w3.org/2000/svg");
                explorer.AddMarkupContent(35, "<path d=\"m13.789 7.155c.141-.108.3-.157.456-.157.389 0 .755.306.755.749v8.501c0 .445-.367.75-.755.75-.157 0-.316-.05-.457-.159-1.554-1.203-4.199-3.252-5.498-4.258-.184-.142-.29-.36-.29-.592 0-.23.107-.449.291-.591 1.299-1.002 3.945-3.044 5.498-4.243z\"></path>");
                explorer.CloseElement();
                explorer.AddMarkupContent(37, "<div class=\"tw-flex tw-space-x-1 tw-items-center tw-text-headertext\"><span class=\"tw-font-bold\"></span></div>");
                explorer.CloseElement();

                // Add new dashboard button
                explorer.OpenComponent<AuthorizeView>(39);
                explorer.AddComponentParameter(40, "Policy", "DashboardManagePolicy");
                explorer.AddAttribute(41, "Authorized", (RenderFragment<AuthenticationState>)(manageContext => manage =>
                {
                    manage.OpenElement(42, "div");
                    manage.AddAttribute(43, "class", "tw-flex tw-items-center tw-pr-2");
                    manage.OpenComponent<SuperButton>(44);
                    manage.AddComponentParameter(45, "ButtonSize", ButtonSize.Small);
                    manage.AddComponentParameter(46, "FullWidth", true);
                    // The button only raises ShowNewDashboardDialog; the dialog itself is added at
                    // the top level below.
                    manage.AddComponentParameter(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowNewDashboardDialog = true; }));
                    manage.AddAttribute(48, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenElement(49, "div");
                        button.AddAttribute(50, "class", "tw-flex tw-items-center tw-space-x-1");
                        button.AddMarkupContent(51, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-h-4 tw-w-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 4.5v15m7.5-7.5h-15\"></path></svg>");
                        button.OpenElement(52, "div");
                        button.AddContent(53, L["Dashboard.AddNewDashboard"].Value);
                        button.CloseElement();
                        button.CloseElement();
                    }));
                    manage.CloseComponent();
                    manage.CloseElement();
                }));
                explorer.CloseComponent();

                // Dashboard list
                explorer.OpenElement(55, "div");
                explorer.AddAttribute(56, "class", "tw-flex-1 tw-min-h-0 tw-overflow-y-auto");
                // The key selector turns each dashboard into its DashboardId string, the same form
                // HandleReorderDashboard compares with DataId and ListData.
                explorer.OpenComponent<SidebarNavigationList<ValdetorDashboard>>(57);
                explorer.AddComponentParameter(58, "ContainerId", DashboardContainerId);
                // Items are read fresh on each render, so changes in ApplicationState show up at
                // the next render.
                explorer.AddComponentParameter(59, "Items", GetOrderedDashboards());
                explorer.AddComponentParameter(60, "KeySelector", new Func<ValdetorDashboard, string>(id => id.DashboardId.ToString()));
                explorer.AddComponentParameter(61, "OnSelectionChanged", EventCallback.Factory.Create<ValdetorDashboard>(this, OnItemSelected));
                explorer.AddAttribute(62, "ChildContent", (RenderFragment<ValdetorDashboard>)(dashboard => item =>
                {
                    item.OpenComponent<DashboardNavigationListItem>(63);
                    item.AddComponentParameter(64, "Dashboard", dashboard);
                    item.AddComponentParameter(65, "Selected", DashboardNavigationList.IsSelected(dashboard));
                    // See ValidateViewMode for when thumbnails are hidden.
                    item.AddComponentParameter(66, "DisableThumbnail", ValidateViewMode());
                    // Each item's dropdown menu closes over that item's dashboard, so every action
                    // receives the dashboard whose menu was opened.
                    item.AddAttribute(67, "NavigationOptions", (RenderFragment)(options =>
                    {
                        options.OpenComponent<ValdetorDropdownItemsContainer>(68);
                        options.AddComponentParameter(69, "class", "tw-absolute tw-bg-background tw-right-0 tw-mt-0 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-50 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden");
                        options.AddAttribute(70, "ChildContent", (RenderFragment)(menu =>
                        {
                            // Edit
                            menu.OpenComponent<AuthorizeView>(71);
                            // Edit, Design and Delete need DashboardManagePolicy, and Add to app
                            // needs AppManagePolicy.
                            menu.AddComponentParameter(72, "Policy", "DashboardManagePolicy");
                            menu.AddAttribute(73, "Authorized", (RenderFragment<AuthenticationState>)(editContext => edit =>
                            {
                                edit.OpenComponent<ValdetorDropdownItem>(74);
                                edit.AddAttribute(75, "ChildContent", (RenderFragment)(editItem =>
                                {
                                    editItem.OpenElement(76, "div");
                                    editItem.AddAttribute(77, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    editItem.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnEditDashboard(dashboard)));
                                    editItem.AddMarkupContent(79, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>");
                                    editItem.OpenElement(80, "div");
                                    editItem.AddAttribute(81, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    editItem.AddContent(82, L["Action.Edit"].Value);
                                    editItem.CloseElement();
                                    editItem.CloseElement();
                                }));
                                edit.CloseComponent();
                            }));
                            menu.CloseComponent();

                            // Share
                            if (!CyraNexStaticInfo.IsDesktop)
                            {
                                // Share has no policy check and is left out when
                                // CyraNexStaticInfo.IsDesktop is true.
                                menu.OpenComponent<ValdetorDropdownItem>(83);
                                menu.AddAttribute(84, "ChildContent", (RenderFragment)(shareItem =>
                                {
                                    shareItem.OpenElement(85, "div");
                                    shareItem.AddAttribute(86, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    shareItem.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnShareDashboard(dashboard)));
                                    shareItem.AddMarkupContent(88, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M5 7c2.761 0 5 2.239 5 5s-2.239 5-5 5-5-2.239-5-5 2.239-5 5-5zm11.122 12.065c-.073.301-.122.611-.122.935 0 2.209 1.791 4 4 4s4-1.791 4-4-1.791-4-4-4c-1.165 0-2.204.506-2.935 1.301l-5.488-2.927c-.23.636-.549 1.229-.943 1.764l5.488 2.927zm7.878-15.065c0-2.209-1.791-4-4-4s-4 1.791-4 4c0 .324.049.634.122.935l-5.488 2.927c.395.535.713 1.127.943 1.764l5.488-2.927c.731.795 1.77 1.301 2.935 1.301 2.209 0 4-1.791 4-4z\"></path></svg>");
                                    shareItem.OpenElement(89, "div");
                                    shareItem.AddAttribute(90, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    shareItem.AddContent(91, L["Action.Share"].Value);
                                    shareItem.CloseElement();
                                    shareItem.CloseElement();
                                }));
                                menu.CloseComponent();
                            }

                            // Design
                            menu.OpenComponent<AuthorizeView>(92);
                            menu.AddComponentParameter(93, "Policy", "DashboardManagePolicy");
                            menu.AddAttribute(94, "Authorized", (RenderFragment<AuthenticationState>)(designContext => design =>
                            {
                                design.OpenComponent<ValdetorDropdownItem>(95);
                                design.AddAttribute(96, "ChildContent", (RenderFragment)(designItem =>
                                {
                                    designItem.OpenElement(97, "div");
                                    designItem.AddAttribute(98, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    designItem.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnDesignDashboard(dashboard)));
                                    designItem.AddMarkupContent(100, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M14.078 4.232l-12.64 12.639-1.438 7.129 7.127-1.438 12.641-12.64-5.69-5.69zm-10.369 14.893l-.85-.85 11.141-11.125.849.849-11.14 11.126zm-1.219 1.92l3.598-.717-2.882-2.881-.716 3.598zm15.105-19.045l5.69 5.69-2.871 2.871-5.69-5.69 2.871-2.871z\"></path></svg>");
                                    designItem.OpenElement(101, "div");
                                    designItem.AddAttribute(102, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    designItem.AddContent(103, L["Dashboard.Design"].Value);
                                    designItem.CloseElement();
                                    designItem.CloseElement();
                                }));
                                design.CloseComponent();
                            }));
                            menu.CloseComponent();

                            // Add to app
                            menu.OpenComponent<AuthorizeView>(105);
                            menu.AddComponentParameter(106, "Policy", "AppManagePolicy");
                            menu.AddAttribute(107, "Authorized", (RenderFragment<AuthenticationState>)(appContext => app =>
                            {
                                app.OpenComponent<ValdetorDropdownItem>(108);
                                app.AddAttribute(109, "ChildContent", (RenderFragment)(appItem =>
                                {
                                    appItem.OpenElement(110, "div");
                                    appItem.AddAttribute(111, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group hover:tw-text-headertext-hover");
                                    appItem.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenValdetorAppSelector(dashboard)));
                                    appItem.AddMarkupContent(113, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m21 4c0-.478-.379-1-1-1h-16c-.62 0-1 .519-1 1v16c0 .621.52 1 1 1h16c.478 0 1-.379 1-1zm-16.5.5h15v15h-15zm6.75 9.25v3.25c0 .53-.47 1-1 1h-3.250c-.53 0-1-.47-1-1v-3.25c0-.53.47-1 1-1h3.25c.53 0 1 .47 1 1zm0-6.75v3.25c0 .53-.47 1-1 1h-3.25c-.53 0-1-.47-1-1v-3.25c0-.53.47-1 1-1h3.25c.53 0 1 .47 1 1zm6.75 0v3.25c0 .53-.47 1-1 1h-3.25c-.53 0-1-.47-1-1v-3.25c0-.53.47-1 1-1h3.25c.53 0 1 .47 1 1z\" fill-rule=\"nonzero\"></path></svg>");
                                    appItem.OpenElement(114, "div");
                                    appItem.AddAttribute(115, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    appItem.AddContent(116, L["Dashboard.AddToApp"].Value);
                                    appItem.CloseElement();
                                    appItem.CloseElement();
                                }));
                                app.CloseComponent();
                            }));
                            menu.CloseComponent();

                            // Divider that separates Delete from the other actions.
                            menu.AddMarkupContent(117, "<div class=\"tw-border-t-2\"></div>");

                            // Delete
                            menu.OpenComponent<AuthorizeView>(118);
                            menu.AddComponentParameter(119, "Policy", "DashboardManagePolicy");
                            menu.AddAttribute(120, "Authorized", (RenderFragment<AuthenticationState>)(deleteContext => delete =>
                            {
                                delete.OpenComponent<ValdetorDropdownItem>(121);
                                delete.AddAttribute(122, "ChildContent", (RenderFragment)(deleteItem =>
                                {
                                    deleteItem.OpenElement(123, "div");
                                    deleteItem.AddAttribute(124, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    // Opens the confirmation rather than deleting right away;
                                    // DeleteDashboard runs only after the user confirms.
                                    deleteItem.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnDeleteConfirmDashboard(dashboard)));
                                    deleteItem.AddMarkupContent(126, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path></svg>");
                                    deleteItem.OpenElement(127, "div");
                                    deleteItem.AddAttribute(128, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    deleteItem.AddContent(129, L["Action.Delete"].Value);
                                    deleteItem.CloseElement();
                                    deleteItem.CloseElement();
                                }));
                                delete.CloseComponent();
                            }));
                            menu.CloseComponent();
                        }));
                        options.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                // Stores the rendered list instance in DashboardNavigationList, which the
                // selection, reorder and thumbnail code use.
                explorer.AddComponentReferenceCapture(130, value => DashboardNavigationList = (SidebarNavigationList<ValdetorDashboard>)value);
                explorer.CloseComponent();
                explorer.CloseElement();
                explorer.CloseElement();
            }));
            builder.CloseComponent();

            // Each dialog is added only while its flag is true, so closing one removes it from the
            // tree.
            if (ShowNewDashboardDialog)
            {
                builder.OpenComponent<AddNewDashboardComponent>(131);
                // Gets the current ordered list; the dialog's OnCloseDialog ignores its bool
                // argument and just lowers the flag.
                builder.AddComponentParameter(132, "Dashboards", DashboardList);
                builder.AddComponentParameter(133, "ShowNewDashboardDialog", ShowNewDashboardDialog);
                builder.AddComponentParameter(134, "OnCloseDialog", EventCallback.Factory.Create<bool>(this, () => { ShowNewDashboardDialog = false; }));
                builder.CloseComponent();
            }

            if (DeleteDashboardDialogVisible)
            {
                builder.OpenComponent<SuperConfirmationDialog>(135);
                builder.AddComponentParameter(136, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnDeleteCancelDashboard));
                builder.AddComponentParameter(137, "OnCancelClick", EventCallback.Factory.Create(this, HandleOnDeleteCancelDashboard));
                // Confirming runs DeleteDashboard against the TargetDashboard stored when the
                // dialog opened.
                builder.AddComponentParameter(138, "OnConfirmClick", EventCallback.Factory.Create(this, DeleteDashboard));
                builder.AddComponentParameter(139, "IsDialogShown", DeleteDashboardDialogVisible);
                builder.AddComponentParameter(140, "Title", L["Dashboard.DeleteDashboard"].Value);
                builder.AddComponentParameter(141, "Width", "25%");
                // With no TargetDashboard the null-conditional leaves the name out of the
                // question.
                builder.AddComponentParameter(142, "Text", "Do you want to Delete " + TargetDashboard?.Name + "?");
                builder.CloseComponent();
            }

            if (ShareDashboardDialogVisible)
            {
                builder.OpenComponent<ShareDashboardLinkDialog>(143);
                // Reads TargetDashboard directly, so HandleOnShareDashboard must set it before
                // raising the flag.
                builder.AddComponentParameter(144, "DashboardId", TargetDashboard.DashboardId);
                builder.AddComponentParameter(145, "ShareLinkVisible", ShareDashboardDialogVisible);
                builder.AddComponentParameter(146, "ShareLinkVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { ShareDashboardDialogVisible = value; }));
                builder.CloseComponent();
            }

            if (EditDashboardDialogVisible)
            {
                builder.OpenComponent<EditDashboardComponent>(147);
                builder.AddComponentParameter(148, "Dashboard", TargetDashboard);
                // OnUpdate hides the dialog and clears TargetDashboard; VisibleChanged only writes
                // the new visibility.
                builder.AddComponentParameter(149, "OnUpdate", EventCallback.Factory.Create<ValdetorDashboard>(this, HandleOnEditUpdateDashboard));
                builder.AddComponentParameter(150, "Visible", EditDashboardDialogVisible);
                builder.AddComponentParameter(151, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { EditDashboardDialogVisible = value; }));
                builder.CloseComponent();
            }

            if (DesignDashboardDialogVisible)
            {
                builder.OpenComponent<DashboardDesignDialog>(152);
                builder.AddComponentParameter(153, "Dashboard", TargetDashboard);
                builder.AddComponentParameter(154, "Visible", DesignDashboardDialogVisible);
                builder.AddComponentParameter(155, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { DesignDashboardDialogVisible = value; }));
                builder.CloseComponent();
            }

            if (PasteDashboardDatasetSelectionDialogVisible)
            {
                builder.OpenComponent<PasteEntityDatasetSelectionDialog>(156);
                builder.AddComponentParameter(157, "Visible", PasteDashboardDatasetSelectionDialogVisible);
                // The selection dialog lists the distinct source datasets. Closing it through
                // OnClose only hides it; the stored id and datasets stay until the next
                // HandleOnPasteDashboard clears them.
                builder.AddComponentParameter(158, "SourceDatasets", (IEnumerable<Datasets.Dataset>)CopyDashboardDatasets.Values);
                builder.AddComponentParameter(159, "OnPaste", EventCallback.Factory.Create<Dictionary<Guid, Guid>>(this, x => HandleOnSaveCopyDashboard(x)));
                builder.AddComponentParameter(160, "OnClose", EventCallback.Factory.Create(this, () => { PasteDashboardDatasetSelectionDialogVisible = false; }));
                builder.CloseComponent();
            }
        }
    }
}
