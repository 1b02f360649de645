/*
 * Shows a dialog in which a variant classification is configured over a dataset's event log and
 * saved into the enrichment. After the first render it loads the log. It then finds the
 * enrichment's "Variant Classification" notebook, or prepares a new one, along with any
 * classification block in it. Only then does it clear Loading, so the body swaps its spinner for
 * the panel. The panel, captured by reference while rendering, supplies validity and the
 * configured operator to the footer and to submit. Submit replaces or appends the block, attaches
 * a new notebook, persists it through the application state and raises OnSave.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews.VariantClassification;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.VariantClassification
{
    /// <summary>
    /// Renders its markup in code through BuildRenderTree rather than a template, wrapping
    /// everything in a SuperDialog passed IsDialogShown = true. The component never hides the
    /// dialog itself; it only raises OnClose or OnSave.
    /// </summary>
    public class VariantClassificationWizard : ComponentBase
    {
        #region Fields
        /// <summary>
        /// Set by the reference capture in RenderBody, so it is null until the panel has first
        /// rendered; the footer and submit both guard for that.
        /// </summary>
        private VariantClassificationPanel _panel;
        private bool Saving { get; set; }
        /// <summary>
        /// True only when no notebook named "Variant Classification" was found; submit then adds
        /// the notebook to the enrichment before saving it.
        /// </summary>
        private bool IsNew { get; set; }
        /// <summary>
        /// Cache for GetLlmServiceAsync, kept for the component's lifetime so repeated AI requests
        /// from the panel reuse one service; both fields must be non-null for the cache to be used.
        /// </summary>
        private ILLMService _cachedLlmService;
        private string _cachedModelId;
        #endregion

        #region Parameters
        /// <summary>
        /// Cascading application state providing user and tenant context
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// The enrichment containing the notebooks and blocks
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }

        /// <summary>
        /// Event callback when the dialog is closed without saving
        /// </summary>
        [Parameter]
        public required EventCallback OnClose { get; set; }

        /// <summary>
        /// Event callback when the dialog should reload the enrichment
        /// </summary>
        [Parameter]
        public required EventCallback OnSave { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<VariantClassificationWizard> Logger { get; set; }

        [Inject]
        public required DatasetService DatasetService { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Not marked required, unlike the other injections. When it is null, the panel receives no
        /// LLM delegate and GetLlmServiceAsync throws if called.
        /// </summary>
        [Inject]
        public ICopilotServiceFactory CopilotServiceFactory { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }
        #endregion

        #region State

        private ValdetorEnrichmentNotebook Notebook { get; set; }
        private EnrichmentBlock ExistingBlock { get; set; }
        private SuperLog EventLog { get; set; }
        private OperatorVariantClassification ExistingOperator { get; set; }
        /// <summary>
        /// Starts true so the first render shows the spinner; it is set false only after loading
        /// and notebook setup both succeed.
        /// </summary>
        private bool Loading { get; set; } = true;
        #endregion

        #region Lifecycle

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading runs once, after the first render, so the dialog and spinner appear before
            // the log is fetched.
            if (firstRender)
            {
                try
                {
                    await LoadData();
                    // Needs only Enrichment, but runs after the log loads, so a failed log load
                    // leaves the notebook fields unset.
                    InitializeVariantClassificationNotebook();

                    Loading = false;
                    // An explicit re-render is needed because finishing this hook does not trigger
                    // one; InvokeAsync puts the call on the renderer's dispatcher.
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    // On failure Loading stays true, so the body keeps showing the spinner while
                    // the error text is shown as a message.
                    Logger.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                    MessageService.ShowError(e.Message);
                }
            }
        }

        private async Task LoadData()
        {
            EventLog = await GenerateLog();
        }

        private async Task<SuperLog> GenerateLog()
        {
            // A null dataset or log raises ArgumentNullException with that name, which the
            // first-render handler catches and reports.
            var tblDataset = DatasetService.GetDatasetFromEnrichment(Enrichment.EnrichmentId);
            ArgumentNullException.ThrowIfNull(tblDataset, "tblDataset");

            var eventLog = await ValdetorCache.GetOrLoadLogAsync(tblDataset);
            ArgumentNullException.ThrowIfNull(eventLog, "eventLog");
            return eventLog;
        }

        #endregion

        #region Notebook Operations

        private void InitializeVariantClassificationNotebook()
        {
            // Find existing Variant Classification notebook or create new one
            var existingNotebook = Enrichment.FindNotebook("Variant Classification");

            // The lookup is by name. When no notebook is found, a fresh unsaved notebook is built
            // that points at the enrichment but is not yet added to it; that happens only on
            // submit.
            if (existingNotebook == null)
            {
                IsNew = true;
                Notebook = new ValdetorEnrichmentNotebook()
                {
                    EnrichmentNotebookId = Guid.NewGuid(),
                    Name = "Variant Classification",
                    Enrichment = Enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.Now
                };
            }
            else
            {
                Notebook = existingNotebook;

                // Find existing classification block if present
                if (Notebook.Blocks != null)
                {
                    // Only the first block whose operator is an OperatorVariantClassification is
                    // used. Its operator is handed to the panel as the starting configuration, and
                    // that block is the one updated on save.
                    ExistingBlock = Notebook.Blocks.FirstOrDefault(b => b.Operator is OperatorVariantClassification);
                    if (ExistingBlock != null)
                    {
                        ExistingOperator = ExistingBlock.Operator as OperatorVariantClassification;
                    }
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Wired to the panel's OnStateChanged so the footer re-reads HasValidResults and enables
        /// or disables the Save button.
        /// </summary>
        private void HandlePanelStateChanged()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Only asks this component to re-render.
        /// </summary>
        private void ResetAll()
        {
            StateHasChanged();
        }

        private async Task HandleOnClose()
        {
            await OnClose.InvokeAsync();
        }

        private async Task HandleOnSubmit()
        {
            // Without a notebook, a rendered panel or valid results there is nothing to save, so
            // submit behaves like closing.
            if (Notebook == null || _panel == null || !_panel.HasValidResults)
            {
                await OnClose.InvokeAsync();
                return;
            }

            Saving = true;
            // The one-millisecond delay yields, giving the renderer a chance to show the Save
            // button's loading state before the save work runs.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            try
            {
                // Get configured operator from panel
                var @operator = _panel.GetConfiguredOperator();

                // The panel can still return no operator even when it reports valid results; the
                // user is told and the dialog stays open.
                if (@operator == null)
                {
                    MessageService.ShowError("No valid classification to save");
                    Saving = false;
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // Update or create block
                if (ExistingBlock != null)
                {
                    // Replacing the operator on the existing block keeps its place in the
                    // notebook, so re-saving does not add a second block.
                    ExistingBlock.Operator = @operator;
                    ExistingBlock.Title = "Variant Classification";
                }
                else
                {
                    var block = new EnrichmentBlock(@operator)
                    {
                        Title = "Variant Classification",
                        DateCreated = DateTime.UtcNow
                    };
                    // A new block goes at the end of the notebook's blocks.
                    Notebook.AddLast(block);
                }

                // Add notebook to enrichment if new
                if (IsNew)
                {
                    // Only a newly built notebook is attached; one found by FindNotebook is left
                    // as it is.
                    Enrichment.AddNotebook(Notebook);
                }

                // Save notebook
                ApplicationState.SaveDatasetNotebook(Notebook);

                Saving = false;
                await InvokeAsync(StateHasChanged);
                // OnSave is raised only after the notebook is saved and Saving is cleared; on an
                // exception it is not raised and the dialog stays open.
                await OnSave.InvokeAsync();
            }
            catch (Exception e)
            {
                // Any failure while building or persisting is reported and Saving is reset, so the
                // user can press Save again.
                Logger.LogError(e, "Error saving variant classification");
                MessageService.ShowError($"Error saving: {e.Message}");
                Saving = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #region LLM Helper

        /// <summary>
        /// Get LLM service for AI suggestions
        /// </summary>
        private async Task<(ILLMService service, string modelId)> GetLlmServiceAsync()
        {
            // Return cached service if available
            if (_cachedLlmService != null && _cachedModelId != null)
            {
                // The cached pair is returned without calling the factory again. Because the model
                // id falls back to an empty string, a missing current model still counts as
                // cached.
                return (_cachedLlmService, _cachedModelId);
            }

            if (CopilotServiceFactory == null)
                throw new InvalidOperationException("AI service is not available");

            // The tenant comes from the current application state; without one no service is
            // created.
            var tenantId = ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId;
            if (tenantId == null)
                throw new InvalidOperationException("No tenant selected");

            var result = await CopilotServiceFactory.CreateServiceAsync(tenantId.Value);
            // These exceptions are not caught here; they propagate to whatever panel code awaits
            // the delegate.
            if (!result.Success || result.Service == null)
                throw new InvalidOperationException(result.ErrorMessage ?? "Failed to initialize AI service");

            _cachedLlmService = result.Service;
            // The fields are set only after a successful creation, so a failed attempt is retried
            // on the next call.
            _cachedModelId = result.CurrentModel?.ModelId.ToString() ?? "";

            return (_cachedLlmService, _cachedModelId);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Frame sequence numbers are fixed literals shared across the header (6–8), body (10–27)
        /// and footer (29–52) fragments. This keeps them unique and stable for Blazor's diffing, so
        /// new frames need numbers that don't collide with these.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "90%");
            builder.AddComponentParameter(2, "Height", "90%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
            builder.AddAttribute(5, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(9, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(28, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-pt-4 tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(8, L["Wizard.VariantClassification.Title"].Value);
            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            // There are three outcomes. The panel shows once loading has finished and the log has
            // a case view. The spinner shows while Loading is true, including after a failed load.
            // The failure message shows when loading finished but CaseView is null.
            if (!Loading && EventLog?.CaseView != null)
            {
                builder.OpenComponent<VariantClassificationPanel>(10);
                builder.AddComponentParameter(11, "CaseView", EventLog.CaseView);
                builder.AddComponentParameter(12, "InitialOperator", ExistingOperator);
                builder.AddComponentParameter(13, "ShowActionButtons", true);
                builder.AddComponentParameter(14, "TenantId", ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId);
                // The panel gets null instead of a delegate when no factory was injected.
                builder.AddComponentParameter(15, "GetLlmServiceAsync",
                    CopilotServiceFactory != null ? new Func<Task<(ILLMService service, string modelId)>>(GetLlmServiceAsync) : null);
                builder.AddComponentParameter(16, "OnStateChanged", EventCallback.Factory.Create(this, HandlePanelStateChanged));
                // Captures the panel instance so submit and the footer can call
                // GetConfiguredOperator and read HasValidResults.
                builder.AddComponentReferenceCapture(17, value => _panel = (VariantClassificationPanel)value);
                builder.CloseComponent();
            }
            else if (Loading)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full");
                builder.OpenComponent<SuperLoadingComponent>(20);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full tw-text-red-500");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-text-center");
                builder.AddMarkupContent(25, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4\"></i>");
                builder.OpenElement(26, "p");
                builder.AddContent(27, L["Wizard.VariantClassification.FailedToLoad"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-flex tw-justify-between tw-w-full");

            builder.OpenElement(31, "div");
            // The Reset button appears only while the panel reports valid results; a null panel
            // counts as not valid.
            if (_panel?.HasValidResults ?? false)
            {
                builder.OpenComponent<SuperButton>(32);
                builder.AddComponentParameter(33, "ButtonType", ButtonType.Secondary);
                builder.AddComponentParameter(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetAll));
                builder.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(36, L["Wizard.VariantClassification.ResetAll"].Value)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex tw-space-x-2");

            builder.OpenComponent<SuperButton>(40);
            builder.AddComponentParameter(41, "ButtonType", ButtonType.Secondary);
            builder.AddComponentParameter(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
                content.AddContent(44, L["Action.Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(46);
            builder.AddComponentParameter(47, "ButtonType", ButtonType.Primary);
            builder.AddComponentParameter(48, "Loading", Saving);
            // Disabled unless HasValidResults is exactly true, which also covers a panel that has
            // not been captured yet.
            builder.AddComponentParameter(49, "Disabled", _panel?.HasValidResults != true);
            builder.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSubmit));
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
                content.AddContent(52, L["Wizard.VariantClassification.SaveClassification"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
