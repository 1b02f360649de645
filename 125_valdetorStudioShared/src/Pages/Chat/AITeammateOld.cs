/*
 * Hosts a page where a user picks an enriched dataset of the current project, loads its event log
 * through the tenant cache, and hands it to an AgentChatPanel placed beside a notebook of filter
 * and calculator blocks. After the first render it checks the pre-release flag, resolves deep-link
 * project and dataset ids from the route or the query, and loads the project if needed. It then
 * lists the datasets and loads one. A single ProcessMiningContext is created at initialization and
 * seeded with each loaded log. The chat panel reads it through a delegate, and the page watches
 * its ContextChanged event so the notebook re-renders when blocks change.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Services;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.AITeammate;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Shared.Pages.Chat;

/// <summary>
/// Agentic AI Teammate page.
/// Uses an AI agent loop that calls tools to manipulate the data at each step.
/// </summary>
[Authorize(Policy = "DashboardViewPolicy")]
[Layout(typeof(ValdetorLayout))]
[Route("/ai-teammate-old")]
[Route("/ai-teammate-old/{ProjectId:guid}/{DatasetId:guid}")]
public class AiTeammateOld : ComponentBase, IDisposable
{
    /// <summary>
    /// Holds the select element's value as the dataset Guid in string form; an empty string means
    /// no dataset is chosen and sends OnDatasetChanged down its reset path.
    /// </summary>
    private string _selectedDatasetId = string.Empty;
    private AgentChatPanel? _chatPanel;
    /// <summary>
    /// Stays null until LoadDatasetsAsync runs with a project selected; while it is null the
    /// selector is disabled and LoadDatasetAsync cannot find any dataset.
    /// </summary>
    private List<TblDataset>? _datasets;
    /// <summary>
    /// True for the whole run of LoadDatasetAsync; it disables the selector and shows the spinner.
    /// </summary>
    private bool _isLoadingDataset;
    private string _currentDatasetName = string.Empty;

    /// <summary>
    /// Gets or sets the logger.
    /// </summary>
    [Inject] public required ILogger<AiTeammateOld> Logger { get; set; }

    /// <summary>
    /// Gets or sets the database service.
    /// </summary>
    [Inject] public required ValdetorDbService DbService { get; set; }

    /// <summary>
    /// The current application state.
    /// </summary>
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Used only to send the user to the projects page when pre-release features are off.
    /// </summary>
    [Inject] public required NavigationManager Navigator { get; set; }

    /// <summary>
    /// Optional route parameter to pre-select a project.
    /// </summary>
    [Parameter] public Guid? ProjectId { get; set; }

    /// <summary>
    /// Optional route parameter to pre-select a dataset.
    /// </summary>
    [Parameter] public Guid? DatasetId { get; set; }

    /// <summary>
    /// Query parameter alternative to ProjectId.
    /// </summary>
    [SupplyParameterFromQuery(Name = "projectId")] public Guid? ProjectIdQuery { get; set; }

    /// <summary>
    /// Query parameter alternative to DatasetId.
    /// </summary>
    [SupplyParameterFromQuery(Name = "datasetId")] public Guid? DatasetIdQuery { get; set; }
    /// <summary>
    /// Tenant and project ids are captured in LoadDatasetsAsync and the dataset id in
    /// LoadDatasetAsync; these are the values passed to the chat panel, which is rendered only once
    /// the tenant id is non-empty.
    /// </summary>
    private Guid _currentTenantId = Guid.Empty;
    private Guid _currentProjectId = Guid.Empty;
    private Guid _currentDatasetId = Guid.Empty;
    /// <summary>
    /// Non-null only after a successful load; it is cleared at the start of every load, so the chat
    /// panel gives way to the placeholder while a new dataset loads or when loading fails.
    /// </summary>
    private SuperLog? _loadedLog;
    /// <summary>
    /// Created once per component instance and kept across dataset switches; each successful load
    /// re-initializes it with the new log.
    /// </summary>
    private ProcessMiningContext? _context;

    protected override void OnInitialized()
    {
        try
        {
            Logger.LogInformation("AI Teammate page initializing");

            // Initialize the process mining context
            _context = new ProcessMiningContext();
            // Subscribing here and unsubscribing in Dispose keeps the context's event from calling
            // into a disposed page.
            _context.ContextChanged += OnContextChanged;

            Logger.LogInformation("AI Teammate page initialized");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error initializing AI Teammate page");
        }
    }

    /// <summary>
    /// Does its work only on the first render, so the page first shows its empty state and then
    /// re-renders once the deep-link project and the datasets are loaded.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        // Check if AI Teammate/Pre-release features are enabled
        if (!ApplicationState.IsPreReleaseEnabled())
        {
            // Redirect to projects if AI Teammate is not enabled
            Navigator.NavigateTo("projects", replace: true);
            // Nothing more is loaded after the redirect; replace: true swaps this page's history
            // entry for the projects page.
            return;
        }

        try
        {
            // Check for deep-link parameters (route parameters take precedence over query parameters)
            var targetProjectId = ProjectId ?? ProjectIdQuery;
            // Route values win over query values: for /ai-teammate-old?datasetId=X the route
            // DatasetId is null, so X is used, and when both are present the route id is used. An
            // empty Guid from either source counts as no deep link.
            var targetDatasetId = DatasetId ?? DatasetIdQuery;

            // If project ID is specified and different from current, load the project (which loads tenant too)
            if (targetProjectId.HasValue && targetProjectId.Value != Guid.Empty &&
                ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId != targetProjectId.Value)
            {
                // Try to load from session cache first
                var loadedFromCache = await ApplicationState.TryLoadProjectFromCache(targetProjectId!.Value);

                // The project is loaded only when the deep-linked id differs from the current
                // project; a cache hit skips both the database read and the tenant step, and a
                // cache miss reads the project from the database.
                if (!loadedFromCache)
                {
                    // Cache miss - load from database
                    var project = DbService?.Database.Projects.GetById(targetProjectId.Value);
                    if (project is not null)
                    {
                        Logger.LogInformation("Deep-link: Loading project {ProjectId}", targetProjectId.Value);
                        
                        // Load tenant if needed
                        if (ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId != project.TenantId)
                        {
                            // The tenant is loaded before the project whenever the project's
                            // tenant differs from the current one.
                            await ApplicationState.LoadTenant(project.TenantId, false);
                        }
                        await ApplicationState.LoadProjectWithProgress(project.ProjectId);
                    }
                    else
                    {
                        // An unknown project id is only logged; the page carries on with whatever
                        // project was already current.
                        Logger.LogWarning("Deep-link: Project {ProjectId} not found", targetProjectId.Value);
                    }
                }
            }

            // Load datasets for the current project
            await LoadDatasetsAsync();

            // If dataset ID is specified, auto-select and load it
            if (targetDatasetId.HasValue && targetDatasetId.Value != Guid.Empty)
            {
                // The dataset loads only if it is among the enriched datasets just listed for the
                // current project; otherwise LoadDatasetAsync logs that it was not found. If that
                // list held exactly one dataset, LoadDatasetsAsync has already loaded it, and the
                // call below loads the deep-linked id again.
                Logger.LogInformation("Deep-link: Auto-selecting dataset {DatasetId}", targetDatasetId.Value);
                _selectedDatasetId = targetDatasetId.Value.ToString();
                await LoadDatasetAsync(targetDatasetId.Value);
            }

            // Trigger re-render to update the banner with actual values
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error initializing AI Teammate page");
        }
    }

    public void Dispose()
    {
        // Disposal only detaches the event handler from the context.
        if (_context != null)
        {
            _context.ContextChanged -= OnContextChanged;
        }
    }

    /// <summary>
    /// Lists the current project's enriched datasets and records the tenant and project ids for the
    /// chat panel. With no project selected it returns early, leaving _datasets null and the
    /// selector disabled. With exactly one dataset it selects and loads that dataset, so a
    /// single-dataset project opens straight into the chat.
    /// </summary>
    private async Task LoadDatasetsAsync()
    {
        try
        {
            var projectId = ApplicationState.GetCurrentProjectId();
            if (projectId == Guid.Empty)
            {
                Logger.LogWarning("No project selected");
                return;
            }

            _currentTenantId = ApplicationState.GetCurrentTenantId();
            _currentProjectId = projectId;

            // Get all enriched datasets (not raw/source datasets) for the current project
            // Raw datasets lack Activity column required for process mining semantic kernel
            _datasets = DbService.Database.Datasets.GetAllEnrichedDatasetsForProject(projectId)?.ToList();
            // A null result from the repository leaves _datasets null and logs a count of 0.
            Logger.LogInformation("Loaded {Count} enriched datasets", _datasets?.Count ?? 0);

            // Auto-select dataset if only one
            if (_datasets?.Count == 1)
            {
                _selectedDatasetId = _datasets[0].DatasetId.ToString();
                await LoadDatasetAsync(_datasets[0].DatasetId);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading datasets");
        }
    }

    /// <summary>
    /// Handles a selector change: an empty selection clears the loaded log and the current dataset
    /// fields, and any other value is parsed back into the Guid that was written as the option
    /// value.
    /// </summary>
    private async Task OnDatasetChanged()
    {
        if (string.IsNullOrEmpty(_selectedDatasetId))
        {
            // Clearing _loadedLog hides the chat panel; the notebook still reads from the context,
            // which is not reset here.
            _loadedLog = null;
            _currentDatasetId = Guid.Empty;
            _currentDatasetName = string.Empty;
            return;
        }

        var datasetId = Guid.Parse(_selectedDatasetId);
        await LoadDatasetAsync(datasetId);
    }

    /// <summary>
    /// Loads one dataset's log and seeds the shared context with it. It sets the loading flag and
    /// re-renders before any work, resolves the dataset from _datasets, checks that tenant and
    /// project are set and exist in the database, and fetches the log through ValdetorCache. Every
    /// early return and every exception still pass through the finally block, which clears the flag
    /// and re-renders.
    /// </summary>
    private async Task LoadDatasetAsync(Guid datasetId)
    {
        try
        {
            _isLoadingDataset = true;
            // InvokeAsync runs this re-render through the component's dispatcher, whichever path
            // called the method.
            await InvokeAsync(StateHasChanged);

            // Get the dataset
            var dataset = _datasets?.FirstOrDefault(d => d.DatasetId == datasetId);
            if (dataset is null)
            {
                Logger.LogWarning("Dataset not found");
                return;
            }

            // The id and name are recorded before the tenant, project and log checks; if any of
            // those fails, _loadedLog stays null and, since a dataset is selected, the placeholder
            // shows its loading message.
            _currentDatasetId = datasetId;
            _loadedLog = null;
            _currentDatasetName = dataset.DatasetName ?? "Dataset";

            var tenantId = ApplicationState.GetCurrentTenantId();
            var projectId = ApplicationState.GetCurrentProjectId();

            if (tenantId == Guid.Empty || projectId == Guid.Empty)
            {
                Logger.LogWarning("No tenant or project selected");
                return;
            }

            // Get the tenant and project models
            var tenant = await DbService.Database.Tenants.GetTenantByIdAsync(tenantId);
            var project = DbService.Database.Projects.GetById(projectId);

            if (tenant is null || project is null)
            {
                Logger.LogWarning("Tenant or project not found");
                return;
            }

            // Load the log through the tenant cache
            var log = await ValdetorCache.GetOrLoadLogAsync(dataset, tenant, project);

            if (log is null)
            {
                Logger.LogWarning("Failed to load dataset data");
                return;
            }

            // Assigning the log is what makes the chat panel render on the next pass, provided the
            // tenant id captured in LoadDatasetsAsync is non-empty.
            _loadedLog = log;

            // Initialize the context with the loaded log
            _context?.Initialize(log, _currentDatasetName);

            // GetAllEvents is enumerated here only to count the events for the log line.
            Logger.LogInformation(
                "Dataset loaded: {Name} ({Cases} cases, {Events} events)",
                _currentDatasetName,
                log.CaseView.Rows.Count,
                log.CaseView.GetAllEvents().Count());
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading dataset");
        }
        finally
        {
            _isLoadingDataset = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Passed to the chat panel as a delegate, so the panel reads the _context field at call time
    /// rather than at render time.
    /// </summary>
    private ProcessMiningContext? GetContext() => _context;

    /// <summary>
    /// Callback the chat panel invokes to ask this page to re-render.
    /// </summary>
    private async Task OnContextChangedAsync()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Raised by the context itself; InvokeAsync routes the re-render through the component's
    /// dispatcher, which StateHasChanged needs when it is called off the render thread.
    /// </summary>
    private void OnContextChanged(object? sender, ContextChangedEventArgs e)
    {
        Logger.LogInformation("Context changed: {ChangeType}", e.ChangeType);
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Looks the block up first only to log its display name; an unknown id does nothing.
    /// </summary>
    private void RemoveBlock(string blockId)
    {
        if (_context is null) return;

        var block = _context.BlockStack.FirstOrDefault(b => b.Id == blockId);
        if (block is not null)
        {
            Logger.LogInformation("Removing block: {BlockName}", block.DisplayName);
            _context.RemoveBlock(blockId);
        }
    }

    /// <summary>
    /// Wired to the Clear All button, which appears only while the block stack is non-empty.
    /// </summary>
    private void ClearAllBlocks()
    {
        if (_context is null) return;

        Logger.LogInformation("Clearing all blocks");
        _context.ClearAllBlocks();
    }

    /// <summary>
    /// The tool-call, tool-result and agent-switch callbacks from the chat panel only write to the
    /// log.
    /// </summary>
    private void HandleToolCall(string toolCallInfo)
    {
        Logger.LogDebug("Tool call: {ToolCall}", toolCallInfo);
    }

    private void HandleToolResult(string toolResultInfo)
    {
        Logger.LogDebug("Tool result: {ToolResult}", toolResultInfo);
    }

    private void HandleAgentSwitch(string agentName)
    {
        Logger.LogInformation("Agent switched to: {AgentName}", agentName);
    }

    /// <summary>
    /// Binder target for the select: a null value becomes an empty string, so OnDatasetChanged
    /// treats it as no selection.
    /// </summary>
    private Task SetSelectedDatasetAsync(string? value)
    {
        _selectedDatasetId = value ?? string.Empty;
        return OnDatasetChanged();
    }

    /// <summary>
    /// Builds the page as a header with the dataset selector, a 60% chat column and a 40% notebook
    /// column. Sequence numbers are fixed per source position and reused on every loop iteration,
    /// which is what Blazor's diffing expects. Renumbering them, or making them depend on loop
    /// state, would defeat efficient updates.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-bg-background");

        // Header with dataset selector
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-3 tw-border-b tw-border-headertext/20 tw-bg-containerwrapper");
        builder.AddMarkupContent(4, "<div class=\"tw-flex tw-items-center tw-space-x-3\"><i class=\"fas fa-robot tw-text-primary tw-text-xl\"></i>\r\n            <h1 class=\"tw-text-xl tw-font-semibold tw-text-headertext\">AI Teammate <span class=\"tw-text-sm tw-font-normal tw-text-red-500\">(Old - Deprecated)</span></h1></div>\r\n        ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-3");
        builder.AddMarkupContent(7, "<label class=\"tw-text-sm tw-text-bodytext\">Dataset:</label>\r\n            ");
        builder.OpenElement(8, "select");
        builder.AddAttribute(9, "class", "tw-bg-background tw-border tw-border-headertext/20 tw-rounded tw-px-3 tw-py-1 tw-text-sm tw-text-headertext tw-min-w-[200px]");
        // The selector is disabled while a dataset loads and until a dataset list exists.
        builder.AddAttribute(10, "disabled", _isLoadingDataset || _datasets == null);
        builder.AddAttribute(11, "value", BindConverter.FormatValue(_selectedDatasetId));
        // The binder calls SetSelectedDatasetAsync with the new value on change, and
        // SetUpdatesAttributeName tells the renderer that this handler updates the value
        // attribute.
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, SetSelectedDatasetAsync, _selectedDatasetId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(13, "option");
        // The placeholder option has an empty value, so choosing it resets the page through the
        // empty-string path in OnDatasetChanged.
        builder.AddAttribute(14, "value");
        builder.AddContent(15, "Select a dataset...");
        builder.CloseElement();
        if (_datasets != null)
        {
            foreach (var dataset in _datasets)
            {
                builder.OpenElement(16, "option");
                // The Guid is written in its string form, which Guid.Parse in OnDatasetChanged
                // turns back into the id.
                builder.AddAttribute(17, "value", dataset.DatasetId);
                builder.AddContent(18, dataset.DatasetName);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        if (_isLoadingDataset)
        {
            builder.AddMarkupContent(19, "<div class=\"tw-animate-spin tw-rounded-full tw-h-4 tw-w-4 tw-border-2 tw-border-primary tw-border-t-transparent\"></div>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n\r\n    ");

        // Main content
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-flex tw-flex-1 tw-overflow-hidden");

        // Chat panel
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "tw-flex tw-flex-col tw-w-[60%] tw-border-r tw-border-headertext/20");
        // The chat panel needs both a tenant id and a loaded log; otherwise a placeholder is shown
        // whose text depends on whether a dataset is selected.
        if (_currentTenantId != Guid.Empty && _loadedLog != null)
        {
            builder.OpenComponent<AgentChatPanel>(25);
            builder.AddComponentParameter(26, "TenantId", _currentTenantId);
            builder.AddComponentParameter(27, "ProjectId", (Guid?)_currentProjectId);
            builder.AddComponentParameter(28, "DatasetId", (Guid?)_currentDatasetId);
            builder.AddComponentParameter(29, "LoadedLog", _loadedLog);
            builder.AddComponentParameter(30, "DatasetName", _currentDatasetName);
            builder.AddComponentParameter(31, "ShowAgentLog", true);
            builder.AddComponentParameter(32, "GetContext", new Func<ProcessMiningContext?>(GetContext));
            builder.AddComponentParameter(33, "OnContextChanged", EventCallback.Factory.Create(this, OnContextChangedAsync));
            builder.AddComponentParameter(34, "OnToolCall", EventCallback.Factory.Create<string>(this, HandleToolCall));
            builder.AddComponentParameter(35, "OnToolResult", EventCallback.Factory.Create<string>(this, HandleToolResult));
            builder.AddComponentParameter(36, "OnAgentSwitch", EventCallback.Factory.Create<string>(this, HandleAgentSwitch));
            // Keeps a reference to the rendered panel instance.
            builder.AddComponentReferenceCapture(37, value => _chatPanel = (AgentChatPanel)value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-center");
            builder.AddMarkupContent(40, "<i class=\"fas fa-robot tw-text-6xl tw-text-headertext-inactive tw-mb-4\"></i>\r\n                    ");
            builder.AddMarkupContent(41, "<h2 class=\"tw-text-xl tw-font-semibold tw-text-headertext tw-mb-2\">AI Teammate</h2>\r\n                    ");
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "tw-text-bodytext tw-max-w-md");
            // "Loading dataset..." is shown for any selected dataset that has no log, including
            // one whose load failed.
            if (string.IsNullOrEmpty(_selectedDatasetId))
            {
                builder.AddMarkupContent(44, "<span>Select a dataset above to get started. I can help you analyze your process data, create filters, and run calculations.</span>");
            }
            else
            {
                builder.AddMarkupContent(45, "<span>Loading dataset...</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n\r\n        ");

        // Notebook panel
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "tw-flex tw-flex-col tw-w-[40%] tw-bg-containerwrapper/30");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "tw-px-4 tw-py-3 tw-border-b tw-border-headertext/20 tw-bg-containerwrapper");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "tw-flex tw-items-center tw-justify-between");
        builder.OpenElement(53, "div");
        builder.AddMarkupContent(54, "<h2 class=\"tw-font-semibold tw-text-headertext\">Notebook</h2>");
        if (_context != null && _context.IsLogLoaded)
        {
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "tw-text-xs tw-text-bodytext");
            builder.AddMarkupContent(57, "\r\n                                Cases: ");
            // Formats with N0 in the current culture; for example, 12345 cases left of 20000 shows
            // "12,345 / 20,000" under an en-US culture.
            builder.AddContent(58, _context.CaseCount.ToString("N0"));
            builder.AddContent(59, " / ");
            builder.AddContent(60, _context.OriginalCaseCount.ToString("N0"));
            builder.AddMarkupContent(61, " |\r\n                                Blocks: ");
            builder.AddContent(62, _context.BlockStack.Count);
            builder.CloseElement();
        }
        builder.CloseElement();
        // Clear All appears only when at least one block exists.
        if (_context?.BlockStack.Any() == true)
        {
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllBlocks));
            builder.AddAttribute(65, "class", "tw-px-3 tw-py-1 tw-text-sm tw-text-red-600 hover:tw-bg-red-50 tw-rounded tw-transition-colors");
            builder.AddMarkupContent(66, "<i class=\"fas fa-trash tw-mr-1\"></i>Clear All\r\n                        ");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(67, "\r\n\r\n            ");

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-3");
        // Three states: no log in the context, a log with no blocks, or the list of blocks.
        if (_context == null || !_context.IsLogLoaded)
        {
            builder.AddMarkupContent(70, "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-center tw-text-bodytext\"><i class=\"fas fa-book-open tw-text-4xl tw-mb-3 tw-text-headertext-inactive\"></i>\r\n                        <p>Load a dataset to start building your analysis</p></div>");
        }
        else if (!_context.BlockStack.Any())
        {
            builder.AddMarkupContent(71, "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-center tw-text-bodytext\"><i class=\"fas fa-plus-circle tw-text-4xl tw-mb-3 tw-text-headertext-inactive\"></i>\r\n                        <p>No blocks yet. Ask me to add filters or calculators.</p></div>");
        }
        else
        {
            // Pairs each block with its zero-based position; the label adds one, so the first
            // block shows [1].
            foreach (var (block, index) in _context.BlockStack.Select((b, i) => (b, i)))
            {
                // Only an exact "Filter" type gets blue styling; every other type, including a
                // differently cased one, gets green.
                var isFilter = block.Type == "Filter";

                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "tw-bg-background tw-border tw-rounded-lg tw-overflow-hidden " + (isFilter ? "tw-border-blue-300" : "tw-border-green-300"));
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-2 " + (isFilter ? "tw-bg-blue-50" : "tw-bg-green-50"));
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "tw-flex tw-items-center tw-space-x-2");
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "tw-text-xs tw-font-mono tw-text-headertext-inactive");
                builder.AddContent(80, "[");
                builder.AddContent(81, index + 1);
                builder.AddContent(82, "]");
                builder.CloseElement();
                builder.AddMarkupContent(83, "\r\n                                    ");
                builder.OpenElement(84, "span");
                builder.AddAttribute(85, "class", "tw-text-xs tw-font-semibold tw-uppercase " + (isFilter ? "tw-text-blue-600" : "tw-text-green-600"));
                builder.AddContent(86, block.Type);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, "\r\n                                ");
                builder.OpenElement(88, "button");
                // Each iteration's foreach variable is distinct, so every remove button captures
                // the id of its own block.
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveBlock(block.Id)));
                builder.AddAttribute(90, "class", "tw-text-red-400 hover:tw-text-red-600 tw-transition-colors");
                builder.AddMarkupContent(91, "<i class=\"fas fa-times\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(92, "\r\n                            ");
                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "tw-px-3 tw-py-2");
                builder.OpenElement(95, "p");
                builder.AddAttribute(96, "class", "tw-font-medium tw-text-headertext tw-text-sm");
                builder.AddContent(97, block.DisplayName);
                builder.CloseElement();
                builder.AddMarkupContent(98, "\r\n                                ");
                builder.OpenElement(99, "p");
                builder.AddAttribute(100, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
                builder.AddContent(101, block.Summary);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // These four closes end the block list, the notebook column, the main content row and the
        // root div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
