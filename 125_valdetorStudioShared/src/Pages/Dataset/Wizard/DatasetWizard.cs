using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalleTia;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;
using valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard;
using valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Dataset.Wizard
{
    /// <summary>
    /// The dataset configuration wizard: it loads the dataset's enrichment and walks through the
    /// feature steps of <see cref="WizardState"/> (process information, activity costs, case
    /// completion, cleanup, working calendar, expected order, performance, freeze time, BPMN
    /// conformance), each step saving its own settings into the enrichment. A choice screen first
    /// offers to keep the defaults; a welcome tab shows the dataset's counts and warnings. On the
    /// end the wizard reports whether any step was configured (OnSave) and the configuration
    /// (OnContinue), whose NeedsEnrichmentRerun is set once a step saved.
    /// </summary>
    public class DatasetWizard : ComponentBase
    {
        private static readonly Dictionary<string, string> StepComponents = new()
        {
            ["Process Information"] = nameof(ProcessInformationStep),
            ["Activity Costs"] = nameof(ActivityCostsStep),
            ["Case Completion"] = "CaseClosureStep",
            ["Activity Cleanup"] = nameof(ActivityCleanupStep),
            ["Working Calendar"] = nameof(WorkingCalendarStep),
            ["Expected Order"] = nameof(ExpectedOrderStep),
            ["Performance"] = nameof(PerformanceStep),
            ["Freeze Time"] = nameof(FreezeTimeStep),
            ["BPMN Conformance"] = nameof(BpmnConformanceStep),
        };

        [Parameter] public Guid DatasetId { get; set; }
        [Parameter] public string DatasetName { get; set; }
        [Parameter] public Guid EnrichmentId { get; set; }
        [Parameter] public int CaseCount { get; set; }
        [Parameter] public int EventCount { get; set; }
        [Parameter] public List<string> WarningMessages { get; set; } = new();
        [Parameter] public bool UseParentProgress { get; set; }
        [Parameter] public bool RenderInline { get; set; }
        [Parameter] public bool ShowWelcomeTab { get; set; } = true;
        [Parameter] public bool ShowChoiceScreen { get; set; } = true;
        [Parameter] public bool ShowTemplatesAndReports { get; set; } = true;
        [Parameter] public bool IsReconfigure { get; set; }
        [Parameter] public EventCallback OnReady { get; set; }
        [Parameter] public EventCallback<string> OnStatusChange { get; set; }
        [Parameter] public EventCallback<DatasetConfigurationResult> OnContinue { get; set; }
        [Parameter] public EventCallback<bool> OnSave { get; set; }
        [Parameter] public EventCallback OnCancel { get; set; }
        [Parameter] public EventCallback<UploadStepName> OnStepperStepChange { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        private ValdetorEnrichment _enrichment;
        private WizardState _state;
        private bool _configuring;
        private bool _busy;
        private DynamicComponent _stepRef;
        private readonly DatasetConfigurationResult _result = new();

        protected override async Task OnInitializedAsync()
        {
            try
            {
                await OnStatusChange.InvokeAsync(L["Dataset.Wizard.Loading"].Value);
                _enrichment = new DatasetPipelineIO(DbService.Database).LoadEnrichment(EnrichmentId);
                ArgumentNullException.ThrowIfNull(_enrichment, nameof(EnrichmentId));
                _state = ShowWelcomeTab ? WizardState.CreateWithIntroduction() : WizardState.CreateDefault();
                _configuring = !ShowChoiceScreen;
                if (_configuring)
                {
                    await OnStepperStepChange.InvokeAsync(UploadStepName.Config);
                }
                await OnReady.InvokeAsync();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(L["Dataset.Wizard.UnableToLoad"].Value, ex);
            }
        }

        private static Type GetStepType(WizardStepInfo step)
        {
            return StepComponents.TryGetValue(step.Name, out var name)
                ? typeof(IWizardStep).Assembly.GetType($"{typeof(IWizardStep).Namespace}.{name}")
                : null;
        }

        private Dictionary<string, object> GetStepParameters(Type type, WizardStepInfo step)
        {
            var parameters = new Dictionary<string, object> { ["Enrichment"] = _enrichment, ["StepInfo"] = step };
            if (type.GetProperty("DatasetId") != null)
            {
                parameters["DatasetId"] = DatasetId;
            }
            if (type.GetProperty("OnSaved") != null)
            {
                parameters["OnSaved"] = EventCallback.Factory.Create(this, () => HandleStepSaved(step));
            }
            return parameters;
        }

        private void HandleStepSaved(WizardStepInfo step)
        {
            step.IsConfigured = true;
            _state.NeedsEnrichmentRerun = true;
        }

        private async Task StartConfiguring()
        {
            _configuring = true;
            await OnStepperStepChange.InvokeAsync(UploadStepName.Config);
        }

        /// <summary>
        /// Saves the shown step when it has changes; false when its save failed, so the wizard stays.
        /// </summary>
        private async Task<bool> SaveCurrentStepAsync()
        {
            if (_stepRef?.Instance is not IWizardStep step || !step.HasChanges)
            {
                return true;
            }
            if (!await step.SaveAsync())
            {
                MessageService.ShowError(L["Dataset.Wizard.UnableToSaveStep", _state.CurrentStep.Name].Value);
                return false;
            }
            _state.CurrentStep.IsConfigured = step.IsConfigured;
            _state.NeedsEnrichmentRerun = true;
            return true;
        }

        private async Task HandleNext()
        {
            _busy = true;
            try
            {
                if (!await SaveCurrentStepAsync())
                {
                    return;
                }
                _state.MarkCurrentAsCompleted();
                if (_state.IsLastStep)
                {
                    await FinishAsync(true);
                }
                else
                {
                    _state.GoToNextStep();
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                _busy = false;
            }
        }

        private async Task HandleSkip()
        {
            _state.MarkCurrentAsSkipped();
            if (_state.IsLastStep)
            {
                await FinishAsync(true);
            }
            else
            {
                _state.GoToNextStep();
            }
        }

        private async Task FinishAsync(bool wizardWasRun)
        {
            _result.WizardWasRun = wizardWasRun;
            _result.NeedsEnrichmentRerun = _state?.NeedsEnrichmentRerun ?? false;
            await OnSave.InvokeAsync(_state?.ConfiguredStepCount > 0);
            await OnContinue.InvokeAsync(_result);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (RenderInline)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-overflow-hidden tw-font-Poppins");
                builder.AddContent(2, BuildBody);
                builder.AddContent(3, BuildFooter);
                builder.CloseElement();
                return;
            }

            builder.OpenComponent<SuperDialog>(4);
            builder.AddComponentParameter(5, "IsDialogShown", true);
            builder.AddComponentParameter(6, "Width", "80%");
            builder.AddComponentParameter(7, "Height", "85%");
            builder.AddComponentParameter(8, "HideCloseButton", true);
            builder.AddComponentParameter(9, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(10, "div");
                header.AddAttribute(11, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(12, IsReconfigure ? L["Dataset.Wizard.Reconfigure", DatasetName].Value : L["Dataset.Wizard.Title", DatasetName].Value);
                header.CloseElement();
            }));
            builder.AddComponentParameter(13, "Body", (RenderFragment)BuildBody);
            builder.AddComponentParameter(14, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-flex-1 tw-w-full tw-h-full tw-overflow-hidden tw-gap-4");
            if (_state == null)
            {
                if (!UseParentProgress)
                {
                    builder.AddContent(22, L["Dataset.Wizard.Loading"].Value);
                }
            }
            else if (!_configuring)
            {
                BuildChoiceScreen(builder);
            }
            else
            {
                BuildStepList(builder);
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-flex-1 tw-overflow-auto");
                var step = _state.CurrentStep;
                var type = step.IsIntroduction ? null : GetStepType(step);
                if (step.IsIntroduction)
                {
                    BuildSummary(builder);
                }
                else if (type != null)
                {
                    builder.OpenComponent<DynamicComponent>(25);
                    builder.AddComponentParameter(26, "Type", type);
                    builder.AddComponentParameter(27, "Parameters", GetStepParameters(type, step));
                    builder.SetKey(step.Name);
                    builder.AddComponentReferenceCapture(28, value => _stepRef = (DynamicComponent)value);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddContent(29, L["Dataset.Wizard.StepUnavailable", step.Name].Value);
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void BuildSummary(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-flex-col tw-space-y-2 tw-text-sm");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-font-semibold tw-text-lg");
            builder.AddContent(34, DatasetName);
            builder.CloseElement();
            builder.OpenElement(35, "div");
            builder.AddContent(36, L["Dataset.Wizard.Counts", CaseCount, EventCount].Value);
            builder.CloseElement();
            foreach (var warning in WarningMessages ?? new List<string>())
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-text-warning");
                builder.AddContent(39, warning);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void BuildChoiceScreen(RenderTreeBuilder builder)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-flex tw-flex-col tw-flex-1 tw-space-y-4");
            BuildSummary(builder);
            if (ShowTemplatesAndReports)
            {
                BuildCheckbox(builder, 42, L["Dataset.Wizard.CreateStandardAnalysis"].Value, _result.CreateStandardAnalysis, v => _result.CreateStandardAnalysis = v);
                BuildCheckbox(builder, 50, L["Dataset.Wizard.EnableAIReports"].Value, _result.EnableAIReports, v => _result.EnableAIReports = v);
            }
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-flex tw-space-x-2");
            BuildButton(builder, 60, L["Dataset.Wizard.UseDefaults"].Value, () => FinishAsync(false), true);
            BuildButton(builder, 65, L["Dataset.Wizard.Configure"].Value, StartConfiguring, true);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildStepList(RenderTreeBuilder builder)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "tw-w-56 tw-flex-shrink-0 tw-flex tw-flex-col tw-space-y-1 tw-text-sm");
            foreach (var step in _state.Steps)
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "tw-px-2 tw-py-1 tw-rounded " + (step == _state.CurrentStep ? "tw-bg-primary/10 tw-font-semibold" : ""));
                builder.AddContent(74, step.Name);
                builder.AddContent(75, step.Status == StepStatus.Completed ? " ✓" : step.Status == StepStatus.Skipped ? " –" : "");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full tw-pt-2");
            BuildButton(builder, 82, L["Action.Cancel"].Value, () => OnCancel.InvokeAsync(), !_busy);
            if (_configuring && _state != null)
            {
                BuildButton(builder, 87, L["Action.Back"].Value, () => { _state.GoToPreviousStep(); return Task.CompletedTask; }, _state.CanGoBack && !_busy);
                if (!_state.CurrentStep.IsIntroduction)
                {
                    BuildButton(builder, 92, L["Action.Skip"].Value, HandleSkip, !_busy);
                }
                BuildButton(builder, 97, _state.IsLastStep ? L["Action.Finish"].Value : L["Action.Next"].Value, HandleNext, !_busy);
            }
            builder.CloseElement();
        }

        private void BuildButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick, bool enabled)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", "tw-px-3 tw-py-1 tw-rounded tw-border tw-text-xs tw-font-bold");
            builder.AddAttribute(sequence + 2, "disabled", !enabled);
            builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(sequence + 4, text);
            builder.CloseElement();
        }

        private void BuildCheckbox(RenderTreeBuilder builder, int sequence, string text, bool value, Action<bool> onChange)
        {
            builder.OpenElement(sequence, "label");
            builder.AddAttribute(sequence + 1, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-sm");
            builder.OpenElement(sequence + 2, "input");
            builder.AddAttribute(sequence + 3, "type", "checkbox");
            builder.AddAttribute(sequence + 4, "checked", value);
            builder.AddAttribute(sequence + 5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => onChange(e.Value is true)));
            builder.CloseElement();
            builder.AddContent(sequence + 6, text);
            builder.CloseElement();
        }
    }
}
