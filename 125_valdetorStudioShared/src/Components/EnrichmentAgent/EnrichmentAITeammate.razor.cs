/*
 * Hosts a chat panel where a user asks an agent orchestrator to edit an enrichment notebook, with
 * the markup built by hand in BuildRenderTree. On initialization it builds a shared
 * EnrichmentContext from the parameters, subscribes to its block events, reads OPENAI_API_KEY and
 * creates the orchestrator with a fixed OpenAI gpt-4o configuration. The orchestrator's log events
 * are copied into AgentLogEntries. SendMessage adds the user's text to two places: the display
 * list Messages and the ChatHistory handed to the orchestrator. It then fills in a placeholder
 * assistant message with the result. Whenever the context reports a block added, removed or
 * cleared, the notebook is saved and an update event is published; Dispose detaches those handlers
 * and disposes the orchestrator.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.ComponentBus;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.Enrichment.Agents;
using valdetor.SemanticKernel.Enrichment.Configuration;
using valdetor.SemanticKernel.Enrichment.Context;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.EnrichmentAgent;

/// <summary>
/// Blazor component for AI-powered enrichment creation with multi-agent orchestration.
/// Provides a chat interface that uses specialized agents with tools to create enrichments.
/// </summary>
public class EnrichmentAITeammate : ComponentBase, IDisposable
{
	/// <summary>
	/// The enrichment object to use as context.
	/// </summary>
	[Parameter, EditorRequired]
	public required ValdetorEnrichment Enrichment { get; set; }

	/// <summary>
	/// The notebook containing the enrichment blocks.
	/// </summary>
	[Parameter, EditorRequired]
	public required ValdetorEnrichmentNotebook Notebook { get; set; }

	/// <summary>
	/// The case view for data access (optional).
	/// </summary>
	[Parameter]
	public SuperCaseView? CaseView { get; set; }

	/// <summary>
	/// The name of the dataset (used for code generation).
	/// </summary>
	[Parameter]
	public string DatasetName { get; set; } = "Dataset";

	/// <summary>
	/// Receives the initialization outcome, each saved block change and failures from saving or
	/// from agent calls.
	/// </summary>
	[Inject]
	private ILogger<EnrichmentAITeammate> Logger { get; set; } = null!;

	/// <summary>
	/// Bus on which an EnrichmentNotebookUpdatedEvent carrying the whole Notebook is published
	/// after each block change the context reports.
	/// </summary>
	[Inject]
	private valdetor.ComponentBus.ISessionBus SessionBus { get; set; } = null!;

	/// <summary>
	/// Localization for UI text.
	/// </summary>
	[Inject]
	private IStringLocalizer<SharedResources> L { get; set; } = null!;

	/// <summary>
	/// Application state for loading/saving notebooks.
	/// </summary>
	[CascadingParameter]
	public ValdetorApplicationState? ApplicationState { get; set; }

	/// <summary>
	/// Stays null if initialization stops before it is created, for example when the API key is
	/// missing. SendMessage and Dispose both check for that.
	/// </summary>
	private EnrichmentAgentOrchestrator? _orchestrator;
	/// <summary>
	/// Shared with the orchestrator, which receives it in its constructor; its block events drive
	/// the save-and-publish handlers below.
	/// </summary>
	private EnrichmentContext? _context;
	/// <summary>
	/// The model-facing transcript, kept apart from Messages. The user's text and each returned
	/// Response are appended here, and the whole history is passed on every orchestrator call so
	/// later turns keep the earlier ones.
	/// </summary>
	private ChatHistory _chatHistory = new();
	/// <summary>
	/// Assigned by the element-reference capture on the messages container each time it is
	/// rendered.
	/// </summary>
	private ElementReference _messagesContainer;

	/// <summary>
	/// Gets whether the orchestrator is initialized and ready.
	/// </summary>
	public bool IsInitialized { get; private set; }

	/// <summary>
	/// Gets whether the orchestrator is currently initializing.
	/// </summary>
	public bool Initializing { get; private set; }

	/// <summary>
	/// Gets any initialization error message.
	/// </summary>
	public string? InitializationError { get; private set; }

	/// <summary>
	/// Gets whether a response is currently being generated.
	/// </summary>
	public bool IsSending { get; private set; }

	/// <summary>
	/// Gets the user's input text.
	/// </summary>
	public string UserInput { get; set; } = "";

	/// <summary>
	/// Gets the chat messages for display.
	/// </summary>
	public List<ChatMessage> Messages { get; } = new();

	/// <summary>
	/// Gets the agent log entries for debugging.
	/// </summary>
	public List<AgentLogEntry> AgentLogEntries { get; } = new();

	/// <summary>
	/// Gets the currently active agent name.
	/// </summary>
	public string? CurrentAgentName { get; private set; }

	/// <summary>
	/// Gets whether to show the agent log panel.
	/// </summary>
	public bool ShowAgentLog { get; private set; }

	/// <inheritdoc />
	protected override async Task OnInitializedAsync()
	{
		// Blazor awaits this before the first OnParametersSetAsync, so the context and
		// orchestrator exist by the time parameter updates are applied.
		await InitializeOrchestrator();
	}

	/// <inheritdoc />
	protected override async Task OnParametersSetAsync()
	{
		// Update context if parameters change
		if (_context != null && IsInitialized)
		{
			// Pushes the current parameters into the existing context, so agents see a new
			// notebook or case view without rebuilding the orchestrator. On the first pass this
			// repeats the Initialize call InitializeOrchestrator has just made. Before
			// initialization succeeds nothing is pushed.
			_context.Initialize(Enrichment, Notebook, CaseView, DatasetName);
		}
	}

	/// <summary>
	/// Sets IsInitialized only on full success. Every exit path, including the missing-key return
	/// and any exception, passes through the finally block, which clears Initializing and
	/// re-renders.
	/// </summary>
	private async Task InitializeOrchestrator()
	{
		Initializing = true;
		InitializationError = null;
		// Renders once so the header can show the initializing state before the context and
		// orchestrator are built.
		await InvokeAsync(StateHasChanged);

		try
		{
			// Create shared context
			_context = new EnrichmentContext();
			// The context is filled before any handler is attached, so values set up here are not
			// reported back as block changes.
			_context.Initialize(Enrichment, Notebook, CaseView, DatasetName);

			// Subscribe to block changes to track AI-generated modifications
			_context.OnBlockAdded += HandleBlockAdded;
			// These three subscriptions are undone in Dispose. They are attached before the key
			// check, so they stay in place even when initialization stops early.
			_context.OnBlockRemoved += HandleBlockRemoved;
			_context.OnBlocksCleared += HandleBlocksCleared;

			// Get API key from environment
			var apiKey = Environment.GetEnvironmentVariable("OPENAI_API_KEY");
			// A null or empty variable ends initialization with an error message rather than an
			// exception. The render tree then shows the error panel, and the input stays disabled
			// because IsInitialized remains false.
			if (string.IsNullOrEmpty(apiKey))
			{
				InitializationError = "OPENAI_API_KEY environment variable not set";
				// Leaves through the finally block, so Initializing is still reset and the error
				// is rendered.
				return;
			}

			// Configure kernel
			var config = new EnrichmentKernelConfig
			{
				ModelId = "gpt-4o",
				ApiKey = apiKey,
				Provider = EnrichmentProviderType.OpenAI,
				SupportsTemperature = true
			};

			// Create orchestrator
			_orchestrator = new EnrichmentAgentOrchestrator(_context, config);

			// Subscribe to log entries
			_orchestrator.OnLogEntry += entry =>
			{
				// The orchestrator may raise OnLogEntry from whatever thread it runs on.
				// InvokeAsync moves the list changes and StateHasChanged onto the component's
				// dispatcher. Categories other than the three matched strings add nothing but
				// still trigger a re-render.
				InvokeAsync(() =>
				{
					// Convert to our UI log type
					if (entry.Category == "Agent")
					{
						// Tracks the most recent agent for the header badge; it becomes null if
						// the entry has no AgentName.
						CurrentAgentName = entry.AgentName;
						// Falls back to the entry's Message when there is no agent name, so the
						// log line is never blank for a switch.
						AgentLogEntries.Add(new AgentLogEntry
						{
							Timestamp = entry.Timestamp,
							Type = AgentLogType.AgentSwitch,
							Message = entry.AgentName ?? entry.Message
						});
					}
					else if (entry.Category == "Tool Call")
					{
						// Tool calls are shown untruncated; only tool results are cut down when
						// rendered.
						AgentLogEntries.Add(new AgentLogEntry
						{
							Timestamp = entry.Timestamp,
							Type = AgentLogType.ToolCall,
							Message = entry.Message
						});
					}
					else if (entry.Category == "Tool Result")
					{
						// Tool results are stored whole here and shortened to 80 characters only
						// when rendered.
						AgentLogEntries.Add(new AgentLogEntry
						{
							Timestamp = entry.Timestamp,
							Type = AgentLogType.ToolResult,
							Message = entry.Message
						});
					}
					// Called once per log entry whatever its category, so a steady stream of
					// entries re-renders the panel each time.
					StateHasChanged();
				});
			};

			// Only reached when the key exists and the orchestrator was built. This flag gates
			// sending and enables the textarea.
			IsInitialized = true;
			Logger.LogInformation("EnrichmentAITeammate initialized with multi-agent orchestrator");
		}
		catch (Exception ex)
		{
			// Any failure while building the context or orchestrator ends up here. The exception
			// text is shown in the panel and IsInitialized stays false.
			Logger.LogError(ex, "Failed to initialize EnrichmentAITeammate");
			InitializationError = "Failed to initialize: " + ex.Message;
		}
		finally
		{
			// Cleared whether initialization succeeded, returned early or threw. The header then
			// shows either "ready" or "not initialized" instead of "initializing".
			Initializing = false;
			// Renders the final state: the error panel, the suggestion list, or the existing
			// messages.
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Handles when a block is added via the context.
	/// </summary>
	private void HandleBlockAdded(EnrichmentBlock block)
	{
		// The three block handlers share one pattern: persist the notebook, then announce it. The
		// work is queued on the component's dispatcher and the returned task is not awaited, so
		// the context's event call does not wait for the save. Exceptions from the save or the
		// publish are logged, not rethrown.
		InvokeAsync(async () =>
		{
			try
			{
				// When no ApplicationState is cascaded, nothing is saved, but the event is still
				// published.
				ApplicationState?.SaveDatasetNotebook(Notebook);
				SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });
				Logger.LogInformation("Block added and saved: {Title}", block.Title);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Failed to save notebook after block added");
			}
		});
	}

	/// <summary>
	/// Handles when a block is removed via the context.
	/// </summary>
	private void HandleBlockRemoved(Guid blockId)
	{
		// Same save-then-publish sequence as for an added block; only the log text differs.
		InvokeAsync(async () =>
		{
			try
			{
				ApplicationState?.SaveDatasetNotebook(Notebook);
				SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });
				Logger.LogInformation("Block removed: {BlockId}", blockId);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Failed to save notebook after block removed");
			}
		});
	}

	/// <summary>
	/// Handles when all blocks are cleared.
	/// </summary>
	private void HandleBlocksCleared()
	{
		// Same save-then-publish sequence for a full clear; the event carries the notebook after
		// the clear.
		InvokeAsync(async () =>
		{
			try
			{
				ApplicationState?.SaveDatasetNotebook(Notebook);
				SessionBus.Publish(new EnrichmentNotebookUpdatedEvent { UpdatedNotebook = Notebook });
				Logger.LogInformation("All blocks cleared");
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Failed to save notebook after blocks cleared");
			}
		});
	}

	/// <summary>
	/// Plain Enter sends. Shift+Enter does nothing here, so the textarea keeps its usual newline
	/// behaviour for multi-line input.
	/// </summary>
	private async Task HandleKeyDown(KeyboardEventArgs e)
	{
		if (e.Key == "Enter" && !e.ShiftKey)
		{
			await SendMessage();
		}
	}

	/// <summary>
	/// Runs the whole turn: trim and clear the input, show and record the user message, show a
	/// placeholder, await the orchestrator, then fill the placeholder in.
	/// </summary>
	private async Task SendMessage()
	{
		// Blank input, a failed or unfinished initialization, or a turn already in flight makes
		// this a no-op. IsSending therefore prevents two overlapping orchestrator calls from a
		// double click or repeated Enter.
		if (string.IsNullOrWhiteSpace(UserInput) || !IsInitialized || IsSending || _orchestrator == null)
		{
			return;
		}

		// Trimmed before display and history, so "  hi \n" is stored as "hi".
		var userMessage = UserInput.Trim();
		// Cleared before the await, so the box empties as soon as the message is sent.
		UserInput = "";
		IsSending = true;

		// Add user message to display
		Messages.Add(new ChatMessage { Role = "user", Content = userMessage });
		// Added to the history before the call, so the orchestrator receives the new question
		// together with all earlier turns.
		_chatHistory.AddUserMessage(userMessage);

		// Renders the user bubble and the disabled input before the possibly long orchestrator
		// call.
		await InvokeAsync(StateHasChanged);

		try
		{
			// Add a placeholder for the assistant response
			var assistantMessage = new ChatMessage { Role = "assistant", Content = "", IsStreaming = true };
			// The placeholder's IsStreaming flag shows the pulsing cursor until the result
			// arrives; its content starts empty.
			Messages.Add(assistantMessage);

			// Invoke the orchestrator with chat history for conversation continuity
			var result = await _orchestrator.InvokeAsync(userMessage, _chatHistory);

			// Update the message with the response
			assistantMessage.Content = result.Response;
			// Recorded on the message so the bubble can show which agent answered.
			assistantMessage.AgentName = result.AgentName;
			assistantMessage.IsStreaming = false;

			// Update chat history
			_chatHistory.AddAssistantMessage(result.Response);

			// A result flagged as unsuccessful has already been displayed and added to the history
			// like any other reply; here it is only logged as a warning.
			if (!result.Success)
			{
				Logger.LogWarning("Agent invocation failed: {Error}", result.ErrorMessage);
			}
		}
		catch (Exception ex)
		{
			// If the call throws, the user message stays in the history and no assistant message
			// is added to it. The error text appears only in the displayed bubble.
			Logger.LogError(ex, "Error getting chat response");

			// Update the last message with error
			var lastMessage = Messages.LastOrDefault();
			// The placeholder added before the call is normally the last message. The role check
			// avoids overwriting a user bubble if the throw came before the placeholder was added.
			if (lastMessage?.Role == "assistant")
			{
				lastMessage.Content = "Error: " + ex.Message;
				lastMessage.IsStreaming = false;
			}
		}
		finally
		{
			// Reset on every path, so the input and button become usable again even after an
			// exception.
			IsSending = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Changes the flag only. Blazor re-renders after an event callback completes, so the log panel
	/// opens or closes on the next render.
	/// </summary>
	private void ToggleAgentLog()
	{
		ShowAgentLog = !ShowAgentLog;
	}

	/// <inheritdoc />
	public void Dispose()
	{
		// The context is null only if the component is disposed before initialization ran.
		if (_context != null)
		{
			_context.OnBlockAdded -= HandleBlockAdded;
			_context.OnBlockRemoved -= HandleBlockRemoved;
			_context.OnBlocksCleared -= HandleBlocksCleared;
		}
		// The null-conditional skips disposal when the orchestrator was never created, for example
		// when the API key was missing.
		_orchestrator?.Dispose();
	}

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-bg-containerwrapper-alternate tw-rounded-lg");

		// Header
		builder.OpenElement(2, "div");
		// Sequence numbers are hard-coded per source position. Blazor's diff matches frames by
		// them, so a new element needs its own unused number rather than a reused one.
		builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-p-4 tw-border-b tw-border-gray-200");
		builder.OpenElement(4, "div");
		builder.OpenElement(5, "h2");
		builder.AddAttribute(6, "class", "tw-text-lg tw-font-semibold tw-text-gray-900");
		builder.AddContent(7, L["AI.Teammate.Title"].Value);
		builder.CloseElement();
		builder.OpenElement(9, "p");
		builder.AddAttribute(10, "class", "tw-text-sm tw-text-gray-500");
		builder.AddContent(11, L["AI.Enrichment.Builder"].Value);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-space-x-3");
		if (CurrentAgentName != null)
		{
			builder.OpenElement(15, "span");
			builder.AddAttribute(16, "class", "tw-text-xs tw-px-2 tw-py-1 tw-rounded tw-bg-blue-100 tw-text-blue-700");
			builder.AddContent(17, CurrentAgentName);
			builder.CloseElement();
		}
		if (!IsInitialized && !Initializing)
		{
			builder.OpenElement(18, "span");
			builder.AddAttribute(19, "class", "tw-text-xs tw-text-amber-600");
			builder.AddContent(20, L["AI.Agent.NotInitialized"].Value);
			builder.CloseElement();
		}
		else if (Initializing)
		{
			builder.OpenElement(21, "span");
			builder.AddAttribute(22, "class", "tw-text-xs tw-text-blue-600");
			builder.AddContent(23, L["AI.Agent.Initializing"].Value);
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(24, "span");
			builder.AddAttribute(25, "class", "tw-text-xs tw-text-green-600");
			builder.AddContent(26, L["AI.Agent.Ready"].Value);
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();

		// Messages
		builder.OpenElement(28, "div");
		// The message area grows to fill the column height and scrolls on its own, so the header
		// and input stay fixed.
		builder.AddAttribute(29, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-4");
		// Stores the rendered messages container in _messagesContainer.
		builder.AddElementReferenceCapture(30, reference => _messagesContainer = reference);
		// The error panel takes priority over everything else, so an initialization failure hides
		// any messages.
		if (InitializationError != null)
		{
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg tw-p-4");
			builder.OpenElement(33, "p");
			builder.AddAttribute(34, "class", "tw-text-red-800 tw-font-medium");
			builder.AddContent(35, L["AI.Agent.InitializationError"].Value);
			builder.CloseElement();
			builder.OpenElement(37, "p");
			builder.AddAttribute(38, "class", "tw-text-red-600 tw-text-sm");
			builder.AddContent(39, InitializationError);
			builder.CloseElement();
			builder.CloseElement();
		}
		else if (Messages.Count == 0 && IsInitialized)
		{
			// The empty state with example prompts appears only after a successful initialization.
			// If initialization has not finished and there is no error, the else branch below
			// renders an empty list.
			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "class", "tw-text-center tw-py-8");
			builder.AddMarkupContent(42, "<div class=\"tw-text-gray-400 tw-mb-4\"><svg class=\"tw-w-12 tw-h-12 tw-mx-auto\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M8 10h.01M12 10h.01M16 10h.01M9 16H5a2 2 0 01-2-2V6a2 2 0 012-2h14a2 2 0 012 2v8a2 2 0 01-2 2h-5l-5 5v-5z\"></path></svg></div>");
			builder.OpenElement(43, "p");
			builder.AddAttribute(44, "class", "tw-text-gray-500 tw-mb-2");
			builder.AddContent(45, L["AI.Enrichment.ReadyMessage"].Value);
			builder.CloseElement();
			builder.OpenElement(47, "p");
			builder.AddAttribute(48, "class", "tw-text-gray-400 tw-text-sm");
			builder.AddContent(49, L["AI.Enrichment.TryAsking"].Value);
			builder.CloseElement();
			builder.OpenElement(51, "ul");
			builder.AddAttribute(52, "class", "tw-text-gray-400 tw-text-sm tw-mt-2 tw-space-y-1");
			builder.OpenElement(53, "li");
			builder.AddContent(54, "\"");
			builder.AddContent(55, L["AI.Enrichment.ExampleColumns"].Value);
			builder.AddContent(56, "\"");
			builder.CloseElement();
			builder.OpenElement(58, "li");
			builder.AddContent(59, "\"");
			builder.AddContent(60, L["AI.Enrichment.ExampleRename"].Value);
			builder.AddContent(61, "\"");
			builder.CloseElement();
			builder.OpenElement(63, "li");
			builder.AddContent(64, "\"");
			builder.AddContent(65, L["AI.Enrichment.ExampleRemove"].Value);
			builder.AddContent(66, "\"");
			builder.CloseElement();
			builder.OpenElement(68, "li");
			builder.AddContent(69, "\"");
			builder.AddContent(70, L["AI.Enrichment.ExampleDuration"].Value);
			builder.AddContent(71, "\"");
			builder.CloseElement();
			builder.OpenElement(73, "li");
			builder.AddContent(74, "\"");
			builder.AddContent(75, L["AI.Enrichment.ExampleSuggest"].Value);
			builder.AddContent(76, "\"");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
		else
		{
			// Each message renders as a bubble aligned by role: "user" on the right in blue,
			// anything else on the left in white.
			foreach (var message in Messages)
			{
				var isUser = message.Role == "user";
				builder.OpenElement(77, "div");
				// Only the exact string "user" counts as the user side; any other role is drawn as
				// the assistant.
				builder.AddAttribute(78, "class", "tw-flex " + (isUser ? "tw-justify-end" : "tw-justify-start"));
				builder.OpenElement(79, "div");
				builder.AddAttribute(80, "class", "tw-max-w-[80%] " + (isUser ? "tw-bg-blue-500 tw-text-white" : "tw-bg-white tw-text-gray-900 tw-border tw-border-gray-200") + " tw-rounded-lg tw-p-3 tw-shadow-sm");
				// The agent label appears only on assistant messages that have an agent name,
				// which SendMessage sets after a successful call.
				if (message.AgentName != null && message.Role == "assistant")
				{
					builder.OpenElement(81, "div");
					builder.AddAttribute(82, "class", "tw-text-xs tw-text-gray-500 tw-mb-1");
					builder.AddContent(83, message.AgentName);
					builder.CloseElement();
				}
				builder.OpenElement(84, "div");
				builder.AddAttribute(85, "class", "tw-whitespace-pre-wrap tw-text-sm");
				builder.AddContent(86, message.Content);
				builder.CloseElement();
				// True only while SendMessage awaits the orchestrator; on the error path it is
				// cleared too.
				if (message.IsStreaming)
				{
					builder.AddMarkupContent(87, "<span class=\"tw-inline-block tw-w-2 tw-h-4 tw-bg-gray-400 tw-animate-pulse tw-ml-1\"></span>");
				}
				builder.CloseElement();
				builder.CloseElement();
			}
		}
		builder.CloseElement();

		// Agent log
		if (AgentLogEntries.Count > 0)
		{
			// The whole log section, including its toggle button, is omitted until at least one
			// matched log entry exists.
			builder.OpenElement(88, "div");
			builder.AddAttribute(89, "class", "tw-border-t tw-border-gray-200");
			builder.OpenElement(90, "button");
			// Clicking the button flips ShowAgentLog; the chevron below rotates to match.
			builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAgentLog));
			builder.AddAttribute(92, "class", "tw-w-full tw-px-4 tw-py-2 tw-text-xs tw-text-gray-500 tw-bg-gray-50 hover:tw-bg-gray-100 tw-flex tw-items-center tw-justify-between");
			builder.OpenElement(93, "span");
			builder.AddContent(94, L["AI.Agent.AgentLog"].Value);
			builder.AddContent(95, " (");
			builder.AddContent(96, AgentLogEntries.Count);
			builder.AddContent(97, ")");
			builder.CloseElement();
			builder.OpenElement(99, "svg");
			// Rotated 180 degrees while the log is open.
			builder.AddAttribute(100, "class", "tw-w-4 tw-h-4 tw-transform " + (ShowAgentLog ? "tw-rotate-180" : ""));
			builder.AddAttribute(101, "fill", "none");
			builder.AddAttribute(102, "stroke", "currentColor");
			builder.AddAttribute(103, "viewBox", "0 0 24 24");
			builder.AddMarkupContent(104, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M19 9l-7 7-7-7\"></path>");
			builder.CloseElement();
			builder.CloseElement();
			if (ShowAgentLog)
			{
				builder.OpenElement(105, "div");
				builder.AddAttribute(106, "class", "tw-max-h-40 tw-overflow-y-auto tw-bg-gray-800 tw-text-gray-300 tw-p-2 tw-font-mono tw-text-xs");
				// Only the last 20 entries are drawn, though the list keeps every entry. With 35
				// entries, entries 16 to 35 are shown.
				foreach (var logEntry in AgentLogEntries.TakeLast(20))
				{
					builder.OpenElement(107, "div");
					builder.AddAttribute(108, "class", "tw-py-1");
					builder.OpenElement(109, "span");
					builder.AddAttribute(110, "class", "tw-text-gray-500");
					builder.AddContent(111, "[");
					builder.AddContent(112, logEntry.Timestamp.ToString("HH:mm:ss"));
					builder.AddContent(113, "]");
					builder.CloseElement();
					// Each log type gets its own coloured prefix. Only tool results are passed
					// through TruncateLogMessage.
					switch (logEntry.Type)
					{
						case AgentLogType.AgentSwitch:
							builder.AddMarkupContent(114, "<span class=\"tw-text-purple-400\"> Agent: </span>\r\n                                    ");
							builder.OpenElement(115, "span");
							builder.AddAttribute(116, "class", "tw-text-white");
							builder.AddContent(117, logEntry.Message);
							builder.CloseElement();
							break;
						case AgentLogType.ToolCall:
							builder.AddMarkupContent(118, "<span class=\"tw-text-yellow-400\"> Tool: </span>\r\n                                    ");
							builder.OpenElement(119, "span");
							builder.AddAttribute(120, "class", "tw-text-green-400");
							builder.AddContent(121, logEntry.Message);
							builder.CloseElement();
							break;
						case AgentLogType.ToolResult:
							builder.AddMarkupContent(122, "<span class=\"tw-text-blue-400\"> Result: </span>\r\n                                    ");
							builder.OpenElement(123, "span");
							builder.AddAttribute(124, "class", "tw-text-gray-300");
							builder.AddContent(125, TruncateLogMessage(logEntry.Message));
							builder.CloseElement();
							break;
					}
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		// Input
		builder.OpenElement(126, "div");
		// Input row: a two-line textarea followed by the send button.
		builder.AddAttribute(127, "class", "tw-border-t tw-border-gray-200 tw-p-4");
		builder.OpenElement(128, "div");
		builder.AddAttribute(129, "class", "tw-flex tw-space-x-2");
		builder.OpenElement(130, "textarea");
		// Enter sends through HandleKeyDown. The keydown is not prevented, so the browser may
		// still insert the newline, which the oninput handler below ignores while sending.
		builder.AddAttribute(131, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
		// Disabled until initialization succeeds and during a turn, so no text can be typed while
		// a reply is pending.
		builder.AddAttribute(132, "disabled", !IsInitialized || IsSending);
		// Before initialization finishes, the placeholder reuses the "initializing" text.
		builder.AddAttribute(133, "placeholder", IsInitialized ? L["AI.Agent.TypeYourMessage"].Value : L["AI.Agent.Initializing"].Value);
		builder.AddAttribute(134, "class", "tw-flex-1 tw-resize-none tw-border tw-border-gray-300 tw-rounded-lg tw-px-3 tw-py-2 tw-text-sm focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-blue-500 focus:tw-border-transparent disabled:tw-bg-gray-100 disabled:tw-cursor-not-allowed");
		builder.AddAttribute(135, "rows", "2");
		// Written as a formatted value so the box reflects UserInput, including the empty string
		// set when a message is sent.
		builder.AddAttribute(136, "value", BindConverter.FormatValue(UserInput));
		// oninput updates UserInput on every keystroke, so the button's enabled state and an Enter
		// press see the current text. While a message is being sent it is ignored, so the newline
		// that a sending Enter inserts does not bring the sent text back into the cleared box.
		builder.AddAttribute(137, "oninput", EventCallback.Factory.CreateBinder(this, value => { if (!IsSending) UserInput = value; }, UserInput));
		// Tells the renderer that oninput changes the DOM value, so it can keep the textarea's
		// value in sync with UserInput between renders.
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.OpenElement(139, "button");
		// The click path goes through the same guards in SendMessage as the Enter path.
		builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessage));
		// Also disabled for whitespace-only input, the same test SendMessage applies, so the
		// button is never enabled for a message that would be ignored.
		builder.AddAttribute(141, "disabled", !IsInitialized || IsSending || string.IsNullOrWhiteSpace(UserInput));
		builder.AddAttribute(142, "class", "tw-px-4 tw-py-2 tw-bg-blue-500 tw-text-white tw-rounded-lg tw-font-medium hover:tw-bg-blue-600 focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-blue-500 focus:tw-ring-offset-2 disabled:tw-bg-gray-300 disabled:tw-cursor-not-allowed tw-transition-colors");
		// The spinner replaces the "send" label for the duration of a turn.
		if (IsSending)
		{
			builder.AddMarkupContent(143, "<svg class=\"tw-w-5 tw-h-5 tw-animate-spin\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle><path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>");
		}
		else
		{
			builder.OpenElement(144, "span");
			builder.AddContent(145, L["Common.Send"].Value);
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
	}

	/// <summary>
	/// Represents a chat message.
	/// </summary>
	public class ChatMessage
	{
		public string Role { get; set; } = "";
		public string Content { get; set; } = "";
		public string? AgentName { get; set; }
		public bool IsStreaming { get; set; }
	}

	/// <summary>
	/// Represents an agent log entry for debugging.
	/// </summary>
	public class AgentLogEntry
	{
		public DateTime Timestamp { get; set; }
		public AgentLogType Type { get; set; }
		public string Message { get; set; } = "";
	}

	/// <summary>
	/// Types of agent log entries.
	/// </summary>
	public enum AgentLogType
	{
		AgentSwitch,
		ToolCall,
		ToolResult
	}

	/// <summary>
	/// Truncates a log message for display.
	/// </summary>
	private string TruncateLogMessage(string message)
	{
		// Null or empty messages render as an empty string.
		if (string.IsNullOrEmpty(message))
			return "";

		// Longer messages keep 77 characters plus "...", exactly 80 in total. A 120-character
		// result becomes characters 0 to 76 followed by "...".
		const int maxLength = 80;
		if (message.Length <= maxLength)
			return message;

		// A message of exactly 80 characters is returned above unchanged; only 81 or more reach
		// this cut.
		return message.Substring(0, maxLength - 3) + "...";
	}
}
