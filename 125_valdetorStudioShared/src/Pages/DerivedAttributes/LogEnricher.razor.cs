/*
 * Renders the enrichment workspace for the notebook named in the route: the notebook editor sits
 * on the left, and a tabbed view of the dataset's log sits on the right. After the first render,
 * OnAfterRenderAsync aligns the session's tenant and project with the URL, creates the notebook IO
 * objects and calls LoadNotebook. LoadNotebook resolves the notebook, its enrichment and its
 * dataset, repairs duplicate notebook orders, and fills OutputCaseView through UpdatePage and
 * GenerateLog. Session bus events feed back into these same methods, and subscriptions taken in
 * OnInitialized are released in Dispose. NotebookLoading drives the spinners and, once
 * OnParametersSetAsync sets it, triggers a reload on the next render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.SolutionIO;
using jalleTia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews.CommonViews.LogOverview;
using valdetor.BlockViews.CommonViews.ShowData;
using valdetor.Super.Components.Status;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.Notebook;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Components.DatasetOnboarding.Performance;
using valdetor.Studio.Shared.Components.EnrichmentAgent;
using valdetor.Shared.Enums;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    /// <summary>
    /// Only users who meet the LoggedInPolicy reach the page, and the route matches only when the
    /// NotebookId segment parses as a GUID.
    /// </summary>
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(EnrichmentLayout))]
    [Route("/enrichment/{NotebookId:guid}")]
    public class LogEnricher : ComponentBase, IDisposable
    {
        [Parameter]
        public Guid NotebookId { get; set; }

        /// <summary>
        /// Bound from the optional projectId query string and null when it is absent;
        /// OnAfterRenderAsync uses it to switch the session to the right project before loading.
        /// </summary>
        [SupplyParameterFromQuery(Name = "projectId")]
        public Guid? ProjectIdParam { get; set; }


        [Inject]
        ILogger<LogEnricher> Log { get; set; }

        [Inject]
        protected valdetor.Shared.Services.MessageService MessageService { get; set; }

        public ValdetorEnrichment CurrentEnrichment { get; private set; }

        [Inject]
        public ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Created at most once, in OnAfterRenderAsync, and only when both the database and the
        /// application state are available.
        /// </summary>
        public DatasetPipelineIO PipelineIO { get; private set; }
        /// <summary>
        /// Bound to the tenant id that is current when it is first created, which is after any
        /// tenant switch in OnAfterRenderAsync; it stays null when the database or the application
        /// state is missing, and LoadNotebook then finds no notebook.
        /// </summary>
        public DatasetNotebookIO EnrichmentNotebookIO { get; private set; }

        [Inject]
        public valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        private DatasetService DatasetService { get; set; }

        [Inject]
        public NavigationManager Navigator { get; set; }

        [Inject]
        public IStringLocalizer<SharedResources> L { get; set; }

        public ValdetorEnrichmentNotebook CurrentNotebook { get; set; }

        /// <summary>
        /// True while a load is pending or running; BuildRenderTree shows spinners instead of
        /// content, and OnAfterRenderAsync reloads when it sees this flag.
        /// </summary>
        public bool NotebookLoading { get; set; }

        /// <summary>
        /// Re-entry guard, because LoadNotebook triggers renders that reach OnAfterRenderAsync
        /// again while NotebookLoading is still true.
        /// </summary>
        private bool NotebookLoadInProgress { get; set; }

        public bool ShowCaseViewOnLoad { get; set; } = false;

        public bool IsFromShareLink { get; private set; } = false;

        /// <summary>
        /// Ids returned by SessionBus.Subscribe, kept so Dispose can unsubscribe; this stays null
        /// when no bus is injected.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

        private bool ShowNewDerivedAttributeNotebookDialog { get; set; } = false;
        private bool PerformanceWizardVisible { get; set; } = false;

        public TabItem CurrentTab { get; private set; }

        public List<TabItem> Tabs { get; private set; }

        public TblDataset Dataset { get; private set; }

        /// <summary>
        /// The case view shown by every tab, rebuilt by UpdatePage; it is null whenever GenerateLog
        /// yields no log.
        /// </summary>
        public SuperCaseView OutputCaseView { get; private set; }

        /// <summary>
        /// The event handlers are wrapped in async lambdas so that each bus event runs the matching
        /// page method. Tabs are built here, before the first render, so NotebookTabs always
        /// receives a list and an initial tab.
        /// </summary>
        protected override void OnInitialized()
        {
            if (SessionBus != null)
            {
                Subscriptions = new List<Guid>
                {
                    SessionBus.Subscribe<EnrichmentUpdatedEvent>(async x => await UpdateEnrichment(x)),
                    SessionBus.Subscribe<EnrichmentNotebookUpdatedEvent>(async x => await UpdatePage(x)),
                    SessionBus.Subscribe<CreateEnrichmentAnalysisEvent>(async (x) => await HandleOnCreateEnrichmentAnalysis(x)),
                    SessionBus.Subscribe<CreatePerformanceLogEnrichmentAnalysisEvent>(async (x) => await HandleOnCreatePerformanceLogEnrichmentAnalysis(x))
                };
            }

            InitializeTabs();
        }
        private async Task UpdateEnrichment(EnrichmentUpdatedEvent x)
        {
            // Reloads only when the event refers to the enrichment this page shows; updates for
            // other enrichments, or a null event, are ignored.
            if (CurrentEnrichment != null && x != null && CurrentEnrichment.EnrichmentId == x.EnrichmentId)
            {
                await LoadNotebook();
            }
        }

        /// <summary>
        /// The event argument is not read: the case view is always recomputed from the current
        /// Dataset and tenant. For example, a null Dataset yields a null OutputCaseView, and the
        /// tabs render with no data.
        /// </summary>
        private async Task UpdatePage(EnrichmentNotebookUpdatedEvent x)
        {
            var tenant = ApplicationState?.GetCurrentTenant();


            var log = await GenerateLog(Dataset, tenant);
            if (log != null)
            {
                OutputCaseView = log.CaseView;
            }
            else
            {
                OutputCaseView = null;
            }

            // Marshalled through InvokeAsync because bus events may arrive off the renderer's
            // synchronization context.
            await InvokeAsync(StateHasChanged);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs on the first render and again whenever OnParametersSetAsync has marked a
            // pending reload. Because LoadNotebook clears NotebookLoading, ordinary later renders
            // skip this block.
            if ((firstRender || NotebookLoading) && !NotebookLoadInProgress)
            {
                NotebookLoadInProgress = true;
                try
                {
                    // Ensure the correct project is loaded for this session
                    // This handles cases where the URL project differs from the session's cached project
                    if (NotebookId != Guid.Empty)
                    {
                        // Records the route notebook, the URL project and the session's project
                        // and tenant, with "null" standing in for missing values.
                        Log.LogInformation("LogEnricher page loaded for NotebookId {NotebookId}, URL projectId: {UrlProjectId}, Session projectId: {SessionProjectId}, Session tenantId: {SessionTenantId}",
                            NotebookId,
                            ProjectIdParam?.ToString() ?? "null",
                            ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId.ToString() ?? "null",
                            ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId.ToString() ?? "null");

                        // Check if the URL's projectId is different from the session project
                        var sessionProjectId = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId;

                        // Only load the project if there's a URL projectId that differs from the session
                        // This preserves backward compatibility for URLs without projectId
                        if (ProjectIdParam.HasValue && ProjectIdParam.Value != Guid.Empty &&
                            sessionProjectId != ProjectIdParam.Value)
                        {
                            // This branch runs when the URL names a non-empty project that is not
                            // the session's current project, including the case where the session
                            // has no project yet.
                            Log.LogInformation("URL projectId {UrlProjectId} differs from session project {SessionProjectId}, loading correct project",
                                ProjectIdParam.Value, sessionProjectId ?? Guid.Empty);

                            // Try to load from cache first (fast)
                            var loaded = await ApplicationState.TryLoadProjectFromCache(ProjectIdParam.Value);

                            // If not in cache, load from database
                            if (!loaded)
                            {
                                // The cache reported a miss, so the project row is read directly
                                // by the id from the URL.
                                Log.LogInformation("Project not in cache, loading from database");
                                // If no project row exists for that id, nothing is switched, and
                                // the page continues with whatever project the session already
                                // had.
                                var projectFromShareLink = DbService?.Database?.Projects?.GetById(ProjectIdParam.Value);
                                if (projectFromShareLink != null)
                                {
                                    // Load tenant first if needed
                                    if (ApplicationState?.ApplicationStateContainer?.CurrentTenant?.TenantId != projectFromShareLink.TenantId)
                                    {
                                        // The tenant is switched first when it differs, so the
                                        // project load that follows runs with the project's own
                                        // tenant as current.
                                        await ApplicationState.LoadTenant(projectFromShareLink.TenantId);
                                    }

                                    // Then load the project
                                    await ApplicationState.LoadProjectWithProgress(projectFromShareLink.ProjectId);
                                }
                            }
                        }

                        // Fallback to old lookup method only if no URL projectId was provided
                        else if (!sessionProjectId.HasValue)
                        {
                            // Reached only when the URL gave no usable projectId and the session
                            // has no project; a URL project equal to the session's current project
                            // skips both branches.
                            Log.LogInformation("No session project set, attempting fallback lookup for NotebookId {NotebookId}", NotebookId);
                            // Looks up the project that owns the route's enrichment notebook, so a
                            // link without projectId can still open in a fresh session.
                            var projectFromShareLink = DbService?.Database?.Projects?.FindByEnrichmentNotebook(NotebookId);
                            if (projectFromShareLink != null)
                            {
                                Log.LogInformation("Found project via fallback: ProjectId {ProjectId}, TenantId {TenantId}",
                                    projectFromShareLink.ProjectId, projectFromShareLink.TenantId);

                                // Load tenant first if needed
                                if (ApplicationState?.GetCurrentTenantId() != projectFromShareLink.TenantId)
                                {
                                    await ApplicationState.LoadTenant(projectFromShareLink.TenantId);
                                }

                                // Then load the project
                                await ApplicationState.LoadProjectWithProgress(projectFromShareLink.ProjectId);
                                Log.LogInformation("Successfully loaded project via fallback lookup");
                            }
                            else
                            {
                                Log.LogWarning("No project found for NotebookId {NotebookId} using any method", NotebookId);
                            }
                        }
                    }


                    // The IO objects are built here, after the tenant and project switch, so
                    // EnrichmentNotebookIO picks up the tenant that was just loaded.
                    if ((DbService?.Database != null) && (ApplicationState != null))
                    {
                        if (PipelineIO == null)
                        {
                            PipelineIO = new DatasetPipelineIO(DbService.Database);
                        }
                        if (EnrichmentNotebookIO == null)
                        {
                            EnrichmentNotebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), DbService.Database);
                        }
                    }

                    // The notebook must be loaded before SetSidebarContent, because the sidebar
                    // parameters are read from CurrentNotebook and CurrentEnrichment.
                    await LoadNotebook();
                    SetSidebarContent();
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    // Any failure in project switching or loading is shown to the user. The
                    // finally block still clears the guard, so a later NotebookLoading render can
                    // retry.
                    MessageService?.ShowError(e);
                }
                finally
                {
                    NotebookLoadInProgress = false;
                }
            }
        }

        /// <summary>
        /// NotebookLoading is set and a render is requested first, so spinners appear while the
        /// notebook, enrichment, dataset and case view are resolved in sequence.
        /// </summary>
        private async Task LoadNotebook()
        {
            NotebookLoading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            if (NotebookId != Guid.Empty)
            {
                // Returns null when EnrichmentNotebookIO was never created. In that case, as when
                // no notebook is found, CurrentEnrichment, Dataset and OutputCaseView keep the
                // values from the previous load.
                CurrentNotebook = EnrichmentNotebookIO?.GetEnrichmentNotebook(NotebookId);

                if (CurrentNotebook != null)
                {
                    CurrentEnrichment = CurrentNotebook?.Enrichment;

                    if (CurrentEnrichment != null)
                    {
                        Dataset = DatasetService?.GetDatasetFromEnrichment(CurrentEnrichment.EnrichmentId);
                        // Duplicate notebook orders are repaired on every load, before the case
                        // view is rebuilt.
                        CheckOrFixEnrichmentOrder(CurrentEnrichment);
                    }
                    else
                    {
                        Dataset = null;
                    }

                    // Called directly rather than through the bus, so the case view is ready
                    // before NotebookLoading is cleared below.
                    await UpdatePage(new EnrichmentNotebookUpdatedEvent{UpdatedNotebook = CurrentNotebook});
                }
            }

            NotebookLoading = false;
            // Announces to other components on the bus that loading has ended; this is published
            // even when no notebook was found.
            SessionBus?.Publish(new LoadingEvent {IsLoading = false});
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Reassigns the orders by position in NotebookList and saves each notebook through
        /// ApplicationState. For three notebooks ordered 1, 2, 2, the values produced by
        /// SuperListOrdering.CreateListItems(3) are assigned to items 0, 1 and 2 in turn. Errors
        /// are reported rather than thrown, so a failed repair does not stop LoadNotebook.
        /// </summary>
        private void CheckOrFixEnrichmentOrder(ValdetorEnrichment enrichment)
        {
            try
            {
                if (enrichment?.NotebookList != null)
                {
                    var order = enrichment.NotebookList.Select(x => x.NotebookOrder);

                    if (IsEnrichmentOrderNotValid(order))
                    {
                        var newOrderList = SuperListOrdering.CreateListItems(order.Count());
                        for (var index = 0; index < newOrderList.Count(); index++)
                        {
                            var item = enrichment.NotebookList.ElementAt(index);
                            item.NotebookOrder = newOrderList.ElementAt(index);
                            ApplicationState?.SaveDatasetNotebook(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }
        }

        /// <summary>
        /// An order list is invalid only when some value occurs more than once. For example, 1, 2,
        /// 2 groups into counts 1 and 2 and returns true, while 1, 3 has gaps but returns false. An
        /// empty list also returns false.
        /// </summary>
        private bool IsEnrichmentOrderNotValid(IEnumerable<decimal> order)
        {
            var similarNotebookCounts = order.GroupBy(x => x)
                .Select(g => g.Count())
                .ToList();

            if (similarNotebookCounts != null)
            {
                if (similarNotebookCounts.Where(p => p > 1).Any())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// When the same component instance receives a new NotebookId, for example on navigation
        /// between notebooks, this only sets NotebookLoading; the next OnAfterRenderAsync performs
        /// the actual reload. Before the first load CurrentNotebook is null, so nothing happens
        /// here.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (CurrentNotebook != null)
            {
                if (CurrentNotebook.EnrichmentNotebookId != NotebookId)
                {
                    NotebookLoading = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Clears both share-link flags together when the shared case view dialog closes.
        /// </summary>
        private void OnSharedCaseViewDialogClose()
        {
            ShowCaseViewOnLoad = false;
            IsFromShareLink = false;
        }

        /// <summary>
        /// Tells the layout to show DatasetEnrichmentExplorer in the sidebar, passing the current
        /// enrichment. When a notebook is loaded, it also passes the matching entry from the
        /// enrichment's NotebookList as InitialNotebook; that entry can be null if the notebook is
        /// not in the list.
        /// </summary>
        private void SetSidebarContent()
        {
            try
            {
                var sidebarUpdateEvent = new UpdateSidebarEvent {ComponentType = typeof(DatasetEnrichmentExplorer)};

                if (CurrentNotebook != null)
                {
                    var parameters = new Dictionary<string, object>()
                    {
                        {"CurrentEnrichment", CurrentEnrichment},
                        {"InitialNotebook", CurrentEnrichment?.NotebookList?.FirstOrDefault(x => x.EnrichmentNotebookId == CurrentNotebook.EnrichmentNotebookId)},
                    };

                    sidebarUpdateEvent.ComponentParameters = parameters;
                }
                else
                {
                    var parameters = new Dictionary<string, object>()
                    {
                        {"CurrentEnrichment", CurrentEnrichment},
                    };

                    sidebarUpdateEvent.ComponentParameters = parameters;
                }

                SessionBus?.Publish(sidebarUpdateEvent);

                // The dataset information bar is updated only when an enrichment exists, with its
                // enrichment button hidden because this page is already the enrichment view.
                if (CurrentEnrichment != null)
                {
                    SessionBus?.Publish(new UpdateDatasetInformationBarEvent()
                    {
                        Dataset = Dataset,
                        HideEnrichmentButton = true
                    });
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }
        }

        /// <summary>
        /// A bus request opens the new-notebook dialog, which BuildRenderTree renders while the
        /// flag is true; a null event is ignored.
        /// </summary>
        private async Task HandleOnCreateEnrichmentAnalysis(CreateEnrichmentAnalysisEvent ev)
        {
            if (ev != null)
            {
                ShowNewDerivedAttributeNotebookDialog = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Labels fall back to English text when no localizer is injected. Only Overview and Data
        /// Explorer tabs exist, and Overview becomes the initial tab.
        /// </summary>
        private void InitializeTabs()
        {
            Tabs = new List<TabItem>();

            Tabs.Add(new TabItem
            {
                DisplayName = L?["Enrichment.Overview"] ?? "Overview",
                View = ENotebookViewType.LogOverview
            });

            Tabs.Add(new TabItem
            {
                DisplayName = L?["Enrichment.DataExplorer"] ?? "Data Explorer",
                View = ENotebookViewType.ShowData
            });

            CurrentTab = Tabs?.FirstOrDefault();
        }
        /// <summary>
        /// Opens the performance wizard through its visibility flag; a null event is ignored.
        /// </summary>
        private async Task HandleOnCreatePerformanceLogEnrichmentAnalysis(CreatePerformanceLogEnrichmentAnalysisEvent args)
        {
            if (args != null)
            {
                PerformanceWizardVisible = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleOnCloseCreateEnrichmentAnalysis()
        {
            ShowNewDerivedAttributeNotebookDialog = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// After a create in the wizard, the notebook that CurrentEnrichment.FindNotebook returns
        /// for "Performance" is selected in the explorer and refreshed. When no such notebook
        /// exists, Guid.Empty is published in both events.
        /// </summary>
        private async Task HandlePerformanceWizard(bool hasChanges)
        {
            PerformanceWizardVisible = false;

            var notebookId = CurrentEnrichment?.FindNotebook("Performance")?.EnrichmentNotebookId ?? Guid.Empty;

            SessionBus?.Publish(new UpdateExplorerSelectedEvent() { Selected = notebookId });
            SessionBus?.Publish(new RefreshSelectedNotebook { NotebookId = notebookId });

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Selecting an ActiveSelection tab falls back to the Overview tab. If Tabs holds no
        /// LogOverview entry, CurrentTab becomes null, and the content switch in BuildRenderTree
        /// renders nothing.
        /// </summary>
        public void HandleTabChanged(TabItem tab)
        {
            if (tab.View == ENotebookViewType.ActiveSelection)
            {
                CurrentTab = Tabs?.FirstOrDefault(x => x.View == ENotebookViewType.LogOverview);
            }
            else
            {
                CurrentTab = tab;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Returns null without touching the cache when either the dataset or the tenant is
        /// missing. The tenant is only checked, because the log is fetched by dataset alone.
        /// </summary>
        private async Task<SuperLog> GenerateLog(TblDataset tblDataset, TblTenant tenant)
        {
            if (tblDataset == null)
            {
                return null;
            }

            if (tenant == null)
            {
                return null;
            }

            var log = await ValdetorCache.GetOrLoadLogAsync(tblDataset);
            return log;
            }

        /// <summary>
        /// Shuffles the case view's rows by sorting them on random keys and keeps the first count.
        /// For example, 100 rows with a count of 10 give 10 random rows; a count larger than the
        /// row count returns every row in random order. The result keeps the log's CaseTable.
        /// </summary>
        SuperCaseView GenerateRandomCases(int count, SuperLog log)
        {
            var random = new Random();
            var rows = log.CaseView.Rows.OrderBy(s => random.NextDouble()).Take(count).ToArray();
            return new SuperCaseView(log.CaseTable, rows);
        }

        /// <summary>
        /// Releases every bus subscription taken in OnInitialized; this does nothing when no
        /// subscriptions were made.
        /// </summary>
        public void Dispose()
        {
            Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
        }

        /// <summary>
        /// Sequence numbers are fixed literals for each source position, which Blazor's diffing
        /// relies on to match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-space-x-4 tw-overflow-hidden");

            builder.OpenElement(2, "div");
            // The left column widens to a fixed width while loading so the spinner has room, then
            // shrinks to a maximum width around the notebook editor.
            builder.AddAttribute(3, "class", " " + (NotebookLoading ? "tw-w-80" : "tw-max-w-xs") + " tw-flex tw-h-full tw-shrink-0");
            if (!NotebookLoading)
            {
                builder.OpenComponent<DerivedAttributesNotebook>(4);
                builder.AddComponentParameter(5, "Notebook", CurrentNotebook);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full tw-rounded-lg tw-bg-containerwrapper-alternate tw-shadow-inner");
                builder.OpenComponent<SuperLoadingComponent>(8);
                builder.AddComponentParameter(9, "Text", (string)L["Status.Loading"]);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex-1 tw-h-full tw-min-w-0");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-w-full tw-h-full tw-max-w-full");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-w-full tw-h-full");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-rounded-lg");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-w-full");
            builder.OpenComponent<NotebookTabs>(21);
            builder.AddComponentParameter(22, "Tabs", Tabs);
            // Tab changes come back through HandleTabChanged, which can replace the chosen tab
            // before CurrentTab is rendered.
            builder.AddComponentParameter(23, "OnTabChanged", EventCallback.Factory.Create<TabItem>(this, HandleTabChanged));
            builder.AddComponentParameter(24, "InitialTab", CurrentTab);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex-1 tw-h-full tw-overflow-y-auto tw-p-3 tw-bg-containerwrapper-alternate");
            if (!NotebookLoading)
            {
                // The right pane's content depends on CurrentTab, and every view receives the same
                // OutputCaseView. A null CurrentTab, or a view with no case here, leaves the pane
                // empty.
                switch (CurrentTab?.View)
                {
                    case ENotebookViewType.AIAgent:
                        builder.OpenElement(28, "div");
                        builder.AddAttribute(29, "class", "tw-h-full tw-w-full");
                        builder.OpenComponent<EnrichmentAITeammate>(30);
                        builder.AddComponentParameter(31, "Enrichment", CurrentEnrichment);
                        builder.AddComponentParameter(32, "Notebook", CurrentNotebook);
                        builder.AddComponentParameter(33, "CaseView", OutputCaseView);
                        builder.AddComponentParameter(34, "DatasetName", Dataset?.DatasetName ?? "Dataset");
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;

                    case ENotebookViewType.LogOverview:
                        builder.OpenElement(35, "div");
                        builder.AddAttribute(36, "class", "tw-h-full tw-w-full");
                        builder.OpenComponent<LogOverviewComponent>(37);
                        builder.AddComponentParameter(38, "CaseView", OutputCaseView);
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;

                    case ENotebookViewType.ShowData:
                        builder.OpenElement(39, "div");
                        builder.AddAttribute(40, "class", "tw-h-full tw-w-full");
                        builder.OpenComponent<SuperShowDataComponent>(41);
                        builder.AddComponentParameter(42, "CaseView", OutputCaseView);
                        // Guid.Empty is passed when no dataset is loaded.
                        builder.AddComponentParameter(43, "DatasetId", Dataset?.DatasetId ?? Guid.Empty);
                        builder.AddComponentParameter(44, "UserId", ApplicationState.GetCurrentUserId());
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                }
            }
            else
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full");
                builder.OpenComponent<SuperLoadingComponent>(47);
                builder.AddComponentParameter(48, "Text", (string)L["Status.Loading"]);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Dialogs are rendered after the main layout and only while their flags are set;
            // closing the dialog clears the flag through HandleOnCloseCreateEnrichmentAnalysis.
            if (ShowNewDerivedAttributeNotebookDialog)
            {
                builder.OpenComponent<NewDerivedAttributesNotebookDialog>(49);
                builder.AddComponentParameter(50, "CurrentEnrichment", CurrentEnrichment);
                builder.AddComponentParameter(51, "OnClose", EventCallback.Factory.Create(this, new Func<Task>(HandleOnCloseCreateEnrichmentAnalysis)));
                builder.CloseComponent();
            }

            if (PerformanceWizardVisible)
            {
                builder.OpenComponent<PerformanceWizard>(52);
                builder.AddComponentParameter(53, "Enrichment", CurrentEnrichment);
                // Closing the wizard only hides it, while OnCreate also reselects and refreshes
                // the Performance notebook through HandlePerformanceWizard.
                builder.AddComponentParameter(54, "OnClose", EventCallback.Factory.Create<bool>(this, () => { PerformanceWizardVisible = false; }));
                builder.AddComponentParameter(55, "OnCreate", EventCallback.Factory.Create<bool>(this, HandlePerformanceWizard));
                builder.CloseComponent();
            }
        }
    }
}
