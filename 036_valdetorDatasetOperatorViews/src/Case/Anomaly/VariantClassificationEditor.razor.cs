/*
 * Hosts the editor for a variant classification dataset operator: it takes the operator from the
 * wrapper, or creates a default one, and shows either a summary of its counts and fitness
 * threshold or an empty prompt. Both views open a large dialog that hosts a panel component, and
 * that panel does the actual editing. On save, the editor reads the configured operator back from
 * the captured panel reference, writes it and its serialized settings to the wrapper, and notifies
 * the parent. Validation does the same write-back once a configuration exists. An LLM service is
 * created on demand through the copilot factory and cached, then handed to the panel as a
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.BlockViews.VariantClassification;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Studio.CoPilot.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.DatasetOperatorViews.Case.Anomaly
{
    /// <summary>
    /// Dataset Operator Editor for the Variant Classification component.
    /// Builds a process model from selected variants and classifies all variants by conformance.
    /// </summary>
    public class VariantClassificationEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Assigned by the reference capture in RenderDialogBody, so it stays null until the dialog
        /// body has rendered once; the footer and the save handler therefore read it with
        /// null-conditional access.
        /// </summary>
        private VariantClassificationPanel _panel;

        /// <summary>
        /// Copilot service factory for AI-driven process modeling.
        /// </summary>
        [Inject]
        public ICopilotServiceFactory CopilotServiceFactory { get; set; }

        /// <summary>
        /// After initialization this holds either the wrapper's operator, when it is an
        /// OperatorVariantClassification, or a new default instance.
        /// </summary>
        private OperatorVariantClassification Operator { get; set; }

        /// <summary>
        /// Stays false until the first render completes; while false, BuildRenderTree only draws a
        /// loading spinner.
        /// </summary>
        private bool Ready { get; set; }

        private bool ShowDialog { get; set; }

        private SuperCaseView CaseView { get; set; }

        /// <summary>
        /// The service and its model id are filled together on the first successful
        /// GetLlmServiceAsync call and reused for the component's lifetime.
        /// </summary>
        private ILLMService _cachedLlmService;
        private string _cachedModelId;

        /// <summary>
        /// Each count falls back to 0 when the operator or its array or collection is null.
        /// </summary>
        private int GoodVariantCount => Operator?.GoodVariants?.Length ?? 0;
        private int BadVariantCount => Operator?.BadVariants?.Length ?? 0;
        private int InModelCount => Operator?.OverriddenGoodVariants?.Length ?? 0;
        private int TransitionCount => Operator?.ModelTransitions?.Count ?? 0;
        /// <summary>
        /// True when there is at least one good variant or at least one transition. For example, 0
        /// good variants with 3 transitions still counts as configured. It selects the summary over
        /// the empty state and gates validation.
        /// </summary>
        private bool HasConfiguration => GoodVariantCount > 0 || TransitionCount > 0;

        protected override void OnInitialized()
        {
            try
            {
                // Exceptions are routed to RaiseException rather than escaping the lifecycle
                // method.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception err)
            {
                RaiseException(err);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            CaseView = caseView;
            // The `as` cast yields null when the wrapper holds no operator or one of another type;
            // the null check below then substitutes a fresh default.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorVariantClassification;

            if (Operator == null)
            {
                Operator = new OperatorVariantClassification();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Setting a property alone does not re-render, so after the first render the code
                // yields briefly and then requests a second render through InvokeAsync; only that
                // second render replaces the spinner with real content.
                Ready = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private void OpenDialog()
        {
            ShowDialog = true;
            StateHasChanged();
        }

        private void HandleCloseDialog()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        private void HandlePanelStateChanged()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Only triggers a re-render of this editor; it changes no state here or in the panel.
        /// </summary>
        private void ResetPanel()
        {
            StateHasChanged();
        }

        /// <summary>
        /// If the panel is missing or returns null, the operator stays unchanged, but the dialog
        /// still closes and the parent is still notified with true.
        /// </summary>
        private void HandleSaveAndClose()
        {
            // Get configured operator from panel
            var configuredOperator = _panel?.GetConfiguredOperator();

            if (configuredOperator != null)
            {
                Operator = configuredOperator;
                // The object and its serialized settings string are both written so the wrapper
                // holds matching copies.
                DatasetOperatorEditorWrapper.Operator = Operator;
                DatasetOperatorEditorWrapper.Settings = configuredOperator.SaveSettingsToString();
            }

            ShowDialog = false;
            StateHasChanged();
            NotifyParent(true);
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call clears messages from any earlier validation.
                ValidationErrorMessages = new List<string>();

                if (Operator == null)
                {
                    ValidationErrorMessages.Add("Operator is not configured");
                }
                else if (!HasConfiguration)
                {
                    ValidationErrorMessages.Add("Configure variant classification first.");
                }
                else
                {
                    // The write-back happens only in the valid branch, so an unconfigured operator
                    // never reaches the wrapper from here.
                    DatasetOperatorEditorWrapper.Operator = Operator;
                    DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
                }

                // The parent is told the input is valid only when no message was added.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception err)
            {
                RaiseException(err);
            }
        }

        /// <summary>
        /// Creates an ILLMService using the Copilot service factory.
        /// </summary>
        private async Task<(ILLMService Service, string ModelId)> GetLlmServiceAsync()
        {
            // Both cached values must be non-null. After a successful creation the model id is at
            // least an empty string, so every later call returns the cache without contacting the
            // factory.
            if (_cachedLlmService != null && _cachedModelId != null)
            {
                return (_cachedLlmService, _cachedModelId);
            }

            // RenderDialogBody passes a null delegate when the factory is absent, so the panel
            // normally cannot reach this path without a factory.
            if (CopilotServiceFactory == null)
            {
                throw new InvalidOperationException("AI service is not available");
            }

            var tenantId = DatasetOperatorEditorWrapper.TenantId;
            var result = await CopilotServiceFactory.CreateServiceAsync(tenantId);
            if (!result.Success || result.Service == null)
            {
                throw new InvalidOperationException(result.ErrorMessage ?? "Failed to initialize AI service");
            }

            _cachedLlmService = result.Service;
            // Falls back to an empty string when no current model is reported.
            _cachedModelId = result.CurrentModel?.ModelId.ToString() ?? "";

            return (_cachedLlmService, _cachedModelId);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The early return means neither the dialog nor the summary is built until Ready is
            // set.
            if (!Ready)
            {
                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "tw-flex tw-items-center tw-justify-center tw-h-32");
                builder.OpenComponent<SuperLoadingComponent>(116);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // The dialog is rendered in addition to the main content, not instead of it, so the
            // summary or empty state stays underneath.
            if (ShowDialog)
            {
                // Sequence numbers are fixed by hand; they must stay constant and unique across
                // each builder so the renderer's diff can match elements between renders.
                builder.OpenComponent<SuperDialog>(0);
                builder.AddComponentParameter(1, "Width", "95%");
                builder.AddComponentParameter(2, "Height", "95%");
                builder.AddComponentParameter(3, "IsDialogShown", true);
                builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCloseDialog));
                builder.AddAttribute(5, "Header", (RenderFragment)(header =>
                    header.AddMarkupContent(6, "<div class=\"tw-pt-4 tw-font-Poppins tw-font-semibold tw-text-xl\">Variant Classification</div>")));
                // Body and Footer are passed as render fragments that run on every render of the
                // dialog, so the footer always reads the panel's current state.
                builder.AddAttribute(7, "Body", new RenderFragment(RenderDialogBody));
                builder.AddAttribute(17, "Footer", new RenderFragment(RenderDialogFooter));
                builder.CloseComponent();
            }

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-space-y-4");

            if (HasConfiguration)
            {
                RenderSummary(builder);
            }
            else
            {
                RenderEmptyState(builder);
            }

            // The output column description is static markup and appears whether or not a
            // configuration exists.
            builder.AddMarkupContent(113,
                "<div class=\"tw-border tw-rounded-lg tw-border-headertext/20 tw-px-4 tw-py-3\"><h4 class=\"tw-font-semibold tw-text-sm tw-mb-2\">Output Columns</h4>\r\n" +
                "            <ul class=\"tw-text-sm tw-space-y-1 tw-text-bodytext\"><li><span class=\"tw-font-medium\">Is Variant Anomaly:</span> Boolean indicating if the case's variant is an anomaly</li>\r\n" +
                "                <li><span class=\"tw-font-medium\">Variant Classification:</span> \"Good\" or \"Anomaly\"</li>\r\n" +
                "                <li><span class=\"tw-font-medium\">Variant Fitness Score:</span> Conformance fitness score (0.0 - 1.0)</li>\r\n" +
                "                <li><span class=\"tw-font-medium\">Deviation Reason:</span> Description of why a variant deviates from the expected process</li></ul></div>");
            builder.CloseElement();
        }

        private void RenderDialogBody(RenderTreeBuilder builder)
        {
            // Without a loaded case view, a message replaces the panel; no panel reference is
            // captured, so Save stays disabled.
            if (CaseView == null)
            {
                builder.AddMarkupContent(16,
                    "<div class=\"tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full tw-text-headertext-inactive\"><div class=\"tw-text-center\"><i class=\"fas fa-exclamation-circle tw-text-4xl tw-mb-4 tw-text-yellow-500\"></i>\r\n" +
                    "                            <p>Dataset must be loaded first.</p></div></div>");
                return;
            }

            builder.OpenComponent<VariantClassificationPanel>(8);
            builder.AddComponentParameter(9, "CaseView", CaseView);
            // The panel starts from the current operator, and its edited result is pulled back
            // later through GetConfiguredOperator in HandleSaveAndClose.
            builder.AddComponentParameter(10, "InitialOperator", Operator);
            builder.AddComponentParameter(11, "ShowActionButtons", true);
            builder.AddComponentParameter(12, "TenantId", (Guid?)DatasetOperatorEditorWrapper.TenantId);
            // A null delegate is passed when no copilot factory was injected.
            builder.AddComponentParameter(13, "GetLlmServiceAsync",
                CopilotServiceFactory != null ? new Func<Task<(ILLMService, string)>>(GetLlmServiceAsync) : null);
            // The panel's state changes re-render this editor, which lets the footer buttons react
            // when HasValidResults changes.
            builder.AddComponentParameter(14, "OnStateChanged", EventCallback.Factory.Create(this, HandlePanelStateChanged));
            // Stores the rendered panel instance so the footer and the save handler can query it.
            builder.AddComponentReferenceCapture(15, value => _panel = (VariantClassificationPanel)value);
            builder.CloseComponent();
        }

        private void RenderDialogFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-justify-between tw-w-full");

            builder.OpenElement(20, "div");
            // The Reset All button is shown only when a panel exists and reports valid results.
            if (_panel?.HasValidResults ?? false)
            {
                builder.OpenComponent<SuperButton>(21);
                builder.AddComponentParameter(22, "ButtonType", ButtonType.Secondary);
                builder.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPanel));
                builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, "Reset All")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex tw-space-x-2");

            builder.OpenComponent<SuperButton>(29);
            builder.AddComponentParameter(30, "ButtonType", ButtonType.Secondary);
            builder.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCloseDialog));
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(35);
            builder.AddComponentParameter(36, "ButtonType", ButtonType.Primary);
            // Disabled unless HasValidResults is exactly true, which covers both a null panel and
            // a panel without results.
            builder.AddComponentParameter(37, "Disabled", _panel?.HasValidResults != true);
            builder.AddComponentParameter(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveAndClose));
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, "Save Classification")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderSummary(RenderTreeBuilder builder)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tw-border tw-rounded-lg tw-border-green-200 tw-px-4 tw-py-3 tw-bg-green-50/50");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
            builder.AddMarkupContent(47, "<h3 class=\"tw-font-semibold tw-text-sm tw-text-green-800\">Classification Summary</h3>\r\n                    ");
            builder.OpenComponent<SuperButton>(48);
            builder.AddComponentParameter(49, "ButtonType", ButtonType.Secondary);
            builder.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDialog));
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(52, "<i class=\"fas fa-expand-alt tw-mr-2\"></i> Edit Classification")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-grid tw-grid-cols-4 tw-gap-4");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "tw-bg-background tw-rounded tw-p-3 tw-shadow-sm");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-text-2xl tw-font-bold tw-text-green-600");
            builder.AddContent(60, GoodVariantCount);
            builder.CloseElement();
            builder.AddMarkupContent(62, "<div class=\"tw-text-xs tw-text-green-600\">Good Variants</div>");
            builder.CloseElement();

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "tw-bg-background tw-rounded tw-p-3 tw-shadow-sm");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "tw-text-2xl tw-font-bold tw-text-red-600");
            builder.AddContent(68, BadVariantCount);
            builder.CloseElement();
            builder.AddMarkupContent(70, "<div class=\"tw-text-xs tw-text-red-600\">Anomaly Variants</div>");
            builder.CloseElement();

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "tw-bg-background tw-rounded tw-p-3 tw-shadow-sm");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "tw-text-2xl tw-font-bold tw-text-blue-600");
            builder.AddContent(76, InModelCount);
            builder.CloseElement();
            builder.AddMarkupContent(78, "<div class=\"tw-text-xs tw-text-blue-600\">In Model</div>");
            builder.CloseElement();

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "tw-bg-background tw-rounded tw-p-3 tw-shadow-sm");
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "tw-text-2xl tw-font-bold tw-text-bodytext");
            builder.AddContent(84, TransitionCount);
            builder.CloseElement();
            builder.AddMarkupContent(86, "<div class=\"tw-text-xs tw-text-bodytext\">Model Transitions</div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "tw-border tw-rounded-lg tw-border-headertext/20 tw-px-4 tw-py-3");

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "tw-flex tw-items-center tw-justify-between");
            builder.AddMarkupContent(91, "<span class=\"tw-text-sm tw-font-medium\">Fitness Threshold</span>\r\n                    ");
            builder.OpenElement(92, "span");
            builder.AddAttribute(93, "class", "tw-text-sm tw-font-bold tw-text-blue-600");
            // Formats the threshold with two decimals, for example 0.8 becomes "0.80".
            builder.AddContent(94, Operator?.FitnessThreshold.ToString("F2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "tw-mt-2 tw-h-2 tw-bg-containerwrapper tw-rounded-full");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "tw-h-2 tw-bg-blue-500 tw-rounded-full");
            // Turns the threshold into a bar width. For example, 0.756 × 100 = 75.6, which F0
            // rounds to "76", giving "width: 76%". The 80 fallback is used when no operator
            // exists.
            var widthPercent = Operator != null ? Operator.FitnessThreshold * 100 : 80d;
            builder.AddAttribute(100, "style", "width: " + widthPercent.ToString("F0") + "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shown when HasConfiguration is false; its button opens the same dialog as Edit
        /// Classification.
        /// </summary>
        private void RenderEmptyState(RenderTreeBuilder builder)
        {
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "tw-border tw-rounded-lg tw-border-blue-200 tw-px-6 tw-py-8 tw-bg-blue-50/50");
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "tw-text-center");
            builder.AddMarkupContent(105, "<i class=\"fas fa-tasks tw-text-4xl tw-mb-4 tw-text-blue-400\"></i>\r\n                    ");
            builder.AddMarkupContent(106, "<h3 class=\"tw-font-semibold tw-text-lg tw-mb-2 tw-text-blue-800\">Variant Classification</h3>\r\n                    ");
            builder.AddMarkupContent(107, "<p class=\"tw-text-sm tw-text-blue-600 tw-mb-4\">\r\n                        Build a process model from selected variants and classify all variants by conformance.\r\n                    </p>\r\n                    ");
            builder.OpenComponent<SuperButton>(108);
            builder.AddComponentParameter(109, "ButtonType", ButtonType.Secondary);
            builder.AddComponentParameter(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDialog));
            builder.AddAttribute(111, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(112, "<i class=\"fas fa-play tw-mr-2\"></i> Configure Classification")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
