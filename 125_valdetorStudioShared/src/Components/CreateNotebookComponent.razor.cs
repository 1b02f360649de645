using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.SolutionIO.Templates;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// The investigation explorer's dialog for a new, empty analysis: it adds a notebook of the given name at the end of
    /// the investigation with its notebook dashboard, saves the investigation (which saves its notebooks' dashboards), queues the notebook and hands it to OnCreated.
    /// </summary>
    public partial class CreateNotebookComponent
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }
        [Parameter] public ValdetorInvestigation Investigation { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<ValdetorNotebook> OnCreated { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        public string NotebookName { get; set; } = "";

        private async Task HandleCreate()
        {
            var result = TemplateFactory.CreateNewBlankAnalysis(Investigation,
                string.IsNullOrWhiteSpace(NotebookName) ? Investigation.CreateNewUniqueNotebookName() : Investigation.CreateNewUniqueNotebookName(NotebookName),
                "", ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentUserDisplayName());
            if (!result.Success)
            {
                MessageService.ShowError(result.Message);
                return;
            }
            result.Dashboard.IsNotebookDashboard = true;
            result.Notebook.NotebookDashboard = result.Dashboard;
            ApplicationState.SaveInvestigation(Investigation);
            ExecutionQueue.Instance.AddToQueue(result.Notebook);
            await OnCreated.InvokeAsync(result.Notebook);
        }
    }
}
