/*
 * Backs a dialog for choosing a project to open. While the dialog is open, each parameter update
 * reloads the project names from ProjectState and clears the selection. Open raises
 * OnProjectSelected with the chosen name and then OnClose. Cancel only raises OnClose.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs
{
    public partial class MddOpenProjectDialog
    {
        [Parameter]
        public bool IsOpen { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<string> OnProjectSelected { get; set; }

        [Inject]
        private MddProjectState ProjectState { get; set; } = null!;

        private List<string> _projects = new();
        private string? _selectedProject;

        protected override void OnParametersSet()
        {
            if (IsOpen)
            {
                // The list is reloaded on every parameter update while open, so it picks up new
                // projects.
                _projects = ProjectState.GetProjectList();
                _selectedProject = null;
            }
        }

        private async Task Open()
        {
            // With nothing selected, Open does nothing and the dialog stays open.
            if (_selectedProject != null)
            {
                await OnProjectSelected.InvokeAsync(_selectedProject);
                await OnClose.InvokeAsync();
            }
        }

        private async Task Cancel()
        {
            await OnClose.InvokeAsync();
        }
    }
}
