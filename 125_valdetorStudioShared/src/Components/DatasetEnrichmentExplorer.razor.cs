/*
 * Renders the left sidebar of the enrichment view as a hand-built Blazor render tree. The sidebar
 * collapses, lists the current enrichment's notebooks by NotebookOrder, and offers menus to add,
 * copy, paste, share, edit and delete them, plus buttons that run the enrichment pipeline or
 * reopen the dataset wizard. Handlers subscribed to the session bus in OnInitialized, and removed
 * in Dispose, react to selection changes, drag-and-drop reordering and run requests from other
 * components. Most actions change CurrentEnrichment.NotebookList in memory, persist through a
 * DatasetNotebookIO or DatasetPipelineIO built for that call, then flip a visibility flag and
 * re-render. A pipeline run feeds a progress dialog through two runner callbacks that update
 * shared lists of block states and log entries.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using Microsoft.AspNetCore.Components.Authorization;
using System.Diagnostics;
using valdetor.Actions;
using valdetor.Api.Dto;
using valdetor.BlockViews;
using valdetor.Shared.Services.Copy;
using valdetor.Engine.Project;
using valdetor.Studio.Shared.Services.Copy;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.SolutionIO;
using jalleTia;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Code-behind class for DatasetEnrichmentExplorer component.
    /// Handles the left sidebar navigation and notebook management.
    /// </summary>
    public class DatasetEnrichmentExplorer : ComponentBase, IDisposable
    {
        #region Component State Tracking
        /// <summary>
        /// Id of the notebook that was current just before OnItemSelected switched to a different
        /// one; stays Guid.Empty until such a switch, and also when nothing was selected at that
        /// moment.
        /// </summary>
        private Guid PreviouslySelectedNotebook = Guid.Empty;
        #endregion

        #region Cascading Parameters
        /// <summary>
        /// Cascaded from an ancestor component; every persistence path here reads the tenant id,
        /// user id or role name from it, and edit submissions are saved through it.
        /// </summary>
        [CascadingParameter]
        required public ValdetorApplicationState ApplicationState { get; set; }
        #endregion

        #region Injected Services
        /// <summary>
        /// Used both to read the current URI for the shared-link check and to route to
        /// enrichment/{id} when the selection changes.
        /// </summary>
        [Inject]
        required public Microsoft.AspNetCore.Components.NavigationManager Navigator { get; set; }

        /// <summary>
        /// Shared event channel: OnInitialized subscribes four handlers, Dispose removes them by
        /// id, and several actions publish events on it (sidebar toggle, loading overlay, analysis
        /// creation, enrichment and base knowledge updates).
        /// </summary>
        [Inject]
        required public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Its Database is passed to every DatasetNotebookIO, DatasetPipelineIO and link generator
        /// built here, and RunEnrichmentPipeline reads pipelines and the pipeline queue straight
        /// from it.
        /// </summary>
        [Inject]
        required public ValdetorDbService DbService { get; set; }

        [Inject]
        required public ILogger<DatasetEnrichmentExplorer> Log { get; set; }

        /// <summary>
        /// Shows toasts and error messages; most catch blocks in this class report through it
        /// instead of rethrowing, so failures reach the user while the component keeps running.
        /// </summary>
        [Inject]
        required public MessageService MessageService { get; set; }

        [Inject]
        required public ActionLogScopedService ActionLogScoped { get; set; }

        /// <summary>
        /// Reads and writes clipboard text for the MCL copy and paste actions and for the share
        /// link.
        /// </summary>
        [Inject]
        required public ClipboardService Clipboard { get; set; }

        /// <summary>
        /// Localized strings for every visible label; some keys take format arguments such as a
        /// notebook name or a count.
        /// </summary>
        [Inject]
        required public IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        [Inject]
        required public EntityCopyService EntityCopyService { get; set; }

        [Inject]
        required public Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Only GetDatasetName uses it, to label the dataset wizard.
        /// </summary>
        [Inject]
        required public DatasetService DatasetService { get; set; }

        [Inject]
        required public ValdetorViewFactory ValdetorViewFactory { get; set; }

        [Inject]
        required public EnrichmentNotebookCopyCache EnrichmentNotebookCopyCache { get; set; }

        /// <summary>
        /// Same service type as DbService; HandleOnCreatePastedNotebook is the only method that
        /// reads its Database.
        /// </summary>
        [Inject]
        required public ValdetorDbService ValdetorDbService { get; set; }

        /// <summary>
        /// Builds a per-tenant LLM service for AI operator blocks during a pipeline run; a failed
        /// or throwing creation leaves the run without one rather than stopping it.
        /// </summary>
        [Inject]
        required public valdetor.Studio.CoPilot.Services.ICopilotServiceFactory CopilotServiceFactory { get; set; }

        #endregion

        #region Collapse State
        /// <summary>
        /// True shows the narrow vertical strip and hides the full panel; BuildRenderTree emits
        /// both containers on every render and moves tw-hidden between them.
        /// </summary>
        public bool Collasped { get; set; } = false;
        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree, so it is null before the
        /// first render; OnAfterRenderAsync, ReorderNotebooks and UpdateSelectedNotebook call into
        /// it.
        /// </summary>
        public SidebarNavigationList<ValdetorEnrichmentNotebook> DatasetEnrichmentNavigationList { get; set; }
        /// <summary>
        /// Ids returned by SessionBus.Subscribe and released in Dispose; it stays null if
        /// OnInitialized throws before the list is built, which Dispose tolerates through its
        /// null-conditional call.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }
        #endregion

        #region Parameters
        /// <summary>
        /// When set, becomes the first selected notebook; when null, the notebook with the lowest
        /// NotebookOrder is chosen instead.
        /// </summary>
        [Parameter] required public ValdetorEnrichmentNotebook InitialNotebook { get; set; }
        /// <summary>
        /// Enrichment whose NotebookList is listed, changed on paste, delete and reorder, and whose
        /// pipeline is run; most handlers dereference it without a null check.
        /// </summary>
        [Parameter] required public ValdetorEnrichment CurrentEnrichment { get; set; }
        #endregion

        #region Component State
        /// <summary>
        /// Highlighted notebook; compared by EnrichmentNotebookId in IsCurrentNotebook and
        /// OnItemSelected, and replaced wholesale when an EnrichmentNotebookUpdatedEvent arrives.
        /// </summary>
        public ValdetorEnrichmentNotebook CurrentNotebook { get; set; }
        /// <summary>
        /// Notebook that the open delete confirmation or the generic edit dialog acts on; cleared
        /// on cancel, on close and after a delete.
        /// </summary>
        public ValdetorEnrichmentNotebook TargetNotebook { get; private set; }
        /// <summary>
        /// True from initialization until the first render completes; passed to the navigation list
        /// as its loading state.
        /// </summary>
        public bool IsLoading { get; set; } = false;
        private bool ShareLinkVisible { get; set; } = false;
        /// <summary>
        /// Share URL produced by ShowShareDialog; null whenever the share dialog is closed.
        /// </summary>
        private string Link { get; set; }
        private bool ShowDeleteEnrichmentNotebook { get; set; } = false;
        public object CurrentLog { get; private set; }
        /// <summary>
        /// Shows the generic edit dialog for TargetNotebook; set only for notebooks whose name
        /// matches none of the three wizard names in HandleOnEditNotebook.
        /// </summary>
        private bool EditAnalysisDialogVisible { get; set; }
        private bool ConformanceWizardVisible { get; set; } = false;
        private bool CaseClosureWizardVisible { get; set; } = false;
        private bool RemainingTimePredictionWizardVisible { get; set; } = false;
        private bool VariantClassificationWizardVisible { get; set; } = false;
        private bool SimpleWizardVisible { get; set; } = false;

        private bool PasteEnrichmentNotebookDialogVisible { get; set; } = false;
        private bool PreviewEnrichmentNotebookCopyDialogVisible { get; set; } = false;

        /// <summary>
        /// Notebook prepared from pasted data by HandleOnPasteNotebook, with a fresh id, a free
        /// title and an end-of-list order.
        /// </summary>
        private ValdetorEnrichmentNotebook PastedNotebook { get; set; } = null;

        private bool PasteEnrichmentDialogVisible { get; set; } = false;
        /// <summary>
        /// Number of notebooks the source pipeline would bring over, shown in the copy confirmation
        /// text.
        /// </summary>
        private int NotebooksToCopyCount { get; set; } = 0;
        private bool ShowCopyEnrichmentConfirmationDialog { get; set; } = false;
        /// <summary>
        /// Source pipeline id, kept from the moment HandleOnPasteEnrichment opens the confirmation
        /// until HandleOnConfirmCopyEnrichment performs the copy.
        /// </summary>
        private Guid CopyEnrichmentId { get; set; } = Guid.Empty;

        // Enrichment progress dialog state
        private bool EnrichmentProgressDialogVisible { get; set; } = false;
        /// <summary>
        /// One entry per pipeline block, replaced by OnEnrichmentBlocksLoaded;
        /// OnEnrichmentBlockProgress updates entries in place, using BlockIndex as the list
        /// position.
        /// </summary>
        private List<Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo> EnrichmentProgressBlocks { get; set; } = new();
        /// <summary>
        /// Grows by one entry each time a block reports a state other than Running or Pending;
        /// cleared at the start of every run.
        /// </summary>
        private List<Studio.Shared.Components.Dataset.UploadStepper.EnrichmentLogEntry> EnrichmentLogEntries { get; set; } = new();
        private bool EnrichmentIsComplete { get; set; } = false;
        private bool EnrichmentHasErrors { get; set; } = false;
        private bool EnrichmentHasWarnings { get; set; } = false;
        /// <summary>
        /// Milliseconds since the current run started, refreshed on each progress callback and set
        /// to the final stopwatch reading at the end.
        /// </summary>
        private long EnrichmentTotalElapsedTime { get; set; } = 0;
        /// <summary>
        /// Null until the first run starts; OnEnrichmentBlockProgress checks it before reading the
        /// elapsed time.
        /// </summary>
        private Stopwatch EnrichmentStopwatch { get; set; } = null!;
        #endregion

        #region Lifecycle Methods
        /// <summary>
        /// Initializes the component.
        /// </summary>
        protected override void OnInitialized()
        {
            // Any failure here is logged and shown, and the component then renders with whatever
            // state was set before the failure.
            try
            {
                // Each handler wraps an async method in an async lambda so the bus can invoke it
                // as a delegate; the returned ids are kept for Dispose.
                SubscriptionIds = new List<Guid>
                {
                    SessionBus.Subscribe<EnrichmentNotebookUpdatedEvent>(async ev => await UpdateCurrentEnrichmentNotebook(ev)),
                    SessionBus.Subscribe<UpdateExplorerSelectedEvent>(async ev => await UpdateSelectedNotebook(ev)),
                    SessionBus.Subscribe<SortableJSEvent>(async ev => await ReorderNotebooks(ev)),
                    SessionBus.Subscribe<RunEnrichmentPipelineEvent>(async _ => await RunEnrichmentPipeline())
                };

                // An explicit initial notebook wins; otherwise GetOrderedNotebooks picks the
                // smallest NotebookOrder, and with no enrichment or no notebooks the selection
                // stays null.
                if (InitialNotebook != null)
                {
                    CurrentNotebook = InitialNotebook;
                }
                else
                {
                    CurrentNotebook = GetOrderedNotebooks().FirstOrDefault();
                }
                // Stays true until OnAfterRenderAsync clears it after the first render, so the
                // list shows its loading state for that first pass.
                IsLoading = true;
            }
            catch (Exception ex)
            {
                // The log message is the class name plus the current method's reflection string,
                // which gives each method a fixed tag.
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// True when CurrentEnrichment.FindNotebook finds a notebook for the key "Conformance";
        /// throws if CurrentEnrichment is null.
        /// </summary>
        private bool HasConformanceNotebook()
        {
            return CurrentEnrichment.FindNotebook("Conformance") != null;
        }

        /// <summary>
        /// Handles post-render logic.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Failures in the synchronous part, including a missing list reference, are logged and
            // shown rather than passed to the renderer.
            try
            {
                // Setup of the navigation list runs once, after the reference capture has filled
                // DatasetEnrichmentNavigationList.
                if (firstRender)
                {
                    // Loading ends here, then a one-millisecond yield comes before the re-render
                    // so the list redraws without its loading state.
                    IsLoading = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // Throws into the catch below if the reference capture has not run, before any
                    // call into the list.
                    ArgumentNullException.ThrowIfNull(DatasetEnrichmentNavigationList, nameof(DatasetEnrichmentNavigationList));
                    // Reorder support is set up before the selection is pushed into the list.
                    await DatasetEnrichmentNavigationList.InitReorderService();
                    if (CurrentNotebook != null)
                    {
                        // Pushes the selection chosen in OnInitialized into the list; skipped when
                        // the enrichment has no notebooks.
                        await DatasetEnrichmentNavigationList.SelectItem(CurrentNotebook);
                    }
                }
                // Runs after every render, not only the first, and is not awaited, so rendering
                // carries on while the scroll and URL reset happen in the background.
                Task.Run(async () =>
                {
                    bool resetUrl = false;
                    // A URI holding ?shared=true means the page came from a share link; for a
                    // current notebook with id X the browser scrolls to the element
                    // notebook-thumbnail-X.
                    if (CurrentNotebook != null && Navigator.Uri.Contains("?shared=true"))
                    {
                        await JSRuntime.InvokeVoidAsync("scrollToComponent", $"notebook-thumbnail-{CurrentNotebook.EnrichmentNotebookId}");
                        resetUrl = true;
                    }
                    // The one-second wait happens on every render; when a scroll was started, it
                    // gives the scroll time before the URL changes.
                    await Task.Delay(1000);
                    if (resetUrl)
                    {
                        ArgumentNullException.ThrowIfNull(CurrentNotebook, nameof(CurrentNotebook));
                        // Replaces the shared URL with enrichment/{id} without a full page load,
                        // so later renders no longer see ?shared=true and do not scroll again.
                        Navigator.NavigateTo($"enrichment/{CurrentNotebook.EnrichmentNotebookId}", forceLoad: false);
                        resetUrl = false;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Flips the panel state and broadcasts it so other layout pieces can react; an extra
        /// render is requested only when the panel opens.
        /// </summary>
        private async Task ToggleCollaspePanel()
        {
            Collasped = !Collasped;
            SessionBus.Publish(new ToggleLeftSidebarEvent { Collapsed = Collasped });
            if (!Collasped)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Returns a new list sorted ascending by NotebookOrder, so orders 2.5, 1, 3 come back as
        /// 1, 2.5, 3; with no enrichment an empty list is returned. The sidebar items and the
        /// initial selection both use this order.
        /// </summary>
        private List<ValdetorEnrichmentNotebook> GetOrderedNotebooks()
        {
            var items = new List<ValdetorEnrichmentNotebook>();
            if (CurrentEnrichment != null)
            {
                return CurrentEnrichment.NotebookList.OrderBy(notebook => notebook.NotebookOrder).ToList();
            }
            return items;
        }

        /// <summary>
        /// Acts only when the selection really changes: with A current, choosing B records A as
        /// previous, makes B current and routes to enrichment/{B}, while choosing A again does
        /// nothing.
        /// </summary>
        private void OnItemSelected(ValdetorEnrichmentNotebook notebook)
        {
            try
            {
                if (CurrentNotebook == null || (notebook != null && notebook.EnrichmentNotebookId != CurrentNotebook.EnrichmentNotebookId))
                {
                    PreviouslySelectedNotebook = CurrentNotebook?.EnrichmentNotebookId ?? Guid.Empty;
                    CurrentNotebook = notebook;
                    Navigator.NavigateTo($"enrichment/{notebook.EnrichmentNotebookId}");
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Compares ids rather than references, so a notebook already removed from the list, or
        /// replaced by an updated copy, still matches; false when nothing is selected or the check
        /// throws.
        /// </summary>
        private bool IsCurrentNotebook(ValdetorEnrichmentNotebook notebook)
        {
            try
            {
                if (CurrentNotebook == null) return false;
                return notebook.EnrichmentNotebookId == CurrentNotebook.EnrichmentNotebookId;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
                return false;
            }
        }

        /// <summary>
        /// Only publishes a creation request carrying the enrichment id; creating the notebook is
        /// left to whichever subscriber handles CreateEnrichmentAnalysisEvent.
        /// </summary>
        private void HandleOnAddLogEnrichmentNotebook()
        {
            SessionBus.Publish(new CreateEnrichmentAnalysisEvent { EnrichmentId = CurrentEnrichment.EnrichmentId });
        }

        /// <summary>
        /// First step of a delete: remembers the notebook and opens the confirmation dialog; the
        /// removal itself happens in DeleteEnrichmentNotebook when the user confirms.
        /// </summary>
        public async Task HandleDeleteNotebook(ValdetorEnrichmentNotebook notebook)
        {
            TargetNotebook = notebook;
            ShowDeleteEnrichmentNotebook = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Cancel or close of the delete confirmation: hides it and forgets the target so a later
        /// dialog cannot act on it.
        /// </summary>
        public async Task HandleOnDeleteCancelNotebook()
        {
            ShowDeleteEnrichmentNotebook = false;
            TargetNotebook = null;
        }
        /// <summary>
        /// Serializes one notebook to MCL text and puts it on the clipboard, the same format
        /// HandleOnDirectPasteNew reads back; a null result shows an error toast and copies
        /// nothing, and an exception shows both a toast and the error.
        /// </summary>
        private async Task HandleOnCopyNotebookNew(ValdetorEnrichmentNotebook notebook)
        {
            try
            {
                var notebookMcl = MclWriter.SaveEnrichmentNotebook(notebook);
                if (notebookMcl is null)
                {
                    MessageService.ShowToast(new()
                    {
                        Content = $"Error Generating Enrichment Notebook Mcl",
                        Type = Super.Components.Toast.EToastType.Error,
                        Timeout = 3000
                    });
                    return;
                }

                await Clipboard.WriteTextAsync(notebookMcl);
                MessageService.ShowToast(new()
                {
                    Content = $"Enrichment Notebook Copied!",
                    Type = Super.Components.Toast.EToastType.Success,
                    Timeout = 3000
                });
            }
            catch (Exception ex)
            {
                MessageService.ShowToast(new()
                {
                    Content = $"Error Generating Enrichment Notebook String.",
                    Type = Super.Components.Toast.EToastType.Error,
                    Timeout = 3000
                });
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Copies every notebook of the enrichment, in NotebookList order, as one MCL text; an
        /// empty or whitespace-only result counts as a failure and nothing is copied.
        /// </summary>
        private async Task HandleOnCopyEnrichmentNew()
        {
            try
            {
                var enrichmentMcl = MclWriter.SaveEnrichmentNotebooks(CurrentEnrichment.NotebookList.ToArray());
                if (string.IsNullOrWhiteSpace(enrichmentMcl))
                {
                    MessageService.ShowToast(new()
                    {
                        Content = $"Error Generating Enrichment Notebook Mcl",
                        Type = Super.Components.Toast.EToastType.Error,
                        Timeout = 3000
                    });
                    return;
                }

                await Clipboard.WriteTextAsync(enrichmentMcl);
                MessageService.ShowToast(new()
                {
                    Content = $"Enrichment Notebook Copied!",
                    Type = Super.Components.Toast.EToastType.Success,
                    Timeout = 3000
                });
            }
            catch (Exception ex)
            {
                MessageService.ShowToast(new()
                {
                    Content = $"Error Generating Enrichment Notebook Mcl",
                    Type = Super.Components.Toast.EToastType.Error,
                    Timeout = 3000
                });
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Opens the paste dialog; the overload below receives what that dialog produces.
        /// </summary>
        private async Task HandleOnPasteNotebook()
        {
            PasteEnrichmentNotebookDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Prepares a pasted notebook for preview rather than saving it: it gets a free title, a
        /// new id, EngineGenerated false, the current local time and an order after every existing
        /// notebook, then the paste dialog gives way to the preview dialog. Saving happens later in
        /// HandleOnCreatePastedNotebook.
        /// </summary>
        private async Task HandleOnPasteNotebook(EnrichmentNotebookData notebook)
        {

            PastedNotebook = notebook.Notebook;
            PastedNotebook.Name = GenerateNotebookTitle(notebook.Notebook);
            // Order stays 0 for an enrichment with no notebooks; otherwise AddLast derives a value
            // after every existing NotebookOrder.
            decimal notebookOrder = 0;
            if (CurrentEnrichment.NotebookList != null && CurrentEnrichment.NotebookList.Any())
            {
                notebookOrder = valdetor.Engine.Helpers.SuperListOrdering.AddLast(CurrentEnrichment.NotebookList.Select(x => x.NotebookOrder));
            }
            // A new id keeps the pasted copy from colliding with the notebook it was copied from.
            PastedNotebook.EnrichmentNotebookId = Guid.NewGuid();
            PastedNotebook.EngineGenerated = false;
            PastedNotebook.DateCreated = DateTime.Now;
            PastedNotebook.NotebookOrder = notebookOrder;
            PasteEnrichmentNotebookDialogVisible = false;
            PreviewEnrichmentNotebookCopyDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Pastes MCL text from the clipboard straight into the enrichment: every parsed notebook
        /// gets a free name, is added to NotebookList and is saved at once. A loading overlay is
        /// raised first and the outer finally always lowers it; the inner catch shows a parse or
        /// save error, and notebooks saved before that error stay saved.
        /// </summary>
        private async Task HandleOnDirectPasteNew()
        {
            try
            {
                try
                {
                    SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Pasting..." });
                    var data = await Clipboard.ReadTextAsync();
                    // One IO object serves the whole paste, bound to the current tenant and
                    // database.
                    var notebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), DbService.Database);
                    var notebooks = new MclReader().CreateEnrichmentNotebooksFromMcl(data);

                    Debug.WriteLine($"Paste analysis - Found {notebooks.Length} notebooks to paste.");

                    // Pasting "Scoring" where an empty "Scoring" exists deletes the empty one and
                    // keeps the name; where the existing one has blocks, the new one becomes
                    // "Scoring (2)".
                    foreach (var enrichmentNotebook in notebooks)
                    {
                        Debug.WriteLine($"Pasting notebook {enrichmentNotebook.Name}");
                        // A notebook without a name stops the loop; notebooks before it stay saved
                        // and those after it are skipped.
                        ArgumentNullException.ThrowIfNull(enrichmentNotebook.Name, nameof(enrichmentNotebook.Name));
                        // An existing notebook with the same name but no blocks is removed to avoid a name clash
                        if (CurrentEnrichment.NotebookList.Any(n => n.Name == enrichmentNotebook.Name))
                        {
                            var existingNotebook = CurrentEnrichment.NotebookList.FirstOrDefault(n => n.Name == enrichmentNotebook.Name);
                            // Only a same-named notebook with zero blocks is removed, from memory
                            // and from the database; one with blocks is kept and the new name gets
                            // a suffix instead.
                            if (existingNotebook != null && existingNotebook.Blocks.Count == 0)
                            {
                                CurrentEnrichment.NotebookList.Remove(existingNotebook);
                                notebookIO.DeleteNotebook(existingNotebook);
                            }
                        }

                        // Uniqueness is checked after the possible removal above, so a freed name
                        // can be reused as it is.
                        enrichmentNotebook.Name = MakeNameUnique(CurrentEnrichment, enrichmentNotebook.Name);
                        CurrentEnrichment.AddNotebook(enrichmentNotebook);
                        notebookIO.SaveNotebook(enrichmentNotebook);
                    }
                    // The count is the number of parsed notebooks, and all of them have been saved
                    // by the time this toast is reached.
                    MessageService.ShowToast(new()
                    {
                        Content = $"Enrichment Notebook Paste Success - Count: {notebooks.Length}",
                        Type = Super.Components.Toast.EToastType.Success,
                        Timeout = 3000
                    });
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(ex);
                }
                finally
                {
                    // The paste dialog flag is cleared whether or not the paste succeeded.
                    PasteEnrichmentDialogVisible = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                // Always lowers the loading overlay raised at the start, even after an error.
                SessionBus.Publish(new LoadingEvent { IsLoading = false });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Appends " (n)" to the original name, starting at 2, until no notebook in the enrichment
        /// has that name: with "A" and "A (2)" taken, "A" becomes "A (3)". The suffix is always
        /// built on the original text, so it never stacks into "A (2) (3)".
        /// </summary>
        private string MakeNameUnique(ValdetorEnrichment currentEnrichment, string name)
        {
            int count = 2;
            var tempName = name;
            while (currentEnrichment.NotebookList.Any(n => n.Name == name))
            {
                name = $"{tempName} ({count})";
                count++;
            }

            return name;
        }

        /// <summary>
        /// Handles settings from the paste dialog in two ways. A dataset pipeline source is only
        /// counted here: when it has notebooks the confirmation dialog opens and
        /// HandleOnConfirmCopyEnrichment does the copy, otherwise a warning toast appears. A single
        /// notebook source is copied straight into the current enrichment for the current user.
        /// Null settings or any other type only close the dialog.
        /// </summary>
        private async Task HandleOnPasteEnrichment(CopyEntitySettings? args)
        {
            try
            {
                if (args is not null)
                {
                    if (args.Type == CopyEntity.DatasetPipeline)
                    {
                        var datasetPipelineIO = new DatasetPipelineIO(DbService.Database);
                        CopyEnrichmentId = args.Id;
                        NotebooksToCopyCount = datasetPipelineIO.GetEnrichmentNotebooksCountForCopy(args.Id);
                        if (NotebooksToCopyCount > 0)
                        {
                            ShowCopyEnrichmentConfirmationDialog = true;
                            // Returning from inside the try still runs the finally, so the paste
                            // dialog closes as the confirmation dialog opens.
                            return;
                        }
                        else
                        {
                            MessageService.ShowToast(new()
                            {
                                Content = $"No enrichment notebooks to paste",
                                Type = Super.Components.Toast.EToastType.Warning,
                                Timeout = 3000
                            });
                        }
                    }
                    else if (args.Type == CopyEntity.EnrichmentNotebook)
                    {
                        var notebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), DbService.Database);
                        // The copy is made from the source id through the database layer; no
                        // clipboard text is involved.
                        notebookIO.CopyEnrichmentNotebook(args.Id, CurrentEnrichment, ApplicationState.GetCurrentUserId());
                        MessageService.ShowToast(new()
                        {
                            Content = $"Enrichment Notebook Paste Success",
                            Type = Super.Components.Toast.EToastType.Success,
                            Timeout = 3000
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                PasteEnrichmentDialogVisible = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Second step of pasting a pipeline's notebooks: copies them from CopyEnrichmentId into
        /// the current enrichment; the finally closes the confirmation dialog after success and
        /// failure alike.
        /// </summary>
        private async Task HandleOnConfirmCopyEnrichment()
        {
            try
            {
                var datasetPipelineIO = new DatasetPipelineIO(DbService.Database);
                datasetPipelineIO.CopyEnrichmentNotebooks(CopyEnrichmentId, CurrentEnrichment, ApplicationState.GetCurrentUserId());
                MessageService.ShowToast(new()
                {
                    Content = $"Enrichment Paste Success",
                    Type = Super.Components.Toast.EToastType.Success,
                    Timeout = 3000
                });
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                await HandleOnCloseCopyEnrichmentConfirmationDialog();
            }
        }

        /// <summary>
        /// Rejects null settings, then treats CopyEntity as bit flags: a type passes only when all
        /// of its bits lie within CopyEntity.Enrichment, because ANDing then leaves it unchanged. A
        /// type with any bit outside that mask fails with a message naming Enrichment; on success
        /// the message is empty.
        /// </summary>
        private bool ValidateSettings(CopyEntitySettings settings, out string message)
        {
            if (settings is null)
            {
                message = $"Unable to parse JSON text";
                return false;
            }

            if (!((settings.Type & CopyEntity.Enrichment) == settings.Type))
            {
                message = $"Pasted JSON text is not for {CopyEntity.Enrichment}";
                return false;
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Shared by cancel, by close and by the end of a confirmed copy.
        /// </summary>
        private async Task HandleOnCloseCopyEnrichmentConfirmationDialog()
        {
            ShowCopyEnrichmentConfirmationDialog = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Final step of the preview paste flow: adds the prepared notebook, saves it through
        /// ValdetorDbService, then selects it through the same path a bus selection event uses, so
        /// the list highlights it.
        /// </summary>
        private async Task HandleOnCreatePastedNotebook(ValdetorEnrichmentNotebook notebook)
        {
            CurrentEnrichment.AddNotebook(notebook);
            var datasetNotebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), ValdetorDbService.Database);
            datasetNotebookIO.SaveNotebook(notebook);
            await UpdateSelectedNotebook(new UpdateExplorerSelectedEvent()
            {
                Selected = notebook.EnrichmentNotebookId
            });
        }

        /// <summary>
        /// Keeps the name when it is free. Otherwise adds " - Copy", and if that is taken too, or
        /// the name already ended in "- Copy", appends the first free number: "Report" taken gives
        /// "Report - Copy"; with that also taken, "Report - Copy 1", then "Report - Copy 2". A null
        /// name throws.
        /// </summary>
        private string GenerateNotebookTitle(ValdetorEnrichmentNotebook notebook)
        {
            ArgumentNullException.ThrowIfNull(notebook.Name, nameof(notebook.Name));

            if (CurrentEnrichment.NotebookList.FirstOrDefault(n => n.Name == notebook.Name) == null)
            {
                return notebook.Name;
            }

            var newName = notebook.Name;
            if (!newName.EndsWith("- Copy"))
            {
                newName = notebook.Name + " - Copy";

                if (CurrentEnrichment.NotebookList.FirstOrDefault(n => n.Name == newName) == null)
                    return newName;
            }

            var added = 1;
            while (CurrentEnrichment.NotebookList.FirstOrDefault(n => n.Name == $"{newName} {added}") is not null)
                ++added;

            return $"{newName} {added}";
        }

        /// <summary>
        /// Removes TargetNotebook from the enrichment and the database; a null target shows an
        /// error instead. When the removed notebook was the current one, the first notebook left in
        /// NotebookList (list order, not NotebookOrder) is selected. The finally always hides the
        /// confirmation dialog.
        /// </summary>
        private async Task DeleteEnrichmentNotebook()
        {
            try
            {
                // Held in a local because TargetNotebook is cleared before the current-notebook
                // check below.
                var notebook = TargetNotebook;
                if (notebook is not null)
                {
                    CurrentEnrichment.NotebookList.Remove(notebook);
                    var datasetNotebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), DbService.Database);
                    datasetNotebookIO.DeleteNotebook(notebook);
                    TargetNotebook = null;
                    // IsCurrentNotebook compares ids, so it still recognizes the notebook after
                    // its removal from the list.
                    if (IsCurrentNotebook(notebook))
                    {
                        var firstNotebook = CurrentEnrichment.NotebookList.FirstOrDefault();
                        if (firstNotebook != null)
                        {
                            await UpdateSelectedNotebook(new UpdateExplorerSelectedEvent()
                            {
                                Selected = firstNotebook.EnrichmentNotebookId
                            });
                        }
                    }
                }
                else
                {
                    MessageService.ShowError($"Cannot load notebook.");
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                ShowDeleteEnrichmentNotebook = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Runs the dataset pipeline behind the current enrichment while a progress dialog follows
        /// it. The order is: resolve the pipeline, add a queue entry, reset and show the dialog,
        /// try to get an LLM service, run with progress callbacks, then record the result on the
        /// queue entry. A run that succeeds or completes with errors also clears base knowledge
        /// caches, announces that and reloads the dataset cache. Exceptions mark the dialog
        /// complete with errors.
        /// </summary>
        public async Task RunEnrichmentPipeline()
        {
            // Checked before the try, so a missing database shows a message without opening the
            // dialog.
            if (DbService == null || DbService.Database == null)
            {
                MessageService.ShowError("Database Service is not available.");
                return;
            }
            try
            {
                // An enrichment without a pipeline stops here, before any queue entry is created.
                var pipeLine = DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(CurrentEnrichment.EnrichmentId);
                if (pipeLine == null)
                {
                    MessageService.ShowError("Pipeline is not available.");
                    return;
                }
                // The queue entry records who started the run and on which machine; its
                // ExecutionId goes to the runner and its DatasetPipelineQueueId receives the
                // result.
                var pipelineQueue = DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(
                    pipeLine.DatasetPipelineId,
                    ApplicationState.GetCurrentUserId(),
                    Environment.MachineName);

                // Initialize enrichment progress dialog state
                EnrichmentProgressBlocks.Clear();
                EnrichmentLogEntries.Clear();
                EnrichmentIsComplete = false;
                EnrichmentHasErrors = false;
                EnrichmentHasWarnings = false;
                EnrichmentTotalElapsedTime = 0;
                // Started before the dialog opens, so the elapsed time covers LLM setup as well as
                // the blocks themselves.
                EnrichmentStopwatch = Stopwatch.StartNew();

                // Show the enrichment progress dialog
                EnrichmentProgressDialogVisible = true;
                // Renders the empty dialog before the runner starts so progress appears as the
                // callbacks arrive.
                await InvokeAsync(StateHasChanged);

                // Get LLM service for AI operator enrichments (optional - null if not configured)
                Engine.Llm.ILLMService? llmService = null;
                // LLM lookup failures never stop the run: a failed result or an exception is
                // logged as a warning and llmService stays null.
                try
                {
                    var llmResult = await CopilotServiceFactory.CreateServiceAsync(ApplicationState.GetCurrentTenantId());
                    if (llmResult.Success)
                    {
                        llmService = llmResult.Service;
                    }
                    else
                    {
                        Log.LogWarning("LLM service not available for enrichment: {Error}", llmResult.ErrorMessage);
                    }
                }
                catch (Exception llmEx)
                {
                    Log.LogWarning(llmEx, "LLM service initialization failed - AI enrichments will use fallback");
                }

                // The runner reports through the two callbacks below. preSaveAction is null, so
                // the dialog's log is built only from block progress.
                var pipelineRunResult = await valdetor.SolutionIO.Helpers.DatasetPipelineHelper.RunPipeLine(
                    DbService.Database,
                    pipeLine.DatasetPipelineId,
                    pipelineQueue.ExecutionId,
                    llmService,
                    preSaveAction: null,
                    onBlocksLoaded: OnEnrichmentBlocksLoaded,
                    onBlockProgress: OnEnrichmentBlockProgress);

                EnrichmentStopwatch.Stop();
                // The final stopwatch reading replaces the value last set by a progress callback.
                EnrichmentTotalElapsedTime = EnrichmentStopwatch.ElapsedMilliseconds;

                // Update final state
                EnrichmentIsComplete = true;
                // Errors count when the run reports CompletedWithErrors or lacks Success; warnings
                // are read from the log, so only blocks that reported a Warning terminal state
                // raise that flag.
                EnrichmentHasErrors = pipelineRunResult.CompletedWithErrors || !pipelineRunResult.Success;
                EnrichmentHasWarnings = EnrichmentLogEntries.Any(e => e.Status == Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Warning);

                // Trigger UI update to show final state
                await InvokeAsync(StateHasChanged);

                // A run with block errors is still recorded as finished and triggers the cache
                // work; only a run with neither flag is recorded as "Error" with its message.
                if (pipelineRunResult.Success || pipelineRunResult.CompletedWithErrors)
                {
                    // Set appropriate result status
                    string resultStatus = pipelineRunResult.CompletedWithErrors ? "CompletedWithErrors" : "Success";
                    // Duration is stored in whole seconds, truncated by the int cast: 12.9 s is
                    // stored as 12.
                    DbService.Database.DatasetPipelineQueue.SetRunResult(pipelineQueue.DatasetPipelineQueueId, resultStatus,
                        (int)EnrichmentStopwatch.Elapsed.TotalSeconds, null, null);
                    // Invalidate base knowledge LLM cache since enrichment changed the dataset structure
                    await InvalidateBaseKnowledgeExecutionCacheAsync(pipeLine.TargetDatasetId);
                    SessionBus.Publish(new valdetor.Studio.CoPilot.BaseKnowledgeInvalidatedEvent
                    {
                        DatasetId = pipeLine.TargetDatasetId,
                        Reason = "Enrichment Updated"
                    });
                    // Reload the dataset in cache so enrichment columns appear in the DataGrid
                    await valdetor.Studio.TenantCache.ValdetorCache.ReloadDataset(
                        ApplicationState.GetCurrentUserId(),
                        ApplicationState.GetCurrentRoleName(),
                        pipeLine.TargetDatasetId);

                    // Final UI update after all cache operations are complete
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // A partial run is logged as a warning with the runner's error message, after
                    // the cache work is done.
                    if (pipelineRunResult.CompletedWithErrors)
                    {
                        Log.LogWarning("Enrichment completed with some block errors: {Error}", pipelineRunResult.ErrorMessage);
                    }
                }
                else
                {
                    // Full failure: stored as "Error" with the runner's message, and caches and
                    // the dataset are left as they were.
                    DbService.Database.DatasetPipelineQueue.SetRunResult(pipelineQueue.DatasetPipelineQueueId, "Error",
                        (int)EnrichmentStopwatch.Elapsed.TotalSeconds, pipelineRunResult.ErrorMessage, null);
                }

                // Published after successful, partial and failed runs alike, but not when an
                // exception ends the run.
                SessionBus.Publish(new EnrichmentUpdatedEvent()
                {
                    EnrichmentId = pipeLine.EnrichmentId
                });
            }
            catch (Exception ex)
            {
                // Mark as complete with error
                EnrichmentIsComplete = true;
                // The dialog stays visible and now shows a completed, failed state until the user
                // closes it.
                EnrichmentHasErrors = true;

                // Trigger UI update to show error state
                await InvokeAsync(StateHasChanged);

                Log.LogError(ex, "Error running enrichment pipeline");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Callback when enrichment blocks are loaded - populates the initial block list.
        /// </summary>
        private void OnEnrichmentBlocksLoaded(List<EnrichmentBlockProgress> blocks)
        {
            try
            {
                // Replaces the list instead of updating it, so each run starts from the runner's
                // own block list; a block's position here must match its BlockIndex because
                // OnEnrichmentBlockProgress indexes by it. The callback may arrive outside the
                // renderer's synchronization context, and InvokeAsync dispatches the render there.
                EnrichmentProgressBlocks = blocks.Select(b => new Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo
                {
                    BlockName = b.BlockName,
                    OperatorName = b.OperatorName,
                    BlockIndex = b.BlockIndex,
                    TotalBlocks = b.TotalBlocks,
                    Status = MapProgressStatus(b.Status),
                    ErrorMessage = b.ErrorMessage,
                    ElapsedMilliseconds = b.ElapsedMilliseconds
                }).ToList();

                // Trigger UI update
                InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Errors in the callback are only logged, so a bad update does not propagate into
                // the running pipeline.
                Log.LogError(ex, "Error handling blocks loaded event");
            }
        }

        /// <summary>
        /// Callback for enrichment block progress updates.
        /// </summary>
        private void OnEnrichmentBlockProgress(EnrichmentBlockProgress progress)
        {
            try
            {
                // Progress carries the runner's status type while the dialog uses its own, so the
                // status is mapped once for both the block entry and the log entry.
                var status = MapProgressStatus(progress.Status);

                // Update the corresponding block in the list
                if (progress.BlockIndex >= 0 && progress.BlockIndex < EnrichmentProgressBlocks.Count)
                {
                    // An out-of-range index skips this in-place update but can still produce a log
                    // entry below.
                    var block = EnrichmentProgressBlocks[progress.BlockIndex];
                    block.Status = status;
                    block.ErrorMessage = progress.ErrorMessage;
                    block.ElapsedMilliseconds = progress.ElapsedMilliseconds;
                    block.OutputText = progress.OutputText;
                    block.WarningText = progress.WarningText;
                }

                // Add to log entries when block moves to terminal state
                if (progress.Status != EnrichmentBlockProgressStatus.Running &&
                    progress.Status != EnrichmentBlockProgressStatus.Pending)
                {
                    // A block that reports Pending, Running, then Succeeded adds exactly one log
                    // entry, at the Succeeded report; Warning and Failed reports each add one as
                    // well.
                    EnrichmentLogEntries.Add(new Studio.Shared.Components.Dataset.UploadStepper.EnrichmentLogEntry
                    {
                        BlockName = progress.BlockName,
                        Status = status,
                        OutputText = progress.OutputText,
                        ErrorMessage = progress.ErrorMessage,
                        WarningText = progress.WarningText,
                        ElapsedMilliseconds = progress.ElapsedMilliseconds,
                        Timestamp = DateTime.Now
                    });
                }

                // Update elapsed time from stopwatch
                if (EnrichmentStopwatch != null)
                {
                    // The null check covers progress reports that arrive before any run has
                    // created the stopwatch.
                    EnrichmentTotalElapsedTime = EnrichmentStopwatch.ElapsedMilliseconds;
                }

                // Trigger UI update
                InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error handling block progress event");
            }
        }

        /// <summary>
        /// Maps EnrichmentBlockProgressStatus to EnrichmentBlockStatus.
        /// </summary>
        private static Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus MapProgressStatus(EnrichmentBlockProgressStatus status)
        {
            // Succeeded maps to Completed and Failed to Error; Running and Warning keep their
            // names, and Pending or any other value becomes Pending.
            return status switch
            {
                EnrichmentBlockProgressStatus.Running => Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Running,
                EnrichmentBlockProgressStatus.Succeeded => Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Completed,
                EnrichmentBlockProgressStatus.Warning => Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Warning,
                EnrichmentBlockProgressStatus.Failed => Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Error,
                _ => Studio.Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Pending
            };
        }

        /// <summary>
        /// Closes the enrichment progress dialog.
        /// </summary>
        private async Task CloseEnrichmentProgressDialog()
        {
            // Only hides the dialog; the progress lists stay until the next run clears them.
            EnrichmentProgressDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Without a notebook, the first one in the list is shared. An empty list shows an error
        /// and no link is generated.
        /// </summary>
        private async Task ShowShareDialog(ValdetorEnrichmentNotebook notebook = null)
        {
            // Chooses which notebook id goes into the link before any link is built.
            var notebookId = Guid.Empty;
            if (notebook is not null)
            {
                notebookId = notebook.EnrichmentNotebookId;
            }
            else
            {
                var enrichmentNotebook = CurrentEnrichment.NotebookList.FirstOrDefault();
                if (enrichmentNotebook is null)
                {
                    MessageService.ShowError($"Cannot load notebook.");
                    return;
                }
                notebookId = enrichmentNotebook.EnrichmentNotebookId;
            }

            // Builds a short link to the enrichment route for the current user; the notebook id
            // travels under the key enrichmentId, together with the tenant id. The dialog opens
            // only after the link has been generated and stored in Link.
            var linkGenerator = new Studio.Helpers.TinyUrl.TinyUrlGenerator(ApplicationState.GetCurrentUserId(), DbService.Database);
            var parameters = new Dictionary<string, string>
            {
                { "enrichmentId", $"{notebookId}" },
                { "tenantId", $"{ApplicationState?.GetCurrentTenantId()}" }
            };
            Link = await linkGenerator.GenerateTinyLinkAsync(Navigator.BaseUri, "enrichment", Studio.Helpers.TinyUrl.ETinyUrlSourceType.EnrichmentNotebook, parameters, true);
            ShareLinkVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Copies the share link, closes the dialog and confirms with a toast; any failure,
        /// including a clipboard refusal, shows one fixed error message without details.
        /// </summary>
        private async Task CopyLinkToClipboard()
        {
            try
            {
                await Clipboard.WriteTextAsync(Link);
                CloseLinkDialog();
                MessageService.ShowToast(new()
                {
                    Content = $"Link Copied!",
                    Type = Super.Components.Toast.EToastType.Success,
                    Timeout = 3000
                });
            }
            catch
            {
                MessageService.ShowError($"Cannot write text to clipboard");
            }
        }

        /// <summary>
        /// Clears the link along with the flag so a reopened dialog never shows a stale URL before
        /// a new one is generated.
        /// </summary>
        private async Task CloseLinkDialog()
        {
            Link = null;
            ShareLinkVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        #endregion

        #region SessionBus Subscription Handlers
        /// <summary>
        /// Makes the event's updated notebook the current one, keeping the sidebar in step with
        /// edits made elsewhere; a null event is ignored.
        /// </summary>
        private async Task UpdateCurrentEnrichmentNotebook(EnrichmentNotebookUpdatedEvent ev)
        {
            if (ev is not null)
            {
                CurrentNotebook = ev.UpdatedNotebook;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Finds the requested id in the current enrichment and asks the navigation list to select
        /// that notebook; an unknown id, a null event or a missing notebook list do nothing. Used
        /// for bus events and, directly, after pasting and deleting.
        /// </summary>
        private async Task UpdateSelectedNotebook(UpdateExplorerSelectedEvent ev)
        {
            if (ev is not null && CurrentEnrichment is not null && CurrentEnrichment.NotebookList is not null)
            {
                var notebook = CurrentEnrichment.NotebookList.FirstOrDefault(n => n.EnrichmentNotebookId == ev.Selected);
                if (notebook is not null)
                {
                    await DatasetEnrichmentNavigationList.SelectItem(notebook);
                }
            }
        }
        #endregion

        #region Navigation List Callbacks
        /// <summary>
        /// Persists a drag-and-drop move from the sortable list. Events for other lists are ignored
        /// by comparing ListId with the enrichment id, which is the ContainerId given to the list.
        /// The moved notebook gets a new NotebookOrder between its new neighbours, computed by
        /// SuperListOrdering, and is saved; errors show only their message.
        /// </summary>
        private async Task ReorderNotebooks(SortableJSEvent ev)
        {
            try
            {
                if (ev != null)
                {
                    if ($"{CurrentEnrichment.EnrichmentId}" == ev.ListId)
                    {
                        // With one notebook or none there is nothing to reorder.
                        if (CurrentEnrichment.NotebookList.Count <= 1)
                        {
                            return;
                        }

                        var notebook = CurrentEnrichment.NotebookList.FirstOrDefault(n => $"{n.EnrichmentNotebookId}" == ev.DataId);
                        if (notebook != null)
                        {
                            var notebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenant().TenantId, DbService.Database);

                            var notebookOrderList = CurrentEnrichment.NotebookList.Select(n => n.NotebookOrder);

                            // When ShouldListBeReset judges the existing order values unfit for a
                            // new value between them, every notebook gets a fresh value from
                            // CreateListItems by its position in NotebookList and is saved before
                            // the moved one is placed.
                            if (valdetor.Engine.Helpers.SuperListOrdering.ShouldListBeReset(notebookOrderList))
                            {
                                var notebookOrderListItems = valdetor.Engine.Helpers.SuperListOrdering.CreateListItems(notebookOrderList.Count());
                                for (int i = 0; i < CurrentEnrichment.NotebookList.Count; i++)
                                {
                                    var notebookLoop = CurrentEnrichment.NotebookList[i];
                                    notebookLoop.NotebookOrder = notebookOrderListItems[i];
                                    notebookIO.UpdateOrder(notebookLoop.EnrichmentNotebookId, notebookOrderListItems[i]);
                                }
                                // Later neighbour lookups use the fresh values, which have also
                                // been written onto the notebooks.
                                notebookOrderList = notebookOrderListItems;
                            }
                            // ListData is the id order after the drop: ["b","a","c"] with DataId
                            // "a" gives index 1, so the new order comes from InsertAfter on b's
                            // order; index 0 instead uses InsertBefore on the next notebook's
                            // order.
                            int index = Array.IndexOf(ev.ListData, ev.DataId);
                            // Stays decimal.MaxValue when the neighbour id is not in the
                            // enrichment, which sorts the moved notebook last.
                            var newLogicalOrder = decimal.MaxValue;
                            if (index == 0)
                            {
                                //inserted at top
                                var nextNotebookId = ev.ListData[index + 1];
                                var nextNotebook = CurrentEnrichment.NotebookList.FirstOrDefault(n => $"{n.EnrichmentNotebookId}" == nextNotebookId);
                                if (nextNotebook is not null)
                                {
                                    newLogicalOrder = valdetor.Engine.Helpers.SuperListOrdering.InsertBefore(notebookOrderList, nextNotebook.NotebookOrder);
                                }
                            }
                            else
                            {
                                //inserted anywhere else
                                var prevNotebookId = ev.ListData[index - 1];
                                var prevNotebook = CurrentEnrichment.NotebookList.FirstOrDefault(n => $"{n.EnrichmentNotebookId}" == prevNotebookId);
                                if (prevNotebook is not null)
                                {
                                    newLogicalOrder = valdetor.Engine.Helpers.SuperListOrdering.InsertAfter(notebookOrderList, prevNotebook.NotebookOrder);
                                }
                            }
                            // Updated in memory and in the database so the next
                            // GetOrderedNotebooks call reflects the move.
                            notebook.NotebookOrder = newLogicalOrder;
                            notebookIO.UpdateOrder(notebook.EnrichmentNotebookId, newLogicalOrder);

                            ArgumentNullException.ThrowIfNull(DatasetEnrichmentNavigationList, nameof(DatasetEnrichmentNavigationList));
                            await DatasetEnrichmentNavigationList.Refresh();
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError($"{ex.Message}");
            }
        }

        /// <summary>
        /// Zero for a null notebook or a null block list, so the count shown on a list item never
        /// throws.
        /// </summary>
        private int GetBlockCount(ValdetorEnrichmentNotebook notebook)
        {
            if (notebook != null && notebook.Blocks != null)
            {
                return notebook.Blocks.Count;
            }
            return 0;
        }

        /// <summary>
        /// False for null; otherwise the EngineGenerated flag, which hides the Copy action in the
        /// item menu.
        /// </summary>
        private bool GetIsSystemGenerated(ValdetorEnrichmentNotebook notebook)
        {
            if (notebook != null)
            {
                return notebook.EngineGenerated;
            }
            return false;
        }

        /// <summary>
        /// Checks if a notebook is an engine settings notebook.
        /// </summary>
        private bool IsEngineSettingsNotebook(ValdetorEnrichmentNotebook notebook)
        {
            // True only for NotebookType 1; such notebooks get no Delete action.
            if (notebook != null)
            {
                return notebook.NotebookType == 1;
            }
            return false;
        }

        /// <summary>
        /// Checks if a notebook is controlled by the engine (EngineSettings or EngineGenerated).
        /// Used to determine if the notebook should be marked as system locked in the UI.
        /// </summary>
        private bool IsEngineControlledNotebook(ValdetorEnrichmentNotebook notebook)
        {
            // Delegates the type test to EngineSettingsConstants; the result feeds the list item's
            // IsEngineControlled flag.
            return notebook != null && EngineSettingsConstants.IsEngineControlledNotebook(notebook.NotebookType);
        }
        #endregion

        #region Template-specific Code

        /// <summary>
        /// Each wizard has an open method that sets its flag and a saved handler that clears it;
        /// BuildRenderTree renders the wizard only while its flag is true.
        /// </summary>
        private async Task OpenConformanceWizard()
        {
            ConformanceWizardVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// After a save the wizard is removed from the tree by clearing its flag before the
        /// re-render.
        /// </summary>
        private async Task HandleOnConformanceWizardSaved()
        {
            ConformanceWizardVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenCaseClosureWizard()
        {
            CaseClosureWizardVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleOnCaseClosureWizardSaved()
        {
            CaseClosureWizardVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenRemainingTimePredictionWizard()
        {
            RemainingTimePredictionWizardVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenVariantClassificationWizard()
        {
            VariantClassificationWizardVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleOnRemainingTimePredictionWizardSaved()
        {
            RemainingTimePredictionWizardVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleOnVariantClassificationWizardSaved()
        {
            VariantClassificationWizardVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenSimpleWizard()
        {
            SimpleWizardVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Hides the wizard, then runs the enrichment pipeline only when the wizard reports
        /// changes; with no changes nothing else happens.
        /// </summary>
        private async Task HandleOnSimpleWizardSaved(bool hasChanges)
        {
            SimpleWizardVisible = false;
            if (hasChanges)
            {
                // If changes were made, run the enrichment pipeline
                await RunEnrichmentPipeline();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Falls back to "Dataset" both when no dataset is found and when the lookup throws; only
        /// the error case is logged.
        /// </summary>
        private string GetDatasetName()
        {
            try
            {
                var dataset = DatasetService.GetDatasetFromEnrichment(CurrentEnrichment.EnrichmentId);
                return dataset?.DatasetName ?? "Dataset";
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error getting dataset name for enrichment {EnrichmentId}", CurrentEnrichment.EnrichmentId);
                return "Dataset";
            }
        }

        /// <summary>
        /// Dispatches on the exact notebook name: "Remaining Time Prediction", "Case Closure" and
        /// "Variant Classification" open their wizards, while every other name, including
        /// differently cased ones, opens the generic edit dialog for that notebook.
        /// </summary>
        private async Task HandleOnEditNotebook(ValdetorEnrichmentNotebook notebook)
        {
            switch (notebook.Name)
            {
                case "Remaining Time Prediction":
                    RemainingTimePredictionWizardVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    break;
                case "Case Closure":
                    CaseClosureWizardVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    break;
                case "Variant Classification":
                    VariantClassificationWizardVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    break;
                default:
                    TargetNotebook = notebook;
                    EditAnalysisDialogVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    break;
            }
        }

        /// <summary>
        /// Copies only Name and Description from the dialog's result onto the instance in
        /// NotebookList, found by id, and saves it through the application state; errors are logged
        /// and shown.
        /// </summary>
        private void HandleOnEditSubmitNotebook(ValdetorEnrichmentNotebook updated)
        {
            try
            {
                var myEnrichmentNotebook = CurrentEnrichment.NotebookList.FirstOrDefault(n => n.EnrichmentNotebookId == updated.EnrichmentNotebookId);
                if (myEnrichmentNotebook is not null)
                {
                    myEnrichmentNotebook.Name = updated.Name;
                    myEnrichmentNotebook.Description = updated.Description;
                }

                ApplicationState.SaveDatasetNotebook(myEnrichmentNotebook);
                return;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Hides the edit dialog and forgets its target.
        /// </summary>
        private void HandleOnEditCloseNotebook()
        {
            TargetNotebook = null;
            EditAnalysisDialogVisible = false;
        }

        /// <summary>
        /// Invalidates the cache for the Base Knowledge notebook after enrichment changes.
        /// This deletes execution records from database AND clears in-memory LLM caches.
        /// </summary>
        private async Task InvalidateBaseKnowledgeExecutionCacheAsync(Guid datasetId)
        {
            // Clears what the base knowledge investigation of a dataset has stored, so that it is
            // built again after the dataset changed. For each notebook of that investigation,
            // execution records are deleted from the database and, when the project is loaded in
            // ValdetorCache, the notebook's in-memory cache is cleared. A dataset without such an
            // investigation returns early. Errors are logged and swallowed so a finished pipeline
            // run is not reported as failed.
            try
            {
                // Find the Base Knowledge investigation for this dataset
                var investigation = DbService.Database.Investigations.GetBaseKnowledgeInvestigation(datasetId);
                if (investigation == null)
                {
                    Log.LogInformation("No base knowledge investigation found for dataset {DatasetId} - nothing to invalidate",
                        datasetId);
                    return;
                }

                // Find the Base Knowledge notebook(s) in this investigation
                var notebooks = DbService.Database.Notebooks.GetAll(investigation.InvestigationId);
                // deletedCount counts delete calls, one per notebook, not database rows.
                int deletedCount = 0;
                int clearedMemoryCount = 0;

                // Get the ValdetorProject to access in-memory caches
                var project = ValdetorCache.TryToGetProject(investigation.ProjectId);
                var valdetorInvestigation = project?.FindInvestigationById(investigation.InvestigationId);

                foreach (var notebook in notebooks)
                {
                    // 1. Clear database execution records
                    await DbService.Database.NotebookExecutions.DeleteExecutionAsync(notebook.NotebookId);
                    deletedCount++;

                    // 2. Clear in-memory cached blocks
                    if (valdetorInvestigation != null)
                    {
                        // Matched by NotebookId; database notebooks without an in-memory
                        // counterpart skip the memory step.
                        var valdetorNotebook = valdetorInvestigation.NotebookList.FirstOrDefault(n => n.NotebookId == notebook.NotebookId);
                        if (valdetorNotebook != null)
                        {
                            valdetorNotebook.ClearBaseKnowledgeCache();
                            clearedMemoryCount++;
                            Log.LogDebug("Cleared in-memory LLM cache for notebook {NotebookId} ({NotebookName})",
                                notebook.NotebookId, notebook.Name);
                        }
                    }

                    Log.LogDebug("Invalidated execution cache for base knowledge notebook {NotebookId} ({NotebookName})",
                        notebook.NotebookId, notebook.Name);
                }

                Log.LogInformation("Invalidated base knowledge cache for dataset {DatasetId} - deleted {DeletedCount} database records, cleared {MemoryCount} in-memory caches. Copilot will regenerate base knowledge on next load.",
                    datasetId, deletedCount, clearedMemoryCount);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error invalidating base knowledge execution cache for dataset {DatasetId}", datasetId);
                // Don't rethrow - this is a non-critical operation
            }
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Removes every subscription made in OnInitialized so the bus no longer calls into a
        /// disposed component.
        /// </summary>
        public void Dispose()
        {
            SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Builds the markup by hand: a collapsed strip and an expanded panel, one of them hidden
        /// by CSS, followed by dialogs that are appended only while their flags are set. Sequence
        /// numbers are fixed per call site so the renderer can diff them between renders, and
        /// conditional blocks keep their own numbers whether or not they appear.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Collapsed sidebar
            builder.OpenElement(0, "div");
            // The strip is hidden while the panel is expanded; the expanded container uses the
            // opposite test.
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-pr-2 tw-space-y-4 tw-h-full tw-border-r tw-text-headertext " + (!Collasped ? "tw-hidden" : ""));
            builder.OpenElement(2, "svg");
            // Both arrow icons call the same toggle; the one in the strip is rotated 180 degrees.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollaspePanel));
            builder.AddAttribute(4, "class", "tw-cursor-pointer hover:tw-text-headertext-hover tw-w-6 tw-h-6 tw-rotate-180");
            builder.AddAttribute(5, "fill", "currentColor");
            builder.AddAttribute(6, "clip-rule", "evenodd");
            builder.AddAttribute(7, "fill-rule", "evenodd");
            builder.AddAttribute(8, "stroke-linejoin", "round");
            builder.AddAttribute(9, "stroke-miterlimit", "2");
            builder.AddAttribute(10, "viewBox", "0 0 24 24");
            builder.AddAttribute(11, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddMarkupContent(12, "<path d=\"m13.789 7.155c.141-.108.3-.157.456-.157.389 0 .755.306.755.749v8.501c0 .445-.367.75-.755.75-.157 0-.316-.05-.457-.159-1.554-1.203-4.199-3.252-5.498-4.258-.184-.142-.29-.36-.29-.592 0-.23.107-.449.291-.591 1.299-1.002 3.945-3.044 5.498-4.243z\"></path>");
            builder.CloseElement();
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "tw-vertical-lr tw-font-Poppins tw-font-bold tw-text-headertext");
            builder.AddContent(16, L["Dataset.Enrichment.Enrichments"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Expanded sidebar
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-p-3 tw-space-y-3 tw-font-Poppins tw-rounded-lg tw-bg-containerwrapper tw-shadow-inner  " + (Collasped ? "tw-hidden" : ""));

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-items-center tw-justify-between");
            builder.OpenElement(22, "svg");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollaspePanel));
            builder.AddAttribute(24, "class", "tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-w-6 tw-h-6");
            builder.AddAttribute(25, "fill", "currentColor");
            builder.AddAttribute(26, "clip-rule", "evenodd");
            builder.AddAttribute(27, "fill-rule", "evenodd");
            builder.AddAttribute(28, "stroke-linejoin", "round");
            builder.AddAttribute(29, "stroke-miterlimit", "2");
            builder.AddAttribute(30, "viewBox", "0 0 24 24");
            builder.AddAttribute(31, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddMarkupContent(32, "<path d=\"m13.789 7.155c.141-.108.3-.157.456-.157.389 0 .755.306.755.749v8.501c0 .445-.367.75-.755.75-.157 0-.316-.05-.457-.159-1.554-1.203-4.199-3.252-5.498-4.258-.184-.142-.29-.36-.29-.592 0-.23.107-.449.291-.591 1.299-1.002 3.945-3.044 5.498-4.243z\"></path>");
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "title", "Add Enrichment");
            builder.AddAttribute(36, "class", "tw-flex tw-space-x-1 tw-items-center tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
            // Clicking the header label publishes the same creation request as the Add Notebook
            // menu item.
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnAddLogEnrichmentNotebook));
            builder.AddMarkupContent(38, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zm.75-11.25a.75.75 0 00-1.5 0v2.5h-2.5a.75.75 0 000 1.5h2.5v2.5a.75.75 0 001.5 0v-2.5h2.5a.75.75 0 000-1.5h-2.5v-2.5z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "tw-font-bold");
            builder.AddContent(41, L["Dataset.Enrichment.Enrichments"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Menu content renders only for users who satisfy the AnalysisManagePolicy policy;
            // other users see no menu.
            builder.OpenComponent<AuthorizeView>(43);
            builder.AddComponentParameter(44, "Policy", "AnalysisManagePolicy");
            builder.AddAttribute(45, "ChildContent", (RenderFragment<AuthenticationState>)(context => menuBuilder =>
            {
                menuBuilder.OpenComponent<ValdetorDropdown>(46);
                menuBuilder.AddComponentParameter(47, "AutoElevate", (bool?)true);
                menuBuilder.AddComponentParameter(48, "HorizontalAnchor", DropdownHorizontalAnchor.Right);
                menuBuilder.AddAttribute(49, "DropdownToggleTemplate", (RenderFragment)(toggleBuilder =>
                {
                    toggleBuilder.AddMarkupContent(50, "<svg class=\"tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer tw-w-6 tw-h-6\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12 16.495c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25zm0-6.75c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25zm0-6.75c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25z\"></path></svg>");
                }));
                menuBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(containerBuilder =>
                {
                    containerBuilder.OpenComponent<ValdetorDropdownItemsContainer>(52);
                    containerBuilder.AddComponentParameter(53, "class", "tw-absolute tw-bg-background tw-left-0 tw-top-6 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden");
                    containerBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(itemsBuilder =>
                    {
                        // Add notebook
                        itemsBuilder.OpenComponent<ValdetorDropdownItem>(55);
                        itemsBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenElement(57, "div");
                            itemBuilder.AddAttribute(58, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-grou");
                            itemBuilder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnAddLogEnrichmentNotebook));
                            itemBuilder.AddMarkupContent(60, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2c5.518 0 9.998 4.48 9.998 9.998 0 5.517-4.48 9.997-9.998 9.997-5.517 0-9.997-4.48-9.997-9.997 0-5.518 4.48-9.998 9.997-9.998zm-.747 9.25h-3.5c-.414 0-.75.336-.75.75s.336.75.75.75h3.5v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5h3.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3.5v-3.5c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>");
                            itemBuilder.OpenElement(61, "div");
                            itemBuilder.AddAttribute(62, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                            itemBuilder.AddContent(63, L["Dataset.Enrichment.AddNotebook"].Value);
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }));
                        itemsBuilder.CloseComponent();
                        itemsBuilder.AddMarkupContent(64, "<div class=\"tw-border-t-2\"></div>");

                        // Copy all notebooks
                        if (CurrentEnrichment != null && CurrentEnrichment.NotebookList != null && CurrentEnrichment.NotebookList.Any())
                        {
                            // Copy All appears only when the enrichment has at least one notebook.
                            itemsBuilder.OpenComponent<ValdetorDropdownItem>(65);
                            itemsBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.OpenElement(67, "div");
                                itemBuilder.AddAttribute(68, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                itemBuilder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCopyEnrichmentNew));
                                itemBuilder.AddMarkupContent(70, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.93l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z\"></path></svg>");
                                itemBuilder.OpenElement(71, "div");
                                itemBuilder.AddAttribute(72, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                itemBuilder.AddContent(73, L["Dataset.Enrichment.CopyAll"].Value);
                                itemBuilder.CloseElement();
                                itemBuilder.CloseElement();
                            }));
                            itemsBuilder.CloseComponent();
                        }

                        // Paste
                        itemsBuilder.OpenComponent<ValdetorDropdownItem>(74);
                        itemsBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenElement(76, "div");
                            itemBuilder.AddAttribute(77, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                            // Paste reads MCL text from the clipboard directly, without the paste
                            // dialog.
                            itemBuilder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDirectPasteNew));
                            itemBuilder.AddMarkupContent(79, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M16 10c3.469 0 2 4 2 4s4-1.594 4 2v6h-10v-12h4zm.827-2h-6.827v16h14v-8.842c0-2.392-4.011-7.158-7.173-7.158zm-8.827 12h-6v-16h4l2.102 2h3.898l2-2h4v2.145c.656.143 1.327.391 2 .754v-4.899h-3c-1.229 0-2.18-1.084-3-2h-8c-.82.916-1.771 2-3 2h-3v20h8v-2zm2-18c.553 0 1 .448 1 1s-.447 1-1 1-1-.448-1-1 .447-1 1-1zm4 18h6v-1h-6v1zm0-2h6v-1h-6v1zm0-2h6v-1h-6v1z\"></path></svg>");
                            itemBuilder.OpenElement(80, "div");
                            itemBuilder.AddAttribute(81, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                            itemBuilder.AddContent(82, L["Common.Paste"].Value);
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }));
                        itemsBuilder.CloseComponent();
                        itemsBuilder.AddMarkupContent(83, "<div class=\"tw-border-t-2\"></div>");

                        // Share
                        if (!Studio.Types.CyraNexStaticInfo.IsDesktop)
                        {
                            // Share is left out when CyraNexStaticInfo.IsDesktop is true.
                            itemsBuilder.OpenComponent<ValdetorDropdownItem>(84);
                            itemsBuilder.AddAttribute(85, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.OpenElement(86, "div");
                                itemBuilder.AddAttribute(87, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-grou");
                                // Passes null so that ShowShareDialog shares the first notebook in
                                // NotebookList.
                                itemBuilder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowShareDialog(null)));
                                itemBuilder.AddMarkupContent(89, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M5 7c2.761 0 5 2.239 5 5s-2.239 5-5 5-5-2.239-5-5 2.239-5 5-5zm11.122 12.065c-.073.301-.122.611-.122.935 0 2.209 1.791 4 4 4s4-1.791 4-4-1.791-4-4-4c-1.165 0-2.204.506-2.935 1.301l-5.488-2.927c-.23.636-.549 1.229-.943 1.764l5.488 2.927zm7.878-15.065c0-2.209-1.791-4-4-4s-4 1.791-4 4c0 .324.049.634.122.935l-5.488 2.927c.395.535.713 1.127.943 1.764l5.488-2.927c.731.795 1.77 1.301 2.935 1.301 2.209 0 4-1.791 4-4z\"></path></svg>");
                                itemBuilder.OpenElement(90, "div");
                                itemBuilder.AddAttribute(91, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                itemBuilder.AddContent(92, L["Dataset.Enrichment.Share"].Value);
                                itemBuilder.CloseElement();
                                itemBuilder.CloseElement();
                            }));
                            itemsBuilder.CloseComponent();
                        }
                    }));
                    containerBuilder.CloseComponent();
                }));
                menuBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Calculate
            builder.OpenElement(94, "button");
            // Runs the pipeline directly, with no confirmation step.
            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunEnrichmentPipeline));
            builder.AddAttribute(96, "class", "tw-mb-4 tw-rounded-lg tw-bg-yellow-500 tw-text-white tw-h-10 tw-text-xs tw-font-medium tw-w-full tw-flex tw-items-center tw-justify-center");
            builder.AddContent(97, L["Dataset.Enrichment.Calculate"].Value);
            builder.CloseElement();

            // Configure dataset
            builder.OpenComponent<AuthorizeView>(99);
            builder.AddComponentParameter(100, "Policy", "AnalysisManagePolicy");
            // Dataset reconfiguration is offered only to users meeting the same policy as the
            // menus.
            builder.AddAttribute(101, "ChildContent", (RenderFragment<AuthenticationState>)(context => buttonBuilder =>
            {
                buttonBuilder.OpenElement(102, "button");
                buttonBuilder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSimpleWizard));
                buttonBuilder.AddAttribute(104, "class", "tw-mb-4 tw-rounded-lg tw-bg-primary tw-text-white tw-h-10 tw-text-xs tw-font-medium tw-w-full tw-flex tw-items-center tw-justify-center");
                buttonBuilder.AddContent(105, L["Dataset.Enrichment.ConfigureDataset"].Value);
                buttonBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // Notebook list
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "tw-flex-1 tw-overflow-y-auto tw-space-y-8 tw-py-2");
            builder.OpenComponent<SidebarNavigationList<ValdetorEnrichmentNotebook>>(109);
            // ContainerId is the enrichment id, which matches the ListId check in
            // ReorderNotebooks.
            builder.AddComponentParameter(110, "ContainerId", CurrentEnrichment.EnrichmentId.ToString());
            // Sorted afresh on every render, so changes in order show up without extra
            // bookkeeping.
            builder.AddComponentParameter(111, "Items", GetOrderedNotebooks());
            // Keys are id strings, the same form that arrives in SortableJSEvent.DataId and
            // ListData.
            builder.AddComponentParameter(112, "KeySelector", new Func<ValdetorEnrichmentNotebook, string>(notebook => notebook.EnrichmentNotebookId.ToString()));
            // Selection changes go to OnItemSelected, which navigates to the chosen notebook.
            builder.AddComponentParameter(113, "OnSelectionChanged", EventCallback.Factory.Create<ValdetorEnrichmentNotebook>(this, OnItemSelected));
            builder.AddComponentParameter(114, "IsLoading", IsLoading);
            builder.AddAttribute(115, "ChildContent", (RenderFragment<ValdetorEnrichmentNotebook>)(notebook => listItemBuilder =>
            {
                listItemBuilder.OpenComponent<DatasetEnrichmentNavigationListItem>(116);
                listItemBuilder.AddComponentParameter(117, "Name", notebook.Name);
                // Selection state is read from the captured list component.
                listItemBuilder.AddComponentParameter(118, "Selected", DatasetEnrichmentNavigationList.IsSelected(notebook));
                listItemBuilder.AddComponentParameter(119, "BlockCount", GetBlockCount(notebook));
                listItemBuilder.AddComponentParameter(120, "SystemGenerated", GetIsSystemGenerated(notebook));
                listItemBuilder.AddComponentParameter(121, "IsEngineControlled", IsEngineControlledNotebook(notebook));
                listItemBuilder.AddAttribute(122, "NavigationOptions", (RenderFragment)(optionsBuilder =>
                {
                    optionsBuilder.OpenComponent<AuthorizeView>(123);
                    optionsBuilder.AddComponentParameter(124, "Policy", "AnalysisManagePolicy");
                    optionsBuilder.AddAttribute(125, "ChildContent", (RenderFragment<AuthenticationState>)(context => authBuilder =>
                    {
                        authBuilder.OpenComponent<ValdetorDropdownItemsContainer>(126);
                        authBuilder.AddComponentParameter(127, "class", "tw-absolute tw-bg-background tw-right-0 tw-mt-0 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-50 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden");
                        authBuilder.AddAttribute(128, "ChildContent", (RenderFragment)(itemsBuilder =>
                        {
                            // Edit
                            itemsBuilder.OpenComponent<ValdetorDropdownItem>(129);
                            itemsBuilder.AddAttribute(130, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.OpenElement(131, "div");
                                itemBuilder.AddAttribute(132, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                // The lambda captures this row's notebook, so each row's Edit acts
                                // on its own notebook.
                                itemBuilder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnEditNotebook(notebook)));
                                itemBuilder.AddMarkupContent(134, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>");
                                itemBuilder.OpenElement(135, "div");
                                itemBuilder.AddAttribute(136, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                itemBuilder.AddContent(137, L["Action.Edit"].Value);
                                itemBuilder.CloseElement();
                                itemBuilder.CloseElement();
                            }));
                            itemsBuilder.CloseComponent();

                            // Copy
                            if (!GetIsSystemGenerated(notebook))
                            {
                                // Copy is offered only for notebooks not generated by the engine.
                                itemsBuilder.OpenComponent<ValdetorDropdownItem>(138);
                                itemsBuilder.AddAttribute(139, "ChildContent", (RenderFragment)(itemBuilder =>
                                {
                                    itemBuilder.OpenElement(140, "div");
                                    itemBuilder.AddAttribute(141, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    itemBuilder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnCopyNotebookNew(notebook)));
                                    itemBuilder.AddMarkupContent(143, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.93l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z\"></path></svg>");
                                    itemBuilder.OpenElement(144, "div");
                                    itemBuilder.AddAttribute(145, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    itemBuilder.AddContent(146, L["Action.Copy"].Value);
                                    itemBuilder.CloseElement();
                                    itemBuilder.CloseElement();
                                }));
                                itemsBuilder.CloseComponent();
                            }
                            itemsBuilder.AddMarkupContent(147, "<div class=\"tw-border-t-2\"></div>");

                            // Share
                            if (!Studio.Types.CyraNexStaticInfo.IsDesktop)
                            {
                                itemsBuilder.OpenComponent<ValdetorDropdownItem>(148);
                                itemsBuilder.AddAttribute(149, "ChildContent", (RenderFragment)(itemBuilder =>
                                {
                                    itemBuilder.OpenElement(150, "div");
                                    itemBuilder.AddAttribute(151, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    itemBuilder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowShareDialog(notebook)));
                                    itemBuilder.AddMarkupContent(153, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M5 7c2.761 0 5 2.239 5 5s-2.239 5-5 5-5-2.239-5-5 2.239-5 5-5zm11.122 12.065c-.073.301-.122.611-.122.935 0 2.209 1.791 4 4 4s4-1.791 4-4-1.791-4-4-4c-1.165 0-2.204.506-2.935 1.301l-5.488-2.927c-.23.636-.549 1.229-.943 1.764l5.488 2.927zm7.878-15.065c0-2.209-1.791-4-4-4s-4 1.791-4 4c0 .324.049.634.122.935l-5.488 2.927c.395.535.713 1.127.943 1.764l5.488-2.927c.731.795 1.77 1.301 2.935 1.301 2.209 0 4-1.791 4-4z\"></path></svg>");
                                    itemBuilder.OpenElement(154, "div");
                                    itemBuilder.AddAttribute(155, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    itemBuilder.AddContent(156, L["Dataset.Enrichment.Share"].Value);
                                    itemBuilder.CloseElement();
                                    itemBuilder.CloseElement();
                                }));
                                itemsBuilder.CloseComponent();
                            }
                            itemsBuilder.AddMarkupContent(157, "<div class=\"tw-border-t-2\"></div>");

                            // Delete
                            if (CurrentEnrichment != null && CurrentEnrichment.NotebookList != null && CurrentEnrichment.NotebookList.Count > 1 && !IsEngineSettingsNotebook(notebook))
                            {
                                // Delete is hidden when the enrichment has one notebook or fewer
                                // and for notebooks of type 1, so the menu offers no way to delete
                                // the only remaining notebook.
                                itemsBuilder.OpenComponent<ValdetorDropdownItem>(158);
                                itemsBuilder.AddAttribute(159, "ChildContent", (RenderFragment)(itemBuilder =>
                                {
                                    itemBuilder.OpenElement(160, "div");
                                    itemBuilder.AddAttribute(161, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group");
                                    itemBuilder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDeleteNotebook(notebook)));
                                    itemBuilder.AddMarkupContent(163, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path></svg>");
                                    itemBuilder.OpenElement(164, "div");
                                    itemBuilder.AddAttribute(165, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
                                    itemBuilder.AddContent(166, L["Action.Delete"].Value);
                                    itemBuilder.CloseElement();
                                    itemBuilder.CloseElement();
                                }));
                                itemsBuilder.CloseComponent();
                            }
                        }));
                        authBuilder.CloseComponent();
                    }));
                    optionsBuilder.CloseComponent();
                }));
                listItemBuilder.CloseComponent();
            }));
            // Stores the list instance so other methods can call SelectItem, Refresh and
            // IsSelected on it.
            builder.AddComponentReferenceCapture(167, value => DatasetEnrichmentNavigationList = (SidebarNavigationList<ValdetorEnrichmentNotebook>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Share link dialog
            if (ShareLinkVisible)
            {
                // The share dialog exists in the tree only while ShareLinkVisible is true; closing
                // it also clears Link.
                builder.OpenComponent<SuperDialog>(168);
                builder.AddComponentParameter(169, "IsDialogShown", ShareLinkVisible);
                builder.AddComponentParameter(170, "Width", "450px");
                builder.AddComponentParameter(171, "OnCloseDialog", EventCallback.Factory.Create(this, CloseLinkDialog));
                builder.AddAttribute(172, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(173, "p");
                    headerBuilder.AddAttribute(174, "class", "tw-text-xl tw-font-semibold");
                    headerBuilder.AddContent(175, L["Dataset.Enrichment.ShareBlockLink"].Value);
                    headerBuilder.CloseElement();
                }));
                builder.AddAttribute(176, "Body", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenElement(177, "div");
                    bodyBuilder.AddAttribute(178, "class", "tw-flex tw-w-full tw-items-center tw-space-x-2 tw-p-1");
                    bodyBuilder.AddMarkupContent(179, "<div><i class=\"fas fa-link\"></i></div>");
                    bodyBuilder.OpenElement(180, "input");
                    bodyBuilder.AddAttribute(181, "type", "text");
                    bodyBuilder.AddAttribute(182, "readonly");
                    bodyBuilder.AddAttribute(183, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                    // Read-only field holding the generated link, so the user can see or select
                    // it.
                    bodyBuilder.AddAttribute(184, "value", Link);
                    bodyBuilder.CloseElement();
                    bodyBuilder.AddMarkupContent(185, "<input type=\"hidden\" autofocus>");
                    bodyBuilder.CloseElement();
                }));
                builder.AddAttribute(186, "Footer", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(187, "div");
                    footerBuilder.AddAttribute(188, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    footerBuilder.OpenComponent<SuperButton>(189);
                    footerBuilder.AddComponentParameter(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyLinkToClipboard));
                    footerBuilder.AddAttribute(191, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(192, L["Action.Copy"].Value);
                    }));
                    footerBuilder.CloseComponent();
                    footerBuilder.OpenComponent<SuperButton>(194);
                    footerBuilder.AddComponentParameter(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLinkDialog));
                    footerBuilder.AddComponentParameter(196, "ButtonStyle", ButtonStyle.Outline);
                    footerBuilder.AddComponentParameter(197, "ButtonClassColor", "danger");
                    footerBuilder.AddAttribute(198, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(199, L["Action.Cancel"].Value);
                    }));
                    footerBuilder.CloseComponent();
                    footerBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Delete notebook confirmation
            if (ShowDeleteEnrichmentNotebook)
            {
                builder.OpenComponent<SuperConfirmationDialog>(200);
                builder.AddComponentParameter(201, "Title", L["Dataset.Enrichment.DeleteNotebookTitle"].Value);
                // The confirmation text takes the target notebook's name as its argument, or an
                // empty string when no target is set.
                builder.AddComponentParameter(202, "Text", L["Dataset.Enrichment.DeleteNotebookConfirm", TargetNotebook?.Name ?? ""].Value);
                builder.AddComponentParameter(203, "IsDialogShown", ShowDeleteEnrichmentNotebook);
                // Confirm performs the delete; close and cancel both just forget the target.
                builder.AddComponentParameter(204, "OnConfirmClick", EventCallback.Factory.Create(this, DeleteEnrichmentNotebook));
                builder.AddComponentParameter(205, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnDeleteCancelNotebook));
                builder.AddComponentParameter(206, "OnCancelClick", EventCallback.Factory.Create(this, HandleOnDeleteCancelNotebook));
                builder.CloseComponent();
            }

            if (ConformanceWizardVisible)
            {
                builder.OpenComponent<DatasetOnboarding.Conformance.ConformanceWizard>(207);
                builder.AddComponentParameter(208, "Enrichment", CurrentEnrichment);
                // The inline close only clears the flag; the saved handler does the same and then
                // requests a re-render.
                builder.AddComponentParameter(209, "OnClose", EventCallback.Factory.Create(this, () => { ConformanceWizardVisible = false; }));
                builder.AddComponentParameter(210, "OnSave", EventCallback.Factory.Create(this, HandleOnConformanceWizardSaved));
                builder.CloseComponent();
            }

            if (CaseClosureWizardVisible)
            {
                builder.OpenComponent<DatasetOnboarding.CaseClosure.CaseClosureWizard>(211);
                builder.AddComponentParameter(212, "Enrichment", CurrentEnrichment);
                builder.AddComponentParameter(213, "OnClose", EventCallback.Factory.Create(this, () => { CaseClosureWizardVisible = false; }));
                builder.AddComponentParameter(214, "OnSave", EventCallback.Factory.Create(this, HandleOnCaseClosureWizardSaved));
                builder.CloseComponent();
            }

            if (RemainingTimePredictionWizardVisible)
            {
                builder.OpenComponent<DatasetOnboarding.RemainingTimePrediction.RemainingTimePredictionWizard>(215);
                builder.AddComponentParameter(216, "Enrichment", CurrentEnrichment);
                builder.AddComponentParameter(217, "OnClose", EventCallback.Factory.Create(this, () => { RemainingTimePredictionWizardVisible = false; }));
                builder.AddComponentParameter(218, "OnSave", EventCallback.Factory.Create(this, HandleOnRemainingTimePredictionWizardSaved));
                builder.CloseComponent();
            }

            if (VariantClassificationWizardVisible)
            {
                builder.OpenComponent<DatasetOnboarding.VariantClassification.VariantClassificationWizard>(219);
                builder.AddComponentParameter(220, "Enrichment", CurrentEnrichment);
                builder.AddComponentParameter(221, "OnClose", EventCallback.Factory.Create(this, () => { VariantClassificationWizardVisible = false; }));
                builder.AddComponentParameter(222, "OnSave", EventCallback.Factory.Create(this, HandleOnVariantClassificationWizardSaved));
                builder.CloseComponent();
            }

            if (EditAnalysisDialogVisible)
            {
                builder.OpenComponent<Pages.DerivedAttributes.EditDerivedAttributesNotebookDialog>(223);
                builder.AddComponentParameter(224, "Parent", CurrentEnrichment);
                // Receives TargetNotebook, which HandleOnEditNotebook sets just before opening the
                // dialog.
                builder.AddComponentParameter(225, "Notebook", TargetNotebook);
                builder.AddComponentParameter(226, "OnClose", EventCallback.Factory.Create(this, HandleOnEditCloseNotebook));
                builder.AddComponentParameter(227, "OnSubmit", EventCallback.Factory.Create<ValdetorEnrichmentNotebook>(this, HandleOnEditSubmitNotebook));
                builder.CloseComponent();
            }

            if (PasteEnrichmentDialogVisible)
            {
                builder.OpenComponent<Copy.PasteEntitySettingsDialog>(228);
                builder.AddComponentParameter(229, "Visible", PasteEnrichmentDialogVisible);
                builder.AddComponentParameter(230, "Title", L["Dataset.Enrichment.PasteTitle"].Value);
                builder.AddComponentParameter(231, "OnClose", EventCallback.Factory.Create(this, () => { PasteEnrichmentDialogVisible = false; }));
                // Parsed settings from the dialog go to HandleOnPasteEnrichment; Enrichment is
                // passed along as the expected type for this paste.
                builder.AddComponentParameter(232, "OnPaste", EventCallback.Factory.Create<CopyEntitySettings>(this, HandleOnPasteEnrichment));
                builder.AddComponentParameter(233, "ExpectedType", CopyEntity.Enrichment);
                builder.CloseComponent();
            }

            if (ShowCopyEnrichmentConfirmationDialog)
            {
                builder.OpenComponent<SuperConfirmationDialog>(234);
                builder.AddComponentParameter(235, "IsDialogShown", ShowCopyEnrichmentConfirmationDialog);
                builder.AddComponentParameter(236, "Title", L["Dataset.Enrichment.PasteEnrichmentTitle"].Value);
                // NotebooksToCopyCount is inserted into the localized confirmation text.
                builder.AddComponentParameter(237, "Text", L["Dataset.Enrichment.PasteEnrichmentConfirm", NotebooksToCopyCount].Value);
                builder.AddComponentParameter(238, "OnCancelClick", EventCallback.Factory.Create(this, HandleOnCloseCopyEnrichmentConfirmationDialog));
                builder.AddComponentParameter(239, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseCopyEnrichmentConfirmationDialog));
                builder.AddComponentParameter(240, "OnConfirmClick", EventCallback.Factory.Create(this, HandleOnConfirmCopyEnrichment));
                builder.CloseComponent();
            }

            if (SimpleWizardVisible)
            {
                // Opens the dataset wizard in reconfigure mode for the enrichment's original
                // dataset, with the welcome, choice and template screens switched off.
                builder.OpenComponent<Pages.Dataset.Wizard.DatasetWizard>(241);
                builder.AddComponentParameter(242, "DatasetId", CurrentEnrichment.OriginalDatasetId);
                builder.AddComponentParameter(243, "DatasetName", GetDatasetName());
                builder.AddComponentParameter(244, "EnrichmentId", CurrentEnrichment.EnrichmentId);
                builder.AddComponentParameter(245, "ShowWelcomeTab", false);
                builder.AddComponentParameter(246, "ShowChoiceScreen", false);
                builder.AddComponentParameter(247, "ShowTemplatesAndReports", false);
                builder.AddComponentParameter(248, "IsReconfigure", true);
                builder.AddComponentParameter(249, "OnCancel", EventCallback.Factory.Create(this, () => { SimpleWizardVisible = false; }));
                // OnSave reports whether anything changed, and HandleOnSimpleWizardSaved reruns
                // the pipeline only in that case.
                builder.AddComponentParameter(250, "OnSave", EventCallback.Factory.Create<bool>(this, HandleOnSimpleWizardSaved));
                builder.CloseComponent();
            }

            if (EnrichmentProgressDialogVisible)
            {
                // The lists and flags are handed over on every render; the callbacks change them
                // and request renders, so the dialog follows the run as it happens.
                builder.OpenComponent<Dataset.EnrichmentProgressDialog>(251);
                builder.AddComponentParameter(252, "Title", L["Dataset.Enrichment.RunningEnrichment"].Value);
                // The block count is read at render time, so the subtitle updates once
                // OnEnrichmentBlocksLoaded fills the list.
                builder.AddComponentParameter(253, "Subtitle", L["Dataset.Enrichment.ProcessingBlocks", EnrichmentProgressBlocks.Count].Value);
                builder.AddComponentParameter(254, "Blocks", EnrichmentProgressBlocks);
                builder.AddComponentParameter(255, "LogEntries", EnrichmentLogEntries);
                builder.AddComponentParameter(256, "IsComplete", EnrichmentIsComplete);
                builder.AddComponentParameter(257, "HasErrors", EnrichmentHasErrors);
                builder.AddComponentParameter(258, "HasWarnings", EnrichmentHasWarnings);
                builder.AddComponentParameter(259, "TotalElapsedTime", EnrichmentTotalElapsedTime);
                // Closing only hides the dialog; the run's progress data stays until the next run
                // resets it.
                builder.AddComponentParameter(260, "OnClose", EventCallback.Factory.Create(this, CloseEnrichmentProgressDialog));
                builder.CloseComponent();
            }
        }
        #endregion
    }
}
