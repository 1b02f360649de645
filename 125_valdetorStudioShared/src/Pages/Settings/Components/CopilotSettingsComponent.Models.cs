using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Llm.Models;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// The tenant's copilot models (tenant mode of UnifiedCopilotSettingsPanel): a model of one of
    /// the tenant's LLM providers is entered, tested (SaveModel) or has its capabilities detected
    /// (AutoDetectCapabilitiesAsync), and once tested is stored after the confirmation dialog.
    /// </summary>
    public partial class CopilotSettingsComponent
    {
        [CascadingParameter] public ValdetorApplicationState? ApplicationState { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        protected List<TblLlmProvider>? Providers { get; private set; }
        protected Guid SelectedProviderGuid { get; set; }
        protected string CurrentModelProviderName { get; set; } = string.Empty;
        protected string CurrentModelDisplayName { get; set; } = string.Empty;
        protected bool CurrentModelSupportsTemperature { get; set; }
        protected bool CurrentModelSupportsTopP { get; set; }
        protected bool CurrentModelSupportsFrequencyPenalty { get; set; }
        protected bool CurrentModelSupportsPresencePenalty { get; set; }
        protected bool CurrentModelSupportsReasoningEffort { get; set; }
        protected bool CurrentModelSupportsVerbosity { get; set; }
        protected bool CurrentModelSupportsSystemMessages { get; set; }
        protected bool CurrentModelSupportsToolCalling { get; set; }
        protected bool CurrentModelSupportsVision { get; set; }
        protected bool CurrentModelSupportsStreaming { get; set; }
        protected int? CurrentModelMaxContextTokens { get; set; }
        protected int? CurrentModelMaxOutputTokens { get; set; }
        protected string? CurrentModelTier { get; set; }
        protected int TriageAccuracyPercent { get; set; }

        protected bool TestingModel { get; set; }
        protected bool DetectingCapabilities { get; set; }
        protected bool ModelTestSuccess { get; set; }
        protected bool ModelHasBeenTested { get; set; }
        protected string ModelTestResult { get; set; } = string.Empty;
        protected bool ShowConfigResults { get; set; }
        protected string ConfigResultsSummary { get; set; } = string.Empty;
        protected List<string> ProgressMessages { get; } = new();
        protected int CurrentTestIndex { get; set; }
        protected int TotalTests { get; set; }
        protected string CurrentTestName { get; set; } = string.Empty;

        private Guid? Subscription { get; set; }
        private bool AwaitingConfirmation { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // The model is stored only from the confirmation this component asked for.
            Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async _ => await HandleApplyChanges());
            try
            {
                Providers = await DbService.Database.LlmProviders.GetAllAsync(ApplicationState?.GetCurrentTenantId() ?? Guid.Empty);
                SelectedProviderGuid = Providers.FirstOrDefault()?.LlmProviderId ?? Guid.Empty;
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to load the copilot providers.", ex);
            }
        }

        private async Task AddProgressMessage(string message)
        {
            ProgressMessages.Add(message);
            await InvokeAsync(StateHasChanged);
        }

        private async Task OnTestProgress(string test, int current, int total)
        {
            CurrentTestIndex = current;
            TotalTests = total;
            CurrentTestName = test;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>The provider types stored in the database, as 017's LLM configuration maps them.</summary>
        private ProviderType MapProviderType(string providerType)
        {
            return providerType.ToUpperInvariant() switch
            {
                "AZUREOPENAI" or "AZURE" => ProviderType.AzureOpenAI,
                "ANTHROPIC" => ProviderType.Anthropic,
                _ => ProviderType.OpenAI
            };
        }

        private void HandleOnSaveModelClicked()
        {
            AwaitingConfirmation = true;
            SessionBus.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = "Copilot Model",
                Body = $"Add the model '{CurrentModelDisplayName}' to this tenant's copilot?"
            });
        }

        private async Task HandleApplyChanges()
        {
            if (!AwaitingConfirmation)
            {
                return;
            }
            AwaitingConfirmation = false;
            try
            {
                await DbService.Database.LlmModels.AddAsync(new TblLlmModel
                {
                    LlmProviderId = SelectedProviderGuid,
                    ModelId = CurrentModelProviderName.ToLowerInvariant().Replace(" ", "-").Replace("_", "-").Replace(".", "-"),
                    ProviderModelName = CurrentModelProviderName,
                    DisplayName = CurrentModelDisplayName,
                    SupportsTemperature = CurrentModelSupportsTemperature,
                    SupportsTopP = CurrentModelSupportsTopP,
                    SupportsFrequencyPenalty = CurrentModelSupportsFrequencyPenalty,
                    SupportsPresencePenalty = CurrentModelSupportsPresencePenalty,
                    SupportsReasoningEffort = CurrentModelSupportsReasoningEffort,
                    SupportsVerbosity = CurrentModelSupportsVerbosity,
                    SupportsSystemMessages = CurrentModelSupportsSystemMessages,
                    SupportsToolCalling = CurrentModelSupportsToolCalling,
                    SupportsVision = CurrentModelSupportsVision,
                    SupportsStreaming = CurrentModelSupportsStreaming,
                    MaxContextTokens = CurrentModelMaxContextTokens,
                    MaxOutputTokens = CurrentModelMaxOutputTokens,
                    ModelTier = CurrentModelTier,
                    IsActive = true,
                    DateCreated = DateTime.UtcNow,
                    CreatedBy = ApplicationState?.GetCurrentUserId()
                });
                ModelHasBeenTested = false;
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent { Message = $"The model '{CurrentModelDisplayName}' has been added." });
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to save changes. Please try again.", ex);
            }
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            if (Subscription.HasValue)
            {
                SessionBus.Unsubscribe(Subscription.Value);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6 tw-space-y-4");
            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(4, L["Settings.Copilot.Models"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "select");
            builder.AddAttribute(6, "class", "tw-w-full tw-border tw-border-gray-300 tw-rounded tw-p-2");
            builder.AddAttribute(7, "value", SelectedProviderGuid.ToString());
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SelectedProviderGuid = Guid.TryParse($"{e.Value}", out var id) ? id : Guid.Empty));
            foreach (var provider in Providers ?? [])
            {
                builder.OpenElement(9, "option");
                builder.AddAttribute(10, "value", provider.LlmProviderId.ToString());
                builder.AddContent(11, $"{provider.ProviderName} ({provider.ProviderType})");
                builder.CloseElement();
            }
            builder.CloseElement();

            RenderText(builder, 12, "Settings.Copilot.ProviderModelName", CurrentModelProviderName, v => CurrentModelProviderName = v);
            RenderText(builder, 13, "Settings.Copilot.DisplayName", CurrentModelDisplayName, v => CurrentModelDisplayName = v);
            RenderCheckbox(builder, 14, "Temperature", CurrentModelSupportsTemperature, v => CurrentModelSupportsTemperature = v);
            RenderCheckbox(builder, 15, "Top P", CurrentModelSupportsTopP, v => CurrentModelSupportsTopP = v);
            RenderCheckbox(builder, 16, "Frequency Penalty", CurrentModelSupportsFrequencyPenalty, v => CurrentModelSupportsFrequencyPenalty = v);
            RenderCheckbox(builder, 17, "Presence Penalty", CurrentModelSupportsPresencePenalty, v => CurrentModelSupportsPresencePenalty = v);
            RenderCheckbox(builder, 18, "Reasoning Effort", CurrentModelSupportsReasoningEffort, v => CurrentModelSupportsReasoningEffort = v);
            RenderCheckbox(builder, 19, "Verbosity", CurrentModelSupportsVerbosity, v => CurrentModelSupportsVerbosity = v);
            RenderCheckbox(builder, 20, "System Messages", CurrentModelSupportsSystemMessages, v => CurrentModelSupportsSystemMessages = v);
            RenderCheckbox(builder, 21, "Tool Calling", CurrentModelSupportsToolCalling, v => CurrentModelSupportsToolCalling = v);
            RenderCheckbox(builder, 22, "Vision", CurrentModelSupportsVision, v => CurrentModelSupportsVision = v);
            RenderCheckbox(builder, 23, "Streaming", CurrentModelSupportsStreaming, v => CurrentModelSupportsStreaming = v);

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex tw-space-x-4");
            RenderButton(builder, 26, "Settings.Copilot.TestModel", TestingModel || DetectingCapabilities, SaveModel);
            RenderButton(builder, 27, "Settings.Copilot.AutoDetect", TestingModel || DetectingCapabilities, AutoDetectCapabilitiesAsync);
            RenderButton(builder, 28, "Action.SaveChanges", !ModelHasBeenTested, () => { HandleOnSaveModelClicked(); return Task.CompletedTask; });
            builder.CloseElement();

            if (TotalTests > 0)
            {
                builder.OpenElement(29, "p");
                builder.AddAttribute(30, "class", "tw-text-sm");
                builder.AddContent(31, $"{CurrentTestIndex} / {TotalTests}: {CurrentTestName}");
                builder.CloseElement();
            }
            builder.OpenElement(32, "pre");
            builder.AddAttribute(33, "class", "tw-text-xs tw-whitespace-pre-wrap");
            builder.AddContent(34, string.Join("\n", ProgressMessages));
            builder.CloseElement();
            if (!string.IsNullOrEmpty(ModelTestResult))
            {
                builder.OpenElement(35, "pre");
                builder.AddAttribute(36, "class", ModelTestSuccess ? "tw-text-sm tw-text-green-700 tw-whitespace-pre-wrap" : "tw-text-sm tw-text-danger tw-whitespace-pre-wrap");
                builder.AddContent(37, ModelTestResult);
                builder.CloseElement();
            }
            if (ShowConfigResults)
            {
                builder.OpenElement(38, "pre");
                builder.AddAttribute(39, "class", "tw-text-sm tw-whitespace-pre-wrap");
                builder.AddContent(40, ConfigResultsSummary);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderText(RenderTreeBuilder builder, int sequence, string labelKey, string value, Action<string> set)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-text-sm");
            builder.AddContent(2, L[labelKey].Value);
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "tw-border tw-border-gray-300 tw-rounded tw-p-2");
            builder.AddAttribute(5, "value", value);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set($"{e.Value}")));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderCheckbox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> set)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-sm");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "checked", value);
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value is true)));
            builder.CloseElement();
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderButton(RenderTreeBuilder builder, int sequence, string textKey, bool disabled, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "tw-bg-primary tw-text-white tw-rounded-lg tw-py-2 tw-px-6 tw-text-sm disabled:tw-opacity-50");
            builder.AddAttribute(3, "disabled", disabled);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(5, L[textKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
