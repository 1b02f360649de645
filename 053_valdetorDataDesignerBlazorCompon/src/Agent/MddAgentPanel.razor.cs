/*
 * Hosts a chat panel that sends user prompts to an LLM-backed agent and shows the replies, tool
 * calls, workflow gates and a side log. Startup runs in a fixed order: resolve the project and its
 * database connector, open the per-project chat store, read the implementation-plan status, then
 * pick an LLM configuration (tenant database, then local model, then license-keyed proxy). That
 * configuration builds either the tool-calling agent or the local assistant, and the stored
 * session is restored unless the caller opts out. Each send appends to _chatMessages for display
 * and to the store, passes _conversationHistory to the agent, updates token usage, and may move
 * the phase from Planning to Executing by re-reading the plan file. Callbacks from the agent,
 * context and workflow plugin are marshalled onto the renderer with InvokeAsync and check
 * _disposed, which Dispose sets before releasing the agent, context and store.
 */
using System.Text.Json;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database;
using valdetor.Engine.Transform.Connectors;
using valdetor.Engine.Licensing;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Studio.Shared.Components.Chat;
using valdetor.Studio.Types;
using Markdig;
using valdetor.SemanticKernel.DataDesigner.Agents;
using valdetor.SemanticKernel.DataDesigner.Configuration;
using valdetor.SemanticKernel.DataDesigner.Context;
using valdetor.SemanticKernel.DataDesigner.Plugins;
using valdetor.SemanticKernel.DataDesigner.Workflows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.CoPilot.Services;
using valdetor.LocalLlm;

namespace valdetor.DataDesigner.Blazor.Components.Agent;

/// <summary>
/// Extensible chat panel for AI agents.
/// Uses unified agent pattern with mode switching and WorkflowPlugin integration.
/// Refactored to use ChatMessageBubble for consistent UI with the Copilot window.
/// </summary>
public class MddAgentPanel : ComponentBase, IDisposable
{
	/// <summary>
	/// Used on first render to register the Enter-key helper and by ScrollChatToBottom to define
	/// and call its scroll helper.
	/// </summary>
	[Inject]
	private IJSRuntime JSRuntime { get; set; } = null!;

	/// <summary>
	/// Creates typed loggers for the chat store and the local model service, which this component
	/// builds itself rather than receiving through injection.
	/// </summary>
	[Inject]
	private ILoggerFactory LoggerFactory { get; set; } = null!;

	[Inject]
	private ILogger<MddAgentPanel> Logger { get; set; } = null!;

	/// <summary>
	/// Supplies the fallback project directory, the tenant database path and the ETL directory that
	/// holds local models; GetKernelConfigAsync wraps those path reads in catches for
	/// InvalidOperationException.
	/// </summary>
	[Inject]
	private MddProjectState ProjectState { get; set; } = null!;

	/// <summary>
	/// Gets or sets the panel title.
	/// </summary>
	[Parameter]
	public string Title { get; set; } = "ETL Query Assistant";

	/// <summary>
	/// Gets or sets an optional custom system prompt.
	/// </summary>
	[Parameter]
	public string? CustomSystemPrompt { get; set; }

	/// <summary>
	/// Gets or sets the agent mode (Database or ETL).
	/// Defaults to ETL mode for backward compatibility.
	/// </summary>
	[Parameter]
	public AgentMode Mode { get; set; } = AgentMode.ETL;

	/// <summary>
	/// Gets or sets the workflow configuration.
	/// When set, enables pattern-based gate progression via WorkflowPlugin.
	/// </summary>
	[Parameter]
	public WorkflowConfig? WorkflowConfig { get; set; }

	/// <summary>
	/// Parameter to call when a workflow gate advances.
	/// </summary>
	[Parameter]
	public EventCallback<GateAdvanceResult> OnGateAdvanced { get; set; }

	/// <summary>
	/// Parameter to call when data is collected via the workflow.
	/// </summary>
	[Parameter]
	public EventCallback<(string FieldName, object Value)> OnDataCollected { get; set; }

	/// <summary>
	/// Optional project path override. When not set, falls back to ProjectState.ActiveProject.
	/// </summary>
	[Parameter]
	public string? ProjectPath { get; set; }

	/// <summary>
	/// Callback invoked when close button is clicked.
	/// </summary>
	[Parameter]
	public EventCallback OnClose { get; set; }

	/// <summary>
	/// Callback invoked when the workflow completes (all gates done).
	/// </summary>
	[Parameter]
	public EventCallback<Dictionary<string, object>> OnWorkflowComplete { get; set; }

	/// <summary>
	/// When true, skip session restore and start with an empty conversation.
	/// Used by backup-mode wizards that do one-shot hardcoded prompts.
	/// </summary>
	[Parameter]
	public bool SkipSessionRestore { get; set; } = false;

	/// <summary>
	/// Optional delegate to register additional plugins on the kernel after standard plugins are configured.
	/// Used by wizards to add custom plugins (e.g., EventLogSettingsPlugin).
	/// </summary>
	[Parameter]
	public Action<Microsoft.SemanticKernel.Kernel>? ConfigureAdditionalPlugins { get; set; }

	/// <summary>
	/// Set only after every startup step in OnInitializedAsync has run without throwing; it gates
	/// sending, the input box, the model select and the Ready badge.
	/// </summary>
	private bool _isInitialized;
	/// <summary>
	/// Display list behind the chat bubbles; welcome, tool, gate and error entries live here and
	/// are not added to _conversationHistory by this component.
	/// </summary>
	private List<ChatBubbleMessage> _chatMessages = new();
	/// <summary>
	/// History object handed to the agent or local assistant on every send; it is replaced from the
	/// store on restore or session switch and reset by NewChatAsync, separately from the display
	/// list.
	/// </summary>
	private ChatHistory _conversationHistory = new();
	private string _userInput = string.Empty;
	/// <summary>
	/// Tool-calling agent used for remote providers; it stays null when the local assistant is
	/// chosen or startup failed before it was built.
	/// </summary>
	private valdetor.SemanticKernel.DataDesigner.Agents.DataDesignerUnifiedAgent? _agent;
	/// <summary>
	/// Used instead of _agent when the resolved provider is Local; _isLocalModel marks that path so
	/// SendMessage picks it first.
	/// </summary>
	private valdetor.SemanticKernel.DataDesigner.Agents.LocalSqlAssistant? _localSqlAssistant;
	private bool _isLocalModel;
	/// <summary>
	/// A non-empty value makes the chat area show an error block instead of messages, and shows the
	/// Error badge while the panel is not initialized.
	/// </summary>
	private string _errorMessage = string.Empty;
	/// <summary>
	/// Context shared with the agent tools; its FileChanged and ConnectorChanged events are wired
	/// in InitializeAgentAsync and unwired in Dispose before it is disposed.
	/// </summary>
	private valdetor.SemanticKernel.DataDesigner.Context.DataDesignerContext? _context;

	// Agent log
	private List<AgentLogEntryDisplay> _logEntries = new();

	// Tenant database for LLM configuration
	private bool _useErpKnowledge = true;
	/// <summary>
	/// Null when there is no project path or the store fails to open; then sessions, persistence
	/// and the sidebar are all absent.
	/// </summary>
	private ChatHistoryStore? _chatStore;
	/// <summary>
	/// Session that receives saved messages; while null TrySaveMessageAsync does nothing, until
	/// SendMessage or NewChatAsync creates a session.
	/// </summary>
	private string? _activeSessionId;
	/// <summary>
	/// Filled only by CreateValdetorProxyConfigAsync, so the model select appears only on the proxy
	/// path and only when it lists two or more models.
	/// </summary>
	private List<ModelOption> _availableModels = new();
	/// <summary>
	/// Fixed denominator for the usage bar; with 128,000, a context of 32,000 tokens shows as 25
	/// percent.
	/// </summary>
	private int _maxContextTokens = 128000;
	/// <summary>
	/// Stays Planning until CheckPlanStatusAsync finds an accepted status in the plan file; passed
	/// to the agent on each call and read by the welcome text and header badge.
	/// </summary>
	private AgentPhase _currentPhase = AgentPhase.Planning;
	private string? _implementationPlanPath;
	/// <summary>
	/// Last text read from the plan file; sent with every agent call and compared in
	/// DetectPhaseTransitionAsync to notice edits made during a reply.
	/// </summary>
	private string? _implementationPlanContent;
	/// <summary>
	/// True for the whole of SendMessage; blocks re-entry and disables the input, model change, the
	/// ERP toggle and session switching or deletion.
	/// </summary>
	private bool _isSending;
	/// <summary>
	/// A new source per send so Stop cancels only the running call; SendMessage's finally block
	/// disposes and clears it.
	/// </summary>
	private CancellationTokenSource? _cancellationTokenSource;
	private bool _isLogVisible;
	private bool _showSessionList = true;
	private List<ChatSessionInfo> _sessionList = new();
	private ElementReference _messagesContainerRef;
	/// <summary>
	/// Handed to the JavaScript Enter helper on first render; only valid once the textarea has
	/// rendered.
	/// </summary>
	private ElementReference _chatInputRef;
	/// <summary>
	/// Shared by every bubble; DisableHtml keeps raw HTML inside replies from being emitted as
	/// markup, and the advanced extensions add syntax such as pipe tables.
	/// </summary>
	private readonly Markdig.MarkdownPipeline _markdownPipeline = new Markdig.MarkdownPipelineBuilder()
		.DisableHtml()
		.UseAdvancedExtensions()
		.Build();

	// Project and database context
	private valdetor.Engine.Transform.Connectors.ValdetorTransformConnectorBase? _connector;
	/// <summary>
	/// Null without a project; many methods use this null check as their no-project test.
	/// </summary>
	private ProjectHelper? _projectHelper;
	private bool _hasProject;
	/// <summary>
	/// Set from the connector at startup and updated by OnConnectorChanged when agent tools connect
	/// or disconnect a data source.
	/// </summary>
	private bool _hasDatabaseConnection;
	/// <summary>
	/// Only set when loading the connector throws; startup then logs it as a warning instead of the
	/// generic no-connection text.
	/// </summary>
	private string? _databaseConnectionError;

	// Session restore state
	private bool _hasRestoredSession;

	// Model selection state
	private string? _currentModelId;
	private string? _currentModelDisplayName;
	private string? _currentProviderName;
	/// <summary>
	/// True while ChangeModelAsync rebuilds the agent, keeping the select disabled.
	/// </summary>
	private bool _isChangingModel;

	// Workflow state
	private WorkflowConfig? _activeWorkflow;
	/// <summary>
	/// Set once, before the auto-start send, so the renders that SendMessage triggers do not send
	/// the opening prompt again.
	/// </summary>
	private bool _workflowAutoStartTriggered;

	// Context usage tracking
	private int _currentContextTokens;
	/// <summary>
	/// Share of _maxContextTokens, clamped to 100, that sets the width and color of the usage bar.
	/// </summary>
	private double _contextUsagePercent;

	/// <summary>
	/// Set first in Dispose; InvokeAsync callbacks and TrySaveMessageAsync check it so late agent
	/// events stop changing state.
	/// </summary>
	private bool _disposed;

	/// <summary>
	/// Whether the send button is enabled.
	/// </summary>
	private bool _canSend => _isInitialized && !_isSending && !string.IsNullOrWhiteSpace(_userInput);

	/// <inheritdoc />
	protected override async Task OnInitializedAsync()
	{
		// Any startup failure, including the rethrow from InitializeAgentAsync, ends here as
		// _errorMessage and a log entry; _isInitialized then stays false and the panel shows the
		// error.
		try
		{
			Logger.LogInformation("MddAgentPanel initializing");

			// Order matters: this step sets _projectHelper and _connector for every later step,
			// the store must exist before the agent step restores a session, and the phase must be
			// known before the agent and welcome text read it.
			await InitializeProjectContext();
			await InitializeChatStoreAsync();
			await CheckPlanStatusAsync();
			await InitializeAgentAsync();

			// Reached even when the local model was missing, because InitializeLocalSqlAssistant
			// reports that through _errorMessage rather than throwing.
			_isInitialized = true;

			// Log initialization details
			var modeStr = Mode == AgentMode.Database ? "Database Assistant" : "ETL Agent";
			AppendLog("Info", $"{modeStr} initialized");

			if (_hasProject)
			{
				// The project folder name comes from the helper's directory info; the
				// null-conditional covers a helper that was never built.
				AppendLog("Info", $"Project loaded: {_projectHelper?.ProjectDirectoryInfo.Name}");
			}
			else
			{
				AppendLog("Warning", "No project open - some tools will not work");
			}

			// Connection wording has three cases: connected, a recorded connector error, or no
			// data source configured at all.
			if (_hasDatabaseConnection)
			{
				AppendLog("Info", "Database connection available");
			}
			else if (!string.IsNullOrEmpty(_databaseConnectionError))
			{
				AppendLog("Warning", _databaseConnectionError);
			}
			else
			{
				AppendLog("Warning", "No database connection - schema tools will not work");
			}

			if (!string.IsNullOrEmpty(_currentModelDisplayName))
			{
				AppendLog("Info", $"Using model: {_currentModelDisplayName} ({_currentProviderName})");
			}

			// The phase only matters in ETL mode; Database mode never reads the plan status in its
			// prompt or welcome text.
			if (Mode == AgentMode.ETL)
			{
				var phaseStr = _currentPhase == AgentPhase.Planning ? "PLANNING" : "EXECUTING";
				AppendLog("Info", $"Workflow phase: {phaseStr}");
			}

			// Only show welcome message if no session was restored and no workflow
			if (!_hasRestoredSession && _activeWorkflow == null)
			{
				// The welcome goes only into the display list; it is not saved to the store nor
				// added to the LLM history.
				var welcomeMessage = BuildWelcomeMessage();
				_chatMessages.Add(new ChatBubbleMessage
				{
					Role = "assistant",
					Content = welcomeMessage
				});
				// Sizes the usage bar from the welcome alone; a 400-character welcome counts as
				// 100 estimated tokens, well under one percent.
				RecalculateContextUsage();
			}
			else if (_activeWorkflow != null)
			{
				// With a workflow the empty chat shows a starting message, and OnAfterRenderAsync
				// sends the opening prompt after the next render.
				AppendLog("Info", "Workflow mode - auto-start will begin shortly");
			}
			else
			{
				AppendLog("Info", "Session restored - skipping welcome message");
			}

			// Renders through the component's dispatcher after the awaited startup steps so the
			// badge and messages appear at once.
			await InvokeAsync(StateHasChanged);

			// Scroll to bottom after render completes
			if (_hasRestoredSession)
			{
				// The 100 ms wait plus ScrollChatToBottom's own delays let the restored bubbles
				// reach the DOM before scrolling.
				await Task.Delay(100); // Give DOM time to render
				await ScrollChatToBottom();
			}

			Logger.LogInformation("MddAgentPanel initialized successfully");
		}
		catch (Exception ex)
		{
			// Logged with the exception and mirrored in the side log so the failure is visible in
			// both places.
			Logger.LogError(ex, "Error initializing MddAgentPanel");
			_errorMessage = $"Initialization failed: {ex.Message}";
			AppendLog("Error", _errorMessage);
		}
	}

	/// <inheritdoc />
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		try
		{
			// Enter without Shift sends, so its default newline is suppressed in the browser.
			if (firstRender)
			{
				// Runs here because the textarea reference is only filled once the first render
				// has completed.
				await JSRuntime.InvokeVoidAsync("mddKeyboardShortcuts.preventEnterNewline", _chatInputRef);
			}

			// Auto-start workflow on first render if workflow is configured
			if (!_workflowAutoStartTriggered && _activeWorkflow != null && _activeWorkflow.CurrentGateIndex == 0 && _isInitialized)
			{
				// The flag is set before awaiting because SendMessage re-renders, and every render
				// calls this method again; gate index 0 limits auto-start to a workflow that has
				// not advanced yet.
				_workflowAutoStartTriggered = true;
				await AutoStartWorkflowAsync();
			}
		}
		catch (Exception ex)
		{
			// Errors here are only reported; they do not reset _isInitialized or stop later
			// renders.
			Logger.LogError(ex, "Error in OnAfterRenderAsync for MddAgentPanel");
			_errorMessage = $"Error during render: {ex.Message}";
			AppendLog("Error", _errorMessage);
		}
	}

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Sequence numbers are fixed literals grouped per section: root from 0, header from 10,
		// sidebar from 100, chat from 200, input from 300 and log from 400. Blazor diffs by them,
		// so new markup needs unused literals, never runtime values.
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-bg-neutral-900 tw-text-neutral-100");

		RenderHeader(builder);

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "tw-flex tw-flex-1 tw-overflow-hidden");

		// The sidebar is shown whenever a chat store exists, since sessions cannot be listed or
		// switched without one.
		if (_chatStore != null)
		{
			RenderSessionSidebar(builder);
		}

		RenderChatArea(builder);
		RenderLogPanel(builder);

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Renders the title bar with phase badge, model selector and status.
	/// </summary>
	private void RenderHeader(RenderTreeBuilder builder)
	{
		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-border-b tw-border-neutral-700");

		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-gap-3");
		builder.AddMarkupContent(14, "<i class=\"fas fa-robot tw-text-blue-400\"></i>");
		builder.OpenElement(15, "span");
		builder.AddAttribute(16, "class", "tw-text-sm tw-font-semibold");
		builder.AddContent(17, Title);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(18, "div");
		builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-gap-2");

		// In ETL mode a running workflow's progress replaces the phase badge, and its tooltip
		// names the current gate.
		if (Mode == AgentMode.ETL)
		{
			if (_activeWorkflow != null)
			{
				builder.OpenElement(20, "span");
				builder.AddAttribute(21, "class", "tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-blue-600/30 tw-text-blue-300");
				builder.AddAttribute(22, "title", GetCurrentGateDescription());
				builder.AddContent(23, _activeWorkflow.ProgressDisplay);
				builder.CloseElement();
			}
			else if (_currentPhase == AgentPhase.Planning)
			{
				builder.AddMarkupContent(24, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-blue-600/30 tw-text-blue-300\" title=\"Planning Phase: Discovery interview and building implementation plan\">Planning</span>");
			}
			else
			{
				builder.AddMarkupContent(25, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-green-600/30 tw-text-green-300\" title=\"Execution Phase: Working autonomously from approved plan\">Executing</span>");
			}
		}

		// A select needs two or more models and a finished startup; otherwise the current model
		// name appears as plain text, which is empty when no model name was set.
		if (_availableModels.Count > 1 && _isInitialized)
		{
			builder.OpenElement(26, "select");
			builder.AddAttribute(27, "class", "tw-text-xs tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded tw-px-2 tw-py-1 tw-text-neutral-300 focus:tw-outline-none focus:tw-border-blue-500");
			// Blazor drops a boolean attribute when it is false, so the select is disabled only
			// during a send or a model change.
			builder.AddAttribute(28, "disabled", _isSending || _isChangingModel);
			builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnModelSelected));

			foreach (var model in _availableModels)
			{
				builder.OpenElement(30, "option");
				builder.AddAttribute(31, "value", model.ModelId);
				// Marks the option matching _currentModelId so the select shows the active model
				// after each re-render.
				builder.AddAttribute(32, "selected", model.ModelId == _currentModelId);
				builder.AddContent(33, model.DisplayName);
				builder.AddContent(34, " ");
				// Adds "(Thinking)" for options whose id or display name contained "thinking" when
				// the list was built.
				builder.AddContent(35, model.IsThinkingModel ? "(Thinking)" : "");
				builder.CloseElement();
			}

			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(36, "span");
			builder.AddAttribute(37, "class", "tw-text-xs tw-text-neutral-400");
			builder.AddContent(38, _currentModelDisplayName);
			builder.CloseElement();
		}

		if (Mode == AgentMode.ETL)
		{
			builder.OpenElement(39, "label");
			builder.AddAttribute(40, "class", "tw-flex tw-items-center tw-gap-1.5 tw-text-xs tw-text-neutral-400");
			builder.AddAttribute(41, "title", "When enabled, uses built-in ERP knowledge base for table discovery. When disabled, agent uses grep_tables + search_web instead.");
			builder.OpenElement(42, "input");
			builder.AddAttribute(43, "type", "checkbox");
			// The checkbox shows _useErpKnowledge and reports the new bool through ChangeEventArgs
			// to OnErpKnowledgeToggled, which rebuilds the agent.
			builder.AddAttribute(44, "checked", _useErpKnowledge);
			builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnErpKnowledgeToggled));
			builder.AddAttribute(46, "disabled", _isSending || !_isInitialized);
			builder.CloseElement();
			builder.AddContent(47, "ERP Knowledge");
			builder.CloseElement();
		}

		// Badge precedence: Ready (with Session Restored when one was loaded) once initialized,
		// else Error when a message exists, else Initializing.
		if (_isInitialized)
		{
			builder.AddMarkupContent(48, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-green-600/30 tw-text-green-300\">Ready</span>");
			if (_hasRestoredSession)
			{
				builder.AddMarkupContent(49, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-green-600/20 tw-text-green-400\" title=\"Previous conversation restored from saved session\">Session Restored</span>");
			}
		}
		else if (!string.IsNullOrEmpty(_errorMessage))
		{
			builder.AddMarkupContent(50, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-red-600/30 tw-text-red-300\">Error</span>");
		}
		else
		{
			builder.AddMarkupContent(51, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-neutral-600/30 tw-text-neutral-400\">Initializing...</span>");
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Renders the chat session sidebar.
	/// </summary>
	private void RenderSessionSidebar(RenderTreeBuilder builder)
	{
		builder.OpenElement(100, "div");
		builder.AddAttribute(101, "class", "tw-flex tw-flex-col tw-w-56 tw-border-r tw-border-neutral-700 tw-bg-neutral-950");

		builder.OpenElement(102, "div");
		builder.AddAttribute(103, "class", "tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-2 tw-border-b tw-border-neutral-700");
		builder.AddMarkupContent(104, "<span class=\"tw-text-xs tw-font-medium tw-text-neutral-300\">Sessions</span>");
		builder.OpenElement(105, "button");
		builder.AddAttribute(106, "class", "tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-blue-600 hover:tw-bg-blue-500 tw-text-white");
		builder.AddAttribute(107, "disabled", _isSending);
		builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewChatAsync));
		builder.AddAttribute(109, "aria-label", "Start new chat");
		builder.AddMarkupContent(110, "<i class=\"fas fa-plus tw-mr-1\"></i>New");
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(111, "div");
		builder.AddAttribute(112, "class", "tw-flex-1 tw-overflow-y-auto");

		// An empty list shows a placeholder; a restored or newly created session normally appears
		// after RefreshSessionListAsync.
		if (_sessionList.Count == 0)
		{
			builder.AddMarkupContent(113, "<div class=\"tw-p-3 tw-text-xs tw-text-neutral-500 tw-text-center\">No sessions yet</div>");
		}
		else
		{
			// Each row reuses the same sequence numbers per iteration, which is how Blazor expects
			// loop content; with no key set, rows are matched by position.
			foreach (var session in _sessionList)
			{
				var isActive = session.SessionId == _activeSessionId;

				builder.OpenElement(114, "div");
				builder.AddAttribute(115, "class", "tw-group tw-flex tw-items-start tw-gap-1 tw-px-3 tw-py-2 tw-cursor-pointer hover:tw-bg-neutral-800 tw-border-b tw-border-neutral-800 " + (isActive ? "tw-bg-neutral-800 tw-border-l-2 tw-border-l-blue-500" : ""));
				// The lambda captures this iteration's session, so each row switches to its own
				// id.
				builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchSessionAsync(session.SessionId)));

				builder.OpenElement(117, "div");
				builder.AddAttribute(118, "class", "tw-flex-1 tw-min-w-0");
				builder.OpenElement(119, "div");
				builder.AddAttribute(120, "class", "tw-text-xs tw-text-neutral-200 tw-truncate");
				builder.AddAttribute(121, "title", session.Title);
				builder.AddContent(122, session.Title);
				builder.CloseElement();
				builder.OpenElement(123, "div");
				builder.AddAttribute(124, "class", "tw-text-[10px] tw-text-neutral-500 tw-mt-0.5");
				// Stored timestamps are converted to local time and shown as abbreviated month and
				// day, followed by the message count.
				builder.AddContent(125, session.DateModified.ToLocalTime().ToString("MMM d"));
				builder.AddContent(126, " - ");
				builder.AddContent(127, session.MessageCount);
				builder.AddContent(128, " msg");
				builder.CloseElement();
				builder.CloseElement();

				// Delete is offered only on inactive rows, so the open session cannot be removed
				// from the sidebar.
				if (!isActive)
				{
					builder.OpenElement(129, "button");
					builder.AddAttribute(130, "class", "tw-hidden group-hover:tw-block tw-text-neutral-500 hover:tw-text-red-400 tw-text-[10px] tw-p-0.5 tw-mt-0.5");
					// Stops the click from also reaching the row handler, which would switch to
					// the session being deleted.
					builder.AddEventStopPropagationAttribute(131, "onclick", true);
					builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSessionAsync(session.SessionId)));
					builder.AddAttribute(133, "title", "Delete session");
					builder.AddAttribute(134, "aria-label", "Delete session");
					builder.AddMarkupContent(135, "<i class=\"fas fa-trash\"></i>");
					builder.CloseElement();
				}

				builder.CloseElement();
			}
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Renders the message list and the input area.
	/// </summary>
	private void RenderChatArea(RenderTreeBuilder builder)
	{
		builder.OpenElement(200, "div");
		builder.AddAttribute(201, "class", "tw-flex tw-flex-col tw-flex-1 tw-min-w-0");

		builder.OpenElement(202, "div");
		builder.AddAttribute(203, "id", "mdd-agent-chat-messages");
		builder.AddAttribute(204, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-3");
		// A reference is captured, but scrolling locates this container through its id attribute
		// instead.
		builder.AddElementReferenceCapture(205, reference => _messagesContainerRef = reference);

		// Body precedence: spinner while starting, then the error block, then the empty-state
		// text, then the bubbles; the error block wins even after startup, as with a missing local
		// model.
		if (!_isInitialized && string.IsNullOrEmpty(_errorMessage))
		{
			builder.OpenElement(206, "div");
			builder.AddAttribute(207, "class", "tw-flex tw-items-center tw-justify-center tw-h-full tw-text-neutral-400");
			builder.AddMarkupContent(208, "<i class=\"fas fa-spinner fa-spin tw-mr-2\"></i>");
			builder.OpenElement(209, "span");
			builder.AddContent(210, "Initializing ");
			builder.AddContent(211, Title);
			builder.AddContent(212, "...");
			builder.CloseElement();
			builder.CloseElement();
		}
		else if (!string.IsNullOrEmpty(_errorMessage))
		{
			builder.OpenElement(213, "div");
			builder.AddAttribute(214, "class", "tw-p-4 tw-bg-red-900/30 tw-border tw-border-red-700 tw-rounded-lg tw-text-red-300");
			builder.AddMarkupContent(215, "<div class=\"tw-font-semibold\">Initialization Error</div>");
			builder.OpenElement(216, "div");
			builder.AddAttribute(217, "class", "tw-text-sm tw-mt-1");
			builder.AddContent(218, _errorMessage);
			builder.CloseElement();
			builder.CloseElement();
		}
		else if (_chatMessages.Count == 0)
		{
			// A workflow start shows a progress note instead of the welcome text, since no welcome
			// bubble is added in workflow mode.
			if (_activeWorkflow != null)
			{
				builder.AddMarkupContent(219, "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-neutral-400\"><i class=\"fas fa-robot tw-text-4xl tw-text-blue-400 tw-mb-4\"></i><p class=\"tw-text-center\">Starting workflow...<br>Analyzing your database schema.</p></div>");
			}
			else
			{
				builder.OpenElement(220, "div");
				builder.AddAttribute(221, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-text-neutral-400");
				builder.OpenElement(222, "i");
				builder.AddAttribute(223, "class", "fas " + (Mode == AgentMode.Database ? "fa-search-plus" : "fa-robot") + " tw-text-4xl tw-mb-4");
				builder.CloseElement();
				builder.OpenElement(224, "p");
				builder.AddAttribute(225, "class", "tw-text-center");
				builder.AddContent(226, "Welcome to the ");
				builder.AddContent(227, Title);
				builder.AddMarkupContent(228, "!<br>");
				if (Mode == AgentMode.Database)
				{
					builder.AddContent(229, "I help you explore your database, write SQL queries, and understand your data.");
				}
				else
				{
					builder.AddContent(230, "I help you write SQL queries to transform your database into process mining event logs.");
				}
				builder.CloseElement();
				builder.CloseElement();
			}
		}
		else
		{
			// Every bubble gets the same dark theme, pipeline and token ceiling so per-message
			// token figures share the panel's scale.
			foreach (var message in _chatMessages)
			{
				builder.OpenComponent<ChatMessageBubble>(231);
				builder.AddComponentParameter(232, "Message", message);
				builder.AddComponentParameter(233, "Theme", ChatBubbleTheme.AlwaysDark);
				builder.AddComponentParameter(234, "ShowTimestamp", true);
				builder.AddComponentParameter(235, "ShowTokens", true);
				builder.AddComponentParameter(236, "MaxContextTokens", _maxContextTokens);
				builder.AddComponentParameter(237, "MarkdownPipeline", _markdownPipeline);
				builder.CloseComponent();
			}

			// The thinking indicator follows the last bubble only while a send is in flight.
			if (_isSending)
			{
				builder.OpenComponent<ChatThinkingIndicator>(238);
				builder.AddComponentParameter(239, "AgentName", Mode == AgentMode.Database ? "Database Assistant" : "ETL Agent");
				builder.AddComponentParameter(240, "Theme", ChatBubbleTheme.AlwaysDark);
				builder.CloseComponent();
			}
		}

		builder.CloseElement();

		RenderInputArea(builder);

		builder.CloseElement();
	}

	/// <summary>
	/// Renders the chat input, context usage bar and action buttons.
	/// </summary>
	private void RenderInputArea(RenderTreeBuilder builder)
	{
		builder.OpenElement(300, "div");
		builder.AddAttribute(301, "class", "tw-border-t tw-border-neutral-700 tw-p-3");
		builder.OpenElement(302, "div");
		builder.AddAttribute(303, "class", "tw-flex tw-gap-4 tw-items-end");

		builder.OpenElement(304, "div");
		builder.AddAttribute(305, "class", "tw-flex tw-flex-1 tw-gap-2 tw-items-end");

		builder.OpenElement(306, "textarea");
		// Enter is handled by HandleKeyDown; the browser newline itself is suppressed by the
		// JavaScript helper registered on first render.
		builder.AddAttribute(307, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
		builder.AddAttribute(308, "placeholder", Mode == AgentMode.Database
			? "Ask about your database schema, write SQL queries, or explore your data..."
			: "Describe your database tables or ask for help with ETL queries...");
		builder.AddAttribute(309, "rows", "2");
		// Disabled during startup and during a send so no second message can be typed into a
		// running call.
		builder.AddAttribute(310, "disabled", !_isInitialized || _isSending);
		builder.AddAttribute(311, "class", "tw-flex-1 tw-resize-none tw-p-2 tw-rounded-lg tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-text-neutral-100 placeholder:tw-text-neutral-500 focus:tw-border-blue-500 focus:tw-outline-none focus:tw-ring-1 focus:tw-ring-blue-500");
		builder.AddAttribute(312, "aria-label", "Chat input");
		// value, oninput and SetUpdatesAttributeName together form a manual two-way binding that
		// updates _userInput on every keystroke, so _canSend tracks the text live.
		builder.AddAttribute(313, "value", BindConverter.FormatValue(_userInput));
		builder.AddAttribute(314, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _userInput = value, _userInput));
		builder.SetUpdatesAttributeName("value");
		// Sequence 358 is out of order but unique, which is all Blazor needs for the reference
		// capture.
		builder.AddElementReferenceCapture(358, reference => _chatInputRef = reference);
		builder.CloseElement();

		builder.OpenElement(315, "button");
		// Styling and the disabled state both follow _canSend, so the button greys out for blank
		// input, during a send, or before startup completes.
		builder.AddAttribute(316, "class", "tw-px-3 tw-py-2 tw-rounded tw-text-sm tw-font-medium tw-flex tw-items-center tw-gap-1 " +
			(_canSend ? "tw-bg-blue-600 hover:tw-bg-blue-500 tw-text-white tw-cursor-pointer" : "tw-bg-neutral-700 tw-text-neutral-500 tw-cursor-default"));
		builder.AddAttribute(317, "disabled", !_canSend);
		builder.AddAttribute(318, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessage));
		builder.AddAttribute(319, "aria-label", "Send message");
		builder.AddMarkupContent(320, "<i class=\"fas fa-paper-plane tw-text-xs\"></i>");
		builder.AddMarkupContent(321, "<span>Send</span>");
		builder.CloseElement();

		builder.CloseElement();

		builder.OpenElement(322, "div");
		builder.AddAttribute(323, "class", "tw-flex tw-flex-col tw-items-end tw-gap-1");

		builder.OpenElement(324, "div");
		builder.AddAttribute(325, "class", "tw-flex tw-items-center tw-gap-1 tw-text-[10px] tw-text-neutral-500");
		builder.AddAttribute(326, "title", "Context window usage");
		builder.OpenElement(327, "span");
		// N0 adds thousands separators in the current culture, so 32000 shows as "32,000" in
		// English cultures.
		builder.AddContent(328, _currentContextTokens.ToString("N0"));
		builder.AddContent(329, " / ");
		builder.AddContent(330, _maxContextTokens.ToString("N0"));
		builder.CloseElement();
		builder.OpenElement(331, "div");
		builder.AddAttribute(332, "class", "tw-w-16 tw-h-1.5 tw-bg-neutral-700 tw-rounded-full tw-overflow-hidden");
		builder.OpenElement(333, "div");
		// Thresholds are strict: 61 percent is yellow, exactly 80 is still yellow, 80.1 turns red.
		var usageColor = _contextUsagePercent > 80 ? "tw-bg-red-500" : _contextUsagePercent > 60 ? "tw-bg-yellow-500" : "tw-bg-blue-500";
		builder.AddAttribute(334, "class", "tw-h-full tw-rounded-full tw-transition-all " + usageColor);
		// Invariant culture keeps a dot decimal in the CSS width, e.g. "25.5%", where a
		// comma-decimal culture would write "25,5%".
		builder.AddAttribute(335, "style", "width: " + _contextUsagePercent.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(336, "div");
		builder.AddAttribute(337, "class", "tw-flex tw-gap-1");

		// Stop appears only during a send and cancels through StopAgent.
		if (_isSending)
		{
			builder.OpenElement(338, "button");
			builder.AddAttribute(339, "class", "tw-text-xs tw-px-2 tw-py-1 tw-rounded tw-text-red-400 hover:tw-bg-neutral-700");
			builder.AddAttribute(340, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAgent));
			builder.AddAttribute(341, "title", "Stop agent");
			builder.AddAttribute(342, "aria-label", "Stop agent execution");
			builder.AddMarkupContent(343, "<i class=\"fas fa-stop tw-mr-1\"></i>Stop");
			builder.CloseElement();
		}

		// More than one message is required, so a lone welcome bubble does not offer Export or New
		// Chat.
		if (_chatMessages.Count > 1)
		{
			builder.OpenElement(344, "button");
			builder.AddAttribute(345, "class", "tw-text-xs tw-px-2 tw-py-1 tw-rounded tw-text-neutral-400 hover:tw-bg-neutral-700");
			builder.AddAttribute(346, "disabled", _isSending);
			builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportConversation));
			builder.AddAttribute(348, "title", "Export session as JSON");
			builder.AddAttribute(349, "aria-label", "Export conversation as JSON");
			builder.AddMarkupContent(350, "<i class=\"fas fa-download tw-mr-1\"></i>Export");
			builder.CloseElement();

			builder.OpenElement(351, "button");
			builder.AddAttribute(352, "class", "tw-text-xs tw-px-2 tw-py-1 tw-rounded tw-text-neutral-400 hover:tw-bg-neutral-700");
			builder.AddAttribute(353, "disabled", _isSending);
			builder.AddAttribute(354, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewChatAsync));
			builder.AddAttribute(355, "title", "Start a new chat session");
			builder.AddAttribute(356, "aria-label", "Start new chat session");
			builder.AddMarkupContent(357, "<i class=\"fas fa-plus tw-mr-1\"></i>New Chat");
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Renders the agent log panel, or the button that shows it.
	/// </summary>
	private void RenderLogPanel(RenderTreeBuilder builder)
	{
		// The panel is either fully open or collapsed to a single button; both states keep the
		// right-hand border.
		if (_isLogVisible)
		{
			builder.OpenElement(400, "div");
			builder.AddAttribute(401, "class", "tw-flex tw-flex-col tw-w-80 tw-border-l tw-border-neutral-700 tw-bg-neutral-950");

			builder.OpenElement(402, "div");
			builder.AddAttribute(403, "class", "tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-2 tw-border-b tw-border-neutral-700");
			builder.AddMarkupContent(404, "<span class=\"tw-text-sm tw-font-medium tw-text-neutral-300\">Agent Log</span>");
			builder.OpenElement(405, "div");
			builder.AddAttribute(406, "class", "tw-flex tw-items-center tw-gap-1");

			builder.OpenElement(407, "button");
			builder.AddAttribute(408, "class", "tw-text-neutral-500 hover:tw-text-neutral-200 tw-text-xs tw-p-1");
			builder.AddAttribute(409, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearLog));
			builder.AddAttribute(410, "title", "Clear log");
			builder.AddAttribute(411, "aria-label", "Clear agent log");
			builder.AddMarkupContent(412, "<i class=\"fas fa-trash\"></i>");
			builder.CloseElement();

			builder.OpenElement(413, "button");
			builder.AddAttribute(414, "class", "tw-text-neutral-500 hover:tw-text-neutral-200 tw-text-xs tw-p-1");
			// The lambda flips the field, and Blazor re-renders after the event handler returns.
			builder.AddAttribute(415, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _isLogVisible = false));
			builder.AddAttribute(416, "title", "Hide agent log");
			builder.AddAttribute(417, "aria-label", "Hide agent log");
			builder.AddMarkupContent(418, "<i class=\"fas fa-chevron-right\"></i>");
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(419, "div");
			builder.AddAttribute(420, "id", "mdd-agent-log-content");
			builder.AddAttribute(421, "class", "tw-flex-1 tw-overflow-y-auto tw-p-2 tw-text-xs tw-font-mono");

			// Entries render oldest first; AppendLog caps the list at 500, so the panel never
			// holds more.
			foreach (var entry in _logEntries)
			{
				builder.OpenElement(422, "div");
				builder.AddAttribute(423, "class", "tw-py-0.5 " + entry.CssClass);
				builder.OpenElement(424, "span");
				builder.AddAttribute(425, "class", "tw-text-neutral-500");
				builder.AddContent(426, entry.Timestamp.ToString("HH:mm:ss"));
				builder.CloseElement();
				builder.OpenElement(427, "span");
				builder.AddAttribute(428, "class", "tw-mx-1");
				builder.AddContent(429, "[");
				builder.AddContent(430, entry.Category);
				builder.AddContent(431, "]");
				builder.CloseElement();
				builder.OpenElement(432, "span");
				builder.AddContent(433, entry.Message);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(434, "div");
			builder.AddAttribute(435, "class", "tw-flex tw-flex-col tw-border-l tw-border-neutral-700 tw-bg-neutral-950");
			builder.OpenElement(436, "button");
			builder.AddAttribute(437, "class", "tw-p-2 tw-text-neutral-500 hover:tw-text-neutral-200 tw-transition-colors");
			builder.AddAttribute(438, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _isLogVisible = true));
			builder.AddAttribute(439, "title", "Show agent log");
			builder.AddAttribute(440, "aria-label", "Show agent log");
			builder.AddMarkupContent(441, "<i class=\"fas fa-terminal tw-text-xs\"></i>");
			builder.CloseElement();
			builder.CloseElement();
		}
	}

	/// <summary>
	/// Auto-starts the workflow by injecting an initial prompt to the agent.
	/// </summary>
	private async Task AutoStartWorkflowAsync()
	{
		// Returns on the local-model path, where _agent stays null, and whenever a send is already
		// running.
		if (_agent == null || _isSending)
		{
			return;
		}

		Logger.LogInformation("Auto-starting workflow - injecting initial prompt");
		AppendLog("Info", "Auto-starting workflow...");

		// Set the user input and send - the agent will start the workflow
		_userInput = "Please analyze my database and identify what system it is.";
		// SendMessage consumes and clears _userInput, so this fixed prompt is shown, saved and
		// sent exactly as a typed user message.
		await SendMessage();
	}

	/// <summary>
	/// Initializes the project context from ProjectState.
	/// </summary>
	private Task InitializeProjectContext()
	{
		try
		{
			// The ProjectPath parameter wins over the active project; with neither, no helper is
			// built and _hasProject stays false.
			var projectDir = ProjectPath ?? ProjectState.ActiveProject?.CurrentProjectDirectoryPath;
			if (!string.IsNullOrEmpty(projectDir))
			{
				_projectHelper = new ProjectHelper(projectDir);
				_hasProject = true;

				var project = _projectHelper.GetTransformProject();
				// A project with no data source name gets no connector and no error text, so
				// startup logs the generic no-connection warning.
				if (project != null && !string.IsNullOrWhiteSpace(project.DataSourceName))
				{
					try
					{
						// The inner catch keeps a connector failure from undoing the project load
						// and records text for the startup log.
						_connector = _projectHelper.GetConnector(project);
						_hasDatabaseConnection = _connector != null;
					}
					catch (Exception ex)
					{
						Logger.LogWarning(ex, "Failed to load database connector for {DataSourceName}", project.DataSourceName);
						_hasDatabaseConnection = false;
						_databaseConnectionError = $"Failed to connect to '{project.DataSourceName}': {ex.Message}";
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Errors here leave the flags as far as they were set, e.g. _hasProject true with no
			// connector.
			Logger.LogError(ex, "Error initializing project context");
		}

		// The work is synchronous; a completed task lets OnInitializedAsync await it like the
		// other steps.
		return Task.CompletedTask;
	}

	/// <summary>
	/// Checks if an implementation plan exists and determines the current phase.
	/// </summary>
	private async Task CheckPlanStatusAsync()
	{
		// Without a project there is no plan file to read, so Planning is the only possible phase.
		if (_projectHelper == null)
		{
			_currentPhase = AgentPhase.Planning;
			return;
		}

		try
		{
			// The plan path is fixed to Documentation/ImplementationPlan.md under the project
			// directory; it is later handed to the context and re-read by
			// DetectPhaseTransitionAsync.
			_implementationPlanPath = Path.Combine(
				_projectHelper.CurrentProjectDirectoryPath,
				"Documentation",
				"ImplementationPlan.md");

			if (File.Exists(_implementationPlanPath))
			{
				var content = await File.ReadAllTextAsync(_implementationPlanPath);
				// The text is kept for every agent call. Status matching is exact and
				// case-sensitive: "Status: DRAFT" or "status: approved" stays Planning, while
				// "Status: COMPLETE" enters Executing.
				_implementationPlanContent = content;

				// Check for approved status
				if (_implementationPlanContent.Contains("Status: APPROVED") ||
					_implementationPlanContent.Contains("Status: IN_PROGRESS") ||
					_implementationPlanContent.Contains("Status: COMPLETE"))
				{
					_currentPhase = AgentPhase.Executing;
					Logger.LogInformation("Found approved implementation plan - entering Execution phase");
				}
				else
				{
					_currentPhase = AgentPhase.Planning;
				}
			}
			else
			{
				_currentPhase = AgentPhase.Planning;
			}
		}
		catch (Exception ex)
		{
			// Any read failure falls back to Planning so startup continues.
			Logger.LogWarning(ex, "Error checking plan status, defaulting to Planning phase");
			_currentPhase = AgentPhase.Planning;
		}
	}

	/// <summary>
	/// Initializes the DataDesignerContext, kernel config, and unified agent.
	/// </summary>
	private async Task InitializeAgentAsync()
	{
		try
		{
			// Create context first — needed by both OpenAI and LocalSql paths
			_context = new DataDesignerContext();
			// Without a project the context stays uninitialized but still exists, so the events
			// below and both agent paths always have a context object.
			if (_hasProject && _projectHelper != null)
			{
				var project = _projectHelper.GetTransformProject();
				_context.Initialize(_projectHelper.CurrentProjectDirectoryPath, _connector, project?.DataSourceName);
			}
			// Both handlers are removed in Dispose before the context is disposed.
			_context.FileChanged += OnAgentFileChanged;
			_context.ConnectorChanged += OnConnectorChanged;

			// Get LLM configuration
			var config = await GetKernelConfigAsync();

			// Check if workflow config was passed as a parameter
			_activeWorkflow = WorkflowConfig;

			// Dispatch to LocalSqlAssistant for local GGUF models (simple streaming, no tool calling)
			if (config.Provider == SemanticKernelProviderType.Local)
			{
				// The workflow copy above must come first, because CreateAgent and
				// ConfigureAgentPrompt read _activeWorkflow. The Local branch has no kernel, so
				// plugins, workflow prompts and model switching do not apply there.
				InitializeLocalSqlAssistant(_context);
			}
			else
			{
				// Create unified agent (Kernel-dependent — OpenAI path)
				_agent = CreateAgent(_context, config);
				ConfigureAgentPrompt(_agent, _context);
			}

			if (_hasProject && _projectHelper != null)
			{
				// Skipped without a project, where _implementationPlanPath was never set.
				_context.SetPlanPath(_implementationPlanPath);
			}

			// Restore persisted session if available (skip if caller requested fresh start)
			if (SkipSessionRestore)
			{
				Logger.LogInformation("Session restore skipped - SkipSessionRestore=true");
				// No session exists yet; SendMessage creates one on the first message when a store
				// is present.
				_activeSessionId = null; // Will create new session on first message
			}
			else if (_chatStore != null)
			{
				// Restore runs after the agent exists so the restored history is ready for its
				// first call.
				await RestoreActiveSessionAsync();
			}

			Logger.LogInformation("Unified agent created with model {ModelId}", config.ModelId);
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error initializing agent");
			// Rethrown so OnInitializedAsync's catch shows the failure and keeps _isInitialized
			// false.
			throw;
		}
	}

	/// <summary>
	/// Gets the kernel configuration from the tenant database, falling back to a local model or the valdetor proxy.
	/// </summary>
	private async Task<DataDesignerKernelConfig> GetKernelConfigAsync()
	{
		// Try to get tenant database path - this might not be set in Blazor context
		string? tenantPath = null;
		// Reading the tenant path may throw when no tenant storage is configured; that case falls
		// through to the local and proxy tiers.
		try
		{
			tenantPath = ProjectState.TenantDatabasePath;
		}
		catch (InvalidOperationException)
		{
			// TenantStoragePath not set - will fall back to local model or proxy
			Logger.LogInformation("No tenant storage path set, using valdetor proxy");
		}

		// Tier one reads the tenant database, except when the path ends with the panel's own
		// default database file name, matched case-insensitively, which skips straight to the
		// fallbacks.
		if (tenantPath != null && !tenantPath.EndsWith("valdetorDataDesigner.db", StringComparison.OrdinalIgnoreCase))
		{
			try
			{
				// Create database service for tenant database
				var dbService = new ValdetorDbService();
				// The database service and configuration service are built per call and not kept
				// after the config is returned.
				dbService.InitFullPermissions(tenantPath);

				// Use valdetor.Studio.CoPilot.Services.LlmConfigurationService to read from tenant database
				var llmConfigService = new LlmConfigurationService(dbService);
				// Guid.Empty is passed as the tenant id to every configuration call below.
				var tenantId = Guid.Empty; // Let it use the current tenant from the database context

				// Build the LLM configuration
				var llmConfig = await llmConfigService.BuildLLMConfigurationAsync(tenantId);

				// Get the default model
				var defaultModel = await llmConfigService.GetDefaultTenantModelAsync(tenantId);

				// All three must be present: at least one provider, at least one model and a
				// default model; otherwise execution drops to the local and proxy tiers without an
				// error.
				if (llmConfig?.Providers?.Any() == true && llmConfig.Models?.Any() == true && defaultModel != null)
				{
					// Get the provider for this model
					var provider = await llmConfigService.GetProviderForModelAsync(defaultModel.LlmModelId, tenantId);
					if (provider == null)
					{
						// Thrown inside the try, so it is logged and the method falls back like
						// any other tenant failure.
						throw new InvalidOperationException("Provider not found for model");
					}

					Logger.LogInformation("Using tenant LLM config - Provider: {ProviderName}, Model: {ModelName}", provider.ProviderName, defaultModel.DisplayName);

					// Store current model info for UI display
					_currentModelId = defaultModel.ModelId;
					_currentModelDisplayName = defaultModel.DisplayName;
					_currentProviderName = provider.ProviderName;

					// Map provider type
					var providerNameLower = provider.ProviderName?.ToLowerInvariant() ?? "";
					SemanticKernelProviderType providerType;
					if ((providerNameLower == "azure openai" || providerNameLower == "azureopenai") &&
						!string.IsNullOrWhiteSpace(provider.BaseUrl) &&
						!string.IsNullOrWhiteSpace(provider.ApiKey))
					{
						providerType = SemanticKernelProviderType.AzureOpenAI;
					}
					else if (providerNameLower == "openai")
					{
						providerType = SemanticKernelProviderType.OpenAI;
					}
					else
					{
						providerType = SemanticKernelProviderType.ValdetorProxy;
					}

					// The license key may be null here; it is passed through to the config as is.
					var license = LicenseHelper.GetCurrentLicense();

					// SupportsTemperature is false for ids that IsReasoningModel matches, so such
					// models get no temperature setting.
					var tenantConfig = new DataDesignerKernelConfig
					{
						ModelId = defaultModel.ModelId,
						ApiKey = provider.ApiKey ?? "",
						LicenseKey = license?.Key(),
						Provider = providerType,
						ModelDisplayName = defaultModel.DisplayName,
						ProviderName = provider.ProviderName,
						SupportsTemperature = !IsReasoningModel(defaultModel.ModelId)
					};

					if (providerType == SemanticKernelProviderType.AzureOpenAI)
					{
						// For Azure the model id doubles as the deployment name and the provider's
						// base URL becomes the endpoint.
						tenantConfig.AzureEndpoint = provider.BaseUrl;
						tenantConfig.AzureDeploymentName = defaultModel.ModelId;
					}
					else if (providerType == SemanticKernelProviderType.ValdetorProxy)
					{
						// Proxy providers from the tenant database keep their own base URL rather
						// than the default proxy address.
						tenantConfig.ProxyBaseUrl = provider.BaseUrl;
					}

					return tenantConfig;
				}
			}
			catch (Exception ex)
			{
				// Any tenant failure is logged and execution continues to the local and proxy
				// tiers.
				Logger.LogError(ex, "Error reading LLM configuration from tenant database");
			}
		}

		// Fall back to local LLM if available (skip if disabled)
		if (!CyraNexStaticInfo.LocalLlmDisabled)
		{
			try
			{
				// Tier two looks for a model in the ETL directory's Models folder; only
				// InvalidOperationException from an unset ETL path is caught, so other errors
				// leave this method.
				var localLlmDir = Path.Combine(ProjectState.ETLDirectoryPath, "Models");
				var localConfig = new LocalLlmConfig { ModelDirectory = localLlmDir };
				if (localConfig.IsModelAvailable)
				{
					Logger.LogInformation("Local GGUF model found, using local LLM");
					// The returned config carries the Local provider type, which
					// InitializeAgentAsync routes to the local assistant.
					return DataDesignerKernelConfig.CreateForLocalLlm();
				}
			}
			catch (InvalidOperationException)
			{
				// ProjectState.ETLDirectoryPath not set
			}
		}

		// Fall back to valdetor proxy with license key
		Logger.LogInformation("Using valdetor proxy for LLM configuration");
		// The last tier throws when no license or no models are available, which ends startup with
		// an error.
		return await CreateValdetorProxyConfigAsync();
	}

	/// <summary>
	/// Creates kernel config for valdetor proxy mode using license key and dynamic model discovery.
	/// </summary>
	private async Task<DataDesignerKernelConfig> CreateValdetorProxyConfigAsync()
	{
		// Get license key
		var license = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense();

		// Retry loop for license availability (up to 2 seconds)
		for (int attempt = 1; attempt < 3 && (license == null || string.IsNullOrEmpty(license.Key())); attempt++)
		{
			// Loop runs only while the key is missing: attempts 1 and 2 each wait one second and
			// re-read, so at most three lookups and two seconds of waiting.
			Logger.LogInformation("License not yet available, waiting (attempt {Attempt}/3)", attempt);
			await Task.Delay(1000);
			license = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense();
		}

		if (license == null || string.IsNullOrEmpty(license.Key()))
		{
			// After the retries, a missing key stops startup through InitializeAgentAsync's
			// rethrow.
			throw new InvalidOperationException(
				"No license available for proxy mode. Ensure a valid license is activated.");
		}

		// Discover available models from proxy
		var proxyOptions = new LLMConfigurationBuilder()
			.AddValdetorProxy(license.Key())
			.WithTimeout(TimeSpan.FromMinutes(2))
			.Build();

		// A throwaway service with a two-minute timeout lists the proxy's models; the list becomes
		// both the dropdown and the default choice.
		var proxyService = new LLMService(proxyOptions);
		var discoveredModels = (await proxyService.DiscoverModelsAsync("valdetor-proxy")).ToList();

		if (discoveredModels.Count == 0)
		{
			// An empty list fails startup rather than leaving the panel without a model.
			throw new InvalidOperationException(
				"No LLM models available from valdetor proxy. Please check your license.");
		}

		// Populate available models for UI dropdown
		_availableModels = discoveredModels
			.Select(m => new ModelOption
			{
				ModelId = m.ModelId,
				DisplayName = m.DisplayName ?? m.ModelId,
				IsThinkingModel = IsThinkingModel(m.ModelId) || IsThinkingModel(m.DisplayName ?? "")
			}).ToList();

		// Select default: the first discovered model
		var defaultModel = discoveredModels.First();
		// The first discovered model becomes current. In the options, a null display name falls
		// back to the id, and an id or name containing "thinking" in any case marks the option as
		// a thinking model.
		var modelId = defaultModel.ModelId;
		_currentModelId = modelId;
		_currentModelDisplayName = defaultModel.DisplayName;
		_currentProviderName = "valdetor Proxy";

		// Key is non-null here because the check above already threw for a missing key.
		return DataDesignerKernelConfig.CreateForValdetorProxy(modelId, license.Key()!);
	}

	/// <summary>
	/// Changes the active model by recreating the agent with a new config.
	/// </summary>
	private async Task ChangeModelAsync(string modelId)
	{
		// Empty, unchanged or mid-send requests are ignored.
		if (string.IsNullOrEmpty(modelId) || modelId == _currentModelId || _isSending)
		{
			return;
		}

		_isChangingModel = true;
		// Re-renders first so the select shows as disabled while the new agent is built.
		await InvokeAsync(StateHasChanged);

		try
		{
			var selectedModel = _availableModels.FirstOrDefault(m => m.ModelId == modelId);
			if (selectedModel == null)
			{
				// The id comes from the select's options, so a miss means the list changed since
				// the render.
				AppendLog("Error", $"Model not found: {modelId}");
				return;
			}

			// Get license key
			var license = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense();
			if (license == null || string.IsNullOrEmpty(license.Key()))
			{
				AppendLog("Error", "No license available for model change");
				return;
			}

			// Create new config for selected model
			var newConfig = DataDesignerKernelConfig.CreateForValdetorProxy(modelId, license.Key()!);

			if (_context == null)
			{
				AppendLog("Error", "Agent context not initialized");
				return;
			}

			// Dispose old agent and create new one
			_agent?.Dispose();
			_agent = CreateAgent(_context, newConfig);
			ConfigureAgentPrompt(_agent, _context);

			// Update UI
			_currentModelId = modelId;
			_currentModelDisplayName = selectedModel.DisplayName;

			AppendLog("Info", $"Switched to model: {selectedModel.DisplayName}");
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Failed to change model to {ModelId}", modelId);
			AppendLog("Error", $"Failed to change model: {ex.Message}");
		}
		finally
		{
			// Runs on every exit, including the early returns, so the select is always re-enabled.
			_isChangingModel = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Toggles ERP knowledge retrieval on/off and recreates the agent.
	/// </summary>
	private void OnErpKnowledgeToggled(Microsoft.AspNetCore.Components.ChangeEventArgs e)
	{
		// The flag is stored even when the agent is not rebuilt, e.g. during startup or a send;
		// CreateAgent copies it into the next config.
		_useErpKnowledge = e.Value is true;

		if (_agent == null || _context == null || _isSending)
		{
			return;
		}

		try
		{
			var license = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense();
			if (license == null || string.IsNullOrEmpty(license.Key()))
			{
				// Without a license the new flag is kept but the current agent stays as built.
				return;
			}

			// Builds a proxy config for the current model id, using a fixed fallback id when none
			// was set.
			var newConfig = DataDesignerKernelConfig.CreateForValdetorProxy(
				_currentModelId ?? "gpt-4o-mini", license.Key()!);
			_agent.Dispose();
			_agent = CreateAgent(_context, newConfig);
			ConfigureAgentPrompt(_agent, _context);
			AppendLog("Info", $"ERP Knowledge: {(_useErpKnowledge ? "enabled" : "disabled")}");
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Failed to toggle ERP knowledge");
			// A failed rebuild is logged; the flag keeps its new value either way.
			AppendLog("Error", $"Failed to toggle ERP knowledge: {ex.Message}");
		}
	}

	/// <summary>
	/// Creates a pre-configured agent with tenant database integration.
	/// </summary>
	private DataDesignerUnifiedAgent CreateAgent(IDataDesignerContext context, DataDesignerKernelConfig config)
	{
		// Mutates the passed config so every agent built here, at startup or on rebuild, picks up
		// the current toggle.
		config.UseErpKnowledge = _useErpKnowledge;
		// The agent receives the tenant database factory, the log handler and the plugin hook as
		// delegates, and every agent built here runs with AutonomousMode on.
		return new DataDesignerUnifiedAgent(context, config, Mode, GetTenantDatabase, HandleAgentLogEntry, ConfigureAgentPlugins)
		{
			AutonomousMode = true
		};
	}

	/// <summary>
	/// Initializes the local GGUF SQL assistant (no Kernel, no tool calling).
	/// </summary>
	private void InitializeLocalSqlAssistant(IDataDesignerContext context)
	{
		// Same Models folder that GetKernelConfigAsync probed when it chose the Local provider.
		var localLlmDir = Path.Combine(ProjectState.ETLDirectoryPath, "Models");
		var localConfig = new valdetor.LocalLlm.LocalLlmConfig { ModelDirectory = localLlmDir };

		// If the model is gone since the probe, startup still finishes but the chat area shows
		// this error and neither assistant exists, so SendMessage returns at once.
		if (!localConfig.IsModelAvailable)
		{
			Logger.LogWarning("Local model not available");
			_errorMessage = "Local model not found. Import a model using the Local Model Setup page.";
			return;
		}

		var localService = new valdetor.LocalLlm.LocalLlmService(
			localConfig,
			LoggerFactory.CreateLogger<valdetor.LocalLlm.LocalLlmService>());
		// Loads the model synchronously on the startup path, so the panel stays on the spinner
		// until loading ends.
		localService.LoadModel();

		_localSqlAssistant = new LocalSqlAssistant(context, localService, HandleAgentLogEntry);
		_isLocalModel = true;
		_currentModelDisplayName = "Local Model (Qwen 3.5 9B)";
		_currentProviderName = "LLamaSharp";
		// Fixed labels for the header and log; this id is never in _availableModels, so no model
		// select appears.
		_currentModelId = "local-gguf";

		Logger.LogInformation("Local SQL assistant initialized");
	}

	/// <summary>
	/// Invokes the local SQL assistant (no history trimming).
	/// </summary>
	private async Task<UnifiedAgentResult> InvokeLocalAssistantAsync(
		string userMessage, ChatHistory history, CancellationToken ct)
	{
		var result = new UnifiedAgentResult();
		var startTime = DateTime.UtcNow;

		// Only the final response and errors are kept from the stream; other events are ignored,
		// and Success is only ever set to false here.
		await foreach (var evt in _localSqlAssistant!.RunAsync(userMessage, history, ct))
		{
			if (evt is ResponseCompleteEvent rce)
			{
				result.Response = rce.FullResponse;
				result.TotalToolCalls = 0; // No tool calling in this path
			}
			else if (evt is ErrorEvent errEvt)
			{
				result.Success = false;
				result.ErrorMessage = errEvt.Message;
			}
		}

		// Duration spans the whole stream, from before the first event to after the last.
		result.Duration = DateTime.UtcNow - startTime;
		return result;
	}

	/// <summary>
	/// Handles log entries from the unified agent.
	/// </summary>
	private void HandleAgentLogEntry(AgentLogEntry entry)
	{
		// InvokeAsync runs the update on the renderer's dispatcher whatever thread the agent calls
		// from; the task is not awaited, so rendering and scrolling do not hold up the agent.
		InvokeAsync(async () =>
		{
			if (_disposed) return;

			// Show tool calls in chat as they happen (with ... as placeholder for results)
			if (entry.Category == "Tool Call")
			{
				// A tool call adds a bubble ending in "..." as a placeholder, e.g. a message "list
				// tables" becomes "[list tables] ...".
				var content = $"[{entry.Message}] ...";
				_chatMessages.Add(new ChatBubbleMessage { Role = "tool", Content = content });
				await TrySaveMessageAsync("tool", content);
			}
			else if (entry.Category == "Tool Result")
			{
				// Update the last tool message to include the result
				var lastTool = _chatMessages.LastOrDefault(m => m.Role == "tool");
				// Only a tool bubble still ending in "..." is filled in; a result with no pending
				// placeholder goes only to the log.
				if (lastTool != null && lastTool.Content.EndsWith("..."))
				{
					// Long results are cut for the bubble: a 250-character result shows its first
					// 200 characters plus "...".
					var resultPreview = entry.Message.Length > 200
						? entry.Message.Substring(0, 200) + "..."
						: entry.Message;
					lastTool.Content = lastTool.Content.Replace("...", "\n" + resultPreview);
				}
			}

			// Every entry also reaches the side log, where AppendLog applies its own 200-character
			// cut.
			AppendLog(entry.Category, entry.Message);
			StateHasChanged();
			await ScrollChatToBottom();
		});
	}

	/// <summary>
	/// Configures additional plugins for the agent (called when recreating agent).
	/// </summary>
	private void ConfigureAgentPlugins(Microsoft.SemanticKernel.Kernel kernel)
	{
		// Add workflow plugin if workflow is configured
		if (_activeWorkflow != null)
		{
			// Runs on every agent build, including model changes and the ERP toggle; the plugin
			// gets this panel's gate, data and file-save callbacks and shares the live
			// _activeWorkflow object.
			var workflowPlugin = new WorkflowPlugin(
				_activeWorkflow,
				result => OnWorkflowGateAdvanced(result),
				(field, value) => OnWorkflowDataCollected(field, value),
				SaveDocumentationFileAsync);

			// Registered under the name "Workflow"; consumer plugins from
			// ConfigureAdditionalPlugins are added to the same kernel right after.
			kernel.Plugins.AddFromObject(workflowPlugin, "Workflow");
		}

		// Call consumer-supplied callback to register additional plugins (e.g., EventLogSettingsPlugin)
		ConfigureAdditionalPlugins?.Invoke(kernel);
	}

	/// <summary>
	/// Configures the system prompt for the agent.
	/// Uses workflow-provided prompt if available, otherwise constructs from context.
	/// </summary>
	private void ConfigureAgentPrompt(DataDesignerUnifiedAgent agent, valdetor.SemanticKernel.DataDesigner.Context.IDataDesignerContext context)
	{
		// Precedence: workflow prompt, then CustomSystemPrompt, then the Database-mode prompt; ETL
		// mode with no custom prompt leaves the agent's prompt property untouched.
		if (_activeWorkflow != null)
		{
			// The context summary is embedded in the prompt text when the agent is built and again
			// when a gate advances.
			agent.CustomSystemPrompt = AIEventLogBuilderWorkflow.GetSystemPrompt(
				_activeWorkflow,
				context.GetContextSummary());
			return;
		}

		if (!string.IsNullOrEmpty(CustomSystemPrompt))
		{
			agent.CustomSystemPrompt = CustomSystemPrompt;
			return;
		}

		// Mode-based prompt selection
		if (Mode == AgentMode.Database)
		{
			agent.CustomSystemPrompt = DataDesignerAgentPrompts.GetDatabaseAssistantPrompt(context.GetContextSummary());
		}
	}

	/// <summary>
	/// Checks if a model ID is a thinking/reasoning model.
	/// </summary>
	private static bool IsThinkingModel(string modelIdOrName) =>
		modelIdOrName.Contains("thinking", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Checks if a model is a reasoning model (o1, o3, o4) that doesn't support temperature.
	/// </summary>
	private static bool IsReasoningModel(string modelId)
	{
		// Lower-cases then checks substrings, so "O3-Mini" matches and gets no temperature, while
		// "gpt-4" does not match.
		var lowerModelId = modelId.ToLowerInvariant();
		return lowerModelId.Contains("o1") || lowerModelId.Contains("o3") || lowerModelId.Contains("o4");
	}

	/// <summary>
	/// Persists one message to the active session, doing nothing when disposed, without a store or
	/// without a session; only ObjectDisposedException is swallowed, so other store errors reach
	/// the caller.
	/// </summary>
	private async Task TrySaveMessageAsync(string role, string content, int promptTokens = 0, int completionTokens = 0, int totalTokens = 0)
	{
		if (_disposed || _chatStore == null || _activeSessionId == null) return;
		try
		{
			await _chatStore.AddMessageAsync(_activeSessionId, role, content, promptTokens, completionTokens, totalTokens);
		}
		catch (ObjectDisposedException)
		{
			// Component disposed mid-save (navigation during active streaming)
		}
	}

	/// <summary>
	/// Handles keyboard events in the chat input.
	/// </summary>
	private async Task HandleKeyDown(KeyboardEventArgs e)
	{
		// Shift+Enter is not handled, so the textarea keeps its newline; plain Enter sends only
		// with non-blank input and no send running.
		if (e.Key == "Enter" && !e.ShiftKey && !_isSending && !string.IsNullOrWhiteSpace(_userInput))
		{
			await SendMessage();
		}
	}

	/// <summary>
	/// Handles model selection change from the native select element.
	/// </summary>
	private async Task OnModelSelected(ChangeEventArgs e)
	{
		// A null or empty value from the select is ignored.
		var modelId = e.Value?.ToString();
		if (!string.IsNullOrEmpty(modelId))
		{
			await ChangeModelAsync(modelId);
		}
	}

	/// <summary>
	/// Sends a message to the agent and processes the response.
	/// </summary>
	private async Task SendMessage()
	{
		// Needs finished startup, one of the two assistants, no running send and non-blank input;
		// every other call returns silently.
		if (!_isInitialized || ((_agent == null && _localSqlAssistant == null) || _isSending || string.IsNullOrWhiteSpace(_userInput)))
		{
			return;
		}

		// The trimmed text is sent; clearing the input before any await lets the next render show
		// an empty box.
		var userMessage = _userInput.Trim();
		_userInput = string.Empty;
		_isSending = true;

		// Disposes any leftover source; a fresh one per send means an earlier Stop cannot cancel
		// this call.
		_cancellationTokenSource?.Dispose();
		_cancellationTokenSource = new CancellationTokenSource();
		var cancellationToken = _cancellationTokenSource.Token;

		try
		{
			// Auto-create session on first message if needed
			if (_chatStore != null && _activeSessionId == null)
			{
				var modeStr = Mode.ToString();
				// The first message creates an untitled session and refreshes the sidebar so it
				// appears.
				_activeSessionId = await _chatStore.CreateSessionAsync(modeStr, null, _currentModelId);
				await RefreshSessionListAsync();
			}

			// Add user message to chat
			_chatMessages.Add(new ChatBubbleMessage { Role = "user", Content = userMessage });
			// Usage is estimated from the new user text before the reply arrives.
			RecalculateContextUsage();
			await TrySaveMessageAsync("user", userMessage);
			await InvokeAsync(StateHasChanged);
			await ScrollChatToBottom();

			AppendLog("User", userMessage.Length > 80
				? userMessage.Substring(0, 80) + "..."
				: userMessage);

			// Invoke the unified agent or local assistant
			UnifiedAgentResult result;
			// The local path is taken first when flagged; the agent path also gets the phase and
			// plan text, so a phase change applies from the next send.
			if (_isLocalModel && _localSqlAssistant != null)
			{
				result = await InvokeLocalAssistantAsync(userMessage, _conversationHistory, cancellationToken);
			}
			else if (_agent != null)
			{
				result = await _agent.InvokeAsync(
					userMessage,
					_conversationHistory,
					_currentPhase,
					_implementationPlanContent,
					cancellationToken);
			}
			else
			{
				// Reached only when neither assistant exists; the finally block still resets the
				// send state.
				return;
			}

			// Check for disposal or cancellation after agent call
			if (_disposed || cancellationToken.IsCancellationRequested)
			{
				// After disposal or Stop the result is dropped; the finally block still runs.
				return;
			}

			// Add result to chat history
			if (result.Success && !string.IsNullOrEmpty(result.Response))
			{
				// A successful but empty reply adds nothing to the chat, log or store.
				var assistantMessage = new ChatBubbleMessage
				{
					Role = "assistant",
					Content = result.Response,
					PromptTokens = result.PromptTokens,
					CompletionTokens = result.CompletionTokens,
					TotalTokens = result.TotalTokens
				};
				_chatMessages.Add(assistantMessage);

				RecalculateContextUsage();

				// Update current context from the most recent LLM call
				if (result.PromptTokens > 0)
				{
					// A reported prompt count replaces the summed estimate with this call's size:
					// prompt 30,000 plus completion 2,000 gives 32,000, which is 25 percent of
					// 128,000.
					_currentContextTokens = result.PromptTokens + result.CompletionTokens;
					_contextUsagePercent = _maxContextTokens > 0
						? Math.Min(100.0, (_currentContextTokens / (double)_maxContextTokens) * 100.0)
						: 0;
				}

				// The log keeps only the first 80 characters plus "...".
				AppendLog("Assistant", result.Response.Length > 80
					? result.Response.Substring(0, 80) + "..."
					: result.Response);

				if (result.TotalTokens > 0)
				{
					AppendLog("Tokens", $"Prompt: {result.PromptTokens:N0}, Completion: {result.CompletionTokens:N0}, Total: {result.TotalTokens:N0}");
				}

				// Saved with token counts so restored bubbles show them, and before the phase
				// check so the reply is stored even if reading the plan file throws.
				await TrySaveMessageAsync("assistant", result.Response, result.PromptTokens, result.CompletionTokens, result.TotalTokens);

				// Check for phase transition
				await DetectPhaseTransitionAsync(result.Response);

				// Re-renders after the phase check so a transition notice appears together with
				// the reply.
				await InvokeAsync(StateHasChanged);
				await ScrollChatToBottom();
			}
			else if (!result.Success)
			{
				// A failed result gets an error bubble that is also saved under the "error" role,
				// so it is shown again on restore.
				var errorMessage = $"Error: {result.ErrorMessage}";
				_chatMessages.Add(new ChatBubbleMessage { Role = "error", Content = errorMessage });
				AppendLog("Error", result.ErrorMessage ?? "Unknown error");
				await TrySaveMessageAsync("error", errorMessage);
				await InvokeAsync(StateHasChanged);
				await ScrollChatToBottom();
			}
		}
		catch (OperationCanceledException)
		{
			// The cancellation note is shown but not saved to the store.
			_chatMessages.Add(new ChatBubbleMessage { Role = "assistant", Content = "Operation cancelled by user." });
			AppendLog("Info", "Agent stopped by user");
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error sending message");
			var errorMessage = $"Error: {ex.Message}";
			// Other exceptions show an error bubble that is not saved to the store.
			_chatMessages.Add(new ChatBubbleMessage { Role = "error", Content = errorMessage });
			AppendLog("Error", ex.Message);
		}
		finally
		{
			// Runs on every exit, including the early returns, so the inputs re-enable and the
			// token source is released.
			_isSending = false;
			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = null;
			await InvokeAsync(StateHasChanged);
			await ScrollChatToBottom();
		}
	}

	/// <summary>
	/// Detects phase transitions based on agent response.
	/// </summary>
	private async Task DetectPhaseTransitionAsync(string response)
	{
		// Empty replies cannot signal anything, so the plan file is not read.
		if (string.IsNullOrEmpty(response))
		{
			return;
		}

		// Check if implementation plan was created/updated
		if (_currentPhase == AgentPhase.Planning)
		{
			// First check for implementation plan via file read
			if (_implementationPlanPath != null && File.Exists(_implementationPlanPath))
			{
				// While planning, the file is re-read after each reply; only a changed file with
				// APPROVED or IN_PROGRESS starts the full transition with its chat notice.
				var content = await File.ReadAllTextAsync(_implementationPlanPath);
				if (content != _implementationPlanContent)
				{
					_implementationPlanContent = content;

					if (content.Contains("Status: APPROVED") || content.Contains("Status: IN_PROGRESS"))
					{
						await TransitionToExecutionPhaseAsync();
					}
				}
			}

			// Check if user approved the plan (phase transition signal from agent response)
			// when implementation plan exists
			var transitionPhrases = new[]
			{
				"plan is complete",
				"plan is approved",
				"ready to execute",
				"execute it autonomously",
				"begin execution",
				"starting execution phase"
			};

			// Lower-cased substring match, e.g. "The Plan Is Approved." contains "plan is
			// approved"; a hit only re-reads the plan file, so the phase changes only if the file
			// carries an accepted status, and no chat notice is added here.
			var lowerResponse = response.ToLowerInvariant();
			if (transitionPhrases.Any(phrase => lowerResponse.Contains(phrase)))
			{
				await CheckPlanStatusAsync();
			}
		}
	}

	/// <summary>
	/// Transitions from Planning to Execution phase.
	/// </summary>
	private async Task TransitionToExecutionPhaseAsync()
	{
		// Repeated calls after the switch do nothing.
		if (_currentPhase == AgentPhase.Executing)
		{
			return;
		}

		// Re-reads the file under CheckPlanStatusAsync's rule, which also accepts COMPLETE.
		await CheckPlanStatusAsync();

		if (_currentPhase == AgentPhase.Executing)
		{
			AppendLog("Info", "PHASE TRANSITION: Planning -> Executing");

			// The notice is shown only; it is not saved to the store or added to the LLM history.
			_chatMessages.Add(new ChatBubbleMessage
			{
				Role = "assistant",
				Content = "[PHASE: EXECUTING] The Implementation Plan is approved. I will now work autonomously to build your event log."
			});

			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Cancels the current agent operation.
	/// </summary>
	private void StopAgent()
	{
		// Only signals the token; SendMessage's catch or its post-call check handles the outcome,
		// and its finally block clears _isSending.
		if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
		{
			AppendLog("Info", "Stopping agent...");
			_cancellationTokenSource.Cancel();
		}
	}

	/// <summary>
	/// Starts a fresh conversation by clearing chat history and creating a new session.
	/// </summary>
	private async Task NewChatAsync()
	{
		// Resets display, LLM history and usage; _hasRestoredSession is cleared so the header
		// drops its Session Restored badge.
		_chatMessages.Clear();
		_conversationHistory = new ChatHistory();
		_currentContextTokens = 0;
		_contextUsagePercent = 0;
		_hasRestoredSession = false;

		if (_chatStore != null)
		{
			var modeStr = Mode.ToString();
			// A store always gets a new session that receives later saves; the previous session is
			// left in the store.
			_activeSessionId = await _chatStore.CreateSessionAsync(modeStr, null, _currentModelId);
			await RefreshSessionListAsync();
		}

		// The welcome is shown but not saved, so it does not reappear when this session is
		// restored.
		var welcomeMessage = BuildWelcomeMessage();
		_chatMessages.Add(new ChatBubbleMessage { Role = "assistant", Content = welcomeMessage });
		RecalculateContextUsage();
		AppendLog("Info", "New chat started");
	}

	/// <summary>
	/// Exports the conversation as a JSON file to the project's Documentation folder.
	/// </summary>
	private async Task ExportConversation()
	{
		try
		{
			// Each message keeps only role, content and a round-trip ("o") timestamp; token counts
			// are not exported.
			var exportData = JsonSerializer.Serialize(_chatMessages.Select(m => new
			{
				role = m.Role,
				content = m.Content,
				timestamp = m.Timestamp.ToString("o")
			}), new JsonSerializerOptions { WriteIndented = true });

			// Named by local time to the second; two exports in the same second share a name and
			// the later one overwrites the earlier.
			var fileName = $"mdd-agent-export-{DateTime.Now:yyyyMMdd-HHmmss}.json";

			// Without a project nothing is written and nothing is logged.
			if (_hasProject && _projectHelper != null)
			{
				var settingsDir = Path.Combine(_projectHelper.CurrentProjectDirectoryPath, "Documentation");
				var exportPath = Path.Combine(settingsDir, fileName);
				var directory = Path.GetDirectoryName(exportPath);
				if (directory != null)
				{
					// Creating an existing folder is a no-op, so this is harmless on repeat
					// exports.
					Directory.CreateDirectory(directory);
				}
				await File.WriteAllTextAsync(exportPath, exportData);
				AppendLog("Info", $"Exported to {fileName}");
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error exporting conversation");
			AppendLog("Error", $"Export failed: {ex.Message}");
		}
	}

	/// <summary>
	/// Called when a workflow gate advances.
	/// </summary>
	private void OnWorkflowGateAdvanced(GateAdvanceResult result)
	{
		// Called by the workflow plugin during an agent call; the update is marshalled with
		// InvokeAsync and not awaited.
		InvokeAsync(async () =>
		{
			if (_disposed) return;

			// Failed advances add nothing to the chat but are still forwarded to OnGateAdvanced
			// below.
			if (result.Success)
			{
				var gateMessage = $"Completed: {result.CompletedGateName}";
				_chatMessages.Add(new ChatBubbleMessage { Role = "gate", Content = gateMessage });
				await TrySaveMessageAsync("gate", gateMessage);

				AppendLog("Gate", $"Completed: {result.CompletedGateName}");

				if (result.WorkflowComplete)
				{
					AppendLog("Workflow", "All gates completed!");

					if (_activeWorkflow != null)
					{
						// The consumer receives the workflow's collected-data dictionary once the
						// last gate completes.
						await OnWorkflowComplete.InvokeAsync(_activeWorkflow.CollectedData);
					}
				}
				else if (!string.IsNullOrEmpty(result.NextGateName))
				{
					AppendLog("Gate", $"Now on: {result.NextGateName}");
				}

				// Update the agent's system prompt with the new gate context
				if (_activeWorkflow != null && _agent != null && _context != null)
				{
					// Rebuilding the prompt lets the next agent turn see the new current gate.
					_agent.CustomSystemPrompt = AIEventLogBuilderWorkflow.GetSystemPrompt(
						_activeWorkflow,
						_context.GetContextSummary());
				}
			}

			// Forwarded for every result, successful or not, after the panel's own updates.
			await OnGateAdvanced.InvokeAsync(result);
			StateHasChanged();
			await ScrollChatToBottom();
		});
	}

	/// <summary>
	/// Called when data is collected via the workflow.
	/// </summary>
	private void OnWorkflowDataCollected(string fieldName, object value)
	{
		// Logs the field and value, then forwards them as a tuple to the consumer.
		InvokeAsync(async () =>
		{
			AppendLog("Data", $"{fieldName} = {value}");
			await OnDataCollected.InvokeAsync((fieldName, value));
			StateHasChanged();
		});
	}

	/// <summary>
	/// Saves a documentation file from the agent.
	/// </summary>
	private async Task<string> SaveDocumentationFileAsync(string filename, string content)
	{
		// Errors come back as text rather than exceptions so the agent's tool call sees the
		// outcome.
		if (_projectHelper == null)
		{
			return "No project open";
		}

		try
		{
			var docsDir = Path.Combine(_projectHelper.CurrentProjectDirectoryPath, "Documentation");
			var docsRoot = Path.GetFullPath(docsDir);
			// Resolving the full path collapses ".." segments before the check, so "../other.md"
			// lands beside the Documentation folder and is rejected, while "notes.md" stays
			// inside.
			var filePath = Path.GetFullPath(Path.Combine(docsRoot, filename));
			// The trailing separator makes a sibling such as "DocumentationOld" fail the prefix
			// test.
			var rootPrefix = Path.EndsInDirectorySeparator(docsRoot)
				? docsRoot
				: docsRoot + Path.DirectorySeparatorChar;
			// Windows paths compare case-insensitively, other systems exactly.
			var pathComparison = OperatingSystem.IsWindows()
				? StringComparison.OrdinalIgnoreCase
				: StringComparison.Ordinal;
			if (!filePath.StartsWith(rootPrefix, pathComparison))
			{
				Logger.LogWarning("Rejected documentation file name outside the Documentation folder: {Filename}", filename);
				return "Error: The file name must refer to a file inside the Documentation folder.";
			}

			// Only the Documentation folder itself is created, so a name with a missing subfolder
			// ends in the error return.
			Directory.CreateDirectory(docsDir);
			await File.WriteAllTextAsync(filePath, content);

			AppendLog("Info", $"Saved documentation: {filename}");
			// The full resolved path is returned to the plugin on success.
			return filePath;
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error saving documentation file {Filename}", filename);
			return $"Error: {ex.Message}";
		}
	}

	/// <summary>
	/// Initializes the ChatHistoryStore for persistent chat history.
	/// </summary>
	private async Task InitializeChatStoreAsync()
	{
		// Same path precedence as InitializeProjectContext; with no path there is no store and no
		// sidebar.
		var projectPath = ProjectPath ?? ProjectState.ActiveProject?.CurrentProjectDirectoryPath;
		if (string.IsNullOrEmpty(projectPath)) return;

		try
		{
			var storeLogger = LoggerFactory.CreateLogger<ChatHistoryStore>();
			_chatStore = new ChatHistoryStore(projectPath, storeLogger);
			// The store must finish initializing before the legacy import or any session call.
			await _chatStore.InitializeAsync();

			// Auto-import legacy session if it exists
			var legacySessionPath = Path.Combine(projectPath, ".agent-session.json");
			if (File.Exists(legacySessionPath))
			{
				// The legacy file is imported as an ETL session whatever the panel's Mode is.
				await _chatStore.ImportFromJsonSessionAsync(legacySessionPath, AgentMode.ETL.ToString());
				AppendLog("Info", "Imported legacy session into chat history");
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Failed to initialize ChatHistoryStore");
			// Any failure disables persistence and the sidebar instead of failing startup.
			_chatStore = null;
		}
	}

	/// <summary>
	/// Restores the active chat session on startup.
	/// </summary>
	private async Task RestoreActiveSessionAsync()
	{
		if (_chatStore == null) return;

		var modeStr = Mode.ToString();
		// The active session is tracked per mode, so Database and ETL panels restore separate
		// conversations.
		var activeSession = await _chatStore.GetActiveSessionAsync(modeStr);

		if (activeSession == null)
		{
			// No session — create one
			_activeSessionId = await _chatStore.CreateSessionAsync(modeStr, null, _currentModelId);
			// Without an active session, one is created so that saves have a target.
			await RefreshSessionListAsync();
			return;
		}

		_activeSessionId = activeSession.SessionId;

		// Load messages for display
		var storedMessages = await _chatStore.GetMessagesAsync(activeSession.SessionId);
		if (storedMessages.Count > 0)
		{
			int restoredCount = 0;
			foreach (var m in storedMessages)
			{
				// Blank messages and roles outside the five shown kinds are skipped, e.g. a stored
				// "System" message becomes "system" and is not displayed.
				if (!string.IsNullOrWhiteSpace(m.Content))
				{
					var role = m.Role.ToLowerInvariant();
					if (role == "user" || role == "assistant" || role == "tool" ||
						role == "gate" || role == "error")
					{
						_chatMessages.Add(new ChatBubbleMessage
						{
							Role = role,
							Content = m.Content,
							Timestamp = m.Timestamp,
							PromptTokens = m.PromptTokens,
							CompletionTokens = m.CompletionTokens,
							TotalTokens = m.TotalTokens
						});
						restoredCount++;
					}
				}
			}

			if (restoredCount > 0)
			{
				// Load conversation history for LLM
				_conversationHistory = await _chatStore.GetMessagesForLlmAsync(activeSession.SessionId);
				_hasRestoredSession = true;
				RecalculateContextUsage();
				AppendLog("Info", $"Restored session '{activeSession.Title}' with {restoredCount} messages");
			}
		}

		// Refreshes the sidebar whether or not any messages were restored.
		await RefreshSessionListAsync();
	}

	/// <summary>
	/// Switches to a different chat session.
	/// </summary>
	private async Task SwitchSessionAsync(string sessionId)
	{
		// Ignored without a store, during a send, or for the session already open.
		if (_chatStore == null || _isSending || sessionId == _activeSessionId) return;

		var modeStr = Mode.ToString();
		// Marked active in the store so the next startup restores this session.
		await _chatStore.SetActiveSessionAsync(modeStr, sessionId);
		_activeSessionId = sessionId;

		_chatMessages.Clear();
		_conversationHistory = new ChatHistory();
		_currentContextTokens = 0;
		_contextUsagePercent = 0;

		var storedMessages = await _chatStore.GetMessagesAsync(sessionId);
		foreach (var m in storedMessages)
		{
			if (!string.IsNullOrWhiteSpace(m.Content))
			{
				var role = m.Role.ToLowerInvariant();
				if (role == "user" || role == "assistant" || role == "tool" ||
					role == "gate" || role == "error")
				{
					_chatMessages.Add(new ChatBubbleMessage
					{
						Role = role, Content = m.Content, Timestamp = m.Timestamp,
						PromptTokens = m.PromptTokens, CompletionTokens = m.CompletionTokens,
						TotalTokens = m.TotalTokens
					});
				}
			}
		}

		// Unlike startup restore, the LLM history is loaded whether or not any bubble passed the
		// role filter.
		_conversationHistory = await _chatStore.GetMessagesForLlmAsync(sessionId);
		RecalculateContextUsage();
		// The Session Restored badge follows whether the switched-to session has any visible
		// messages.
		_hasRestoredSession = _chatMessages.Count > 0;

		await RefreshSessionListAsync();
		// The log shows only the first eight characters of the id.
		AppendLog("Info", $"Switched to session: {sessionId[..8]}...");
		await InvokeAsync(StateHasChanged);
		await ScrollChatToBottom();
	}

	/// <summary>
	/// Deletes a chat session and creates a new one if it was the active session.
	/// </summary>
	private async Task DeleteSessionAsync(string sessionId)
	{
		if (_chatStore == null || _isSending) return;
		// Deleting the open session goes through NewChatAsync, which starts a replacement session
		// and welcome.
		await _chatStore.DeleteSessionAsync(sessionId);

		if (sessionId == _activeSessionId)
		{
			await NewChatAsync();
		}

		await RefreshSessionListAsync();
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Toggles the session sidebar visibility.
	/// </summary>
	private void ToggleSessionList()
	{
		_showSessionList = !_showSessionList;
	}

	/// <summary>
	/// Refreshes the session list for the sidebar.
	/// </summary>
	private async Task RefreshSessionListAsync()
	{
		if (_chatStore == null) return;
		// Only sessions of the current Mode are listed.
		var sessions = await _chatStore.ListSessionsAsync(Mode.ToString());
		_sessionList = sessions;
	}

	/// <summary>
	/// Gets a tenant database for the agent tools.
	/// </summary>
	private ValdetorDataDesignerDatabase GetTenantDatabase()
	{
		// Handed to the agent as a factory; each call opens a new database over the tenant path,
		// read at call time.
		return new ValdetorDataDesignerDatabase(ProjectState.TenantDatabasePath);
	}

	/// <summary>
	/// Gets the current gate description for display.
	/// </summary>
	private string GetCurrentGateDescription()
	{
		if (_activeWorkflow?.CurrentGate == null)
		{
			return "Workflow complete";
		}

		// The zero-based index is shown one-based, so index 0 reads "Gate 1: " followed by the
		// gate name.
		return $"Gate {_activeWorkflow.CurrentGateIndex + 1}: {_activeWorkflow.CurrentGate.Name}";
	}

	/// <summary>
	/// Builds the welcome message based on mode.
	/// </summary>
	private string BuildWelcomeMessage()
	{
		// Builds Markdown text that the bubble pipeline renders; the wording depends on mode,
		// project, connection and phase.
		var sb = new System.Text.StringBuilder();

		if (Mode == AgentMode.Database)
		{
			sb.AppendLine("Hello! I'm your Database Assistant.");
			sb.AppendLine();
			sb.AppendLine("I can help you explore your database schema, run queries, and understand your data.");
			sb.AppendLine();

			// Database mode suggests sample requests only with both a project and a connection.
			if (_hasProject && _hasDatabaseConnection)
			{
				sb.AppendLine("Your database is connected. Try asking me to:");
				sb.AppendLine("- List all tables");
				sb.AppendLine("- Show the schema of a specific table");
				sb.AppendLine("- Search for tables or columns by name");
				sb.AppendLine("- Run a SQL query");
			}
			else if (_hasProject && !_hasDatabaseConnection)
			{
				sb.AppendLine("**Note:** No database connection found. Please configure a data source in your project to enable schema exploration.");
			}
			else
			{
				sb.AppendLine("**Note:** No project is currently open. Please open or create a project first to enable all features.");
			}
		}
		else
		{
			// ETL mode
			sb.AppendLine("Hello! I'm your ETL SQL Query Assistant.");
			sb.AppendLine();
			sb.AppendLine("I help you transform your database into a process mining event log using a two-phase workflow.");
			sb.AppendLine();

			if (_hasProject && _hasDatabaseConnection)
			{
				// In ETL mode the execution text wins over the existing-scripts text when both
				// would apply.
				if (_currentPhase == AgentPhase.Executing)
				{
					sb.AppendLine("**Current Phase: EXECUTING**");
					sb.AppendLine();
					sb.AppendLine("You have an approved Implementation Plan. I will work autonomously to build your event log.");
					sb.AppendLine();
					sb.AppendLine("Just say **\"go\"** or **\"start\"** and I'll begin working.");
				}
				else if (HasExistingScripts())
				{
					sb.AppendLine("**Current Phase: PLANNING**");
					sb.AppendLine();
					sb.AppendLine("I see this project already has scripts. I can help you:");
					sb.AppendLine("- Review or modify existing queries");
					sb.AppendLine("- Add new activities");
					sb.AppendLine("- Validate and rebuild the event log");
					sb.AppendLine();
					sb.AppendLine("**What would you like to do?**");
				}
				else
				{
					sb.AppendLine("**Current Phase: PLANNING**");
					sb.AppendLine();
					sb.AppendLine("**Phase 1: Planning (current)**");
					sb.AppendLine("- I'll interview you to understand your data and process");
					sb.AppendLine("- Together we'll build an **Implementation Plan** document");
					sb.AppendLine();
					sb.AppendLine("**Phase 2: Execution (after plan approval)**");
					sb.AppendLine("- I'll work autonomously using the approved plan");
					sb.AppendLine();
					sb.AppendLine("Let's start! **What ERP or database system does your data come from?**");
				}
			}
			else if (_hasProject && !_hasDatabaseConnection)
			{
				sb.AppendLine("**Note:** No database connection found. Please configure a data source in your project to enable schema exploration.");
			}
			else
			{
				sb.AppendLine("**Note:** No project is currently open. Please open or create a project first to enable all features.");
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// Checks if the project has existing scripts.
	/// </summary>
	private bool HasExistingScripts()
	{
		if (_projectHelper == null)
		{
			return false;
		}

		try
		{
			// Any case attribute or activity file counts as existing scripts; any exception counts
			// as none.
			var caseFiles = _projectHelper.GetCaseAttributeFiles().ToList();
			var activityFiles = _projectHelper.GetActivityFiles().ToList();
			return caseFiles.Count > 0 || activityFiles.Count > 0;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Handles file changes from agent tools.
	/// </summary>
	private void OnAgentFileChanged(string filePath)
	{
		// Raised by agent tools through the context, possibly off the renderer's thread, hence the
		// InvokeAsync; only a log line results.
		InvokeAsync(() =>
		{
			AppendLog("Info", $"File updated: {Path.GetFileName(filePath)}");
		});
	}

	/// <summary>
	/// Handles connector state changes from the agent's database tools.
	/// Updates chat panel state so other components (Phase Tracker, Execute Step) can react.
	/// </summary>
	private void OnConnectorChanged(string dataSourceName, bool isConnected)
	{
		InvokeAsync(() =>
		{
			// A connect refreshes _connector from the context; a disconnect only clears the flag,
			// then the panel re-renders.
			_hasDatabaseConnection = isConnected;
			if (isConnected && _context != null)
			{
				_connector = _context.Connector;
			}

			var status = isConnected ? $"Connected to '{dataSourceName}'" : "Database disconnected";
			AppendLog("Info", $"Data source changed: {status}");
			StateHasChanged();
		});
	}

	/// <summary>
	/// Appends an entry to the agent log.
	/// </summary>
	private void AppendLog(string category, string message)
	{
		// Maps categories to log text colors; an unknown category such as "Debug" gets the neutral
		// default.
		var cssClass = category switch
		{
			"Error" => "tw-text-red-400",
			"Warning" => "tw-text-yellow-400",
			"Info" => "tw-text-neutral-300",
			"User" => "tw-text-blue-300",
			"Assistant" => "tw-text-green-300",
			"Tool Call" or "Tool Result" => "tw-text-yellow-300",
			"Gate" or "Workflow" => "tw-text-green-400",
			"Data" => "tw-text-cyan-300",
			"Tokens" => "tw-text-teal-300",
			_ => "tw-text-neutral-400"
		};

		// Stamped with local time; messages over 200 characters keep their first 200 plus "...".
		_logEntries.Add(new AgentLogEntryDisplay
		{
			Timestamp = DateTime.Now,
			Category = category,
			Message = message.Length > 200 ? message.Substring(0, 200) + "..." : message,
			CssClass = cssClass
		});

		// Keep log size manageable
		if (_logEntries.Count > 500)
		{
			// When the 501st entry arrives the oldest is dropped, holding the list at 500.
			_logEntries.RemoveAt(0);
		}
	}

	/// <summary>
	/// Clears the agent log.
	/// </summary>
	private void ClearLog()
	{
		// Clears only the side log; chat messages and stored sessions are untouched.
		_logEntries.Clear();
	}

	/// <summary>
	/// Estimates token count from text using a conservative 4 chars/token ratio.
	/// </summary>
	private static int EstimateTokenCount(string? text) => string.IsNullOrEmpty(text) ? 0 : text.Length / 4;

	/// <summary>
	/// Recalculates the context usage bar from ALL chat messages.
	/// </summary>
	private void RecalculateContextUsage()
	{
		// Uses a message's reported total when positive, else its estimate: bubbles with 1,200
		// reported tokens plus an unreported 2,000-character message sum to 1,200 + 500 = 1,700.
		_currentContextTokens = _chatMessages.Sum(m => m.TotalTokens > 0 ? m.TotalTokens : EstimateTokenCount(m.Content));

		// Clamped to 100 percent, and 0 when the ceiling is not positive, which avoids dividing by
		// zero.
		_contextUsagePercent = _maxContextTokens > 0
			? Math.Min(100.0, (_currentContextTokens / (double)_maxContextTokens) * 100.0)
			: 0;
	}

	/// <summary>
	/// Scrolls the chat messages container to the bottom.
	/// </summary>
	private async Task ScrollChatToBottom()
	{
		// Defines a global scrollToBottom helper through eval the first time and reuses it
		// afterwards.
		try
		{
			// Ensure scrollToBottom helper exists
			await JSRuntime.InvokeVoidAsync("eval",
				"if (!window.scrollToBottom) { window.scrollToBottom = function(id) { var el = document.getElementById(id); if (el) el.scrollTop = el.scrollHeight; }; }");

			// Delay ensures scroll runs AFTER Blazor finishes DOM re-render
			await Task.Delay(500);

			// The first scroll waits 500 ms for the render and the second 200 ms more for late
			// growth, so each call takes at least 700 ms, and SendMessage awaits it several times.
			await JSRuntime.InvokeVoidAsync("scrollToBottom", "mdd-agent-chat-messages");

			await Task.Delay(200);
			await JSRuntime.InvokeVoidAsync("scrollToBottom", "mdd-agent-chat-messages");
		}
		catch (JSDisconnectedException)
		{
			// Circuit disconnected - page is navigating, ignore
		}
		catch (ObjectDisposedException)
		{
			// JSRuntime disposed - component is being torn down, ignore
		}
		catch (Exception ex)
		{
			// Other scroll failures are logged at debug level only and never reach the caller.
			Logger.LogDebug(ex, "Failed to scroll chat to bottom");
		}
	}

	/// <inheritdoc />
	public void Dispose()
	{
		// Set first so pending InvokeAsync callbacks bail out before the objects below are
		// released.
		_disposed = true;
		if (_context != null)
		{
			_context.FileChanged -= OnAgentFileChanged;
			_context.ConnectorChanged -= OnConnectorChanged;
		}
		// Cancelling before disposing lets a running SendMessage see the cancellation.
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource?.Dispose();
		// Disposes everything this component created: agent, local assistant, context and chat
		// store.
		_agent?.Dispose();
		_localSqlAssistant?.Dispose();
		_context?.Dispose();
		_chatStore?.Dispose();
	}

	/// <summary>
	/// Display entry for the agent log.
	/// </summary>
	private class AgentLogEntryDisplay
	{
		public DateTime Timestamp { get; set; }
		public string Category { get; set; } = string.Empty;
		public string Message { get; set; } = string.Empty;
		/// <summary>
		/// Precomputed by AppendLog so rendering only concatenates the class string.
		/// </summary>
		public string CssClass { get; set; } = string.Empty;
	}

	/// <summary>
	/// Represents a model option in the dropdown.
	/// </summary>
	private class ModelOption
	{
		public string ModelId { get; set; } = string.Empty;
		public string DisplayName { get; set; } = string.Empty;
		/// <summary>
		/// Set at discovery from the id or display name containing "thinking"; drives the option's
		/// suffix.
		/// </summary>
		public bool IsThinkingModel { get; set; }
	}
}
