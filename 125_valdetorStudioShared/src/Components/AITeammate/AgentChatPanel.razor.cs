using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared.Components.Chat;
using valdetor.Studio.Shared.Resources;
using Markdig;
using Pek.Markdig.HighlightJs;

namespace valdetor.Studio.Shared.Components.AITeammate
{
	public partial class AgentChatPanel : ComponentBase, IDisposable
	{
		#region Parameters

		/// <summary>
		/// Optional tenant ID for multi-tenant AI configuration.
		/// </summary>
		[Parameter]
		public Guid TenantId { get; set; }

		/// <summary>
		/// The current project ID.
		/// </summary>
		[Parameter]
		public Guid? ProjectId { get; set; }

		/// <summary>
		/// The current dataset ID.
		/// </summary>
		[Parameter]
		public Guid? DatasetId { get; set; }

		/// <summary>
		/// The currently loaded log data.
		/// When provided, enables AI Teammate functionality.
		/// </summary>
		[Parameter]
		public Engine.Model.Super.SuperLog LoadedLog { get; set; }

		/// <summary>
		/// The dataset name for context.
		/// </summary>
		[Parameter]
		public string DatasetName { get; set; }

		/// <summary>
		/// Show the agent activity log panel.
		/// </summary>
		[Parameter]
		public bool ShowAgentLog { get; set; } = true;

		/// <summary>
		/// Event callback for tool calls (triggers parent refresh).
		/// </summary>
		[Parameter]
		public EventCallback<string> OnToolCall { get; set; }

		/// <summary>
		/// Event callback for tool results (triggers parent refresh).
		/// </summary>
		[Parameter]
		public EventCallback<string> OnToolResult { get; set; }

		/// <summary>
		/// Event callback when routing to a new agent (triggers parent refresh).
		/// </summary>
		[Parameter]
		public EventCallback<string> OnAgentSwitch { get; set; }

		/// <summary>
		/// Function to get the current ProcessMiningContext.
		/// </summary>
		[Parameter]
		public Func<ProcessMiningContext> GetContext { get; set; }

		/// <summary>
		/// Event callback when notebook state changes (block added/removed).
		/// Parent can use this to refresh the notebook display.
		/// </summary>
		[Parameter]
		public EventCallback OnContextChanged { get; set; }

		#endregion

		#region Injected Services

		[Inject]
		public required IJSRuntime JSRuntime { get; set; }

		[Inject]
		public required ILogger<AgentChatPanel> Logger { get; set; }

		[Inject]
		public required ICopilotModelService CopilotModelService { get; set; }

		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		#endregion

		#region State

		/// <summary>
		/// Unique instance ID to prevent ID conflicts when multiple panels render.
		/// </summary>
		private readonly string _instanceId = Guid.NewGuid().ToString("N").Substring(0, 8);

		private List<ModelInfo> _availableModels = new();
		private string _currentModelId;
		private string _currentModelDisplayName;
		private string _currentProviderName;
		private bool _showModelSelector;
		private ChatHistory _chatHistory = new();
		private ProcessMiningAgentOrchestrator _orchestrator;
		private ProcessMiningContext _context;
		private bool _isOrchestratorInitialized;
		private MarkdownPipeline _markdownPipeline;
		private bool _isSending;
		private bool _reinitializeAfterSend;
		private string _currentAgentName = "AI Teammate"; // Current active agent
		private string _selectedCapability = "Auto"; // User's selected capability/agent

		// Chat messages with capability badges
		private List<ChatBubbleMessage> _chatMessages = new();

		// User input
		private string _userInput = string.Empty;

		// Log entries for agent activity
		private List<AgentLogEntry> _logEntries = new();
		private bool _isLogPanelExpanded = true;

		// Maps agent names to user-friendly capability names
		private static readonly Dictionary<string, string> AgentToCapability = new()
		{
			["DataAnalystAgent"] = "Data Analysis",
			["BuilderAgent"] = "Notebook Building",
			["HelpAgent"] = "Help & Guidance",
			["TriageAgent"] = "General"
		};

		private class AgentLogEntry
		{
			public DateTime Timestamp { get; set; }
			public string Category { get; set; } = string.Empty;
			public string Message { get; set; } = string.Empty;
			public string CssClass { get; set; } = string.Empty;
		}

		#endregion

		#region Lifecycle

		protected override async Task OnInitializedAsync()
		{
			try
			{
				Logger.LogInformation("AgentChatPanel initializing for tenant {TenantId}", TenantId);

				// Initialize the markdown pipeline
				_markdownPipeline = new MarkdownPipelineBuilder()
					.DisableHtml()
					.UseAdvancedExtensions()
					.UseHighlightJs()
					.Build();

				// Initialize context from callback
				if (GetContext != null)
				{
					_context = GetContext();
				}
				// Falls back to a private context when the parent supplies none or its callback
				// returns null, so the ContextChanged subscription below always has a target.
				if (_context == null)
				{
					_context = new ProcessMiningContext();
				}
				// Unsubscribed in Dispose. If _context is replaced elsewhere, the handler on the
				// old instance must be removed, or it keeps calling into this component.
				_context.ContextChanged += OnInternalContextChanged;

				await LoadAvailableModelsAsync();

				// Initialize orchestrator if log is loaded
				if (LoadedLog != null)
				{
					_context.Initialize(LoadedLog, DatasetName ?? "Dataset");
					await InitializeOrchestratorAsync();
					AddWelcomeMessage();
				}

				Logger.LogInformation("AgentChatPanel initialized");
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error initializing AgentChatPanel");
				AppendLog("Error", $"Initialization failed: {ex.Message}");
			}
		}

		protected override async Task OnParametersSetAsync()
		{
			// Re-initialize if LoadedLog changed
			if (LoadedLog != null && _context != null && !_context.IsLogLoaded)
			{
				_context.Initialize(LoadedLog, DatasetName ?? "Dataset");
				await InitializeOrchestratorAsync();
				AddWelcomeMessage();
			}
		}

		public void Dispose()
		{
			if (_context != null)
			{
				_context.ContextChanged -= OnInternalContextChanged;
			}
			_orchestrator?.Dispose();
		}

		/// <summary>
		/// Initializes the orchestrator with dataset info from the parent.
		/// Called when loading a new dataset after the component is already rendered.
		/// </summary>
		public async Task InitializeWithDatasetAsync(Engine.Model.Super.SuperLog log, string datasetName)
		{
			// This path is taken when OnInitializedAsync never set a context. Note that the chat
			// is cleared only after the orchestrator is built, so the welcome message reflects the
			// new log.
			if (_context == null)
			{
				_context = new ProcessMiningContext();
				_context.ContextChanged += OnInternalContextChanged;
			}

			// Update the context with the new log
			_context.Initialize(log, datasetName);

			await InitializeOrchestratorAsync();

			// Clear chat and add welcome message for new dataset
			_chatMessages.Clear();
			// A fresh ChatHistory, rather than Clear, so that nothing still holding the old
			// instance sees it emptied under it.
			_chatHistory = new ChatHistory();
			AddWelcomeMessage();

			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Clears the chat history and the agent log.
		/// </summary>
		public void ClearChat()
		{
			_chatMessages.Clear();
			_chatHistory = new ChatHistory();
			_logEntries.Clear();

			if (_context?.IsLogLoaded == true)
			{
				AddWelcomeMessage();
			}

			StateHasChanged();
		}

		/// <summary>
		/// Gets the current ProcessMiningContext for the notebook.
		/// </summary>
		public ProcessMiningContext GetProcessMiningContext()
		{
			return _context;
		}

		#endregion

		#region Model Selection

		private async Task LoadAvailableModelsAsync()
		{
			try
			{
				// An empty tenant means no models are loaded and no current model is set, so
				// InitializeOrchestratorAsync later stops with the "no model selected" error.
				if (TenantId == Guid.Empty)
				{
					Logger.LogWarning("No tenant ID provided");
					return;
				}

				Logger.LogInformation("Loading available models for tenant {TenantId}", TenantId);

				var result = await CopilotModelService.GetAvailableModelsAsync(TenantId);

				if (!result.Success)
				{
					Logger.LogWarning("Failed to load models: {Error}", result.ErrorMessage);
					AppendLog("Warning", $"Failed to load models: {result.ErrorMessage}");
					return;
				}

				_availableModels = result.Models;

				// Prefers the model flagged as default and otherwise takes the first one. An empty
				// list leaves the current model unset.
				var defaultModel = _availableModels.FirstOrDefault(m => m.IsDefault)
					?? _availableModels.FirstOrDefault();

				if (defaultModel != null)
				{
					_currentModelId = defaultModel.ModelId;
					_currentModelDisplayName = defaultModel.DisplayName;
					_currentProviderName = defaultModel.ProviderName;
				}

				Logger.LogInformation("Loaded {Count} models, selected: {Model}",
					_availableModels.Count, _currentModelDisplayName);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error loading models");
				AppendLog("Error", $"Failed to load models: {ex.Message}");
			}
		}

		private void ToggleModelSelector()
		{
			_showModelSelector = !_showModelSelector;
		}

		private void SelectModel(ModelInfo model)
		{
			_currentModelId = model.ModelId;
			_currentModelDisplayName = model.DisplayName;
			_currentProviderName = model.ProviderName;
			_showModelSelector = false;

			AppendLog("Info", $"Model changed to {model.DisplayName}");

			// Reinitialize orchestrator with new model
			if (_context?.IsLogLoaded == true)
			{
				// While a send is running, the swap waits until the send finishes.
				if (_isSending)
				{
					_reinitializeAfterSend = true;
					return;
				}

				// Runs through InvokeAsync on the render thread. Until this finishes,
				// the previous orchestrator stays in place; InitializeOrchestratorAsync disposes
				// it only just before creating the replacement. Errors here would otherwise go
				// unobserved, so they are logged and marshalled back through InvokeAsync before
				// touching component state.
				_ = InvokeAsync(async () =>
				{
					try
					{
						await InitializeOrchestratorAsync();
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Failed to reinitialize orchestrator after model change");
						await InvokeAsync(() =>
						{
							AppendLog("Error", $"Failed to reinitialize: {ex.Message}");
							StateHasChanged();
						});
					}
				});
			}
		}

		private IEnumerable<IGrouping<string, ModelInfo>> GetModelsGroupedByProvider()
		{
			return _availableModels.GroupBy(m => m.ProviderName);
		}

		#endregion

		#region Orchestrator

		private async Task InitializeOrchestratorAsync()
		{
			try
			{
				// Safety check: ensure context is initialized
				if (_context == null || !_context.IsLogLoaded)
				{
					AppendLog("Error", "Cannot initialize orchestrator: no data loaded");
					return;
				}

				if (string.IsNullOrEmpty(_currentModelId))
				{
					AppendLog("Error", "Cannot initialize orchestrator: no model selected");
					return;
				}

				AppendLog("Info", $"Initializing Multi-Agent Orchestrator with model {_currentModelDisplayName}...");

				var license = valdetor.Engine.Licensing.LicenseHelper.GetCurrentLicense();
				if (license == null || string.IsNullOrEmpty(license.Key()))
				{
					AppendLog("Error", "No valid license found for AI features");
					return;
				}

				// The selected id must still be present in _availableModels, because
				// ProviderModelName comes from that list.
				var modelInfo = _availableModels.FirstOrDefault(m => m.ModelId == _currentModelId);
				if (modelInfo == null)
				{
					AppendLog("Error", "Model info not found");
					return;
				}

				// Create kernel configuration
				var config = CopilotPresets.FullCopilot.WithLlmSettings(
					modelId: modelInfo.ProviderModelName,
					apiKey: license.Key(),
					proxyBaseUrl: "https://api.copilot-service.example/v1");

				// Dispose old orchestrator if exists
				_orchestrator?.Dispose();

				// Create the multi-agent orchestrator
				_orchestrator = new ProcessMiningAgentOrchestrator(
					_context,
					config,
					onAgentSwitch: (agentName) => InvokeAsync(async () =>
					{
						_currentAgentName = GetAgentDisplayName(agentName);
						AppendLog("Agent", $"Routing to {agentName}");

						// Trigger parent refresh if callback is set
						if (OnAgentSwitch.HasDelegate)
						{
							await OnAgentSwitch.InvokeAsync(agentName);
						}

						StateHasChanged();
					}),
					onToolCall: (text) => InvokeAsync(async () =>
					{
						AppendLog("Tool Call", text);
						if (OnToolCall.HasDelegate)
						{
							await OnToolCall.InvokeAsync(text);
						}
						StateHasChanged();
					}),
					onToolResult: (text) => InvokeAsync(async () =>
					{
						AppendLog("Tool Result", text);
						if (OnToolResult.HasDelegate)
						{
							await OnToolResult.InvokeAsync(text);
						}
						StateHasChanged();
					}));

				// This flag is set only after construction succeeds. The catch block resets it to
				// false, which disables the input box and send button.
				_isOrchestratorInitialized = true;
				_currentAgentName = "AI Teammate";

				AppendLog("Info", "Multi-Agent Orchestrator initialized with 4 agents:");
				AppendLog("Info", "  - TriageAgent: Routes requests to specialists");
				AppendLog("Info", "  - DataAnalystAgent: Analyzes process data");
				AppendLog("Info", "  - BuilderAgent: Adds filters and calculators");
				AppendLog("Info", "  - HelpAgent: Explains concepts and guidance");

				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error initializing orchestrator");
				AppendLog("Error", $"Orchestrator initialization failed: {ex.Message}");
				_isOrchestratorInitialized = false;
			}
		}

		private static string GetAgentDisplayName(string agentName)
		{
			return agentName switch
			{
				"DataAnalystAgent" => "Data Analyst",
				"BuilderAgent" => "Builder",
				"HelpAgent" => "Help Agent",
				"TriageAgent" => "Triage",
				_ => agentName
			};
		}

		#endregion

		#region Chat

		private async Task HandleKeyDown(KeyboardEventArgs e)
		{
			if (e.Key == "Enter" && !e.ShiftKey && !_isSending && !string.IsNullOrWhiteSpace(_userInput))
			{
				await SendMessage();
			}
		}

		private async Task SendMessage()
		{
			// Guarded again here because Enter-key sends bypass the button's disabled state, and a
			// second send while _isSending is true must be ignored.
			if (!_isOrchestratorInitialized || _orchestrator == null || _isSending || string.IsNullOrWhiteSpace(_userInput))
			{
				return;
			}

			var userMessage = _userInput.Trim();
			// Input is cleared and _isSending is set before any await, so the textarea is disabled
			// and empty during the round trip.
			_userInput = string.Empty;
			_isSending = true;

			try
			{
				// Add user message to chat
				_chatMessages.Add(new ChatBubbleMessage
				{
					Role = "user",
					Content = userMessage
				});

				_chatHistory.AddUserMessage(userMessage);

				await InvokeAsync(StateHasChanged);
				await ScrollChatToBottom();

				AppendLog("User", userMessage);

				// If user selected a specific capability, tell the triage agent
				var messageToSend = userMessage;
				if (_selectedCapability != "Auto")
				{
					// The selected capability travels as a bracketed prefix inside the message
					// text, so the triage agent sees it as part of the user's words. "Auto" sends
					// the message unchanged.
					messageToSend = $"[USER REQUESTS: Use {_selectedCapability.ToUpper()} capability] {userMessage}";
				}

				// Send to orchestrator (it handles triage routing)
				var result = await _orchestrator.InvokeAsync(messageToSend);

				if (!result.Success)
				{
					AppendLog("Error", result.ErrorMessage ?? "Unknown error");
					_chatMessages.Add(new ChatBubbleMessage
					{
						Role = "error",
						Content = result.ErrorMessage ?? "Unknown error"
					});
					return;
				}

				// Get the capability for badge display
				var capability = AgentToCapability.GetValueOrDefault(result.AgentName, "General");

				AppendLog("Info", $"Response from {result.AgentName} [{capability}]");

				_chatMessages.Add(new ChatBubbleMessage
				{
					Role = "assistant",
					Content = result.Response,
					Capability = capability
				});

				_chatHistory.AddAssistantMessage(result.Response);

				if (result.ToolCalls.Count > 0)
				{
					AppendLog("Info", $"Used {result.ToolCalls.Count} tool(s)");
				}

				// Only the first 100 characters go to the log. For example, a 250-character reply
				// is logged as 100 characters followed by "...".
				AppendLog("Assistant", result.Response.Length > 100
					? $"{result.Response.Substring(0, 100)}..."
					: result.Response);

			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error sending message");
				var errorMsg = $"Error: {ex.Message}";
				_chatMessages.Add(new ChatBubbleMessage
				{
					Role = "error",
					Content = errorMsg
				});
				AppendLog("Error", ex.Message);
			}
			finally
			{
				// Always resets the sending state and the agent label, even after errors or an
				// early return, so the UI never stays locked.
				_isSending = false;
				if (_reinitializeAfterSend)
				{
					_reinitializeAfterSend = false;
					await InitializeOrchestratorAsync();
				}
				_currentAgentName = "AI Teammate";
				await InvokeAsync(StateHasChanged);
				await ScrollChatToBottom();
			}
		}

		private async Task ScrollChatToBottom()
		{
			try
			{
				await InvokeAsync(StateHasChanged);
				// Two scroll attempts with delays give the markdown bubbles time to render and
				// grow after StateHasChanged, so that the second call still reaches the real
				// bottom.
				await Task.Delay(500);
				await JSRuntime.InvokeVoidAsync("scrollToBottom", $"agent-chat-messages-{_instanceId}");
				await Task.Delay(200);
				await JSRuntime.InvokeVoidAsync("scrollToBottom", $"agent-chat-messages-{_instanceId}");
			}
			catch (JSDisconnectedException)
			{
				// Expected when user navigates away
			}
			catch (ObjectDisposedException)
			{
				// Expected during disposal
			}
			catch (Exception ex)
			{
				Logger.LogWarning(ex, "Failed to scroll chat to bottom");
			}
		}

		private void AddWelcomeMessage()
		{
			// Without a loaded log there are no counts to show, so no welcome message is added.
			var log = _context?.Log;
			if (log == null) return;

			var welcomeMsg = $"Dataset loaded successfully!\n\n" +
				$"- Cases: {log.CaseView.Rows.Count:N0}\n" +
				$"- Events: {log.CaseView.GetAllEvents().Count():N0}\n\n" +
				$"I can help you analyze this data. Try asking me to:\n" +
				$"- Filter to long-running cases\n" +
				$"- Find bottlenecks\n" +
				$"- Analyze rework patterns";

			_chatMessages.Add(new ChatBubbleMessage
			{
				Role = "assistant",
				Content = welcomeMsg,
				Capability = "General"
			});
		}

		private static string GetCapabilityBadgeClass(string capability)
		{
			return capability switch
			{
				"Data Analysis" => "capability-badge-data-analysis",
				"Notebook Building" => "capability-badge-notebook-building",
				"Help & Guidance" => "capability-badge-help-guidance",
				"Mixed" => "capability-badge-mixed",
				_ => "capability-badge-general"
			};
		}

		#endregion

		#region Context

		private void OnInternalContextChanged(object sender, ContextChangedEventArgs e)
		{
			Logger.LogInformation("Context changed: {ChangeType}", e.ChangeType);

			InvokeAsync(() =>
			{
				switch (e.ChangeType)
				{
					case ContextChangeType.BlockAdded:
						AppendLog("Notebook", $"Block added: {e.Block?.DisplayName}");
						break;
					case ContextChangeType.BlockRemoved:
						AppendLog("Notebook", $"Block removed: {e.BlockId}");
						break;
					case ContextChangeType.BlocksCleared:
						AppendLog("Notebook", "All blocks cleared");
						break;
				}
			});

			// Sync with orchestrator
			_orchestrator?.RefreshAgentContext();

			// Notify parent to refresh UI
			if (OnContextChanged.HasDelegate)
			{
				// The event may fire from agent tool code off the render thread, so both
				// notifications go through InvokeAsync.
				InvokeAsync(OnContextChanged.InvokeAsync);
			}

			InvokeAsync(StateHasChanged);
		}

		#endregion

		#region Agent Log

		private void AppendLog(string category, string message)
		{
			var entry = new AgentLogEntry
			{
				Timestamp = DateTime.Now,
				Category = category,
				Message = message,
				CssClass = GetLogEntryCssClass(category)
			};

			_logEntries.Add(entry);

			// Keep only last 100 entries
			if (_logEntries.Count > 100)
			{
				// Capped at 100 entries: because the cap is checked after every single add,
				// removing one oldest entry is enough to hold the list at 100, so adding the 101st
				// entry drops the first.
				_logEntries.RemoveAt(0);
			}

			// Scroll to bottom
			_ = ScrollLogToBottom();
		}

		private static string GetLogEntryCssClass(string category)
		{
			return category switch
			{
				"Tool Call" => "tw-text-yellow-400",
				"Tool Result" => "tw-text-green-400",
				"Error" => "tw-text-red-400",
				"Warning" => "tw-text-orange-400",
				"User" => "tw-text-blue-300",
				"Assistant" => "tw-text-gray-300",
				"Action" => "tw-text-purple-400",
				"Agent" => "tw-text-cyan-400",
				"Notebook" => "tw-text-emerald-400",
				_ => "tw-text-gray-400"
			};
		}

		private async Task ScrollLogToBottom()
		{
			try
			{
				// The short delay lets the new entry render before scrolling. This is
				// fire-and-forget, so exceptions are caught here.
				await Task.Delay(50);
				await JSRuntime.InvokeVoidAsync("scrollToBottom", $"agent-log-content-{_instanceId}");
			}
			catch (JSDisconnectedException)
			{
				// Expected when user navigates away
			}
			catch (ObjectDisposedException)
			{
				// Expected during disposal
			}
			catch (Exception ex)
			{
				Logger.LogDebug(ex, "Failed to scroll log panel to bottom");
			}
		}

		private void ToggleLogPanel()
		{
			_isLogPanelExpanded = !_isLogPanelExpanded;
		}

		private void ClearLog()
		{
			_logEntries.Clear();
		}

		#endregion
	}
}
