/*
 * Runs a chat page where the user picks one of several AI teammates, types messages, and gets
 * replies from an agent orchestrator chosen by the selected teammate id. Loading a dataset fills a
 * shared process-mining context with the cached event log, gets or creates an investigation whose
 * Analysis notebook stores the blocks that context reports, and prepares the enrichment and
 * actions contexts their teammates need. Every send first resolves the tenant's LLM configuration,
 * copies it into the teammate-specific config type and runs that orchestrator under a timeout. The
 * visible messages, the chat history handed to agents and the agent log are shared fields that are
 * reset on teammate, dataset and PI Info mode switches.
 */
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Components.AITeammate;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.DerivedAttributes;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using jalleTia;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.SemanticKernel.Actions.Agents;
using valdetor.SemanticKernel.Actions.Configuration;
using valdetor.SemanticKernel.Actions.Context;
using valdetor.SemanticKernel.Enrichment.Agents;
using valdetor.SemanticKernel.Enrichment.Configuration;
using valdetor.SemanticKernel.Enrichment.Context;
using valdetor.SemanticKernel.Help.Agents;
using valdetor.SemanticKernel.Help.Configuration;
using valdetor.SemanticKernel.PiInfo.Agents;
using valdetor.SemanticKernel.PiInfo.Configuration;
using valdetor.SemanticKernel.PiInfo.Workflows;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Services;
using System.Security.Claims;
using TblBlock = valdetor.DatabaseRepository.Models.TblBlock;

namespace valdetor.Studio.Shared.Pages.Chat;

[Authorize(Policy = "DashboardViewPolicy")]
[Route("/ai-teammate")]
[Layout(typeof(ValdetorLayout))]
public partial class AiTeammate : ComponentBase
{
    [Inject]
    public required ILogger<AiTeammate> Logger { get; set; }

    [Inject]
    public required IConfiguration Configuration { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required InvestigationService InvestigationService { get; set; }

    [Inject]
    public required NotebookService NotebookService { get; set; }

    [Inject]
    public required NavigationManager NavigationManager { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Supplies the current tenant, project and user ids read throughout the page, and saves
    /// enrichment notebooks through SaveDatasetNotebook.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Id of the active teammate. It starts at "analyst" and decides which Send*Message method
    /// runs, which side panel shows and which contexts are loaded on a switch.
    /// </summary>
    private string _selectedTeammateId = "analyst";

    /// <summary>
    /// Falls back to Teammates[0] (analyst) when the id matches no definition, so this property
    /// does not return null while the array has entries.
    /// </summary>
    private TeammateDefinition SelectedTeammate => Teammates.FirstOrDefault(t => t.Id == _selectedTeammateId) ?? Teammates[0];

    /// <summary>
    /// Select a teammate - only enabled teammates can be selected.
    /// </summary>
    private async Task SelectTeammate(string teammateId)
    {
        // Returns early for an id that no definition has, leaving the current conversation
        // untouched.
        if (Teammates.FirstOrDefault(t => t.Id == teammateId) == null)
            return;

        // Re-selecting the current teammate returns before anything is cleared, so the
        // conversation survives a repeat click.
        if (teammateId == _selectedTeammateId)
            return;

        // A switch starts a fresh conversation: the visible messages, the history sent to agents
        // and the agent log are all reset, so the next agent call receives no turns from the
        // previous teammate.
        _selectedTeammateId = teammateId;
        _messages.Clear();
        _chatHistory = new ChatHistory();
        _logEntries.Clear();

        // The kept Builder-mode PI Info orchestrator holds workflow state tied to the conversation
        // just discarded, so it is disposed and any generated business-case document is dropped
        // with it.
        if (_piInfoOrchestrator != null)
        {
            _piInfoOrchestrator.Dispose();
            _piInfoOrchestrator = null;
            _piInfoDocument = null;
        }

        // If switching to enrichments and log is loaded, initialize enrichment context
        if (teammateId == "enrichments" && _isLogLoaded && _currentDatasetId != Guid.Empty)
        {
            // Needs both a loaded log and a recorded dataset id; without them the enrichment
            // fields keep their values and SendMessage reports a missing enrichment while
            // _isEnrichmentLoaded is false.
            await LoadEnrichmentForDatasetAsync(_currentDatasetId);
        }

        // If switching to actions and context is initialized, load the actions list
        if (teammateId == "actions" && _actionsContext != null)
        {
            // The actions context exists only after a dataset load; without one nothing is fetched
            // here, and LoadDatasetAsync fetches the list later if actions is still selected.
            await RefreshActionsListAsync();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Get CSS classes for teammate button based on state (disabled, selected, hover).
    /// </summary>
    private string GetTeammateButtonClass(TeammateDefinition teammate)
    {
        // Utility classes with the tw- prefix shared by every state. The checks below append
        // disabled, selected or idle-with-hover styling in that priority, so a disabled teammate
        // gets the disabled look even when its id is the selected one.
        var baseClasses = "tw-w-full tw-flex tw-items-center tw-gap-2 tw-px-3 tw-py-2 tw-rounded-lg tw-text-left tw-transition-colors";

        if (!teammate.IsEnabled)
            return $"{baseClasses} tw-text-headertext-inactive tw-opacity-50 tw-cursor-not-allowed";

        if (teammate.Id == _selectedTeammateId)
            return $"{baseClasses} tw-bg-primary/10 tw-text-primary tw-font-medium";

        return $"{baseClasses} tw-text-headertext hover:tw-bg-headertext/5";
    }

    /// <summary>
    /// The five ids here match the explicit branches of SendMessage, whose final else sends any
    /// other id, including the disabled ones, to the analyst agent.
    /// </summary>
    private bool IsTeammateImplemented =>
        _selectedTeammateId == "analyst" ||
        _selectedTeammateId == "enrichments" ||
        _selectedTeammateId == "help" ||
        _selectedTeammateId == "actions" ||
        _selectedTeammateId == "pi-info";

    /// <summary>
    /// Dropdown value held as a string; empty means no dataset, and OnDatasetChanged then resets
    /// the loaded flags and counters.
    /// </summary>
    private string _selectedDatasetId = string.Empty;
    /// <summary>
    /// Enriched datasets of the current project; stays null until LoadDatasetsAsync runs, or when
    /// no project is selected. LoadDatasetAsync can only load datasets found in this list.
    /// </summary>
    private List<TblDataset>? _datasets;
    private string _datasetName = string.Empty;
    private bool _isLoadingDataset;
    /// <summary>
    /// Case and event counts are copied from the context after a successful load and are only reset
    /// to zero by OnDatasetChanged.
    /// </summary>
    private int _caseCount;
    private int _eventCount;
    /// <summary>
    /// Set true only near the end of LoadDatasetAsync; it gates SendMessage, OnKeyDown and the
    /// notebook panel for every teammate except help and pi-info.
    /// </summary>
    private bool _isLogLoaded;
    /// <summary>
    /// Assigned right after the dataset lookup, before the tenant and project checks, so it can
    /// hold an id while _isLogLoaded is still false; SelectTeammate therefore checks both.
    /// </summary>
    private Guid _currentDatasetId;
    /// <summary>
    /// Database rows of the investigation and its Analysis notebook from InvestigationService; the
    /// notebook row's id keys every block insert, delete and lookup further down.
    /// </summary>
    private TblInvestigation? _aiTeammateInvestigation;
    private TblNotebook? _analysisNotebookTbl;
    /// <summary>
    /// Engine-side investigation and Analysis notebook rebuilt from the database by
    /// LoadValdetorInvestigationAsync; each reload assigns new objects, so a reference kept from
    /// before a reload points at the older notebook.
    /// </summary>
    private ValdetorInvestigation? _valdetorInvestigation;
    private ValdetorNotebook? _analysisNotebook;
    private ValdetorProject? _project;
    /// <summary>
    /// Tenant of the loaded dataset. SendMessage prefers it over the application's current tenant
    /// when loading the LLM configuration, and falls back only while it is Guid.Empty.
    /// </summary>
    private Guid _tenantId;

    // Process mining context
    private WebProcessMiningContext? _context;

    // Enrichment context for active enrichment pipeline
    private ValdetorEnrichment? _enrichment;
    /// <summary>
    /// Notebook the enrichment context currently edits; it is one element of _enrichmentNotebooks
    /// and is compared by reference in SelectEnrichmentNotebook.
    /// </summary>
    private ValdetorEnrichmentNotebook? _enrichmentNotebook;
    /// <summary>
    /// Notebooks of the loaded enrichment sorted by NotebookOrder; the first one is the default
    /// selection.
    /// </summary>
    private List<ValdetorEnrichmentNotebook> _enrichmentNotebooks = new();
    private EnrichmentContext? _enrichmentContext;
    /// <summary>
    /// Case view of the enrichment's original (source) dataset log, not of the enriched dataset. It
    /// is not cleared at the start of a load, so it stays at its previous value (null at first)
    /// when the source dataset, tenant, project or log is missing.
    /// </summary>
    private SuperCaseView? _enrichmentCaseView;
    /// <summary>
    /// Gates enrichment sends and the enrichment panel; set true only at the end of a successful
    /// LoadEnrichmentForDatasetAsync.
    /// </summary>
    private bool _isEnrichmentLoaded;

    // Actions context for automated action management
    private ActionsContext? _actionsContext;
    /// <summary>
    /// Actions of the current project from ActionDomainService; replaced on each refresh and
    /// emptied when a refresh fails.
    /// </summary>
    private List<GetActionDto> _actionsList = new();
    /// <summary>
    /// Action shown in detail; set by SelectAction and cleared when the actions agent reports a
    /// deletion.
    /// </summary>
    private GetActionDto? _selectedAction;
    /// <summary>
    /// Becomes true after the first successful list refresh; nothing here resets it afterwards.
    /// </summary>
    private bool _isActionsLoaded;

    // PI Info context for business case building
    private PiInfoTeammateMode _piInfoMode = PiInfoTeammateMode.QnA;
    /// <summary>
    /// Only Builder mode keeps an orchestrator here across turns; Q&amp;A mode creates and disposes
    /// one per message.
    /// </summary>
    private PiInfoTeammateOrchestrator? _piInfoOrchestrator;
    /// <summary>
    /// Last business-case document raised by the builder; cleared on a PI Info mode switch or a
    /// teammate switch.
    /// </summary>
    private string? _piInfoDocument;

    // Unified message list - shared across all teammates
    private ChatHistory _chatHistory = new();
    /// <summary>
    /// Messages rendered in the chat. They run parallel to _chatHistory, but some error entries
    /// (timeouts, exceptions, missing contexts) are added only here and never reach the history
    /// sent to agents.
    /// </summary>
    private List<ChatMessageWithCapability> _messages = new();
    /// <summary>
    /// Agent log for the current request; SendMessage clears it before each send, so it shows only
    /// the latest turn's activity.
    /// </summary>
    private List<UnifiedLogEntry> _logEntries = new();
    private string _userMessage = string.Empty;
    /// <summary>
    /// True while a send is running; OnKeyDown checks it so Enter cannot start a second request on
    /// top of the first.
    /// </summary>
    private bool _isProcessing;
    /// <summary>
    /// Visibility flag for the troubleshooting dialog, which reads messages and log entries through
    /// GetMessagesForDialog and GetLogEntriesForDialog.
    /// </summary>
    private bool _showTroubleshootingDialog;

    /// <summary>
    /// Adds a UI-side entry to the agent log. The re-render is queued through InvokeAsync and not
    /// awaited, so the entry shows up once the renderer's dispatcher runs it.
    /// </summary>
    private void AddLogEntry(string category, string message, string? agentName = null)
    {
        _logEntries.Add(new UnifiedLogEntry
        {
            Timestamp = DateTime.Now,
            Category = category,
            Message = message,
            AgentName = agentName
        });
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The rows in the database are not touched here; OnContextChanged deletes them when the
    /// context reports BlocksCleared.
    /// </summary>
    private void ClearNotebook()
    {
        _context?.ClearAllBlocks();
        StateHasChanged();
    }

    /// <summary>
    /// Only the in-memory context is changed here; the database delete happens in OnContextChanged
    /// when the context reports BlockRemoved with this id.
    /// </summary>
    private void RemoveBlock(string blockId)
    {
        _context?.RemoveBlock(blockId);
        StateHasChanged();
    }

    /// <summary>
    /// Teammate mode definition for teammates with sub-modes (like PI Info).
    /// </summary>
    private record TeammateMode(string Id, string Name, string Icon);

    /// <summary>
    /// Static description of one teammate for the sidebar. IsEnabled selects the disabled styling
    /// in GetTeammateButtonClass; Modes is set only for pi-info, whose mode ids "qna" and "builder"
    /// are the strings SwitchPiInfoMode and GetPiInfoModeButtonClass compare.
    /// </summary>
    private record TeammateDefinition(string Id, string Name, string Icon, string Description, string[] Capabilities, bool IsEnabled = true, TeammateMode[]? Modes = null);

    /// <summary>
    /// Teammates[0] is analyst, the fallback used by SelectedTeammate, so the first entry must
    /// remain a valid default. Four entries are created with IsEnabled false.
    /// </summary>
    private static readonly TeammateDefinition[] Teammates = new[]
    {
        new TeammateDefinition("analyst", "Analyst", "fa-robot", "Ask about your data, request filters, or get help with valdetor concepts.", new[] { "Data questions", "Add filters", "Get help" }),
        new TeammateDefinition("enrichments", "Enrichments", "fa-layer-group", "Enhance logs with custom attributes and calculations.", new[] { "Durations", "Groupings", "Python scripts" }),
        new TeammateDefinition("architect", "Analysis Architect", "fa-drafting-compass", "Define project outcomes and design analytical strategies.", new[] { "Outcome mapping", "Dashboard blueprinting", "Benchmarking" }, IsEnabled: false),
        new TeammateDefinition("designer", "Data Designer", "fa-database", "Manage ETL pipelines and source system connectivity.", new[] { "ETL management", "SQL queries", "Source connectivity" }, IsEnabled: false),
        new TeammateDefinition("actions", "Actions", "fa-bolt", "Create automated actions for reports, emails, and workflows.", new[] { "AI Reports", "Email alerts", "ETL automation" }),
        new TeammateDefinition("reports", "Reports", "fa-file-alt", "Generate professional documents and presentations.", new[] { "PDF export", "Word export", "PowerPoint" }, IsEnabled: false),
        new TeammateDefinition("simulator", "Simulator", "fa-flask", "Generate synthetic data for testing and demos.", new[] { "Industry templates", "Scenario injection" }, IsEnabled: false),
        new TeammateDefinition("pi-info", "PI Info", "fa-chart-pie", "Build business cases and market strategies.", new[] { "ROI decks", "Market intelligence" },
            Modes: new[] {
                new TeammateMode("qna", "PI Info Q&A", "fa-comments"),
                new TeammateMode("builder", "Business Case Builder", "fa-hard-hat")
            }),
        new TeammateDefinition("help", "Help", "fa-question-circle", "Get product guidance and technical support.", new[] { "Documentation", "Logic audit" })
    };

    /// <summary>
    /// Q&amp;A-mode example prompts returned by GetExamplePrompts; SendExampleMessage sends one
    /// exactly as if it had been typed.
    /// </summary>
    private static readonly List<string> PiInfoQnAExamples = new()
    {
        "What ROI can I expect from process mining in accounts payable?",
        "We have 10 FTEs doing manual invoice processing. How much could we save?",
        "What are typical process mining improvement benchmarks for healthcare?",
        "How do I calculate the payback period for a process mining investment?",
        "What are the top pain points that process mining addresses in manufacturing?"
    };

    /// <summary>
    /// Builder-mode example prompts, each phrased as the start of a business case so that the
    /// builder workflow begins from it.
    /// </summary>
    private static readonly List<string> PiInfoBuilderExamples = new()
    {
        "I want to build a business case for process mining in our procurement department",
        "Help me create an ROI case for accounts payable automation at a mid-size company",
        "We are a healthcare organization looking to improve our order-to-cash process",
        "Build a business case for a $500K process mining investment in our supply chain",
        "I need to justify process mining to our CFO for our manufacturing operations"
    };

    /// <summary>
    /// One chat message as shown on the page. Id is a fresh GUID string per instance, Role is set
    /// to "user" or "assistant" in this class, and IsError marks replies built from failures or
    /// unsuccessful agent results.
    /// </summary>
    private class ChatMessageWithCapability
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Role { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public string? AgentName { get; set; }
        public bool IsError { get; set; }
    }

    /// <summary>
    /// Common shape for log entries from every orchestrator and from AddLogEntry, so one list can
    /// hold all sources; Category picks the text color in GetLogEntryColor.
    /// </summary>
    private class UnifiedLogEntry
    {
        public DateTime Timestamp { get; set; }
        public string Category { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string? AgentName { get; set; }
    }

    /// <summary>
    /// Creates the process-mining context before the first render so every handler can rely on
    /// _context; the subscription routes context changes to database persistence.
    /// </summary>
    protected override void OnInitialized()
    {
        Logger.LogInformation("AI Teammate page initializing");
        _context = new WebProcessMiningContext();
        _context.ContextChanged += OnContextChanged;
    }

    /// <summary>
    /// Persistence tasks are started without awaiting, and the re-render is queued through
    /// InvokeAsync, so the page may redraw before the database work ends. Each persistence method
    /// catches and logs its own exceptions, so nothing surfaces here.
    /// </summary>
    private void OnContextChanged(object? sender, ContextChangedEventArgs e)
    {
        // Handle persistence
        if (e.ChangeType == ContextChangeType.BlockAdded && e.Block != null)
        {
            // An added block triggers an insert plus a full investigation reload; a removal
            // deletes and reloads only when the row belongs to this notebook; a clear deletes
            // every row and reloads.
            _ = PersistBlockAsync(e.Block);
        }
        else if (e.ChangeType == ContextChangeType.BlockRemoved && e.BlockId != null)
        {
            _ = RemovePersistedBlockAsync(e.BlockId);
        }
        else if (e.ChangeType == ContextChangeType.BlocksCleared)
        {
            _ = ClearPersistedBlocksAsync();
        }

        // Refresh UI
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Deletes each block row of the Analysis notebook one by one, then rebuilds the engine
    /// investigation so the panel shows an empty notebook. Does nothing before a dataset load has
    /// produced a notebook row.
    /// </summary>
    private async Task ClearPersistedBlocksAsync()
    {
        if (_analysisNotebookTbl == null) return;

        try
        {
            // Delete all blocks from the notebook
            var blocks = DbService.Database.Blocks.GetNotebookBlocks(_analysisNotebookTbl.NotebookId);
            // A null block list skips the deletes, but the reload below still runs.
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    DbService.Database.Blocks.Delete(block.BlockId);
                }
                Logger.LogInformation("Cleared all blocks from notebook {NotebookId}", _analysisNotebookTbl.NotebookId);
            }

            // Reload notebook to reflect empty state
            if (_analysisNotebook != null)
            {
                // The reload needs the log currently held by the context; without one the rows are
                // deleted but the in-memory notebook keeps its blocks.
                var projectId = ApplicationState.GetCurrentProjectId();
                var superLog = _context?.Log;
                if (superLog != null)
                {
                    await LoadValdetorInvestigationAsync(projectId, superLog);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error clearing blocks from database");
        }
    }

    /// <summary>
    /// Datasets load only on the first render; StateHasChanged is called explicitly because
    /// finishing OnAfterRenderAsync does not trigger another render by itself.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        try
        {
            await LoadDatasetsAsync();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading datasets");
        }
    }

    /// <summary>
    /// Reads the enriched datasets of the current project. With exactly one, it is selected and
    /// loaded at once; with zero or several, the user picks and OnDatasetChanged loads. An empty
    /// project id logs a warning and leaves _datasets null.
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

            // The null-conditional ToList keeps _datasets null when the repository returns null;
            // the count log then prints 0.
            _datasets = DbService.Database.Datasets.GetAllEnrichedDatasetsForProject(projectId)?.ToList();
            Logger.LogInformation("Loaded {Count} enriched datasets", _datasets?.Count ?? 0);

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
    /// Runs after the dropdown changes _selectedDatasetId. Clearing the selection resets flags and
    /// counters but leaves contexts, chat and investigation fields as they are. A non-empty value
    /// must be a GUID string, since Guid.Parse throws a FormatException otherwise.
    /// </summary>
    private async Task OnDatasetChanged()
    {
        if (string.IsNullOrEmpty(_selectedDatasetId))
        {
            _isLogLoaded = false;
            _isEnrichmentLoaded = false;
            _datasetName = string.Empty;
            _caseCount = 0;
            _eventCount = 0;
            return;
        }

        await LoadDatasetAsync(Guid.Parse(_selectedDatasetId));
    }

    /// <summary>
    /// Order: find the dataset in _datasets, resolve tenant and project, get the log from the
    /// cache, initialize the shared context, get or create the investigation and rebuild its
    /// notebook, copy counts, reset the chat, then prepare enrichment when selected and the actions
    /// context. Any early return skips the rest, but the finally block still clears the loading
    /// flag and re-renders.
    /// </summary>
    private async Task LoadDatasetAsync(Guid datasetId)
    {
        try
        {
            // The loading flag is rendered first so the page can show progress while the cache
            // loads the log.
            _isLoadingDataset = true;
            await InvokeAsync(StateHasChanged);

            // Only datasets already listed by LoadDatasetsAsync can be loaded; any other id logs a
            // warning and returns.
            var dataset = _datasets?.FirstOrDefault(d => d.DatasetId == datasetId);
            if (dataset == null)
            {
                Logger.LogWarning("Dataset not found");
                return;
            }

            _datasetName = dataset.DatasetName ?? "Dataset";
            _currentDatasetId = datasetId;
            var tenantId = ApplicationState.GetCurrentTenantId();
            var projectId = ApplicationState.GetCurrentProjectId();

            if (tenantId == Guid.Empty || projectId == Guid.Empty)
            {
                Logger.LogWarning("No tenant or project selected");
                return;
            }

            var tenant = await DbService.Database.Tenants.GetTenantByIdAsync(tenantId);
            var project = DbService.Database.Projects.GetById(projectId);

            if (tenant == null || project == null)
            {
                Logger.LogWarning("Tenant or project not found");
                return;
            }

            // A null log stops the load before the context is touched, so the context keeps
            // whatever log it held before.
            var log = await ValdetorCache.GetOrLoadLogAsync(dataset, tenant, project);
            if (log == null)
            {
                Logger.LogWarning("Failed to load dataset data");
                return;
            }

            // Initialize the WebProcessMiningContext with the log
            _context!.Initialize(log, _datasetName);
            // Remembered so later sends use this tenant's LLM configuration instead of reading the
            // application's current tenant again.
            _tenantId = tenantId;

            // Get or create AI Teammate investigation with Analysis notebook
            var currentUserId = ApplicationState.GetCurrentUser()?.UserId;
            // Gets or creates the page's investigation for this project and dataset together with
            // its Analysis notebook row. On failure the warning is logged, the investigation
            // fields keep their previous values, no notebook is reloaded, and the chat still
            // works.
            var investigationResult = await InvestigationService.GetOrCreateAiTeammateInvestigationAsync(
                projectId, datasetId, _datasetName, currentUserId);

            if (investigationResult.Success)
            {
                _aiTeammateInvestigation = investigationResult.Investigation;
                _analysisNotebookTbl = investigationResult.AnalysisNotebook;

                Logger.LogInformation("AI Teammate investigation ready: {InvestigationId}, Notebook: {NotebookId}",
                    _aiTeammateInvestigation?.InvestigationId, _analysisNotebookTbl?.NotebookId);

                // Load ValdetorInvestigation with notebooks and blocks from database
                await LoadValdetorInvestigationAsync(projectId, log);
            }
            else
            {
                Logger.LogWarning("Failed to get/create AI Teammate investigation: {Error}", investigationResult.ErrorMessage);
            }

            // Counts come from the context just initialized, so they describe the new log even
            // when the investigation step failed.
            _project = ApplicationState.GetCurrentProject();
            _caseCount = _context.CaseCount;
            _eventCount = _context.EventCount;
            // Set before the enrichment and actions steps below, so those run with the log already
            // marked as loaded.
            _isLogLoaded = true;

            Logger.LogInformation("Dataset loaded: {Name} ({Cases} cases, {Events} events)", _datasetName, _caseCount, _eventCount);

            // Clear chat history when dataset changes (preserves notebook blocks)
            _messages.Clear();
            _chatHistory = new ChatHistory();
            _logEntries.Clear();

            // Enrichment loads here only when that teammate is selected now; SelectTeammate loads
            // it on a later switch.
            if (_selectedTeammateId == "enrichments")
            {
                await LoadEnrichmentForDatasetAsync(datasetId);
            }

            // Always initialize the actions context
            _actionsContext = new ActionsContext();
            // A new actions context replaces the old one on each load, whatever teammate is
            // selected; project is non-null here because of the earlier check.
            _actionsContext.Initialize(DbService, tenantId, projectId, project.Name ?? "Project", ApplicationState.GetCurrentUser()?.UserId);

            if (_selectedTeammateId == "actions")
            {
                await RefreshActionsListAsync();
            }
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
    /// Finds the dataset's enrichment pipeline, selects its lowest-ordered notebook, loads the case
    /// view of the enrichment's source dataset, and builds a new enrichment context wired to the
    /// block event handlers. A missing pipeline, no notebooks or an exception set
    /// _isEnrichmentLoaded to false; a missing source dataset does not.
    /// </summary>
    private async Task LoadEnrichmentForDatasetAsync(Guid datasetId)
    {
        try
        {
            Logger.LogInformation("Loading enrichment for dataset {DatasetId}", datasetId);

            var pipelineIO = new DatasetPipelineIO(DbService.Database);
            var datasetPipeline = pipelineIO.GetDatasetPipeline(datasetId);

            // The enrichment and selected notebook are cleared, while _enrichmentContext keeps its
            // earlier object.
            if (datasetPipeline?.Enrichment == null)
            {
                Logger.LogWarning("No enrichment found for dataset {DatasetId}", datasetId);
                _isEnrichmentLoaded = false;
                _enrichment = null;
                _enrichmentNotebook = null;
                return;
            }

            _enrichment = datasetPipeline.Enrichment;
            // Example: notebooks with orders 2, 0 and 1 become the list 0, 1, 2, and the notebook
            // with order 0 becomes the default below.
            _enrichmentNotebooks = _enrichment.NotebookList.OrderBy(n => n.NotebookOrder).ToList();

            // At this point _enrichment is already set, while _enrichmentNotebook keeps its
            // previous value.
            if (_enrichmentNotebooks.Count == 0)
            {
                Logger.LogWarning("No notebooks found in enrichment {EnrichmentId}", _enrichment.EnrichmentId);
                _isEnrichmentLoaded = false;
                return;
            }

            // Default to first notebook
            _enrichmentNotebook = _enrichmentNotebooks.First();

            // Load source dataset's SuperLog for enrichment context
            var sourceDataset = DbService.Database.Datasets.FindById(_enrichment.OriginalDatasetId);
            if (sourceDataset != null)
            {
                var tenantId = ApplicationState.GetCurrentTenantId();
                var tenant = await DbService.Database.Tenants.GetTenantByIdAsync(tenantId);
                var project = DbService.Database.Projects.GetById(ApplicationState.GetCurrentProjectId());

                if (tenant != null && project != null)
                {
                    var superLog = await ValdetorCache.GetOrLoadLogAsync(sourceDataset, tenant, project);
                    if (superLog != null)
                    {
                        _enrichmentCaseView = superLog.CaseView;
                    }
                }
            }

            // Initialize enrichment context
            _enrichmentContext = new EnrichmentContext();
            // The context receives the enrichment, the selected notebook, the source case view
            // (possibly null) and the dataset name; the three handlers then save the notebook
            // whenever its blocks change.
            _enrichmentContext.Initialize(_enrichment, _enrichmentNotebook, _enrichmentCaseView, _datasetName);
            _enrichmentContext.OnBlockAdded += OnEnrichmentBlockAdded;
            _enrichmentContext.OnBlockRemoved += OnEnrichmentBlockRemoved;
            _enrichmentContext.OnBlocksCleared += OnEnrichmentBlocksCleared;

            _isEnrichmentLoaded = true;

            Logger.LogInformation("Enrichment loaded: {EnrichmentName}, Notebooks: {NotebookCount}, Selected: {NotebookName} ({BlockCount} blocks)",
                _enrichment.Name, _enrichmentNotebooks.Count, _enrichmentNotebook.Name, _enrichmentNotebook.Blocks.Count);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading enrichment for dataset {DatasetId}", datasetId);
            _isEnrichmentLoaded = false;
        }
    }

    /// <summary>
    /// Called when context adds a block - triggers re-render and persistence.
    /// </summary>
    private void OnEnrichmentBlockAdded(EnrichmentBlock block)
    {
        // Work is marshalled onto the renderer's dispatcher. The whole selected notebook is saved,
        // not just the new block, and a save failure is logged while the re-render still runs.
        _ = InvokeAsync(async () =>
        {
            try
            {
                if (_enrichmentNotebook != null)
                {
                    ApplicationState.SaveDatasetNotebook(_enrichmentNotebook);
                    Logger.LogInformation("Enrichment block added and saved: {Title}", block.Title);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save enrichment notebook after block added");
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Called when context removes a block - triggers re-render and persistence.
    /// </summary>
    private void OnEnrichmentBlockRemoved(Guid blockId)
    {
        // Same pattern as a block add: save the full selected notebook, log any failure, then
        // re-render.
        _ = InvokeAsync(async () =>
        {
            try
            {
                if (_enrichmentNotebook != null)
                {
                    ApplicationState.SaveDatasetNotebook(_enrichmentNotebook);
                    Logger.LogInformation("Enrichment block removed: {BlockId}", blockId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save enrichment notebook after block removed");
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Called when context clears all blocks - triggers re-render and persistence.
    /// </summary>
    private void OnEnrichmentBlocksCleared()
    {
        // Same save-then-render pattern; skipped quietly when no notebook is selected.
        _ = InvokeAsync(async () =>
        {
            try
            {
                if (_enrichmentNotebook != null)
                {
                    ApplicationState.SaveDatasetNotebook(_enrichmentNotebook);
                    Logger.LogInformation("All enrichment blocks cleared");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save enrichment notebook after blocks cleared");
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Select a different notebook in the enrichment panel sidebar.
    /// </summary>
    private void SelectEnrichmentNotebook(ValdetorEnrichmentNotebook notebook)
    {
        // Reference comparison; re-selecting the current notebook does nothing.
        if (_enrichmentNotebook == notebook)
            return;

        _enrichmentNotebook = notebook;

        // Reinitialize context with new notebook
        if (_enrichmentContext != null && _enrichment != null)
        {
            // Detaching before and reattaching after leaves exactly one subscription per handler,
            // and any event raised during Initialize reaches none of them.
            _enrichmentContext.OnBlockAdded -= OnEnrichmentBlockAdded;
            _enrichmentContext.OnBlockRemoved -= OnEnrichmentBlockRemoved;
            _enrichmentContext.OnBlocksCleared -= OnEnrichmentBlocksCleared;

            // The same context object is reinitialized with the new notebook; the enrichment, case
            // view and dataset name stay unchanged.
            _enrichmentContext.Initialize(_enrichment, _enrichmentNotebook, _enrichmentCaseView, _datasetName);

            _enrichmentContext.OnBlockAdded += OnEnrichmentBlockAdded;
            _enrichmentContext.OnBlockRemoved += OnEnrichmentBlockRemoved;
            _enrichmentContext.OnBlocksCleared += OnEnrichmentBlocksCleared;
        }

        Logger.LogInformation("Switched to enrichment notebook: {NotebookName}", notebook.Name);
        StateHasChanged();
    }

    /// <summary>
    /// Single entry point for chat input: checks the input, clears the log, moves the text into
    /// both message lists, loads the tenant's LLM configuration and dispatches to the handler for
    /// the selected teammate. Handler timeouts arrive as OperationCanceledException and become a
    /// localized error message; other exceptions show their message. After _isProcessing is set,
    /// the finally block clears it on every path.
    /// </summary>
    private async Task SendMessage()
    {
        // Help and PI Info teammates don't require a dataset to be loaded
        if (_selectedTeammateId == "help" || _selectedTeammateId == "pi-info")
        {
            // Help and pi-info need only non-blank text.
            if (string.IsNullOrWhiteSpace(_userMessage)) return;
        }
        else if (string.IsNullOrWhiteSpace(_userMessage) || !_isLogLoaded || _context == null)
        {
            // Every other teammate also needs a loaded log and an existing context.
            return;
        }

        // For enrichments, check enrichment is loaded
        if (_selectedTeammateId == "enrichments" && !_isEnrichmentLoaded)
        {
            // This error is shown without adding the user's text, and _userMessage stays in the
            // input box for another try.
            _messages.Add(new ChatMessageWithCapability
            {
                Role = "assistant",
                Content = L["AI.Teammate.NoEnrichmentFound"],
                IsError = true
            });
            return;
        }

        _isProcessing = true;
        _logEntries.Clear();
        await InvokeAsync(StateHasChanged);

        // The text is captured and the input emptied before the next await. The history handed to
        // each orchestrator then already ends with this user turn, and the same text is also
        // passed separately.
        var messageToSend = _userMessage;
        _userMessage = string.Empty;

        _messages.Add(new ChatMessageWithCapability { Role = "user", Content = messageToSend });
        _chatHistory.AddUserMessage(messageToSend);

        try
        {
            var configService = new SemanticKernelConfigurationService(DbService, Logger);
            // Uses the dataset's tenant when LoadDatasetAsync recorded one, otherwise the current
            // tenant, as for help or pi-info before any dataset is loaded.
            var llmResult = await configService.GetConfigurationAsync(_tenantId != Guid.Empty ? _tenantId : ApplicationState.GetCurrentTenantId());

            // A configuration failure is added to the history as an assistant turn, unlike the
            // timeout and exception messages below.
            if (!llmResult.Success)
            {
                _messages.Add(new ChatMessageWithCapability
                {
                    Role = "assistant",
                    Content = $"AI Configuration Error: {llmResult.ErrorMessage}",
                    IsError = true
                });
                _chatHistory.AddAssistantMessage($"AI Configuration Error: {llmResult.ErrorMessage}");
                Logger.LogWarning("Failed to load LLM configuration: {Error}", llmResult.ErrorMessage);
                return;
            }

            // Config is taken as non-null when Success is true; it is the base that each handler
            // copies into its own config type.
            var processMiningConfig = llmResult.Config!;
            Logger.LogInformation("Using LLM: {Model} from {Provider} (Cloud={IsCloud})",
                llmResult.ModelDisplayName, llmResult.ProviderName, llmResult.IsCloudMode);

            // Any id not matched by the branches below, including analyst, goes to the analyst
            // agent.
            if (_selectedTeammateId == "help")
            {
                await SendHelpMessage(messageToSend, processMiningConfig);
            }
            else if (_selectedTeammateId == "enrichments")
            {
                await SendEnrichmentMessage(messageToSend, processMiningConfig);
            }
            else if (_selectedTeammateId == "actions")
            {
                await SendActionsMessage(messageToSend, processMiningConfig);
            }
            else if (_selectedTeammateId == "pi-info")
            {
                await SendPiInfoMessage(messageToSend, processMiningConfig);
            }
            else
            {
                await SendAnalystMessage(messageToSend, processMiningConfig);
            }
        }
        catch (OperationCanceledException)
        {
            // Raised when a handler's token source expires (60 seconds, or 120 for PI Info); the
            // user turn stays in the history without an assistant reply.
            _messages.Add(new ChatMessageWithCapability
            {
                Role = "assistant",
                Content = L["AI.Teammate.RequestTimedOut"],
                IsError = true
            });
            Logger.LogWarning("Request timed out");
        }
        catch (Exception ex)
        {
            // Only ex.Message is shown to the user; the full exception goes to the log.
            _messages.Add(new ChatMessageWithCapability
            {
                Role = "assistant",
                Content = $"Error: {ex.Message}",
                IsError = true
            });
            Logger.LogError(ex, "Error processing message");
        }
        finally
        {
            _isProcessing = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Runs one turn through a new process-mining orchestrator bound to the shared context, whose
    /// block events OnContextChanged persists. The orchestrator and its 60-second token source are
    /// disposed when the method returns, and log events are copied into _logEntries as they arrive.
    /// </summary>
    private async Task SendAnalystMessage(string messageToSend, ProcessMiningKernelConfig config)
    {
        Logger.LogInformation("Creating Analyst orchestrator, message: {Message}", messageToSend);

        using var orchestrator = new ProcessMiningAgentOrchestrator(
            _context!,
            config);

        // The re-render is queued through InvokeAsync so each log entry appears as it arrives,
        // whatever thread raises the event.
        orchestrator.OnLogEntry += entry =>
        {
            _logEntries.Add(new UnifiedLogEntry
            {
                Timestamp = entry.Timestamp,
                Category = entry.Category,
                Message = entry.Message,
                AgentName = entry.AgentName
            });
            InvokeAsync(StateHasChanged);
        };

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        // An unsuccessful result still produces an assistant message, marked as an error, and its
        // text is added to the history.
        var result = await orchestrator.InvokeAsync(messageToSend, _chatHistory, cancellationToken: cts.Token);

        _messages.Add(new ChatMessageWithCapability
        {
            Role = "assistant",
            Content = result.Response,
            AgentName = result.AgentName,
            IsError = !result.Success
        });
        _chatHistory.AddAssistantMessage(result.Response);

        Logger.LogInformation("Response received from agent: {Agent}, Success: {Success}", result.AgentName, result.Success);
    }

    /// <summary>
    /// Converts an enrichment agent log entry into the shared entry shape; SendEnrichmentMessage
    /// subscribes this named method to each new orchestrator.
    /// </summary>
    private void OnEnrichmentAgentLogEntry(valdetor.SemanticKernel.Enrichment.Agents.EnrichmentAgentLogEntry entry)
    {
        _logEntries.Add(new UnifiedLogEntry
        {
            Timestamp = entry.Timestamp,
            Category = entry.Category,
            Message = entry.Message,
            AgentName = entry.AgentName
        });
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Same conversion for help agent log entries, used by SendHelpMessage.
    /// </summary>
    private void OnHelpAgentLogEntry(valdetor.SemanticKernel.Help.Agents.HelpAgentLogEntry entry)
    {
        _logEntries.Add(new UnifiedLogEntry
        {
            Timestamp = entry.Timestamp,
            Category = entry.Category,
            Message = entry.Message,
            AgentName = entry.AgentName
        });
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// SendMessage has already checked _isEnrichmentLoaded; this check covers a context object that
    /// was never created.
    /// </summary>
    private async Task SendEnrichmentMessage(string messageToSend, ProcessMiningKernelConfig processMiningConfig)
    {
        if (_enrichmentContext == null)
        {
            _messages.Add(new ChatMessageWithCapability
            {
                Role = "assistant",
                Content = L["AI.Teammate.EnrichmentNotInitialized"],
                IsError = true
            });
            return;
        }

        Logger.LogInformation("Creating Enrichment orchestrator, message: {Message}", messageToSend);

        // Copies each field of the tenant configuration into the enrichment config. The provider
        // enum is cast by numeric value, so both enums must keep matching values for the same
        // provider.
        var enrichmentConfig = new EnrichmentKernelConfig
        {
            ModelId = processMiningConfig.ModelId,
            ApiKey = processMiningConfig.ApiKey,
            ProxyBaseUrl = processMiningConfig.ProxyBaseUrl,
            Provider = (EnrichmentProviderType)processMiningConfig.Provider,
            AzureDeploymentName = processMiningConfig.AzureDeploymentName,
            AzureEndpoint = processMiningConfig.AzureEndpoint,
            ModelDisplayName = processMiningConfig.ModelDisplayName,
            ProviderName = processMiningConfig.ProviderName,
            SupportsTemperature = processMiningConfig.SupportsTemperature
        };

        // The orchestrator works on _enrichmentContext, whose block events save the notebook
        // through the handlers attached when it was loaded.
        using var orchestrator = new EnrichmentAgentOrchestrator(_enrichmentContext, enrichmentConfig);

        orchestrator.OnLogEntry += OnEnrichmentAgentLogEntry;

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

        var result = await orchestrator.InvokeAsync(messageToSend, _chatHistory, cts.Token);

        // Add the agent response
        _messages.Add(new ChatMessageWithCapability
        {
            Role = "assistant",
            Content = result.Response,
            AgentName = result.AgentName,
            IsError = !result.Success
        });
        _chatHistory.AddAssistantMessage(result.Response);

        Logger.LogInformation("Response received from enrichment agent: {Agent}, Success: {Success}", result.AgentName, result.Success);
    }

    /// <summary>
    /// Help needs no dataset or context: its orchestrator gets only its config, the shared history
    /// and the message.
    /// </summary>
    private async Task SendHelpMessage(string messageToSend, ProcessMiningKernelConfig processMiningConfig)
    {
        Logger.LogInformation("Creating Help orchestrator, message: {Message}", messageToSend);

        // Same field copy as for enrichment; the provider cast again relies on matching enum
        // values.
        var helpConfig = new HelpKernelConfig()
        {
            ModelId = processMiningConfig.ModelId,
            ApiKey = processMiningConfig.ApiKey,
            ProxyBaseUrl = processMiningConfig.ProxyBaseUrl,
            Provider = (HelpProviderType)processMiningConfig.Provider,
            AzureDeploymentName = processMiningConfig.AzureDeploymentName,
            AzureEndpoint = processMiningConfig.AzureEndpoint,
            ModelDisplayName = processMiningConfig.ModelDisplayName,
            ProviderName = processMiningConfig.ProviderName,
            SupportsTemperature = processMiningConfig.SupportsTemperature
        };

        using var orchestrator = new HelpAgentOrchestrator(helpConfig);
        orchestrator.OnLogEntry += OnHelpAgentLogEntry;

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

        var result = await orchestrator.InvokeAsync(messageToSend, _chatHistory, cts.Token);

        _messages.Add(new ChatMessageWithCapability
        {
            Role = "assistant",
            Content = result.Response,
            AgentName = result.AgentName,
            IsError = !result.Success
        });
        _chatHistory.AddAssistantMessage(result.Response);

        Logger.LogInformation("Response received from help agent: {Agent}, Success: {Success}", result.AgentName, result.Success);
    }

    /// <summary>
    /// In Builder mode one orchestrator is created on the first message and kept in
    /// _piInfoOrchestrator for later turns; in Q&amp;A mode a new one is built and disposed per
    /// message. Events are subscribed once per orchestrator instance, so a reused builder does not
    /// collect duplicate handlers.
    /// </summary>
    private async Task SendPiInfoMessage(string messageToSend, ProcessMiningKernelConfig processMiningConfig)
    {
        Logger.LogInformation("Creating PI Info orchestrator (mode={Mode}), message: {Message}", _piInfoMode, messageToSend);

        // WebSearchProxyUrl comes from the static proxy configuration, and LicenseKey gets the
        // same value as ApiKey.
        var piInfoConfig = new PiInfoKernelConfig
        {
            ModelId = processMiningConfig.ModelId,
            ApiKey = processMiningConfig.ApiKey,
            ProxyBaseUrl = processMiningConfig.ProxyBaseUrl,
            Provider = (PiInfoProviderType)processMiningConfig.Provider,
            AzureDeploymentName = processMiningConfig.AzureDeploymentName,
            AzureEndpoint = processMiningConfig.AzureEndpoint,
            ModelDisplayName = processMiningConfig.ModelDisplayName,
            ProviderName = processMiningConfig.ProviderName,
            SupportsTemperature = processMiningConfig.SupportsTemperature,
            WebSearchProxyUrl = LlmProxyConfiguration.ProxyApiUrl,
            LicenseKey = processMiningConfig.ApiKey
        };

        // Reuse the builder orchestrator across turns (it has the workflow state)
        PiInfoTeammateOrchestrator orchestrator;
        // isNewOrchestrator marks a per-message instance to dispose at the end; subscribeEvents
        // turns false only when an existing builder is reused.
        var isNewOrchestrator = false;
        var subscribeEvents = true;

        if (_piInfoMode == PiInfoTeammateMode.Builder)
        {
            if (_piInfoOrchestrator == null)
            {
                _piInfoOrchestrator = new PiInfoTeammateOrchestrator(piInfoConfig, PiInfoTeammateMode.Builder);
            }
            else
            {
                // Trace: the first Builder message creates the orchestrator and subscribes; the
                // second finds it non-null, sets subscribeEvents to false and reuses it without
                // adding handlers.
                subscribeEvents = false;
            }
            orchestrator = _piInfoOrchestrator;
        }
        else
        {
            orchestrator = new PiInfoTeammateOrchestrator(piInfoConfig, PiInfoTeammateMode.QnA);
            isNewOrchestrator = true;
        }

        if (subscribeEvents)
        {
            orchestrator.OnLogEntry += entry =>
            {
                _logEntries.Add(new UnifiedLogEntry
                {
                    Timestamp = entry.Timestamp,
                    Category = entry.Category,
                    Message = entry.Message,
                    AgentName = entry.AgentName
                });
                InvokeAsync(StateHasChanged);
            };

            // Gate name and progress value are only logged here, then a re-render is queued.
            orchestrator.OnWorkflowProgress += (gateName, progress) =>
            {
                Logger.LogInformation("PI Info workflow gate advanced: {Gate}, progress: {Progress}%", gateName, progress);
                InvokeAsync(StateHasChanged);
            };

            // A newer document replaces any earlier one; its Length is logged in characters.
            orchestrator.OnDocumentGenerated += (document) =>
            {
                _piInfoDocument = document;
                Logger.LogInformation("PI Info business case document generated ({Length} chars)", document.Length);
                InvokeAsync(StateHasChanged);
            };
        }

        // Research and web search can take longer than the other teammates
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120));

        var result = await orchestrator.InvokeAsync(messageToSend, _chatHistory, cts.Token);

        _messages.Add(new ChatMessageWithCapability
        {
            Role = "assistant",
            Content = result.Response,
            AgentName = result.AgentName,
            IsError = !result.Success
        });
        _chatHistory.AddAssistantMessage(result.Response);

        // Dispose non-persistent orchestrators
        if (isNewOrchestrator)
        {
            // Builder instances are kept here; they are disposed on a mode switch or a teammate
            // switch.
            orchestrator.Dispose();
        }

        Logger.LogInformation("Response received from PI Info agent: {Agent}, Success: {Success}", result.AgentName, result.Success);
    }

    /// <summary>
    /// Maps "builder" to Builder and any other id to QnA. A real change resets the conversation,
    /// log and document and disposes the builder orchestrator, so the next Builder message starts a
    /// new workflow.
    /// </summary>
    private void SwitchPiInfoMode(string modeId)
    {
        var newMode = modeId == "builder" ? PiInfoTeammateMode.Builder : PiInfoTeammateMode.QnA;
        if (newMode == _piInfoMode) return;

        _piInfoMode = newMode;
        _messages.Clear();
        _chatHistory = new ChatHistory();
        _logEntries.Clear();
        _piInfoDocument = null;

        // Dispose builder orchestrator when switching away
        _piInfoOrchestrator?.Dispose();
        _piInfoOrchestrator = null;

        Logger.LogInformation("Switched PI Info mode to: {Mode}", _piInfoMode);
        StateHasChanged();
    }

    /// <summary>
    /// A button is active only when its id matches the current mode; ids other than "qna" and
    /// "builder" are never active.
    /// </summary>
    private string GetPiInfoModeButtonClass(string modeId)
    {
        var isActive = (modeId == "qna" && _piInfoMode == PiInfoTeammateMode.QnA)
                    || (modeId == "builder" && _piInfoMode == PiInfoTeammateMode.Builder);
        var baseClasses = "tw-w-full tw-flex tw-items-center tw-gap-2 tw-px-3 tw-py-1.5 tw-rounded-lg tw-text-left tw-transition-colors";

        if (isActive)
            return $"{baseClasses} tw-bg-primary/10 tw-text-primary tw-font-medium";

        return $"{baseClasses} tw-text-headertext hover:tw-bg-headertext/5";
    }

    /// <summary>
    /// Runs one turn through a new actions orchestrator bound to _actionsContext. Create and update
    /// events refresh the list from the database; a delete also clears the selected action first,
    /// so the detail view drops the removed item.
    /// </summary>
    private async Task SendActionsMessage(string messageToSend, ProcessMiningKernelConfig processMiningConfig)
    {
        if (_actionsContext == null)
        {
            _messages.Add(new ChatMessageWithCapability
            {
                Role = "assistant",
                Content = L["AI.Teammate.ActionsNotInitialized"],
                IsError = true
            });
            return;
        }

        Logger.LogInformation("Creating Actions orchestrator, message: {Message}", messageToSend);

        // Same field copy as the other teammates; the provider cast relies on matching enum
        // values.
        var actionsConfig = new ActionsKernelConfig
        {
            ModelId = processMiningConfig.ModelId,
            ApiKey = processMiningConfig.ApiKey,
            ProxyBaseUrl = processMiningConfig.ProxyBaseUrl,
            Provider = (ActionsProviderType)processMiningConfig.Provider,
            AzureDeploymentName = processMiningConfig.AzureDeploymentName,
            AzureEndpoint = processMiningConfig.AzureEndpoint,
            ModelDisplayName = processMiningConfig.ModelDisplayName,
            ProviderName = processMiningConfig.ProviderName,
            SupportsTemperature = processMiningConfig.SupportsTemperature
        };

        using var orchestrator = new ActionsAgentOrchestrator(_actionsContext, actionsConfig);

        orchestrator.OnLogEntry += entry =>
        {
            _logEntries.Add(new UnifiedLogEntry
            {
                Timestamp = entry.Timestamp,
                Category = entry.Category,
                Message = entry.Message,
                AgentName = entry.AgentName
            });
            InvokeAsync(StateHasChanged);
        };

        orchestrator.OnActionCreated += actionId =>
        {
            Logger.LogInformation("Action created: {ActionId}", actionId);
            // The refresh is queued through InvokeAsync and not awaited, so it may finish after
            // the reply has been added.
            InvokeAsync(RefreshActionsListAsync);
        };

        orchestrator.OnActionUpdated += () =>
        {
            Logger.LogInformation("Action updated");
            InvokeAsync(RefreshActionsListAsync);
        };

        orchestrator.OnActionDeleted += () =>
        {
            Logger.LogInformation("Action deleted");
            _selectedAction = null;
            InvokeAsync(RefreshActionsListAsync);
        };

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

        var result = await orchestrator.InvokeAsync(messageToSend, _chatHistory, cts.Token);

        _messages.Add(new ChatMessageWithCapability
        {
            Role = "assistant",
            Content = result.Response,
            AgentName = result.AgentName,
            IsError = !result.Success
        });
        _chatHistory.AddAssistantMessage(result.Response);

        Logger.LogInformation("Response received from actions agent: {Agent}, Success: {Success}", result.AgentName, result.Success);
    }

    /// <summary>
    /// Enter sends and Shift+Enter does not. canSend mirrors the dataset rule of SendMessage, which
    /// also makes the remaining checks such as the enrichment one.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        var canSend = _isLogLoaded || _selectedTeammateId == "help" || _selectedTeammateId == "pi-info";
        if (e.Key == "Enter" && !e.ShiftKey && !_isProcessing && canSend && !string.IsNullOrWhiteSpace(_userMessage))
        {
            await SendMessage();
        }
    }

    /// <summary>
    /// Resets the visible messages, history and log, but leaves the PI Info builder orchestrator
    /// and all notebook blocks untouched.
    /// </summary>
    private void ClearChat()
    {
        _messages.Clear();
        _chatHistory = new ChatHistory();
        _logEntries.Clear();
        StateHasChanged();
    }

    /// <summary>
    /// Get example prompts for the currently selected teammate mode.
    /// </summary>
    private List<string> GetExamplePrompts()
    {
        // Only pi-info has example prompts; every other teammate gets a new empty list.
        if (_selectedTeammateId != "pi-info")
            return new List<string>();

        // Returns the shared static list itself, not a copy, so callers must not modify it.
        return _piInfoMode == PiInfoTeammateMode.Builder ? PiInfoBuilderExamples : PiInfoQnAExamples;
    }

    /// <summary>
    /// Send an example prompt as a message.
    /// </summary>
    private async Task SendExampleMessage(string message)
    {
        // Routes the example through the same path as typed input, including every check;
        // SendMessage empties _userMessage once those checks pass.
        _userMessage = message;
        await SendMessage();
    }

    private void ClearLog()
    {
        _logEntries.Clear();
        StateHasChanged();
    }

    private void ShowTroubleshootingDialog()
    {
        _showTroubleshootingDialog = true;
        StateHasChanged();
    }

    private void HideTroubleshootingDialog()
    {
        _showTroubleshootingDialog = false;
        StateHasChanged();
    }

    private IList<object> GetMessagesForDialog()
    {
        // Convert to objects to avoid exposing private inner class
        return _messages.Cast<object>().ToList();
    }

    private IList<object> GetLogEntriesForDialog()
    {
        // Convert to objects to avoid exposing private inner class
        return _logEntries.Cast<object>().ToList();
    }

    /// <summary>
    /// Maps known log categories to text colors; any other category, including the "UI" entries
    /// from AddLogEntry, uses the body text color.
    /// </summary>
    private static string GetLogEntryColor(string category) => category switch
    {
        "Triage" => "tw-text-purple-600",
        "Tool Call" => "tw-text-blue-600",
        "Tool Result" => "tw-text-green-600",
        "Agent" => "tw-text-orange-600",
        "Error" => "tw-text-red-600",
        _ => "tw-text-bodytext"
    };

    /// <summary>
    /// Known agent names get short labels; any other non-null name shows as it is, and null shows
    /// "Assistant".
    /// </summary>
    private static string GetAgentDisplayName(string? agentName) => agentName switch
    {
        "DataAnalystAgent" => "Data Agent",
        "BuilderAgent" => "Builder",
        "HelpAgent" => "Helper",
        "DataExplorerAgent" => "Data Explorer",
        "EnrichmentBuilderAgent" => "Enrichment Builder",
        "ActionsBuilderAgent" => "Actions Builder",
        "PiInfoTeammateAgent" => "PI Info",
        _ => agentName ?? "Assistant"
    };

    /// <summary>
    /// Uses the same agent keys as GetAgentDisplayName; a new agent needs an entry in all three
    /// switches to get its own label, icon color and badge.
    /// </summary>
    private static string GetAgentIconColor(string? agentName) => agentName switch
    {
        "DataAnalystAgent" => "tw-text-blue-500",
        "BuilderAgent" => "tw-text-green-500",
        "HelpAgent" => "tw-text-purple-500",
        "DataExplorerAgent" => "tw-text-cyan-500",
        "EnrichmentBuilderAgent" => "tw-text-amber-500",
        "ActionsBuilderAgent" => "tw-text-yellow-500",
        "PiInfoTeammateAgent" => "tw-text-indigo-500",
        _ => "tw-text-primary"
    };

    /// <summary>
    /// Badge classes pair a light background with a darker text shade of the icon color for each
    /// agent.
    /// </summary>
    private static string GetAgentBadgeClass(string? agentName) => agentName switch
    {
        "DataAnalystAgent" => "tw-bg-blue-100 tw-text-blue-700",
        "BuilderAgent" => "tw-bg-green-100 tw-text-green-700",
        "HelpAgent" => "tw-bg-purple-100 tw-text-purple-700",
        "DataExplorerAgent" => "tw-bg-cyan-100 tw-text-cyan-700",
        "EnrichmentBuilderAgent" => "tw-bg-amber-100 tw-text-amber-700",
        "ActionsBuilderAgent" => "tw-bg-yellow-100 tw-text-yellow-700",
        "PiInfoTeammateAgent" => "tw-bg-indigo-100 tw-text-indigo-700",
        _ => "tw-bg-primary/20 tw-text-primary"
    };

    /// <summary>
    /// The notebook panel needs analyst selected, a loaded log, an engine Analysis notebook and a
    /// project.
    /// </summary>
    private bool ShowNotebookPanel => _selectedTeammateId == "analyst" && CanShowNotebookPanel;

    private bool ShowEnrichmentPanel => _selectedTeammateId == "enrichments" && _isEnrichmentLoaded && _enrichmentContext != null;

    private bool ShowActionsPanel => _selectedTeammateId == "actions" && _isActionsLoaded && _actionsContext != null;

    /// <summary>
    /// Gives an empty list when no enrichment context exists, so the view can iterate without null
    /// checks; a new list is built on each access.
    /// </summary>
    private IReadOnlyList<EnrichmentBlock> EnrichmentBlocks => _enrichmentContext?.Blocks ?? new List<EnrichmentBlock>();

    /// <summary>
    /// Refresh the actions list from the database.
    /// </summary>
    private async Task RefreshActionsListAsync()
    {
        // Returns when there is no actions context or it holds no database service.
        if (_actionsContext?.DbService == null) return;

        try
        {
            var domainService = new ActionDomainService(_actionsContext.DbService);
            // A domain service is built per refresh over the context's database service and
            // project id, and the list is fully replaced.
            _actionsList = domainService.GetActionsForProject(_actionsContext.ProjectId).ToList();
            _isActionsLoaded = true;
            Logger.LogInformation("Loaded {Count} actions for project", _actionsList.Count);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading actions list");
            // On error the list is emptied, but _isActionsLoaded keeps its value and no re-render
            // is requested here.
            _actionsList = new List<GetActionDto>();
        }
    }

    /// <summary>
    /// Select an action to view its details.
    /// </summary>
    private void SelectAction(GetActionDto action)
    {
        _selectedAction = action;
        StateHasChanged();
    }

    /// <summary>
    /// Get status color class based on action's last run result.
    /// </summary>
    private static string GetActionStatusColor(GetActionDto action)
    {
        // Disabled takes priority over the last run result: a disabled action whose last run was
        // "Error" shows red, not orange. Any other result, including null, shows green.
        if (action.Disabled)
            return "tw-text-red-500";
        if (action.LastRunResult == "Error")
            return "tw-text-orange-500";
        return "tw-text-green-500";
    }

    /// <summary>
    /// Get status text for an action.
    /// </summary>
    private string GetActionStatusText(GetActionDto action)
    {
        // Same priority as GetActionStatusColor, returning localized text instead of a color.
        if (action.Disabled)
            return L["AI.Teammate.StatusDisabled"];
        if (action.LastRunResult == "Error")
            return L["AI.Teammate.StatusError"];
        return L["AI.Teammate.StatusActive"];
    }

    /// <summary>
    /// Load the ValdetorInvestigation from database and initialize the context with the Analysis notebook.
    /// </summary>
    private async Task LoadValdetorInvestigationAsync(Guid projectId, Engine.Model.Super.SuperLog superLog)
    {
        // This rebuilds the whole investigation from the database on every call and replaces both
        // _valdetorInvestigation and _analysisNotebook. Add, remove and clear all call it, so each
        // change costs a full reload.
        if (_aiTeammateInvestigation == null) return;

        try
        {
            // Loads the investigation with all its notebooks and blocks, bound to the given log.
            var investigationIO = new valdetor.SolutionIO.InvestigationIO(projectId, DbService.Database);
            _valdetorInvestigation = investigationIO.LoadInvestigation(projectId, _aiTeammateInvestigation.InvestigationId, superLog);

            // Find the Analysis notebook in the loaded investigation
            _analysisNotebook = _valdetorInvestigation.NotebookList.FirstOrDefault(n => n.Name == "Analysis");

            // The notebook is found by the exact name "Analysis"; if it is absent,
            // _analysisNotebook is null, CanShowNotebookPanel is false, and the context keeps the
            // notebook it had before.
            if (_analysisNotebook == null)
            {
                Logger.LogWarning("Analysis notebook not found in loaded ValdetorInvestigation");
                return;
            }

            // Execute all blocks in the notebook (loads their CurrentReport)
            try
            {
                // Execution errors are caught separately, so the context is still given the
                // notebook when some blocks fail to execute.
                _analysisNotebook.ExecuteNeeded();
                Logger.LogInformation("Loaded and executed Analysis notebook: {NotebookId}, Blocks: {BlockCount}",
                    _analysisNotebook.NotebookId, _analysisNotebook.Blocks.Length);
            }
            catch (Exception execEx)
            {
                Logger.LogError(execEx, "Error executing blocks in Analysis notebook");
            }

            // Initialize the context with the notebook for real block persistence
            if (_context != null)
            {
                // Hands the context the freshly loaded notebook and PersistEngineBlockAsync as its
                // save callback; every reload repeats this with the new notebook object.
                _context.InitializeNotebook(_analysisNotebook, PersistEngineBlockAsync);
                Logger.LogInformation("WebProcessMiningContext initialized with Analysis notebook for real block persistence");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading ValdetorInvestigation");
        }
    }

    /// <summary>
    /// Log the blocks persisted in the Analysis notebook.
    /// </summary>
    private async Task RestoreBlocksFromNotebookAsync()
    {
        // Reads the notebook's block rows oldest first and logs each title and type; it does not
        // add any block to the context.
        if (_analysisNotebookTbl == null || _context == null || !_context.IsLogLoaded) return;

        try
        {
            // Get all blocks from the notebook
            var dbBlocks = DbService.Database.Blocks.GetNotebookBlocks(_analysisNotebookTbl.NotebookId)
                ?.OrderBy(b => b.DateCreated)
                .ToList();

            if (dbBlocks == null || dbBlocks.Count == 0)
            {
                Logger.LogInformation("No blocks to restore from notebook");
                return;
            }

            Logger.LogInformation("Restoring {Count} blocks from notebook", dbBlocks.Count);

            foreach (var block in dbBlocks)
            {
                // Uses the same ids as PersistBlockAsync: 1 is Filter, 2 is Calculator, and any
                // other id logs as Unknown.
                var blockType = block.BlocktypeId == 1 ? "Filter" : block.BlocktypeId == 2 ? "Calculator" : "Unknown";
                Logger.LogInformation("Found persisted block: {Name} ({Type})", block.BlockTitle ?? "Unknown", blockType);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error restoring blocks from notebook");
        }
    }

    /// <summary>
    /// Persist a notebook block to the database.
    /// </summary>
    private async Task PersistBlockAsync(NotebookBlock block)
    {
        // Without a notebook row (no dataset loaded yet, or the investigation step failed) the
        // block exists only in memory.
        if (_analysisNotebookTbl == null)
        {
            Logger.LogWarning("Cannot persist block - no Analysis notebook available");
            return;
        }

        try
        {
            // Parse block ID if it's a valid GUID, otherwise generate new GUID
            var blockId = Guid.TryParse(block.Id, out var existingId) ? existingId : Guid.NewGuid();

            // Get the last block in the notebook for ParentId
            var existingBlocks = DbService.Database.Blocks.GetNotebookBlocks(_analysisNotebookTbl.NotebookId);
            // ParentId links the new row to the most recently created row, forming a chain; with
            // no rows yet it is Guid.Empty. For example, rows created at 10:00 and 10:05 make the
            // 10:05 row the parent.
            var lastBlock = existingBlocks?.OrderByDescending(b => b.DateCreated).FirstOrDefault();
            var parentId = lastBlock?.BlockId ?? Guid.Empty;

            // Map block type to blocktype ID (1=Filter, 2=Calculator)
            var blockTypeId = block.Type == "Filter" ? 1 : 2;

            // "Filter" maps to 1 and every other type maps to 2. A block id that is not a GUID
            // gets a new GUID above, so the row id then differs from the context's id, and
            // RemovePersistedBlockAsync, which parses the context's id, will not match that row.
            var tblBlock = new valdetor.DatabaseRepository.Models.TblBlock
            {
                BlockId = blockId,
                NotebookId = _analysisNotebookTbl.NotebookId,
                BlockTitle = block.DisplayName ?? "Untitled",
                BlocktypeId = blockTypeId,
                BlockOperatorName = block.OperatorName,
                BlockSettings = block.Settings,
                ParentId = parentId,
                DateCreated = DateTime.UtcNow
            };

            // The insert happens before the reload, so the rebuilt notebook includes this row.
            DbService.Database.Blocks.Add(tblBlock);

            Logger.LogInformation("Persisted block {BlockName} ({BlockType}) to notebook {NotebookId}",
                block.DisplayName, block.Type, _analysisNotebookTbl.NotebookId);

            // Reload investigation to get updated notebook with the new block
            var projectId = ApplicationState.GetCurrentProjectId();
            var superLog = _context?.Log;
            if (superLog != null)
            {
                await LoadValdetorInvestigationAsync(projectId, superLog);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error persisting block to database");
        }
    }

    /// <summary>
    /// Persist an engine-created block to the database.
    /// This is called via the callback passed to the context's InitializeNotebook.
    /// </summary>
    private async Task PersistEngineBlockAsync(BaseBlock block)
    {
        // Callback given to the context by LoadValdetorInvestigationAsync. BlockIO.SaveBlock
        // writes the engine block under the notebook row's id, and unlike PersistBlockAsync no
        // reload follows.
        if (_analysisNotebookTbl == null)
        {
            Logger.LogWarning("Cannot persist engine block - no Analysis notebook available");
            return;
        }

        try
        {
            var projectId = ApplicationState.GetCurrentProjectId();
            var blockIO = new valdetor.SolutionIO.BlockIO(DbService.Database);

            blockIO.SaveBlock(block, _analysisNotebookTbl.NotebookId);

            Logger.LogInformation("Persisted engine block {BlockTitle} ({BlockType}) to notebook {NotebookId}",
                block.Title, block.GetType().Name, _analysisNotebookTbl.NotebookId);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error persisting engine block to database");
        }
    }

    /// <summary>
    /// Remove a persisted block from the database.
    /// </summary>
    private async Task RemovePersistedBlockAsync(string blockId)
    {
        // Non-GUID ids and rows of other notebooks are ignored; only a row of this Analysis
        // notebook is deleted, followed by a reload.
        if (_analysisNotebookTbl == null) return;

        try
        {
            if (Guid.TryParse(blockId, out var guid))
            {
                var block = DbService.Database.Blocks.Find(guid);
                if (block != null && block.NotebookId == _analysisNotebookTbl.NotebookId)
                {
                    // Delete the block from database
                    DbService.Database.Blocks.Delete(guid);
                    Logger.LogInformation("Removed block {BlockId} from database", blockId);

                    // Reload investigation to reflect the deletion
                    var projectId = ApplicationState.GetCurrentProjectId();
                    var superLog = _context?.Log;
                    if (superLog != null)
                    {
                        await LoadValdetorInvestigationAsync(projectId, superLog);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error removing block from database");
        }
    }

    /// <summary>
    /// Log the investigation URL of the analysis.
    /// </summary>
    private void ViewAnalysis()
    {
        // Needs both the investigation and the notebook row, the same condition as
        // CanViewAnalysis.
        if (_aiTeammateInvestigation == null || _analysisNotebookTbl == null)
        {
            Logger.LogWarning("Cannot view analysis - no investigation/notebook available");
            return;
        }

        var investigationId = _aiTeammateInvestigation.InvestigationId;
        var notebookId = _analysisNotebookTbl.NotebookId;
        var projectId = ApplicationState.GetCurrentProjectId();

        var url = $"/investigations/{investigationId}";
        Logger.LogInformation("Navigating to AI Teammate investigation: {Url}", url);
    }

    /// <summary>
    /// Returns "#" before an investigation exists; the path is the same one ViewAnalysis logs.
    /// </summary>
    private string GetViewAnalysisUrl()
    {
        if (_aiTeammateInvestigation == null)
            return "#";
        return $"/investigations/{_aiTeammateInvestigation.InvestigationId}";
    }

    private bool CanViewAnalysis => _aiTeammateInvestigation != null && _analysisNotebookTbl != null;

    private bool CanShowNotebookPanel => _isLogLoaded && _analysisNotebook != null && _project != null;

    /// <summary>
    /// Handle notebook commands from ValdetorDatasetNotebookComponent (Enrichments view).
    /// </summary>
    private async Task HandleEnrichmentNotebookCommand(EEnrichmentNotebookCommand command)
    {
        // Paste and add commands only produce a UI log entry; any other command is written to the
        // logger and otherwise ignored. Task.CompletedTask is awaited because the method is async
        // and has no other await.
        Logger.LogInformation("Enrichment notebook command received: {Command}", command);

        switch (command)
        {
            case EEnrichmentNotebookCommand.PasteBlock:
                AddLogEntry("UI", "Paste block command - not yet implemented in AI Teammate view");
                break;
            case EEnrichmentNotebookCommand.AddBlock:
                AddLogEntry("UI", "Add block command - use chat to add blocks via AI");
                break;
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Handle block commands from ValdetorDatasetNotebookComponent (Enrichments view).
    /// </summary>
    private async Task HandleEnrichmentBlockCommand((EOperatorBlockCommand Command, EnrichmentBlock? Block) args)
    {
        Logger.LogInformation("Enrichment block command received: {Command} for block {BlockId}",
            args.Command, args.Block?.EnrichmentBlockId);

        // Only Remove changes data: it goes through the enrichment context, and saving is left to
        // the handler subscribed to that context's OnBlockRemoved event.
        switch (args.Command)
        {
            case EOperatorBlockCommand.Remove:
                // Needs a block, a context and a non-null EnrichmentBlockId; the property pattern
                // binds that id as removeId.
                if (args.Block != null && _enrichmentContext != null && args.Block.EnrichmentBlockId is { } removeId)
                {
                    _enrichmentContext.RemoveBlock(removeId);
                    AddLogEntry("UI", $"Removed block: {args.Block.Title}");
                }
                break;
            case EOperatorBlockCommand.Edit:
                AddLogEntry("UI", $"Edit block: {args.Block?.Title} - use chat to modify blocks via AI");
                break;
            // ChangeGroup is ignored without a log entry.
            case EOperatorBlockCommand.ChangeGroup:
                break;
            default:
                AddLogEntry("UI", $"Block command '{args.Command}' - not yet implemented in AI Teammate view");
                break;
        }

        // A re-render is queued for every command, including ignored ones.
        await InvokeAsync(StateHasChanged);
    }    
}
