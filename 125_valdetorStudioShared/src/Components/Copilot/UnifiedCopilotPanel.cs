using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Studio.CoPilot;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared.Components.Copilot.Shared;

namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// The one chat panel every copilot panel renders: it opens the tenant's copilot service, gives the assistant's
    /// instructions and the panel's base knowledge to the model, and keeps the conversation of this panel.
    /// </summary>
    public class UnifiedCopilotPanel : ComponentBase
    {
        [Inject]
        public required ICopilotServiceFactory CopilotServiceFactory { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ILogger<UnifiedCopilotPanel> Logger { get; set; }

        [Parameter] public Guid TenantId { get; set; }
        [Parameter] public Guid AssistantId { get; set; }
        [Parameter] public Guid DatasetId { get; set; }
        [Parameter] public Guid? NotebookId { get; set; }
        [Parameter] public Func<Task<KnowledgeSegment[]>>? GetBaseKnowledgeAsync { get; set; }
        [Parameter] public string BaseKnowledgeSource { get; set; } = string.Empty;
        [Parameter] public string CurrentUserDisplayName { get; set; } = string.Empty;
        [Parameter] public CoPilotSettingsEnum CoPilotSetting { get; set; }
        [Parameter] public bool Collapsed { get; set; }
        [Parameter] public EventCallback<bool> CollapsedChanged { get; set; }
        [Parameter] public string CopilotTitle { get; set; } = string.Empty;
        [Parameter] public string CopilotTagLine { get; set; } = string.Empty;
        [Parameter] public string EmptyStateMessage { get; set; } = string.Empty;

        private readonly string _containerId = $"copilot-chat-{Guid.NewGuid():N}";
        private readonly List<CopilotResponseMessage> _messages = new();
        private KnowledgeSegment[] _baseKnowledge = Array.Empty<KnowledgeSegment>();
        private TblCopilotAssistant? _assistant;
        private ILLMService? _service;
        private string? _modelId;
        private string _userPrompt = string.Empty;
        private string? _errorMessage;
        private bool _serviceRequested;
        private (Guid, Guid?)? _knowledgeFor;
        private bool _baseKnowledgeExecuting;
        private bool _sending;
        private int _contextTokens;

        /// <summary>
        /// Level_0 leaves the Copilot off. The service opens once; the base knowledge loads again whenever the
        /// dataset or notebook the panel is given changes, and is not loaded at Level_1 (no data shared).
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (CoPilotSetting == CoPilotSettingsEnum.Level_0)
            {
                return;
            }

            if (!_serviceRequested)
            {
                _serviceRequested = true;
                await OpenServiceAsync();
            }

            if (_service != null && _knowledgeFor != (DatasetId, NotebookId))
            {
                _knowledgeFor = (DatasetId, NotebookId);
                if (GetBaseKnowledgeAsync != null && CoPilotSetting != CoPilotSettingsEnum.Level_1)
                {
                    _baseKnowledgeExecuting = true;
                    StateHasChanged();
                    _baseKnowledge = await GetBaseKnowledgeAsync() ?? Array.Empty<KnowledgeSegment>();
                    _baseKnowledgeExecuting = false;
                    Logger.LogInformation("{Source} Copilot: {Count} base knowledge sections loaded", BaseKnowledgeSource, _baseKnowledge.Length);
                }
            }
        }

        private async Task OpenServiceAsync()
        {
            try
            {
                _assistant = await DbService.Database.CopilotAssistants.FindByIdAsync(AssistantId);
                if (_assistant == null)
                {
                    Logger.LogWarning("Copilot assistant {AssistantId} not found; the Copilot answers without its instructions", AssistantId);
                }

                var result = _assistant?.LlmModelId is Guid modelId
                    ? await CopilotServiceFactory.CreateServiceWithModelAsync(TenantId, modelId)
                    : await CopilotServiceFactory.CreateServiceAsync(TenantId);
                if (!result.Success)
                {
                    _errorMessage = result.ErrorMessage;
                    return;
                }

                _service = result.Service;
                _modelId = result.CurrentModel!.ModelId;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error opening the copilot service for tenant {TenantId}", TenantId);
                _errorMessage = ex.Message;
            }
        }

        private async Task SendMessageAsync()
        {
            var prompt = _userPrompt.Trim();
            if (prompt.Length == 0 || _sending || _service == null)
            {
                return;
            }

            _messages.Add(new CopilotResponseMessage { Message = prompt, MessageType = CoPilotMessageType.User });
            _userPrompt = string.Empty;
            _errorMessage = null;
            _sending = true;
            StateHasChanged();

            try
            {
                var request = new LLMRequest
                {
                    ModelId = _modelId!,
                    Options = _assistant?.Temperature is double temperature ? new LLMOptions { Temperature = (float)temperature } : null
                };
                if (!string.IsNullOrWhiteSpace(_assistant?.SystemMessage))
                {
                    request.Messages.Add(new LLMMessage { Role = LLMMessageRole.System, Content = _assistant.SystemMessage });
                }
                foreach (var segment in _baseKnowledge)
                {
                    request.Messages.Add(new LLMMessage { Role = LLMMessageRole.System, Content = $"## {BaseKnowledgeSource}: {segment.Name}\n{segment.Message}" });
                }
                foreach (var message in _messages.Where(m => m.MessageType is CoPilotMessageType.User or CoPilotMessageType.CoPilot))
                {
                    request.Messages.Add(new LLMMessage
                    {
                        Role = message.MessageType == CoPilotMessageType.User ? LLMMessageRole.User : LLMMessageRole.Assistant,
                        Content = message.Message ?? string.Empty
                    });
                }

                var stopwatch = Stopwatch.StartNew();
                var response = await _service.SendAsync(request);
                _messages.Add(new CopilotResponseMessage
                {
                    Message = response.Content,
                    MessageType = CoPilotMessageType.CoPilot,
                    ResponseTimeSeconds = stopwatch.Elapsed.TotalSeconds
                });
                _contextTokens = response.Usage.TotalTokens;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Copilot request failed for assistant {AssistantId}", AssistantId);
                _errorMessage = ex.Message;
            }
            finally
            {
                _sending = false;
            }
        }

        /// <summary>
        /// Enter sends; Shift+Enter keeps writing on a new line.
        /// </summary>
        private Task HandleKeyDown(KeyboardEventArgs args)
        {
            return args.Key == "Enter" && !args.ShiftKey ? SendMessageAsync() : Task.CompletedTask;
        }

        private void ClearChat()
        {
            _messages.Clear();
            _contextTokens = 0;
            _errorMessage = null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CoPilotSetting == CoPilotSettingsEnum.Level_0)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-bg-background");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-2 tw-border-b tw-border-containerborder");
            if (!Collapsed)
            {
                builder.OpenElement(4, "div");
                builder.OpenElement(5, "h2");
                builder.AddAttribute(6, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
                builder.AddContent(7, CopilotTitle);
                builder.CloseElement();
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "tw-text-xs tw-text-bodytext");
                builder.AddContent(10, CopilotTagLine);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "copilot-collapse tw-p-1 tw-text-bodytext hover:tw-text-headertext");
            builder.AddAttribute(13, "title", CopilotTitle);
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CollapsedChanged.InvokeAsync(!Collapsed)));
            builder.OpenElement(15, "i");
            builder.AddAttribute(16, "class", Collapsed ? "fas fa-chevron-left" : "fas fa-chevron-right");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (!Collapsed)
            {
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "role", "alert");
                    builder.AddAttribute(19, "class", "tw-mx-3 tw-mt-2 tw-p-2 tw-rounded tw-text-xs tw-text-danger tw-bg-danger/10");
                    builder.AddContent(20, _errorMessage);
                    builder.CloseElement();
                }

                var maxContextTokens = _modelId == null ? 0 : _service?.GetModel(_modelId)?.Capabilities?.MaxContextTokens ?? 0;
                builder.OpenComponent<CopilotChatContainer>(21);
                builder.AddComponentParameter(22, "ContainerId", _containerId);
                builder.AddComponentParameter(23, "Messages", _messages);
                builder.AddComponentParameter(24, "EmptyStateMessage", EmptyStateMessage);
                builder.AddComponentParameter(25, "CurrentUserDisplayName", CurrentUserDisplayName);
                builder.AddComponentParameter(26, "Sending", _sending);
                builder.AddComponentParameter(27, "BaseKnowledgeExecuting", _baseKnowledgeExecuting);
                builder.AddComponentParameter(28, "BaseKnowledgeReady", !_baseKnowledgeExecuting);
                builder.AddComponentParameter(29, "CopilotTagLine", CopilotTagLine);
                builder.AddComponentParameter(30, "UserPrompt", _userPrompt);
                builder.AddComponentParameter(31, "UserPromptChanged", EventCallback.Factory.Create<string>(this, value => { if (!_sending) _userPrompt = value ?? string.Empty; }));
                builder.AddComponentParameter(32, "OnSendMessage", EventCallback.Factory.Create(this, SendMessageAsync));
                builder.AddComponentParameter(33, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                builder.AddComponentParameter(34, "OnClearChat", EventCallback.Factory.Create(this, ClearChat));
                builder.AddComponentParameter(35, "Disabled", _service == null && _errorMessage != null);
                builder.AddComponentParameter(36, "Initializing", _service == null && _errorMessage == null);
                builder.AddComponentParameter(37, "CurrentContextTokens", _contextTokens);
                if (maxContextTokens > 0)
                {
                    builder.AddComponentParameter(38, "MaxContextTokens", maxContextTokens);
                    builder.AddComponentParameter(39, "ContextUsagePercent", _contextTokens * 100.0 / maxContextTokens);
                }
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
