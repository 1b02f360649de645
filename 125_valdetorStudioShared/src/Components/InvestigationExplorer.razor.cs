/*
 * Drives the sidebar that lists the notebooks of one investigation. It picks a notebook on first
 * render and keeps that selection in step with session-bus events and URL navigation. It also lets
 * the user reorder, clone, paste, import, export, copy, delete, share, edit, template and inspect
 * notebooks. The markup reads shared state: CurrentInvestigation, CurrentNotebook, TargetNotebook
 * and the dialog flags. Each handler changes that state and then asks for a render. MCL text is
 * the exchange format: MclNotebookWriter serializes a notebook by id, and CreateNotebookFromMcl
 * reads the text back as a new notebook in the current investigation. Each new notebook is placed
 * by a decimal order key from SuperListOrdering, and Dispose releases the bus subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using valdetor.Actions;
using valdetor.Api.Dto;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.Helpers;
using valdetor.Roles;
using valdetor.SolutionIO;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Components.Analysis;
using valdetor.Studio.Shared.Components.Notebook;
using valdetor.Studio.Shared.Pages.Investigations;
using valdetor.SuperLogging;
using valdetor.Services.Thumbnails;
using valdetor.Studio.Shared.Services;
using valdetor.Shared.Services;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

#nullable enable

namespace valdetor.Studio.Shared.Components
{
    public partial class InvestigationExplorer : IDisposable
    {
        /// <summary>
        /// Storage tenant that receives template thumbnails; SaveNotebookAsTemplate writes each one
        /// under the name "{NotebookTemplateId}.jpg".
        /// </summary>
        private const string _thumbnailTenant = "template-thumbnails";

        /// <summary>
        /// Id of the notebook that was selected before the current one. OnItemSelected stores
        /// Guid.Empty when nothing was selected, while SwitchCurrentNotebook stores null in that
        /// case.
        /// </summary>
        private Guid? PreviouslySelectedNotebook;

        /// <summary>
        /// Holds at most one NotebookThumbnailUpdateEvent subscription for the save-as-template
        /// flow. An older one is unsubscribed before a new one is stored, and Dispose releases
        /// whatever is left.
        /// </summary>
        private Guid? _templateThumbnailSubscriptionId;

        /// <summary>
        /// Supplies the project, tenant and user ids, looks up notebooks across the project and
        /// persists notebook order changes.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required NavigationManager Navigator { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }

        [Inject] public required Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        [Inject] public required ClipboardService Clipboard { get; set; }

        [Inject] public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        /// <summary>
        /// Investigation whose notebooks are listed; UpdateSelectedItem replaces it when a notebook
        /// from a different investigation is selected.
        /// </summary>
        [Parameter] public required ValdetorInvestigation CurrentInvestigation { get; set; }

        [Inject] public required ExportDataJsInterop ExportDataService { get; set; }

        /// <summary>
        /// When set, this notebook is selected on first render instead of the lowest-ordered one.
        /// </summary>
        [Parameter] public ValdetorNotebook? InitialNotebook { get; set; }

        #region private fields

        /// <summary>
        /// Raised for one render and lowered for the next in UpdateSelectedItem when the
        /// investigation changes, so the markup sees two separate passes.
        /// </summary>
        public bool Refresh { get; private set; } = false;

        public bool Collapsed { get; set; }

        /// <summary>
        /// Component reference that stays null until the list has rendered, so every method that
        /// uses it either checks it or throws first.
        /// </summary>
        public SidebarNavigationList<ValdetorNotebook>? InvestigationNavigationList { get; set; }

        /// <summary>
        /// Ids of the two subscriptions made in OnInitialized; stays null when SessionBus was null.
        /// </summary>
        public List<Guid>? SubscriptionIds { get; private set; } = null;

        /// <summary>
        /// Notebook the delete, share or edit dialog acts on; only CloseDeleteAnalysisDialog clears
        /// it.
        /// </summary>
        public ValdetorNotebook? TargetNotebook { get; private set; }

        public bool ShareAnalysisDialogVisible { get; set; }

        public ValdetorNotebook? CurrentNotebook { get; set; } = null;        

        private bool DeleteAnalysisDialogVisible { get; set; } = false;

        private bool EditAnalysisDialogVisible { get; set; } = false;

        public bool IsLoading { get; set; }

        private bool ShowEditInvestigationDialog { get; set; }

        /// <summary>
        /// Set by SetDatasetChange and forwarded by RefreshPageElements in
        /// EditInvestigationFromAnalysisEvent.
        /// </summary>
        private bool ChangedDataset { get; set; } = false;

        /// <summary>
        /// Empty placeholder until first render replaces it with the dataset found by project id
        /// and the investigation's DatasetId.
        /// </summary>
        private TblDataset? CurrentDataset { get; set; }

        public bool CreateMCLNotebookDialogVisible { get; private set; } = false;

        public ValdetorNotebook? NotebookToSaveAsTemplate { get; private set; } = null;

        /// <summary>
        /// Prefilled copy of name, description, category and process name that the template dialog
        /// edits before SaveNotebookAsTemplate stores it.
        /// </summary>
        public ValdetorGlobalTemplateInfo? NotebookTemplateInfo { get; private set; } = null;

        public bool EditNotebookTemplateDialog { get; private set; } = false;
        public Components.Dropdown.ValdetorDropdown? ValdetorDropdownRef { get; set; }

        public ValdetorNotebook? NotebookToSaveAsTemplateNew { get; private set; } = null;

        public bool SaveAsTemplateNewDialogVisible { get; private set; } = false;

        /// <summary>
        /// True while a thumbnail is being generated for a template save. It is cleared when the
        /// matching thumbnail event arrives or when the flow throws.
        /// </summary>
        public bool IsPreparingTemplate { get; private set; } = false;

        public bool ShowNotebookInformationDialog { get; private set; } = false;
        public ValdetorNotebook? NotebookForInformation { get; private set; } = null;
        /// <summary>
        /// The rows and counters below are filled together by ShowNotebookInformation and reset
        /// together by CloseNotebookInformationDialog.
        /// </summary>
        public List<Notebook.AnalysisInformationDialog.BlockExecutionInfo>? BlockInfoList { get; private set; } = null;
        public string? TotalExecutionTime { get; private set; } = null;
        public int TotalBlocks { get; private set; }
        public int SuccessCount { get; private set; }
        public int ErrorCount { get; private set; }
        public int WarningCount { get; private set; }
        #endregion

        #region Life Cycle Management
        /// <summary>
        /// Subscriptions are made before the first render so that selection and drag-reorder events
        /// reach this component as soon as it exists. IsLoading stays true until the first
        /// OnAfterRenderAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            if (SessionBus != null)
            {
                SubscriptionIds = new List<Guid>()
                {
                    SessionBus.Subscribe<valdetor.Shared.Events.UpdateExplorerSelectedEvent>(async (x) => await UpdateSelectedItem(x)),
                    SessionBus.Subscribe<valdetor.Shared.Services.Sortable.SortableJSEvent>(async (x) => await HandleReorderAnalysis(x))
                };
            }
            CurrentDataset = new TblDataset();
            IsLoading = true;
            ChangedDataset = false;
        }

        /// <summary>
        /// First-render work happens here, not in OnInitialized, because
        /// InvestigationNavigationList is a component reference that exists only after rendering.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    if (InitialNotebook != null)
                    {
                        CurrentNotebook = InitialNotebook;
                    }
                    else if (CurrentInvestigation?.NotebookList.Any() == true)
                    {
                        // GetOrderedNotebooks sorts ascending by NotebookOrder, so the lowest key
                        // wins; with keys 2.5, 1 and 3, the notebook keyed 1 is chosen.
                        CurrentNotebook = GetOrderedNotebooks()?.FirstOrDefault();
                    }

                    //if no notebooks, create one
                    if (CurrentInvestigation?.NotebookList.Any() == false)
                    {
                        ToggleNewAnalysisDialog();
                    }

                    IsLoading = false;
                    // The awaited delay yields so the IsLoading change can render before the list
                    // component is used below.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    if (InvestigationNavigationList != null)
                    {
                        // The reorder service is started only after the list has rendered;
                        // drag-and-drop then produces the SortableJSEvent handled by
                        // HandleReorderAnalysis.
                        await InvestigationNavigationList.InitReorderService();
                        if (CurrentNotebook != null)
                        {
                            PreviouslySelectedNotebook = CurrentNotebook?.NotebookId;

                            // Other components learn of the selection through the bus before the
                            // list highlights the same notebook.
                            SessionBus.Publish(new valdetor.Shared.Events.AnalysisSelectedEvent(CurrentNotebook?.NotebookId));
                            await InvestigationNavigationList.SelectItem(CurrentNotebook);
                        }
                    }

                    if (CurrentInvestigation != null)
                    {
                        // Find takes the project id first and the dataset id second.
                        CurrentDataset = DbService.Database.Datasets.Find(ApplicationState.GetCurrentProjectId(), CurrentInvestigation.DatasetId);

                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown through MessageService instead of propagating out of the render
                // cycle.
                MessageService.ShowError(e);
            }
        }


        /// <summary>
        /// Returns a new list sorted ascending by NotebookOrder, or an empty list when the
        /// investigation or its list is null. OrderBy is stable, so notebooks with equal keys keep
        /// their list order.
        /// </summary>
        private List<ValdetorNotebook> GetOrderedNotebooks()
        {
            var notebooks = new List<ValdetorNotebook>();

            // Check if NotebookList exists
            if (CurrentInvestigation == null || CurrentInvestigation.NotebookList == null)
            {
                return notebooks;  // Return empty list
            }

            // Start with all notebooks
            notebooks = CurrentInvestigation.NotebookList;

            // Sort by NotebookOrder
            notebooks = notebooks.OrderBy(notebook => notebook.NotebookOrder).ToList();

            return notebooks;
        }

        /// <summary>
        /// ListId names the list that was dragged, DataId the moved notebook and ListData the ids
        /// in their new visual order. Normally only the moved notebook gets a new decimal key
        /// placed next to one neighbour and is saved; all notebooks are rewritten only when a reset
        /// is needed.
        /// </summary>
        private async Task HandleReorderAnalysis(valdetor.Shared.Services.Sortable.SortableJSEvent args)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(InvestigationNavigationList, nameof(InvestigationNavigationList));
                //Reordering notebooks
                if (CurrentInvestigation.InvestigationId.ToString() == args.ListId)
                {
                    //catching the element reordered
                    var element = CurrentInvestigation.NotebookList.FirstOrDefault(x => $"{x.NotebookId}" == args.DataId);
                    // An unknown id cannot be moved, and a list of zero or one items has no
                    // neighbour to place against.
                    if (element is null || args.ListData.Length == 0 || args.ListData.Length == 1)
                    {
                        return;
                    }

                    //checking if we need to reorder the list
                    if (
                        SuperListOrdering.ShouldListBeReset(
                            CurrentInvestigation.NotebookList.Select(x => x.NotebookOrder).ToList()
                        )
                    )
                    {
                        // Sorting by the old keys first makes the fresh keys keep the same
                        // relative order.
                        var notebooks = CurrentInvestigation.NotebookList.OrderBy(x => x.NotebookOrder).ToList();

                        //creating the new order list
                        var newIndex = SuperListOrdering.CreateListItems(notebooks.Count);

                        //updating the new order list in the list objects
                        for (int i = 0; i < notebooks.Count; i++)
                        {
                            notebooks[i].NotebookOrder = newIndex[i];
                            ApplicationState.SaveNotebook(notebooks[i]);
                        }
                    }

                    //gets the index for the ordered items
                    int index = Array.IndexOf(args.ListData, element.NotebookId.ToString());
                    if (index == 0)
                    {
                        //moved to the first position
                        string elementAfterId = args.ListData[index + 1];
                        ValdetorNotebook? elementAfter = CurrentInvestigation.NotebookList.FirstOrDefault(x =>
                            $"{x.NotebookId}" == elementAfterId
                        );

                        if (elementAfter != null)
                        {
                            // All current keys are passed together with the neighbour's key; the
                            // returned decimal becomes the moved notebook's key.
                            decimal newOrder = SuperListOrdering.InsertBefore(
                                CurrentInvestigation.NotebookList.Select(x => x.NotebookOrder),
                                elementAfter.NotebookOrder
                            );
                            element.NotebookOrder = newOrder;
                            ApplicationState.SaveNotebook(element);
                        }
                        else
                        {
                            MessageService.ShowError($"Cannot find the next element in position {index + 1}");
                        }
                    }
                    else
                    {
                        string elementBeforeId = args.ListData[index - 1];

                        ValdetorNotebook? elementBefore = CurrentInvestigation.NotebookList.FirstOrDefault(x =>
                            $"{x.NotebookId}" == elementBeforeId
                        );
                        if (elementBefore != null)
                        {
                            decimal newOrder = SuperListOrdering.InsertAfter(
                                CurrentInvestigation.NotebookList.Select(x => x.NotebookOrder),
                                elementBefore.NotebookOrder
                            );
                            element.NotebookOrder = newOrder;
                            ApplicationState.SaveNotebook(element);
                        }
                        else
                        {
                            MessageService.ShowError($"Cannot find the previous element in position {index - 1}");
                        }
                    }
                }
                // The list refresh and render run even when ListId belonged to another list, since
                // the id check only wraps the reorder steps.
                await InvestigationNavigationList.Refresh();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                // Only the exception message is shown here, unlike most handlers, which pass the
                // whole exception.
                MessageService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Flips the collapsed state, announces it with ToggleLeftSidebarEvent and, when expanding,
        /// selects the current notebook again so the list highlight returns. With either reference
        /// null, the method throws before Collapsed changes and the error is shown.
        /// </summary>
        private async Task ToggleCollapsePanel()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(CurrentNotebook, nameof(CurrentNotebook));
                ArgumentNullException.ThrowIfNull(InvestigationNavigationList, nameof(InvestigationNavigationList));

                Collapsed = !Collapsed;
                SessionBus.Publish(new valdetor.Shared.Events.ToggleLeftSidebarEvent
                {
                    Collapsed = Collapsed
                });
                if (!Collapsed)
                {
                    await InvestigationNavigationList.SelectItem(CurrentNotebook);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        #endregion

        #region Event Subscriptions
        /// <summary>
        /// Subscription callback for selecting a node in the explorer
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private async Task UpdateSelectedItem(valdetor.Shared.Events.UpdateExplorerSelectedEvent args)
        {
            try
            {
                // The notebook is looked up across the whole project, not only this investigation,
                // which lets a selection switch investigations.
                if (args.Selected != null)
                {
                    var selected = ApplicationState.GetNotebookFromProject(args.Selected.Value);
                    if (selected != null)
                    {
                        // For a notebook in another investigation, both the investigation and the
                        // current notebook are swapped. Refresh is then raised and lowered across
                        // two awaited renders.
                        if (CurrentInvestigation.InvestigationId != selected.Investigation.InvestigationId)
                        {
                            CurrentInvestigation = selected.Investigation;
                            CurrentNotebook = selected;
                            Refresh = true;
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                            Refresh = false;
                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                        }
                        if (InvestigationNavigationList != null)
                        {
                            await InvestigationNavigationList.SelectItem(selected);
                        }

                        //try scroll to the selected element
                        try
                        {
                            // Calls the JavaScript function scrollToComponent with the element id
                            // "notebook-thumbnail-{id}". Any failure is swallowed so that a
                            // missing element does not raise an error message.
                            await JSRuntime.InvokeVoidAsync("scrollToComponent", $"notebook-thumbnail-{selected.NotebookId}");
                        }
                        catch (Exception)
                        {
                            //ignore it
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// True when ApplicationState holds an entity-group entry whose EntityId equals the given
        /// id; false when there are no groups.
        /// </summary>
        public bool IsInGroup(Guid analysisId)
        {
            return ApplicationState?.EntityGroups != null &&
                   ApplicationState.EntityGroups.Any(x => x.EntityId == analysisId);
        }

        /// <summary>
        /// Acts when nothing is selected yet or a different non-null notebook is chosen; choosing
        /// the current notebook again does nothing. It keeps the block part of the URL, so with a
        /// block id in the current URL the target becomes analysis/{notebook}/block/{block}.
        /// Callers invoke it without awaiting.
        /// </summary>
        private async void OnItemSelected(ValdetorNotebook notebook)
        {
            if (CurrentNotebook is null || notebook is not null && notebook.NotebookId != CurrentNotebook.NotebookId)
            {
                PreviouslySelectedNotebook = CurrentNotebook?.NotebookId ?? Guid.Empty;
                CurrentNotebook = notebook;
                SessionBus?.Publish(new valdetor.Shared.Events.AnalysisSelectedEvent(notebook.NotebookId));
                // The block id is read from the URL as it stands before navigating away.
                var route = GetBlockRoute();
                if (route != Guid.Empty)
                {
                    Navigator?.NavigateTo($"analysis/{notebook.NotebookId}/block/{route}", false);

                }
                else
                {
                    Navigator?.NavigateTo($"analysis/{notebook.NotebookId}", false);
                }

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Selection is compared by NotebookId, not by object reference.
        /// </summary>
        private bool CheckIfSelected(ValdetorNotebook notebook)
        {
            return CurrentNotebook != null && CurrentNotebook.NotebookId == notebook.NotebookId;
        }

        /// <summary>
        /// Parsing the current URL for a particular route of length 5 or greater
        /// </summary>
        private Guid GetBlockRoute()
        {
            // For the path "/analysis/N/block/B", Segments is "/", "analysis/", "N/", "block/",
            // "B", so index 4 holds the block id. Its trailing slash, if any, is stripped before
            // parsing, and anything that is not a Guid yields Guid.Empty.
            var parts = Navigator?.ToAbsoluteUri(Navigator.Uri).Segments.ToList();
            if (parts == null)
                return Guid.Empty;
            if (parts.Count > 4)
            {
                if (Guid.TryParse(parts[4].Replace("/", ""), out var analysisId))
                {
                    return analysisId;
                }
            }
            //if none found
            return Guid.Empty;
        }
        #endregion

        #region AnalysisNavigationHandlers

        /// <summary>
        /// The new-analysis entry point opens the MCL creation dialog.
        /// </summary>
        private void ToggleNewAnalysisDialog()
        {
            ToggleNewMCLAnalysisDialog();
        }

        private void ToggleNewMCLAnalysisDialog()
        {
            CreateMCLNotebookDialogVisible = true;
            StateHasChanged();
        }

        private void CloseCreateMCLNotebookDialog()
        {
            CreateMCLNotebookDialogVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Callback from the create dialog: the dialog closes first, then the new notebook is
        /// selected, which also navigates to it.
        /// </summary>
        private void NavigateToNewNotebook(ValdetorNotebook notebook)
        {
            CloseCreateMCLNotebookDialog();
            if (notebook is not null)
            {
                OnItemSelected(notebook);
            }
        }

        /// <summary>
        /// Needs a target notebook; without one it throws, the error is shown and the dialog stays
        /// open. Otherwise the dialog closes and the lowest-ordered remaining notebook is selected.
        /// </summary>
        private async Task HandleNotebookDeleted()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(TargetNotebook, nameof(TargetNotebook));
                await CloseDeleteAnalysisDialog();
                await SwitchCurrentNotebook();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private async Task CloseDeleteAnalysisDialog()
        {
            TargetNotebook = null;
            DeleteAnalysisDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Records the current notebook as the previous one and picks the lowest-ordered notebook
        /// that remains. When none remain, it navigates to the investigation page instead of
        /// selecting anything.
        /// </summary>
        private async Task SwitchCurrentNotebook()
        {
            if (CurrentNotebook != null)
            {
                PreviouslySelectedNotebook = CurrentNotebook.NotebookId;
            }
            else
            {
                PreviouslySelectedNotebook = null;
            }
            ValdetorNotebook? selectedNotebook = null;

            if (CurrentInvestigation.NotebookList.Any())
            {
                var notebooks = GetOrderedNotebooks();
                selectedNotebook = notebooks?.FirstOrDefault();
            }

            if (selectedNotebook is null)
            {
                Navigator.NavigateTo($"investigations/{CurrentInvestigation.InvestigationId}", false);
            }
            else
            {
                if (InvestigationNavigationList != null)
                {
                    await InvestigationNavigationList.SelectItem(selectedNotebook);
                }
            }
        }

        /// <summary>
        /// A false result only closes the dialog. TargetNotebook is not cleared here, so the
        /// navigation can still read its id.
        /// </summary>
        private void HandleEditAnalysisFinish(bool didUpdate)
        {
            EditAnalysisDialogVisible = false;
            if (didUpdate)
                Navigator?.NavigateTo($"analysis/{TargetNotebook?.NotebookId}", false);
        }

        /// <summary>
        /// Serializes the source notebook to MCL and reads it back as a new notebook keyed after
        /// the source, so it sorts next to it. The new notebook then runs ExecuteAll and becomes
        /// the selection.
        /// </summary>
        private void HandleOnCloneAnalysis(ValdetorNotebook currentNotebook)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(currentNotebook, nameof(currentNotebook));
                ArgumentNullException.ThrowIfNull(currentNotebook.NotebookDashboard);
                var mclText = new MclNotebookWriter(DbService.Database).CreateNotebookMclJson(currentNotebook.NotebookId);

                //Insert the new notebook immediately after the original
                //Get all existing orders, then calculate position after the original
                var allOrders = CurrentInvestigation.NotebookList.Select(x => x.NotebookOrder).Order().ToList();
                var cloneOrder = SuperListOrdering.InsertAfter(allOrders, currentNotebook.NotebookOrder);
                var notebook = CreateNotebookFromMcl(mclText, cloneOrder);

                MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                {
                    Content = "Notebook Cloned!",
                    Type = valdetor.Super.Components.Toast.EToastType.Success,
                    Timeout = 3000
                });
                if (notebook != null)
                {
                    notebook.ExecuteAll();
                    OnItemSelected(notebook);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// The outer finally publishes the end of loading whatever happens, and the inner catch
        /// reports failures. A null order appends the pasted notebook at the end.
        /// </summary>
        private async Task HandleOnDirectPasteAnalysisFromMcl()
        {
            try
            {
                try
                {
                    SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                    {
                        IsLoading = true,
                        Message = "Pasting..."
                    });
                    var mclText = await Clipboard.ReadTextAsync();
                    ValdetorNotebook? notebook = CreateNotebookFromMcl(mclText, null);
                    MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                    {
                        Content = "Analysis Mcl Paste Success",
                        Type = valdetor.Super.Components.Toast.EToastType.Success,
                        Timeout = 3000
                    });
                    if (notebook != null)
                    {
                        notebook.ExecuteAll();
                        OnItemSelected(notebook);
                    }
                    // The paste is logged after selection; the null-conditional reads keep the log
                    // call working when no notebook was created.
                    ApplicationState.SendEntityGlobalLogSession("PasteAnalysis", "Notebook", $"AnalysisName: {notebook?.Name} AnalysisId: {notebook?.NotebookId}");
                }
                catch (Exception e)
                {
                    MessageService.ShowError(e);
                }
            }
            finally
            {
                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = false
                });
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// A reader built with a new ReplaceGuidsList and the current user creates the database
        /// record under this investigation, tied to its output block. A null order means the end of
        /// the list. The name is then made unique and the notebook is loaded with its dashboard.
        /// </summary>
        private ValdetorNotebook? CreateNotebookFromMcl(string mcltext, decimal? notebookOrder)
        {
            var reader = new MclNotebookReader(new ReplaceGuidsList(), DbService.Database, ApplicationState.GetCurrentUserId());

            if (notebookOrder == null)
            {
                notebookOrder = CurrentInvestigation.GenerateNewNotebookOrderAtEnd();
            }
            TblNotebook newNotebook = reader.CreateNotebookFromMcl(mcltext, CurrentInvestigation.InvestigationId, CurrentInvestigation.OutputBlock.BlockId, notebookOrder);

            // Fix name duplication - this is a little bit hacky, but it'll do for now.
            string updatedName = CurrentInvestigation.CreateNewUniqueNotebookName(newNotebook.Name);
            if (updatedName != newNotebook.Name)
            {
                DbService.Database.Notebooks.UpdateNotebookName(newNotebook.NotebookId, updatedName);
            }
            NotebookIO io = new NotebookIO(ApplicationState.GetCurrentProjectId(), DbService.Database);
            // The notebook is loaded after the rename, so the database already holds its final
            // name.
            return io.LoadNotebookWithDashboard(newNotebook.NotebookId, CurrentInvestigation.OutputBlock, CurrentInvestigation);
        }

        /// <summary>
        /// Closes the dropdown through HandleSelect first, then follows the same path as paste,
        /// appending at the end. A null notebook gets the import-failed message, and an exception
        /// gets a separate message.
        /// </summary>
        private async Task HandleOnImportAnalysisFromMcl(string mclText)
        {
            try
            {
                if (ValdetorDropdownRef != null)
                {
                    await ValdetorDropdownRef.HandleSelect();
                }
                var notebook = CreateNotebookFromMcl(mclText, null);
                if (notebook != null)
                {
                    notebook.ExecuteAll();
                    OnItemSelected(notebook);
                    MessageService.ShowSuccess(L["Explorer.AnalysisImportedSuccessfully"]);
                }
                else
                {
                    MessageService.ShowError(L["Explorer.AnalysisImportFailed"]);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(L["Explorer.UnableToImportAnalysis"], e);
            }
        }

        /// <summary>
        /// Clears the notebook's earlier execution state, then queues it in the shared
        /// ExecutionQueue instance, moving it to the front if it is already queued.
        /// </summary>
        public void ExecuteNotebook(ValdetorNotebook notebook)
        {
            notebook.ClearExecuteAll();
            ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(notebook);
        }


        /// <summary>
        /// Download the MCL of the analysis
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        private async Task HandleExportAnalysis(ValdetorNotebook notebook)
        {
            // The action log entry starts before the try, so both the success and the error
            // outcomes are recorded against it.
            var actionItems = ActionLogScoped.StartLogAction("Export", "ExportNotebook", "Notebook", notebook.NotebookId, notebook.Name);
            try
            {
                ArgumentNullException.ThrowIfNull(notebook, nameof(notebook));
                ArgumentNullException.ThrowIfNull(notebook.NotebookDashboard);
                String mclText = new MclNotebookWriter(DbService.Database).CreateNotebookMclJson(notebook.NotebookId);
                ArgumentNullException.ThrowIfNull(mclText, nameof(mclText));
                // The file is written as UTF-8, so every character in the MCL text is kept in the
                // download.
                byte[] rawData = Encoding.UTF8.GetBytes(mclText);

                if (rawData != null)
                {
                    // Only ASCII letters and digits survive in the file name; "Sales Q1 (draft)"
                    // becomes "SalesQ1draft.mcl", and a name with none of them becomes ".mcl".
                    var filename = $"{Regex.Replace(notebook.Name, @"[^a-zA-Z0-9]+", "")}.mcl";
                    await ExportDataService.DownloadData(rawData, filename);
                    // Success is logged only after the download call returns.
                    ActionLogScoped.OutcomeSuccess(actionItems);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(new valdetor.Shared.Exceptions.ValdetorException("Error saving analysis", ex));
                ActionLogScoped.OutcomeError(actionItems, ex);
            }
        }

        /// <summary>
        /// Download the Text from the analysis - Developer Debug Option
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        private async Task HandleExportAnalysisText(ValdetorNotebook notebook)
        {
            try
            {
                // Exports the plain text produced by GenerateBaseKnowledge; unlike the MCL export,
                // the file name uses the raw notebook name.
                var output = notebook.GenerateBaseKnowledge().ToFullText();
                await ExportDataService.DownloadData(output, $"{notebook.Name}-chat.txt");
            }
            catch (Exception ex)
            {
                MessageService?.ShowError(new valdetor.Shared.Exceptions.ValdetorException("Error exporting analysis text", ex));
            }

        }

        /// <summary>
        /// Clears the target and the prefilled info along with the flag, so the next open starts
        /// from fresh values.
        /// </summary>
        private void CloseEditNotebookTemplateDialog()
        {
            NotebookToSaveAsTemplate = null;
            NotebookTemplateInfo = null;
            EditNotebookTemplateDialog = false;
            StateHasChanged();
        }

        /// <summary>
        /// Prefills the template info with category "Templates" and the investigation's process
        /// name. The dialog edits these values and then hands them to SaveNotebookAsTemplate.
        /// </summary>
        private void ShowSaveNotebookAsTemplateDialog(ValdetorNotebook notebook)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(notebook, nameof(notebook));
                ArgumentNullException.ThrowIfNull(notebook.NotebookDashboard);
                NotebookToSaveAsTemplate = notebook;

                NotebookTemplateInfo = new ValdetorGlobalTemplateInfo()
                {
                    Name = notebook.Name,
                    Category = "Templates",
                    Description = notebook.Description,
                    ProcessName = CurrentInvestigation.ProcessName
                };

                EditNotebookTemplateDialog = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }

        }

        /// <summary>
        /// Update the notebook template table
        /// </summary>
        /// <param name="notebook"></param>
        /// <param name="templateInfo"></param>
        /// <returns></returns>
        private async Task SaveNotebookAsTemplate(ValdetorNotebook notebook, ValdetorGlobalTemplateInfo templateInfo)
        {
            try
            {
                if (notebook == null)
                {
                    MessageService.ShowError(L["Explorer.ValidAnalysisRequired"]);
                    return;
                }

                if (templateInfo == null)
                {
                    MessageService.ShowError(L["Explorer.ValidTemplateInfoRequired"]);
                    return;
                }

                // Serialize the notebook configuration
                String json = new MclNotebookWriter(DbService.Database).CreateNotebookMclJson(notebook.NotebookId);

                // Save to database
                var template = DbService.Database.NotebookTemplates.AddOrUpdate(
                    templateInfo.Name,
                    templateInfo.Description,
                    ApplicationState.GetCurrentTenantId(),
                    json,
                    templateInfo.Category,
                    true,
                    templateInfo.ProcessName,
                    notebook.NotebookId,
                    ApplicationState.GetCurrentUserId(),
                    ApplicationState.GetCurrentUserDisplayName()
                );

                // Copy the analysis thumbnail to the template thumbnails tenant
                if (template != null)
                {
                    var storage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
                    var analysisFilename = ThumbnailService.GetNotebookFilename(
                        CurrentInvestigation.InvestigationId,
                        notebook.NotebookId,
                        null);

                    var projectName = ApplicationState.GetCurrentTenantName();
                    storage.GetFileInfo(projectName, analysisFilename);
                    // When the notebook has no stored thumbnail, the template is still saved, only
                    // without an image.
                    if (storage.FileExists(projectName, analysisFilename))
                    {
                        var thumbnailBytes = storage.ReadAllBytes(projectName, analysisFilename);
                        var filename = $"{template.NotebookTemplateId}.jpg";
                        if (thumbnailBytes != null)
                        {
                            storage.SaveBytes(_thumbnailTenant, filename, thumbnailBytes);
                        }
                    }
                }

                // The dialog closes before the outcome message in both the success and the failure
                // case.
                CloseEditNotebookTemplateDialog();
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                if (template != null)
                {
                    // A template whose DateModified has a value is reported as "Template
                    // Updated.", otherwise as "Template Created.".
                    string action = template.DateModified.HasValue ? "Updated" : "Created";
                    MessageService.ShowSuccess($"Template {action}.");
                }
                else
                {
                    MessageService.ShowError("Unable to save template.");
                }
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to save template.", ex);
            }
        }

        /// <summary>
        /// Show the new Save As Template dialog with thumbnail generation
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        private async void ShowSaveNotebookAsTemplateNewDialog(ValdetorNotebook notebook)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(notebook, nameof(notebook));
                ArgumentNullException.ThrowIfNull(notebook.NotebookDashboard);

                if (ValdetorDropdownRef != null)
                {
                    await ValdetorDropdownRef.HandleSelect();
                }
                await Task.Delay(100);
                NotebookToSaveAsTemplateNew = notebook;

                // Check if notebook has elements - if not, open dialog directly without preparing thumbnail
                if (notebook.NotebookDashboard?.DashboardPanels == null ||
                    notebook.NotebookDashboard.DashboardPanels.Length == 0)
                {
                    SaveAsTemplateNewDialogVisible = true;
                    StateHasChanged();
                    return;
                }

                // Navigate to analysis page if not already there to ensure elements are loaded
                if (!Navigator.Uri.Contains($"/analysis/{notebook.NotebookId}"))
                {
                    IsPreparingTemplate = true;
                    StateHasChanged();
                    await Task.Delay(50);

                    // The arguments request client-side navigation (no forced reload) that adds a
                    // history entry rather than replacing one.
                    Navigator.NavigateTo($"/analysis/{notebook.NotebookId}", false, false);
                    await Task.Delay(500);
                }

                // Show preparing dialog
                IsPreparingTemplate = true;
                StateHasChanged();

                // Give time for UI to render and elements to be fully loaded
                await Task.Delay(100);

                // Subscribe to thumbnail ready event
                if (_templateThumbnailSubscriptionId.HasValue)
                {
                    SessionBus.Unsubscribe(_templateThumbnailSubscriptionId.Value);
                }
                // The subscription is made before the request is published, so a fast reply is not
                // missed.
                _templateThumbnailSubscriptionId = SessionBus.Subscribe<valdetor.Shared.Events.NotebookThumbnailUpdateEvent>(OnTemplateThumbnailReady);

                // Request thumbnail generation
                SessionBus.Publish(new valdetor.Shared.Events.GenerateThumbnailEvent
                {
                    NotebookId = notebook.NotebookId,
                    IsForTemplate = true
                });
            }
            catch (Exception ex)
            {
                IsPreparingTemplate = false;
                MessageService.ShowError(ex);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Handle thumbnail ready event for template creation
        /// </summary>
        /// <param name="args"></param>
        private void OnTemplateThumbnailReady(valdetor.Shared.Events.NotebookThumbnailUpdateEvent args)
        {
            try
            {
                if (NotebookToSaveAsTemplateNew != null && args.NotebookId == NotebookToSaveAsTemplateNew.NotebookId)
                {
                    IsPreparingTemplate = false;

                    if (args.Success)
                    {
                        SaveAsTemplateNewDialogVisible = true;
                        InvokeAsync(StateHasChanged);
                    }
                    else
                    {
                        // Open dialog anyway - thumbnail generation failed but user can still save template
                        SaveAsTemplateNewDialogVisible = true;
                        InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                IsPreparingTemplate = false;
                NotebookToSaveAsTemplateNew = null;
                MessageService.ShowError(ex);
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Close the Save As Template New dialog manually (no thumbnail flow)
        /// </summary>
        private void CloseSaveAsTemplateNewDialog(bool success)
        {
            // Clear state immediately to prevent dialog from reopening
            NotebookToSaveAsTemplateNew = null;
            SaveAsTemplateNewDialogVisible = false;

            // Force immediate re-render to hide the dialog
            StateHasChanged();

            // If save was successful, trigger a refresh to show template modified badge
            if (success)
            {
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Copies the Analysis to the clipboard
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        private async Task HandleOnCopyAnalysisToMcl(ValdetorNotebook notebook)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(notebook, nameof(notebook));
                ArgumentNullException.ThrowIfNull(notebook.NotebookDashboard);
                var mclText = new MclNotebookWriter(DbService.Database).CreateNotebookMclJson(notebook.NotebookId);
                if (!string.IsNullOrEmpty(mclText))
                {
                    await Clipboard.WriteTextAsync(mclText);
                    MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                    {
                        Content = "Notebook Copied!",
                        Type = valdetor.Super.Components.Toast.EToastType.Success,
                        Timeout = 3000
                    });
                }
                else
                {
                    MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                    {
                        Content = "Error copying Notebook!",
                        Type = valdetor.Super.Components.Toast.EToastType.Error,
                        Timeout = 3000
                    });
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Opens the delete dialog for the target analysis
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        public async Task HandleDeleteAnalysis(ValdetorNotebook notebook)
        {
            try
            {
                TargetNotebook = notebook;
                DeleteAnalysisDialogVisible = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Publishes the investigation id together with the flag that SetDatasetChange last stored.
        /// </summary>
        private async Task RefreshPageElements()
        {
            SessionBus.Publish(new valdetor.Shared.Events.EditInvestigationFromAnalysisEvent(CurrentInvestigation.InvestigationId, ChangedDataset));
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        private void SetDatasetChange(bool datasetChanged)
        {
            ChangedDataset = datasetChanged;
        }
        /// <summary>
        /// True only when application state exists and its view mode is not Default.
        /// </summary>
        private bool ValidateViewMode()
        {
            return ApplicationState != null && ApplicationState.NavigationViewMode != ENavigationViewMode.Default;
        }

        /// <summary>
        /// Records the target before showing the share dialog so the dialog has a notebook to act
        /// on.
        /// </summary>
        private async Task HandleShareNotebook(ValdetorNotebook notebook)
        {
            TargetNotebook = notebook;
            ShareAnalysisDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Records the target, which HandleEditAnalysisFinish later uses to build the navigation
        /// URL.
        /// </summary>
        private async Task HandleEditNotebook(ValdetorNotebook notebook)
        {
            TargetNotebook = notebook;
            EditAnalysisDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A thumbnail request without IsForTemplate set, for a single notebook.
        /// </summary>
        private void GenerateThumbnail(ValdetorNotebook notebook)
        {
            SessionBus.Publish(new valdetor.Shared.Events.GenerateThumbnailEvent
            {
                NotebookId = notebook.NotebookId
            });
        }

        /// <summary>
        /// The entity type enum is cast to byte for the event.
        /// </summary>
        private void OpenValdetorAppSelector(ValdetorNotebook notebook)
        {
            SessionBus.Publish(new valdetor.Shared.Events.OpenValdetorAppSelectorEvent
            {
                EntityId = notebook.NotebookId,
                EntityTitle = notebook.Name,
                EntityType = (byte) valdetor.DatabaseRepository.Implementation.Repositories.EntityType.Analysis
            });
        }

        /// <summary>
        /// Show the Analysis Information dialog
        /// </summary>
        /// <param name="notebook"></param>
        private void ShowNotebookInformation(ValdetorNotebook notebook)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(notebook, nameof(notebook));
                ArgumentNullException.ThrowIfNull(notebook.NotebookDashboard);

                NotebookForInformation = notebook;
                BlockInfoList = new List<Notebook.AnalysisInformationDialog.BlockExecutionInfo>();

                // Calculate statistics
                TotalBlocks = notebook.Blocks?.Length ?? 0;
                var totalExecutionSeconds = 0.0;
                SuccessCount = 0;
                ErrorCount = 0;
                WarningCount = 0;

                // Process each block
                foreach (var block in notebook.Blocks)
                {
                    var blockInfo = new Notebook.AnalysisInformationDialog.BlockExecutionInfo
                    {
                        BlockType = block.GetType().Name,
                        OperatorTypeName = block.GetOperatorTypeName(),
                    };

                    // Check if block has execution time
                    // Try different possible property names for execution time
                    var blockType = block.GetType();
                    // Only the first of these three properties that exists is read, even when its
                    // value is not a TimeSpan; later names are not tried.
                    var executionTimeProperty = blockType.GetProperty("ExecutionTime");
                    var executionDurationProperty = blockType.GetProperty("ExecutionDuration");
                    var elapsedTimeProperty = blockType.GetProperty("ElapsedTime");

                    TimeSpan? executionTime = null;
                    
                    if (executionTimeProperty != null)
                    {
                        var value = executionTimeProperty.GetValue(block);
                        // Values of any other type leave the time null, so the block shows no time
                        // and adds nothing to the total.
                        if (value is TimeSpan ts)
                            executionTime = ts;
                    }
                    else if (executionDurationProperty != null)
                    {
                        var value = executionDurationProperty.GetValue(block);
                        if (value is TimeSpan ts)
                            executionTime = ts;
                    }
                    else if (elapsedTimeProperty != null)
                    {
                        var value = elapsedTimeProperty.GetValue(block);
                        if (value is TimeSpan ts)
                            executionTime = ts;
                    }

                    if (executionTime.HasValue)
                    {
                        // Get actual milliseconds (for fast executions, might be 0)
                        if (executionTime.Value.TotalMilliseconds > 0)
                        {
                            // Accumulate total execution time in seconds
                            totalExecutionSeconds += executionTime.Value.TotalSeconds;

                            // Format the time for display - use minutes for longer times
                            if (executionTime.Value.TotalSeconds < 1)
                            {
                                blockInfo.ExecutionTime = $"{executionTime.Value.TotalMilliseconds:F0} ms";
                            }
                            else if (executionTime.Value.TotalMinutes < 1)
                            {
                                blockInfo.ExecutionTime = $"{executionTime.Value.TotalSeconds:F2} seconds";
                            }
                            else if (executionTime.Value.TotalHours < 1)
                            {
                                blockInfo.ExecutionTime = $"{executionTime.Value.TotalMinutes:F2} minutes";
                            }
                            else
                            {
                                blockInfo.ExecutionTime = $"{executionTime.Value.TotalHours:F2} hours";
                            }
                        }
                    }

                    // Check for error state
                    var hasErrorProperty = blockType.GetProperty("HasError");
                    var isWarningProperty = blockType.GetProperty("IsWarning");

                    // HasError true with IsWarning true counts as a warning, and HasError true
                    // otherwise as an error. A false, non-bool or missing HasError counts as a
                    // success, so the three counters add up to the number of blocks processed.
                    if (hasErrorProperty != null)
                    {
                        var value = hasErrorProperty.GetValue(block);
                        if (value is bool hasError && hasError)
                        {
                            blockInfo.HasError = true;

                            // Check if it's a warning instead of error
                            if (isWarningProperty != null)
                            {
                                var warningValue = isWarningProperty.GetValue(block);
                                if (warningValue is bool isWarning && isWarning)
                                {
                                    blockInfo.IsWarning = true;
                                    WarningCount++;
                                }
                                else
                                {
                                    ErrorCount++;
                                }
                            }
                            else
                            {
                                ErrorCount++;
                            }
                        }
                        else
                        {
                            SuccessCount++;
                        }
                    }
                    else
                    {
                        // No error property, assume success
                        SuccessCount++;
                    }

                    BlockInfoList.Add(blockInfo);
                }

                // Format total execution time
                if (totalExecutionSeconds > 0)
                {
                    if (totalExecutionSeconds < 1)
                    {
                        TotalExecutionTime = $"{totalExecutionSeconds * 1000:F0} ms";
                    }
                    else if (totalExecutionSeconds < 60)
                    {
                        TotalExecutionTime = $"{totalExecutionSeconds:F2} seconds";
                    }
                    else if (totalExecutionSeconds < 3600)
                    {
                        TotalExecutionTime = $"{totalExecutionSeconds / 60:F2} minutes";
                    }
                    else
                    {
                        TotalExecutionTime = $"{totalExecutionSeconds / 3600:F2} hours";
                    }
                }
                else
                {
                    TotalExecutionTime = null;
                }

                ShowNotebookInformationDialog = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Close the Analysis Information dialog
        /// </summary>
        private void CloseNotebookInformationDialog()
        {
            // Resets every statistic so the next open starts from zero.
            ShowNotebookInformationDialog = false;
            NotebookForInformation = null;
            BlockInfoList = null;
            TotalExecutionTime = null;
            TotalBlocks = 0;
            SuccessCount = 0;
            ErrorCount = 0;
            WarningCount = 0;
            StateHasChanged();
        }

        public void Dispose()
        {
            // The two subscriptions made in OnInitialized and the template thumbnail subscription
            // are released here; a SessionBus that is null makes this step do nothing.
            SubscriptionIds?.ForEach(x => SessionBus?.Unsubscribe(x));
            if (_templateThumbnailSubscriptionId.HasValue)
            {
                SessionBus?.Unsubscribe(_templateThumbnailSubscriptionId.Value);
            }
        }

        #endregion

    }
}
