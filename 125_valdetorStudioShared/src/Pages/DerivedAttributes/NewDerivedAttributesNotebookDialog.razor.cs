/*
 * Backs a dialog that creates a new, empty notebook under the enrichment passed in as a parameter.
 * Name and description inputs are validated on every change, which sets validity flags and error
 * text for the markup to show. On submit, any field not yet valid is checked again; the notebook
 * is then built, added to the enrichment, saved for the current tenant and announced on the
 * session bus before the dialog closes. The notebook list captured in OnInitialized feeds both the
 * duplicate-name check and the order number. Caught exceptions are shown through the message
 * service when one is injected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Studio.Shared.Resources;
using valdetor.DatabaseRepository;
using valdetor.ComponentBus;
using valdetor.Engine.Helpers;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    // ReSharper disable UnusedAutoPropertyAccessor.Global
    public partial class NewDerivedAttributesNotebookDialog : ComponentBase
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public ILogger<NewDerivedAttributesNotebookDialog> Log { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        [Inject]
        public ValdetorDbService ValdetorDbService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public ValdetorEnrichment CurrentEnrichment { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// A notebook is only built when this is Guid.Empty; any other value leaves the notebook
        /// null, so submit neither saves nor closes.
        /// </summary>
        private Guid SelectedTemplateId { get; set; }

        // Track new name for save
        private string EnrichmentName { get; set; }

        // Track new description for save
        private string EnrichmentDescription { get; set; }

        // Indicates if current title is valid
        private bool IsValidName { get; set; }

        // Title error to be shown on div
        private string ErrorTextTitle { get; set; }

        // Indicates if current description is valid
        private bool IsValidDescription { get; set; }

        // Description error to be shown on div
        private string ErrorTextDescription { get; set; }

        public List<ValdetorEnrichmentNotebook> ExistingNotebooks { get; set; }

        protected override void OnInitialized()
        {
            // With no enrichment, the empty list keeps duplicate checks and ordering working, but
            // submit still refuses to save because it requires CurrentEnrichment.
            if (CurrentEnrichment != null)
            {
                ExistingNotebooks = CurrentEnrichment.NotebookList;
            }
            else
                ExistingNotebooks = new List<ValdetorEnrichmentNotebook>();

        }

        /// <summary>
        /// Runs on each name change, so the error text updates while the user types rather than
        /// only on submit.
        /// </summary>
        private void SetEnrichmentName(string args)
        {
            try
            {
                EnrichmentName = args;
                ValidName(EnrichmentName);
                StateHasChanged();
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e.Message);
            }
        }

        private void SetEnrichmentDescription(string args)
        {
            try
            {
                EnrichmentDescription = args;
                ValidDescription(EnrichmentDescription);
                StateHasChanged();
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e.Message);
            }
        }

        private async Task HandleFormSubmit()
        {
            try
            {
                // A field the user never touched is still checked here, so submitting a blank form
                // shows the name-required error; a null description passes.
                if (!IsValidName)
                {
                    ValidName(EnrichmentName);
                    StateHasChanged();
                }

                if (!IsValidDescription)
                {
                    ValidDescription(EnrichmentDescription);
                    StateHasChanged();
                }

                // If the enrichment is missing or either field is invalid, nothing is saved and
                // the dialog stays open to show the errors.
                if ((CurrentEnrichment != null) && IsValidName && IsValidDescription)
                {
                   // Get the correct order for this notebook
                    decimal orderNumber = 0;
                    // The first notebook gets order 0; otherwise SuperListOrdering.AddLast derives
                    // the number from the existing notebooks' orders.
                    if ((ExistingNotebooks != null) && ExistingNotebooks.Any())
                    {
                        orderNumber = SuperListOrdering.AddLast(ExistingNotebooks.Select(x => x.NotebookOrder));
                    }


                    ValdetorEnrichmentNotebook notebook = null;

                    // No template selected, so create an empty notebook.
                    if (SelectedTemplateId == Guid.Empty)
                    {
                        notebook = new ValdetorEnrichmentNotebook()
                        {
                            EnrichmentNotebookId = Guid.NewGuid(),
                            Enrichment = CurrentEnrichment,
                            EngineGenerated = false,
                            DateCreated = DateTime.Now,
                            Description = EnrichmentDescription,
                            Name = EnrichmentName,
                            NotebookOrder = orderNumber

                        };
                    }
                    if (notebook != null)
                    {
                        // The notebook is added to the enrichment in memory before it is
                        // persisted; if the save throws, the catch below reports it and closes the
                        // dialog.
                        CurrentEnrichment.AddNotebook(notebook);

                        var notebookIO = new DatasetNotebookIO(ApplicationState.GetCurrentTenantId(), ValdetorDbService.Database);
                        notebookIO.SaveNotebook(notebook);

                        // Publishes the new notebook's id so listeners can select it.
                        SessionBus?.Publish(new UpdateExplorerSelectedEvent
                        {
                            Selected = notebook.EnrichmentNotebookId
                        });

                        await HandleOnClose();
                    }

                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e.Message);
                await HandleOnClose();
            }
        }

        /// <summary>
        /// Wraps the parent's close callback, so an exception from that handler is shown as a
        /// message instead of escaping the submit or error path.
        /// </summary>
        private async Task HandleOnClose()
        {
            try
            {
                await OnClose.InvokeAsync();
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Tries suffixes from 1 upwards until one is free: with existing notebooks "Enrichment 1"
        /// and "enrichment 2", the result is "Enrichment 3", because the duplicate check ignores
        /// case.
        /// </summary>
        private string GenerateDefaultTemplateName(string templateName = "Enrichment")
        {
            int counter = 0; // Start suffix numbering from 1
            string initialName = templateName; // Save the initial name for reset
            do
            {
                counter++;
                templateName = $"{initialName} {counter}"; // Append suffix
            } while (HasDuplicateName(templateName)); // Continue if name already exists

            return templateName; // Return the unique name
        }

        private bool HasDuplicateName(string templateName)
        {
            // A null list counts as having no duplicates, and names are compared ordinally,
            // ignoring case.
            return ExistingNotebooks != null && ExistingNotebooks.Any(e => e.Name.Equals(templateName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checks run in a fixed order (required, then duplicate, then length), so only the first
        /// failure's message is shown. Trimming applies only to the local copy: "   " counts as
        /// empty, and the 60-character limit is measured after trimming. EnrichmentName itself
        /// keeps the text as typed.
        /// </summary>
        public bool ValidName(string name)
        {
            //resetting IsValid check
            IsValidName = true;

            if (!string.IsNullOrEmpty(name))
            {
                name = name.Trim();
            }

            if (string.IsNullOrEmpty(name))
            {
                ErrorTextTitle = L["Enrichment.NameRequired"];
                IsValidName = false;
            }
            else if (HasDuplicateName(name))
            {
                ErrorTextTitle = L["Enrichment.NameExists"];
                IsValidName = false;
            }
            else if (name.Length > 60)
            {
                ErrorTextTitle = L["Enrichment.MaxChars60"];
                IsValidName = false;
            }
            else // If everything is fine
            {
                ErrorTextTitle = string.Empty;
            }

            return IsValidName;
        }

        /// <summary>
        /// The description is not trimmed. Empty or null is accepted; longer than 1000 characters
        /// sets the error and clears the flag.
        /// </summary>
        private bool ValidDescription(string description)
        {
            //resetting IsValid check
            IsValidDescription = true;

            if (string.IsNullOrEmpty(description))
            {
                //Description Field is allowed to be empty
                ErrorTextDescription = string.Empty;
            }
            else if (description.Length > 1000)
            {
                ErrorTextDescription = L["Enrichment.MaxChars1000"];
                IsValidDescription = false;
            }
            else // If everything is fine
            {
                ErrorTextDescription = string.Empty;
            }
            return IsValidDescription;
        }
    }
}
