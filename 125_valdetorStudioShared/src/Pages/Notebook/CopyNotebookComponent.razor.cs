/*
 * Copies a notebook into an investigation that the user picks from those tied to the DatasetId
 * parameter. The input starts with the source notebook's name. The list of investigations is
 * filled only after the first render. On submit, the selected id is parsed and the copy is made
 * and renamed. The investigation is then saved, the copy is queued for execution, and the parent
 * is handed the new notebook through OnSaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Shared.Services;
namespace valdetor.Studio.Shared.Pages.Notebook
{
    public partial class CopyNotebookComponent
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }
        [Parameter] public Guid DatasetId { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<ValdetorNotebook> OnSaved { get; set; }
        [Parameter] public ValdetorNotebook NotebookToCopy { get; set; }
        public string NewAnalysisName { get; set; }

        public IEnumerable<ValdetorInvestigation> Investigations { get; private set; }

        public string SelectedInvestigationId { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        protected override void OnInitialized()
        {
            // Prefills the name input; HandleSubmit later makes whatever is entered unique within
            // the chosen investigation.
            NewAnalysisName = NotebookToCopy.Name;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The LINQ filter is deferred, so it runs again each time Investigations is
                // enumerated, including in HandleSubmit.
                Investigations = ApplicationState.ApplicationStateContainer.CurrentProject
                    .Investigations
                    .Where(x => x.DatasetId == DatasetId);
                // The list is set after the first render, so another render is requested to show
                // it.
                await InvokeAsync(StateHasChanged);
            }
        }
        private async Task HandleSubmit()
        {
            // An empty or unparsable selection ends the submit without copying or notifying
            // anyone.
            if (!Guid.TryParse(SelectedInvestigationId, out Guid investigationId))
                return;
            ValdetorInvestigation investigation = Investigations.FirstOrDefault(x => x.InvestigationId == investigationId);
            if (investigation != null)
            {
                // The name in the input, made unique within the investigation, replaces the
                // generated one; a blank input keeps the generated name.
                var name = string.IsNullOrWhiteSpace(NewAnalysisName) ? null : investigation.CreateNewUniqueNotebookName(NewAnalysisName);
                ValdetorNotebook notebook = investigation.CopyNotebookHere(NotebookToCopy, ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentUserDisplayName());
                notebook.Name = name ?? notebook.Name;
                // The investigation that now holds the copy is saved before the copy is queued and
                // OnSaved is raised.
                ApplicationState.SaveInvestigation(investigation);
                ExecutionQueue.Instance.AddToQueue(notebook);
                await OnSaved.InvokeAsync(notebook);
            }
        }
        private async Task HandleCancel()
        {
            await OnClose.InvokeAsync();
        }
    }
}
