/*
 * Shows a modal dialog, drawn by hand with RenderTreeBuilder, where the user edits an enrichment
 * notebook's name and description and saves it. Both inputs write straight into the Notebook
 * parameter object on each change event, so edits land on the caller's instance before any save
 * happens. The footer button runs validation against the Parent enrichment's notebook list. A
 * failure puts a localized message into ErrorText, which the body shows under the fields. A
 * success saves the notebook for the current tenant and then raises OnSubmit and OnClose in that
 * order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    public class EditDerivedAttributesNotebookDialog : ComponentBase
    {
        /// <summary>
        /// Cascaded state that supplies the tenant id under which the notebook is saved.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; } = default!;

        [Parameter]
        public EventCallback<ValdetorEnrichmentNotebook> OnSubmit { get; set; } = default!;

        /// <summary>
        /// Enrichment that owns the notebook; its NotebookList is searched for name clashes, and a
        /// null value makes every save attempt fail validation.
        /// </summary>
        [Parameter]
        public ValdetorEnrichment Parent { get; set; } = null!;

        /// <summary>
        /// Edited in place by the two bound inputs, so closing the dialog without saving still
        /// leaves changed Name and Description values on this object.
        /// </summary>
        [Parameter]
        public ValdetorEnrichmentNotebook Notebook { get; set; } = null!;

        [Inject]
        public required ValdetorDbService ValdetorDbService { get; set; } = null!;

        [Inject]
        public required ILogger<EditDerivedAttributesNotebookDialog> Log { get; set; } = default!;

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Click handler for the footer button: validate, save, notify the parent, then ask it to
        /// close; any exception along the way is logged and shown instead of propagating.
        /// </summary>
        private async Task HandleOnUpdateEnrichment()
        {
            try
            {
                if (!ValidateEnrichmentNotebook(out var error))
                {
                    // Stores the message for the span in BuildBody; the re-render that follows the
                    // click event makes it visible.
                    ErrorText = error;
                    return;
                }

                // A fresh IO object is built for each save, scoped to the current tenant and the
                // shared database.
                var updateIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), ValdetorDbService.Database);
                updateIO.SaveNotebook(Notebook);
                // Reached only if SaveNotebook returned without throwing, so the parent is told
                // about a notebook that has already been persisted.
                await OnSubmit.InvokeAsync(Notebook);
                await OnClose.InvokeAsync();
            }
            catch(Exception e)
            {
                this.Log.LogError(e, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                this.MessageService.ShowError(e);
            }

            return;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins, returning false with a localized
        /// message in error.
        /// </summary>
        private bool ValidateEnrichmentNotebook(out string error)
        {
            if (Parent == null)
            {
                error = this.L["Enrichment.NoEnrichmentFound"];
                return false;
            }

            // Only null or empty names are rejected; a name of spaces passes this check.
            if (string.IsNullOrEmpty(Notebook.Name))
            {
                error = this.L["Enrichment.NameCannotBeBlank"];
                return false;
            }
            // A notebook whose NotebookType is 1 must keep exactly the name "Engine Controlled",
            // compared case-sensitively, so renaming it to "engine controlled" is refused.
            if (Notebook.NotebookType == 1 && !string.Equals(Notebook.Name, "Engine Controlled", StringComparison.Ordinal))
            {
                error = this.L["Enrichment.CannotRenameEngineSettings"];
                return false;
            }

            // Duplicate-name check, case-insensitive, that skips the entry with the same
            // EnrichmentNotebookId so a notebook may keep its own name. Example: if a sibling is
            // named "Sales", renaming this one to "sales" fails.
            if (this.Parent.NotebookList != null && this.Parent.NotebookList.Any())
            {
                foreach (var notebookItem in this.Parent.NotebookList)
                {
                    if (notebookItem.EnrichmentNotebookId != Notebook.EnrichmentNotebookId)
                    {
                        if (string.Equals(notebookItem.Name, Notebook.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            error = this.L["Enrichment.NameAlreadyExists"];
                            return false;
                        }
                    }
                }
            }

            // An empty error accompanies success so callers always get a non-null string.
            error = "";
            return true;
        }

        /// <summary>
        /// The dialog is always rendered as shown; its header, body and footer are passed as
        /// RenderFragment parameters. The hard-coded sequence numbers identify each call site for
        /// Blazor's diffing and must stay constant per call site.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "50%");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            // Closing the dialog from its own controls just forwards to OnClose without saving.
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
            builder.AddAttribute(4, "Header", (RenderFragment)BuildHeader);
            builder.AddAttribute(8, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(49, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(7, L["Action.Update"].Value);
            builder.CloseElement();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full");

            // Notebook name
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "form-group tw-w-full");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
            builder.AddAttribute(15, "for", "notebookName");
            builder.AddContent(16, L["Enrichment.EnrichmentName"].Value);
            builder.CloseElement();
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "id", "notebookName");
            builder.AddAttribute(20, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "placeholder", L["Enrichment.EnterTextPlaceholder"].Value);
            // The value attribute, the onchange binder and SetUpdatesAttributeName together form a
            // manual two-way binding. Notebook.Name is updated on the change event, not on each
            // keystroke.
            builder.AddAttribute(23, "value", BindConverter.FormatValue(Notebook.Name));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => Notebook.Name = value, Notebook.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Notebook description
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-mb-6");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex tw-h-5/6");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-w-full");
            builder.OpenElement(32, "label");
            builder.AddAttribute(33, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
            builder.AddAttribute(34, "for", "investigationDescription");
            builder.AddContent(35, L["Enrichment.AnalysisDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(37, "textarea");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
            builder.AddAttribute(40, "id", "investigationDescription");
            builder.AddAttribute(41, "placeholder", L["Enrichment.EnterDescriptionPlaceholder"].Value);
            builder.AddAttribute(42, "rows", "12");
            // Same binding pattern as the name input, applied to Notebook.Description.
            builder.AddAttribute(43, "value", BindConverter.FormatValue(Notebook.Description));
            builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => Notebook.Description = value, Notebook.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Validation message
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "tw-text-danger tw-text-xs");
            // Empty until a validation attempt fails, so the span normally renders no text.
            builder.AddContent(48, ErrorText);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
            builder.OpenComponent<SuperButton>(52);
            // Wires the button click to the validate-and-save handler; the MouseEventArgs are not
            // used.
            builder.AddComponentParameter(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnUpdateEnrichment));
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(content => content.AddContent(55, L["Enrichment.UpdateEnrichment"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Latest validation message; it is set only by HandleOnUpdateEnrichment and shown in the
        /// body.
        /// </summary>
        private string ErrorText { get; set; } = string.Empty;
    }
}
