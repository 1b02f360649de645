/*
 * Shows a confirmation dialog for deleting one project, identified by ProjectId. The project with
 * its related data is loaded after the first render, and the dialog stays in its loading state if
 * that load fails. On confirmation the project is deleted for the current tenant and the deletion
 * is logged. If the deleted project is the one currently open, the project is cleared and the app
 * navigates away; otherwise the parent is told through OnProjectDeleted.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Project
{
    public partial class DeleteProjectDialog : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback OnProjectDeleted { get; set; }
        [Parameter]
        public required Guid ProjectId { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required ProjectService ProjectServiceHelper { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        public string CurrentLoadingStatus { get; set; }

        public TblProject ProjectToDelete { get; set; }

        public bool AcceptedDelete { get; set; }

        public bool DeletingProject { get; set; }

        protected override void OnInitialized()
        {
            // Set here so a status text exists for the first render, because the project load only
            // starts after that render.
            CurrentLoadingStatus = L["Project.LoadingProjectData"];
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The load runs once, after the first render, so later renders do not repeat the
            // database query.
            if (firstRender)
            {
                ProjectToDelete = await GetProject(ProjectId);
                // A null here means GetProject already showed the error; the return skips the lines
                // below, so Loading stays true and the dialog itself never renders.
                if (ProjectToDelete == null)
                {
                    return;
                }

                Loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns null on any failure, after showing the error; ThrowIfNull sends a project that
        /// is not found down the same catch path.
        /// </summary>
        private async Task<TblProject> GetProject(Guid projectId)
        {
            try
            {
                var project = await DbService.Database.Projects.GetProjectToDeleteIncludeRelatedAsync(projectId);
                ArgumentNullException.ThrowIfNull(project, nameof(project));

                return project;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
                return null;
            }
        }

        public async Task HandleOnClose()
        {
            await OnClose.InvokeAsync();
        }

        public async Task HandleOnDeleteProject()
        {
            try
            {
                // Guards against a delete being triggered before the project has loaded.
                ArgumentNullException.ThrowIfNull(ProjectToDelete, nameof(ProjectToDelete));

                DeletingProject = true;
                // Re-renders before the await so the busy state is visible while the delete runs.
                StateHasChanged();

                await ProjectServiceHelper.DeleteProject(ApplicationState.GetCurrentTenant(), ProjectToDelete.ProjectId);

                // Runs only after the delete succeeds, because an exception jumps straight to the
                // catch.
                ApplicationState.SendEntityGlobalLogSession("DeleteProject", "Project", "Deleted project: " + ProjectToDelete.Name);

                DeletingProject = false;
                StateHasChanged();

                if (ApplicationState.ApplicationStateContainer.CurrentProject != null)
                {
                    // Deleting the open project clears it and navigates away, returning before
                    // OnProjectDeleted is raised.
                    if (ApplicationState.GetCurrentProjectId() == ProjectToDelete.ProjectId)
                    {
                        ApplicationState.ApplicationStateContainer.ClearProject();
                        await ApplicationState.NavigateToBestPage();
                        return;
                    }
                }
                await OnProjectDeleted.InvokeAsync();
            }
            catch (Exception ex)
            {
                // Resets the busy flag so the dialog can be used again after a failure.
                DeletingProject = false;
                StateHasChanged();
                MessageService.ShowError(ex);
            }
        }
    }
}
