/*
 * Shows the tenant's projects as a page and handles the per-project actions started from it. On
 * first render it resolves the tenant (optionally switching to one given in the query string),
 * loads the project list into Projects and then reloads it on later navigations to this route.
 * Projects is the shared source for everything drawn: grid view splits it into shared and personal
 * sections, and list view shows one row per project. Edit, assign-users and delete dialogs share
 * CurrentProjectId with their visibility flags; each close handler clears the id and each submit
 * handler reloads the list. Export, colour import and colour removal call project services
 * directly and report results through MessageService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Spinners;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Helpers;
using valdetor.Roles;
using valdetor.SolutionIO.MCL;
using valdetor.Super.Components.Status;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Shared;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;

namespace valdetor.Studio.Shared.Pages.Project
{
    /// <summary>
    /// Only users meeting LoggedInPolicy reach this page at "/projects"; the finer header and row
    /// controls are further gated by AuthorizeView policies inside the render methods.
    /// </summary>
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/projects")]
    public class ProjectIndex : ComponentBase, IDisposable
    {
        /// <summary>
        /// The markup constants below are inserted raw with AddMarkupContent, so each must stay
        /// well-formed markup; the *Path constants hold only path elements and are placed inside
        /// svg elements opened in code.
        /// </summary>
        private const string TitleIconSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-5 tw-w-5\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M11.362 2c4.156 0 2.638 6 2.638 6s6-1.65 6 2.457v11.543h-16v-20h7.362zm.827-2h-10.189v24h20v-14.386c0-2.391-6.648-9.614-9.811-9.614zm4.811 13h-10v-1h10v1zm0 2h-10v1h10v-1zm0 3h-10v1h10v-1z\"></path></svg>";

        private const string AddIconSvg = "<svg fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2c5.518 0 9.998 4.48 9.998 9.998 0 5.517-4.48 9.997-9.998 9.997-5.517 0-9.997-4.48-9.997-9.997 0-5.518 4.48-9.998 9.997-9.998zm-.747 9.25h-3.5c-.414 0-.75.336-.75.75s.336.75.75.75h3.5v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5h3.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3.5v-3.5c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>";

        private const string GridViewPath = "<path d=\"M11 11h-11v-11h11v11zm13 0h-11v-11h11v11zm-13 13h-11v-11h11v11zm13 0h-11v-11h11v11z\"></path>";

        private const string ListViewPath = "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M8.25 6.75h12M8.25 12h12m-12 5.25h12M3.75 6.75h.007v.008H3.75V6.75Zm.375 0a.375.375 0 1 1-.75 0 .375.375 0 0 1 .75 0ZM3.75 12h.007v.008H3.75V12Zm.375 0a.375.375 0 1 1-.75 0 .375.375 0 0 1 .75 0Zm-.375 5.25h.007v.008H3.75v-.008Zm.375 0a.375.375 0 1 1-.75 0 .375.375 0 0 1 .75 0Z\"></path>";

        private const string ChevronRightSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"m8.25 4.5 7.5 7.5-7.5 7.5\"></path></svg>";

        private const string ChevronDownSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"m19.5 8.25-7.5 7.5-7.5-7.5\"></path></svg>";

        private const string SectionDivider = "<hr class=\"tw-h-px tw-bg-gray-300 tw-border-0\">";

        private const string AssignOwnerPath = "<path d=\"M19.5 15c-2.483 0-4.5 2.015-4.5 4.5s2.017 4.5 4.5 4.5 4.5-2.015 4.5-4.5-2.017-4.5-4.5-4.5zm2.5 5h-2v2h-1v-2h-2v-1h2v-2h1v2h2v1zm-7.18 4h-14.815l-.005-1.241c0-2.52.199-3.975 3.178-4.663 3.365-.777 6.688-1.473 5.09-4.418-4.733-8.729-1.35-13.678 3.732-13.678 6.751 0 7.506 7.595 3.64 13.679-1.292 2.031-2.64 3.63-2.64 5.821 0 1.747.696 3.331 1.82 4.5z\"></path>";

        private const string EditProjectPaths = "<path d=\"M21.731 2.269a2.625 2.625 0 00-3.712 0l-1.157 1.157 3.712 3.712 1.157-1.157a2.625 2.625 0 000-3.712zM19.513 8.199l-3.712-3.712-8.4 8.4a5.25 5.25 0 00-1.32 2.214l-.8 2.685a.75.75 0 00.933.933l2.685-.8a5.25 5.25 0 002.214-1.32l8.4-8.4z\"></path>\r\n<path d=\"M5.25 5.25a3 3 0 00-3 3v10.5a3 3 0 003 3h10.5a3 3 0 003-3V13.5a.75.75 0 00-1.5 0v5.25a1.5 1.5 0 01-1.5 1.5H5.25a1.5 1.5 0 01-1.5-1.5V8.25a1.5 1.5 0 011.5-1.5h5.25a.75.75 0 000-1.5H5.25z\"></path>";

        /// <summary>
        /// Invisible box with the same 4x4 size as the action icons, written in place of a hidden
        /// icon so the list row's action column keeps its width and alignment.
        /// </summary>
        private const string HiddenIconPlaceholder = "<div class=\"tw-invisible tw-w-4 tw-h-4\">&nbsp;</div>";

        private const string DropdownToggleMarkup = "<div class=\"tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 6.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 12.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 18.75a.75.75 0 110-1.5.75.75 0 010 1.5z\"></path></svg></div>";

        private const string AssignUsersSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M.002 20h6.001c-.028-6.542 2.995-3.697 2.995-8.901 0-2.009-1.311-3.099-2.998-3.099-2.492 0-4.226 2.383-1.866 6.839.775 1.464-.825 1.812-2.545 2.209-1.49.344-1.589 1.072-1.589 2.333l.002.619zm20.498-7c-1.932 0-3.5 1.567-3.5 3.5s1.568 3.5 3.5 3.5 3.5-1.567 3.5-3.5-1.568-3.5-3.5-3.5zm1.5 4h-1v1h-1v-1h-1v-1h1v-1h1v1h1v1zm-4.814 3h-9.183l-.003-.829c0-1.679.133-2.649 2.118-3.107 2.243-.518 4.458-.981 3.394-2.945-3.156-5.82-.901-9.119 2.488-9.119 4.06 0 4.857 4.119 3.085 7.903-1.972.609-3.419 2.428-3.419 4.597 0 1.38.589 2.619 1.52 3.5z\"></path></svg>";

        private const string SavePackageSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 2a10 10 0 1 0 10 10A10 10 0 0 0 12 2zm5 13h-4v4h-2v-4H7v-2h4V9h2v4h4z\"></path></svg>";

        private const string ImportSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>";

        private const string RemoveColorsSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2.005c5.518 0 9.998 4.48 9.998 9.997 0 5.518-4.48 9.998-9.998 9.998-5.517 0-9.997-4.48-9.997-9.998 0-5.517 4.48-9.997 9.997-9.997zm0 1.5c-4.69 0-8.497 3.807-8.497 8.497s3.807 8.498 8.497 8.498 8.498-3.808 8.498-8.498-3.808-8.497-8.498-8.497zm0 7.425 2.717-2.718c.146-.146.339-.219.531-.219.404 0 .75.325.75.75 0 .193-.073.384-.219.531l-2.717 2.717 2.727 2.728c.147.147.22.339.22.531 0 .427-.349.75-.75.75-.192 0-.384-.073-.53-.219l-2.729-2.728-2.728 2.728c-.146.146-.338.219-.53.219-.401 0-.751-.323-.751-.75 0-.192.073-.384.22-.531l2.728-2.728-2.722-2.722c-.146-.147-.219-.338-.219-.531 0-.425.346-.749.75-.749.192 0 .385.073.531.219z\" fill-rule=\"nonzero\"></path></svg>";

        private const string DeleteSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 0 1 3.878.512.75.75 0 1 1-.256 1.478l-.209-.035-1.005 13.07a3 3 0 0 1-2.991 2.77H8.084a3 3 0 0 1-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 0 1-.256-1.478A48.567 48.567 0 0 1 7.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 0 1 3.369 0c1.603.051 2.815 1.387 2.815 2.951Zm-6.136-1.452a51.196 51.196 0 0 1 3.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 0 0-6 0v-.113c0-.794.609-1.428 1.364-1.452Zm-.355 5.945a.75.75 0 1 0-1.5.058l.347 9a.75.75 0 1 0 1.499-.058l-.346-9Zm5.48.058a.75.75 0 1 0-1.498-.058l-.347 9a.75.75 0 0 0 1.5.058l.345-9Z\" clip-rule=\"evenodd\"></path></svg>";

        /// <summary>
        /// Class strings shared by every dropdown menu entry and list-row action icon, so all of
        /// them look alike.
        /// </summary>
        private const string MenuItemClass = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group";

        private const string MenuItemTextClass = "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold";

        private const string ActionIconClass = "tw-w-4 tw-h-4 tw-fill-current tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer";

        /// <summary>
        /// Cascaded from the layout; supplies the current tenant, user, role and project loading,
        /// and every permission and tenant check in this page reads it.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }

        [Inject] public required NavigationManager Navigator { get; set; }

        [Inject] public required ExportDataService ExportDataService { get; set; }

        /// <summary>
        /// Read from the query string; when it names a tenant other than the current one, the first
        /// render switches to it before loading projects.
        /// </summary>
        [SupplyParameterFromQuery] public Guid? TenantId { get; set; }

        [Inject] public required ProjectService ProjectService { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        private bool _disposed = false;

        /// <summary>
        /// True while a project package is being exported; BuildRenderTree shows a spinner overlay
        /// for that time.
        /// </summary>
        private bool isExporting;

        public ValdetorDropdown DropdownRef { get; set; }

        public bool Loading { get; private set; } = false;

        /// <summary>
        /// Null until the first load finishes, which BuildRenderTree treats differently from an
        /// empty list: null draws an empty body, empty draws the welcome panel.
        /// </summary>
        public List<TblProject> Projects { get; private set; }

        public ProjectViewType CurrentViewType { get; set; }

        public bool CreateDialogVisible { get; set; } = false;

        public bool AssignUserDialogVisible { get; private set; } = false;

        /// <summary>
        /// Project targeted by whichever of the edit, assign-users or delete dialogs is open; each
        /// open method sets it and each close method resets it to null.
        /// </summary>
        public Guid? CurrentProjectId { get; private set; }

        /// <summary>
        /// Chooses between all tenant projects and the user's own projects on each reload;
        /// SwitchViewMode resets it to false.
        /// </summary>
        public bool ShowingAllProjects { get; private set; }

        public bool DeleteProjectDialogVisible { get; private set; }

        /// <summary>
        /// Largest number of user badges a list row shows; further permissions collapse into one
        /// "+n" badge.
        /// </summary>
        public int SkipAmount { get; set; } = 8;

        /// <summary>
        /// Per-section collapse flags for grid view, toggled by the section headers;
        /// CollapseGettingStarted is also reset on each load.
        /// </summary>
        public bool CollapseSharedProject { get; set; }
        public bool CollapseMyProject { get; set; }
        public bool CollapseGettingStarted { get; set; }



        /// <summary>
        /// Runs its work only on the first render, so the subscription and the initial load happen
        /// once per component instance.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Needed because the router reuses this component when only the query changes;
                    // Dispose removes the handler again.
                    Navigator.LocationChanged += OnLocationChanged;
                    // Switches tenant only when the query id is present, non-empty and differs
                    // from the current one; with current tenant Y and ?TenantId=X it loads X, and
                    // with ?TenantId=Y it does nothing.
                    if (TenantId is not null && TenantId != Guid.Empty && ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId != TenantId)
                    {
                        await ApplicationState.LoadTenant(TenantId.Value, false);

                        if (CyraNexStaticInfo.IsDesktop)
                        {

                            // On desktop, when the loaded tenant's current user is the desktop
                            // seed identity (emails compared ignoring case), the page redirects to
                            // setup and returns without loading any projects.
                            if (string.Equals(ApplicationState.ApplicationStateContainer?.CurrentUser?.Emails, valdetor.DatabaseRepository.DesktopSeedIdentity.UserEmail, StringComparison.OrdinalIgnoreCase))
                            {
                                Navigator.NavigateTo("desktop/setup", false);
                                return;
                            }
                        }
                    }
                    // Tenant colours are loaded only when no project load is in progress in the
                    // application state.
                    if (ApplicationState.ProjectLoading == false)
                    {
                        await ApplicationState.LoadTenantColors();
                    }
                    ApplicationState.GetCurrentRole();
                    ShowingAllProjects = false;
                    // The first load always shows the user's own projects, whatever the flag held
                    // before.
                    await GetProjects(ShowingAllProjects);
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(ex);
                }
            }
        }

        /// <summary>
        /// Refreshes Projects for the current tenant; showAll picks all tenant projects, otherwise
        /// the user's own, both sorted by name and then newest first; without a tenant it redirects
        /// to tenant selection.
        /// </summary>
        private async Task GetProjects(bool showAll = false)
        {
            try
            {
                if (!ApplicationState.HasTenant())
                {
                    Navigator.NavigateTo("/selecttenant");
                    return;
                }

                // The short delay yields before rendering, so the loading indicator is drawn
                // before the database query starts.
                Loading = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                
                if (showAll)
                {
                    var allProjects = await DbService.Database.Projects.GetAllTenantProjectsAsync(ApplicationState.GetCurrentTenantId());
                    Projects = allProjects.OrderBy(x => x.Name).ThenByDescending(x => x.DateCreated).ToList();
                }
                else
                {
                    var personalProjects = await DbService.Database.Projects.GetMyTenantProjectsAsync(ApplicationState.GetCurrentTenantId());
                    Projects = personalProjects.OrderBy(x => x.Name).ThenByDescending(x => x.DateCreated).ToList();
                }
                // The counts are computed only for the log entry sent to the session log.
                var myProjects = GetMyProjects();
                var sharedProjects = GetSharedProjects();
                ApplicationState.SendEntityGlobalLogSession("ListProjects", "Project", $"Project counts - My projects: {myProjects.Length} Shared: {sharedProjects.Length}");

                // Collapses the getting-started section when projects exist and expands it when
                // the list is empty or null.
                CollapseGettingStarted = Projects?.Any() ?? false;
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // On failure Loading is cleared and the previous Projects is kept, so the page
                // shows the old list plus an error message.
                Loading = false;
                MessageService.ShowError(ex);
                await InvokeAsync(StateHasChanged);
            }
        }
      
        /// <summary>
        /// Shared projects are the loaded ones not classed as personal by GetMyProjects, so a
        /// project with no permissions at all lands here.
        /// </summary>
        private TblProject[] GetSharedProjects()
        {
            var userId = ApplicationState.GetCurrentUserId();
            if (Projects == null) return Array.Empty<TblProject>();

            var myProjects = GetMyProjects();

            // Except compares by the project objects' equality and also drops duplicates.
            return Projects.Except(myProjects).ToArray();
        }
        /// <summary>
        /// Personal projects are those whose permission list is non-empty and names the current
        /// user alone; with permissions for users A and B, user A sees the project as shared, not
        /// personal.
        /// </summary>
        private TblProject[] GetMyProjects()
        {
            var userId = ApplicationState.GetCurrentUserId();
            if (Projects == null) return Array.Empty<TblProject>();

            return Projects.Where(x => x.TblProjectPermissions.Any() && x.TblProjectPermissions.All(p => p.UserId == userId)).OrderBy(x => x.Name).ThenByDescending(x => x.DateCreated).ToArray();
        }


        /// <summary>
        /// Create/edit dialog submitted: close it first, then reload so the change appears.
        /// </summary>
        private async Task HandleCreateProjectDialog()
        {
            CloseCreateDialog();
            await GetProjects(ShowingAllProjects);
        }

        /// <summary>
        /// Clearing CurrentProjectId here stops the next dialog opened from reusing the project
        /// just edited.
        /// </summary>
        private void CloseCreateDialog()
        {
            CreateDialogVisible = false;
            CurrentProjectId = null;
            StateHasChanged();
        }

        /// <summary>
        /// Permission summaries for one project, used by the list view's user badges and overflow
        /// tooltip.
        /// </summary>
        private ProjectPermission[] GetProjectPermissions(TblProject project)
        {
            return project.GetProjectPermissions();
        }

        /// <summary>
        /// async void because it is used both as an event callback target and from row click
        /// lambdas; any exception is caught here, since none could reach a caller.
        /// </summary>
        private async void GoToProject(TblProject project)
        {
            try
            {
                // Opens the project only when the current user holds a permission on it; otherwise
                // only an information message appears.
                if (project.HasPermission(ApplicationState.GetCurrentUserId()))
                {
                    await ApplicationState.LoadProjectWithAutoNavigation(project.ProjectId);
                }
                else
                {
                    MessageService.ShowInformation("Permission required to view project.");
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Sets the project id before the visibility flag; BuildRenderTree renders the assign
        /// dialog only when both are set.
        /// </summary>
        private async Task OpenAssignUserDialog(TblProject tblProject)
        {
            CurrentProjectId = tblProject.ProjectId;
            AssignUserDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Exports the project to a package file in a fresh temp folder, hands it to the browser
        /// download service and then deletes the folder, reporting any failure through
        /// MessageService.
        /// </summary>
        private async Task SaveProjectPackageAsync(TblProject tblProject)
        {
            isExporting = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            string? tempDir = null;
            try
            {

                var projectName = tblProject.Name;
                // The suggested name is tenant display name, a hyphen, project name and ".mpz",
                // then sanitised into a valid file name.
                var suggestedFilename = ApplicationState.GetCurrentTenantDisplayName() + "-" + projectName + ".mpz";
                var tempFilename = FileNameHelper.SanitizeFileName(suggestedFilename);
                // A GUID-named folder per export keeps concurrent exports with the same tenant and
                // project names from touching each other's files.
                tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(tempDir);
                var tempFilePath = Path.Combine(tempDir, tempFilename);
                // Cannot normally match in a new folder; it makes sure the export writes a new
                // file.
                if (File.Exists(tempFilePath)) File.Delete(tempFilePath);
                var exportResult = await ProjectService.ExportProjectAsync(tblProject.ProjectId, tempFilePath);
                // A failed export returns early; the finally block still removes the temp folder
                // and clears the spinner.
                if (!exportResult.Success)
                {
                    MessageService.ShowError(exportResult.ErrorMessage ?? "Failed to export project");
                    return;
                }
                // The `using var` stream is closed when the try block ends, before the finally
                // block deletes the folder holding the file.
                using var fileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read);
                await ExportDataService.Download(fileStream, tempFilename);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                // Recursive delete removes the package and folder on success, failure or early
                // return; tempDir stays null if the exception came before it was set.
                if (!string.IsNullOrEmpty(tempDir) && Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
                isExporting = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Assign dialog submitted: close it, which clears CurrentProjectId, then reload the list
        /// so the new permissions appear.
        /// </summary>
        private async Task HandleAssignUserDialogChanges()
        {
            await CloseAssignUserDialog();
            await GetProjects(ShowingAllProjects);
        }

        private async Task CloseAssignUserDialog()
        {
            CurrentProjectId = null;
            AssignUserDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Public and reused for editing: it opens the same dialog as creation but passes this
        /// project's id, which the dialog receives as ProjectId.
        /// </summary>
        public async Task OpenEditProjectDialog(TblProject tblProject)
        {
            CurrentProjectId = tblProject.ProjectId;
            CreateDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called by the checkbox after its bound value changes; reloads with the new scope.
        /// </summary>
        private async Task ToggleShowAllProjects(bool value)
        {
            ShowingAllProjects = value;
            await GetProjects(ShowingAllProjects);
        }

        /// <summary>
        /// Decides whether the "assign myself as owner" icon shows: only for ADMINISTRATOR or
        /// TENANTADMIN roles, and only when the current user is not already an owner.
        /// </summary>
        private bool AllowedToAdd(TblProject project)
        {
            var roles = new List<ValdetorRole> { (ValdetorRole)"ADMINISTRATOR", (ValdetorRole)"TENANTADMIN" };

            if (ApplicationState.GetCurrentRole().IsCurrentRoleOneOf(roles))
            {
                // A project with no permissions, null or empty, can always be claimed by those
                // roles.
                if (project.TblProjectPermissions == null) return true;
                if (project.TblProjectPermissions.Count == 0) return true;
                // Example: an admin who holds a non-owner permission still gets true; one listed
                // as owner gets false.
                return !project.TblProjectPermissions.Any(x => x.UserId == ApplicationState.GetCurrentUserId() && x.IsOwner);
            }

            return false;
        }

        /// <summary>
        /// Makes the current user an owner of the project: adds a permission when none exists for
        /// them, otherwise upgrades the existing one, then reloads.
        /// </summary>
        private async Task AssignSelfToProject(TblProject project)
        {
            try
            {
                // Matches through each permission's loaded User navigation, so every permission
                // needs its User loaded here.
                var permission = project.TblProjectPermissions.FirstOrDefault(x => x.User.UserId == ApplicationState.GetCurrentUserId());

                if (permission == null)
                {
                    // No permission yet, so a new one is added with the flag argument set to true.
                    await ProjectService.AddUserToProjectAsync(project.ProjectId, ApplicationState.GetCurrentUserId(), true);
                }
                else
                {
                    // An existing permission is updated through the owner setter rather than added
                    // a second time.
                    await ProjectService.SetUserAsProjectOwnerAsync(project.ProjectId,  ApplicationState.GetCurrentUserId(), true);
                }

                await GetProjects(ShowingAllProjects);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        #region Delete Project
        /// <summary>
        /// Same id-then-flag order as the assign dialog; the delete dialog renders only when both
        /// are set.
        /// </summary>
        private async Task OpenDeleteProjectDialog(TblProject tblProject)
        {
            CurrentProjectId = tblProject.ProjectId;
            DeleteProjectDialogVisible = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        private async Task CloseDeleteProjectDialog()
        {
            CurrentProjectId = null;
            DeleteProjectDialogVisible = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Hands navigation to the application state to choose a target page.
        /// </summary>
        private async Task GoBackToCurrentProject()
        {
            await ApplicationState.NavigateToBestPage();
        }
        /// <summary>
        /// After deletion the dialog is closed and the list reloaded so the deleted project
        /// disappears.
        /// </summary>
        private async Task HandleProjectDeleted()
        {
            await CloseDeleteProjectDialog();
            await GetProjects(ShowingAllProjects);
        }
        #endregion

        /// <summary>
        /// Ownership check used to show the edit icon, the assign-users menu item and the delete
        /// menu item.
        /// </summary>
        private bool IsProjectOwner(TblProject project)
        {
            return project.IsOwner(ApplicationState.GetCurrentUserId());
        }

        /// <summary>
        /// Changing view always resets to the user's own projects, so the show-all checkbox,
        /// offered only in list view, starts unchecked.
        /// </summary>
        public async Task SwitchViewMode(ProjectViewType viewmode)
        {
            CurrentViewType = viewmode;
            ShowingAllProjects = false;
            await GetProjects(false);
        }

        /// <summary>
        /// Controls the new-project dialog; OpenNewProjectDialog and OpenCreateDialog both set it,
        /// and CloseValdetorPackageDialog clears it.
        /// </summary>
        private bool NewProjectDialogVisible;

        private void OpenNewProjectDialog()
        {
            NewProjectDialogVisible = true;
            StateHasChanged();
        }

        private void OpenCreateDialog()
        {
            NewProjectDialogVisible = true;
            StateHasChanged();
        }

        private void CloseValdetorPackageDialog()
        {
            NewProjectDialogVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Reads an uploaded chart-colour file, parses it and saves it as the project's
        /// chart-colour setting for the current user, then closes the row menu.
        /// </summary>
        private async Task HandleOnImportApplicationChartColors(InputFileChangeEventArgs e, TblProject project)
        {
            try
            {
                var file = e.File;
                // An empty name is rejected before any read.
                if (string.IsNullOrEmpty(file.Name))
                {
                    MessageService.ShowWarning("Unsupported filename.");
                    return;
                }

                // Extension is compared exactly, so "colors.mcl" passes and "colors.MCL" or
                // "colors.json" gets the warning.
                var ext = Path.GetExtension(file.Name);
                if (ext != ".mcl")
                {
                    MessageService.ShowWarning("Unsupported file type.");
                    return;
                }

                // The read is capped at 512000 bytes; a larger file makes the stream throw, and
                // the catch shows that message.
                var stream = new StreamReader(file.OpenReadStream(512000));
                var mclContent = await stream.ReadToEndAsync();
                // A null result means the content could not be parsed as chart colours; nothing is
                // saved in that case.
                var mclColors = MclProjectReader.LoadChartColorsMclJson(mclContent);
                if (mclColors == null)
                {
                    MessageService.ShowError("Error importing chart colors.");
                    return;
                }

                var userId = ApplicationState.GetCurrentUserId();
                await ProjectSettingsHelper.SaveApplicationChartColorsSettings(project.ProjectId, mclColors, userId);

                MessageService.ShowSuccess("Project chart colors saved.");
                // The dropdown reference is null until a menu has rendered, hence the check.
                if (DropdownRef != null) await DropdownRef.CloseMenu();
            }
            catch (Exception exception)
            {
                MessageService.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Same flow as the chart-colour import, but parses and saves the project's application
        /// colours instead.
        /// </summary>
        private async Task HandleOnImportApplicationColors(InputFileChangeEventArgs e, TblProject project)
        {
            try
            {
                var file = e.File;
                if (string.IsNullOrEmpty(file.Name))
                {
                    MessageService.ShowWarning("Unsupported filename.");
                    return;
                }

                var ext = Path.GetExtension(file.Name);
                if (ext != ".mcl")
                {
                    MessageService.ShowWarning("Unsupported file type.");
                    return;
                }

                var stream = new StreamReader(file.OpenReadStream(512000));
                var mclContent = await stream.ReadToEndAsync();
                // Uses the application-colour parser; a null result stops the import before
                // saving.
                var mclColors = MclProjectReader.LoadColorsMclJson(mclContent);
                if (mclColors == null)
                {
                    MessageService.ShowError("Error importing project colors.");
                    return;
                }

                var userId = ApplicationState.GetCurrentUserId();
                await ProjectSettingsHelper.SaveApplicationColorsSettings(project.ProjectId, mclColors, userId);

                MessageService.ShowSuccess("Project colors saved.");
                if (DropdownRef != null) await DropdownRef.CloseMenu();

            }
            catch (Exception exception)
            {
                MessageService.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Builds the tooltip for the overflow badge: one line per permission in the form
        /// "DisplayName - RoleAlias".
        /// </summary>
        private string GetOverflowAppPermissions(IEnumerable<ProjectPermission> permissions)
        {
            var builder = new StringBuilder();

            foreach (var permission in permissions)
            {
                // AppendLine puts each entry on its own line, which the title tooltip displays as
                // separate lines.
                builder.AppendLine($"{permission.DisplayName} - {permission.RoleAlias}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Deletes both the application-colour and chart-colour settings for the project and user;
        /// if the first delete throws, the second is not attempted.
        /// </summary>
        private async Task RemoveProjectThemeSettings(TblProject project)
        {
            try
            {
                await ProjectSettingsHelper.DeleteApplicationColorsSetting(project.ProjectId, ApplicationState.GetCurrentUserId());
                await ProjectSettingsHelper.DeleteChartColorsSetting(project.ProjectId, ApplicationState.GetCurrentUserId());
                MessageService.ShowSuccess("Project colors removed successfully.");
                if (DropdownRef != null) await DropdownRef.CloseMenu();
            }
            catch (Exception exception)
            {
                MessageService.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Reloads the list when navigation stays on this page, for example after only the query
        /// changes, since the component is then reused and not rendered from scratch.
        /// </summary>
        private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // A case-insensitive substring test, so any URL containing "/projects" triggers a
            // reload.
            if (e.Location.Contains("/projects", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // The event may arrive off the renderer's sync context, so the reload is
                    // marshalled through InvokeAsync.
                    await InvokeAsync(async () =>
                    {
                        await GetProjects(ShowingAllProjects);
                    });
                }
                catch (Exception ex)
                {
                    await InvokeAsync(() => MessageService.ShowError(ex));
                }
            }
        }

        /// <summary>
        /// Guarded by _disposed so a second Dispose does not unsubscribe again.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Navigator.LocationChanged -= OnLocationChanged;
                _disposed = true;
            }
        }

        /// <summary>
        /// Formats a date with the short date pattern ("d") of the tenant's date format culture,
        /// falling back to en-US when no tenant is set.
        /// </summary>
        private string FormatDate(DateTime dateTime)
        {
            // The null-conditional check covers a missing application state as well as a missing
            // tenant.
            var tenantId = ApplicationState?.HasTenant() == true ? ApplicationState.GetCurrentTenantId() : (Guid?)null;
            var culture = System.Globalization.CultureInfo.GetCultureInfo(tenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US");
            return dateTime.ToString("d", culture);
        }

        /// <summary>
        /// Draws the page by hand; each branch uses fixed sequence numbers so Blazor can diff
        /// consistently between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The spinner is rendered before the main container and stays up as long as
            // isExporting is set.
            if (isExporting)
            {
                builder.OpenComponent<ValdetorSpinner>(0);
                builder.AddComponentParameter(1, "SpinnerText", L["Project.SavingProject"].Value);
                builder.CloseComponent();
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

            builder.OpenComponent<TitleBarHeader>(4);
            builder.AddComponentParameter(5, "Title", L["Project.Projects"].Value);
            // The header button set is rendered by RenderHeaderButtons inside the title bar
            // component.
            builder.AddComponentParameter(6, "TitleIconContent", (RenderFragment)(icon => icon.AddMarkupContent(0, TitleIconSvg)));
            builder.AddComponentParameter(7, "ButtonContent", (RenderFragment)RenderHeaderButtons);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");
            // The loading state replaces the body; nothing from the previous list is shown while a
            // reload runs.
            if (Loading)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-flex tw-justify-center tw-items-center");
                builder.OpenComponent<SuperLoadingComponent>(12);
                builder.AddComponentParameter(13, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (Projects != null)
            {
                // An empty list shows the welcome panel with a create action instead of the grid
                // or list.
                if (Projects.Any())
                {
                    builder.OpenElement(14, "div");
                    // Grid view scrolls this container itself, while list view keeps it fixed and
                    // scrolls only its rows.
                    builder.AddAttribute(15, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg tw-space-y-2 tw-bg-containerwrapper-alternate " + (CurrentViewType == ProjectViewType.Grid ? "tw-overflow-y-auto" : "tw-overflow-hidden") + " tw-shadow-inner tw-h-full");
                    // Each view is rendered inside its own region so the helper methods can number
                    // their frames from zero.
                    switch (CurrentViewType)
                    {
                        case ProjectViewType.Grid:
                            builder.OpenRegion(16);
                            RenderGridView(builder);
                            builder.CloseRegion();
                            break;
                        case ProjectViewType.List:
                            builder.OpenRegion(17);
                            RenderListView(builder);
                            builder.CloseRegion();
                            break;
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-p-3 tw-rounded-lg tw-bg-containerwrapper-alternate tw-overflow-y-auto tw-shadow-inner");
                    builder.OpenComponent<ProjectWelcome>(20);
                    builder.AddComponentParameter(21, "OnCreateProject", EventCallback.Factory.Create(this, OpenNewProjectDialog));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // The dialogs are rendered after the main container and only while their flags are
            // set, which removes them from the tree when closed.
            if (CreateDialogVisible)
            {
                builder.OpenComponent<CreateProjectDialog>(22);
                builder.AddComponentParameter(23, "OnClose", EventCallback.Factory.Create(this, CloseCreateDialog));
                // CurrentProjectId is null unless OpenEditProjectDialog set it.
                builder.AddComponentParameter(24, "ProjectId", CurrentProjectId);
                builder.AddComponentParameter(25, "OnSubmit", EventCallback.Factory.Create<TblProject>(this, HandleCreateProjectDialog));
                builder.CloseComponent();
            }

            if (NewProjectDialogVisible)
            {
                builder.OpenComponent<NewProjectDialog>(26);
                builder.AddComponentParameter(27, "OnClose", EventCallback.Factory.Create(this, CloseValdetorPackageDialog));
                builder.CloseComponent();
            }

            // Assign and delete dialogs require a project id; a flag without an id renders
            // nothing.
            if (AssignUserDialogVisible && CurrentProjectId.HasValue)
            {
                builder.OpenComponent<AssignUsersToProjectDialog>(28);
                builder.AddComponentParameter(29, "ProjectId", CurrentProjectId.Value);
                builder.AddComponentParameter(30, "OnClose", EventCallback.Factory.Create(this, CloseAssignUserDialog));
                builder.AddComponentParameter(31, "OnSubmit", EventCallback.Factory.Create(this, HandleAssignUserDialogChanges));
                builder.CloseComponent();
            }

            if (CurrentProjectId.HasValue && DeleteProjectDialogVisible)
            {
                builder.OpenComponent<DeleteProjectDialog>(32);
                builder.AddComponentParameter(33, "ProjectId", CurrentProjectId.Value);
                builder.AddComponentParameter(34, "OnClose", EventCallback.Factory.Create(this, CloseDeleteProjectDialog));
                builder.AddComponentParameter(35, "OnProjectDeleted", EventCallback.Factory.Create(this, HandleProjectDeleted));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Renders the header controls: the add-project button, the show-all checkbox, and the grid
        /// and list switches, each shown only when its policy and conditions allow.
        /// </summary>
        private void RenderHeaderButtons(RenderTreeBuilder builder)
        {
            // Only users meeting ProjectManagePolicy see the add-project button.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "ProjectManagePolicy");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
                content.OpenElement(2, "div");
                content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewProjectDialog));
                content.AddAttribute(4, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group");
                content.AddMarkupContent(5, AddIconSvg);
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "tw-text-xs tw-font-bold");
                content.AddContent(8, L["Project.AddNewProject"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-space-x-3 tw-flex tw-items-center");

            builder.OpenComponent<AuthorizeView>(5);
            builder.AddComponentParameter(6, "Policy", "ProjectShowAllProjectsPolicy");
            // The show-all checkbox needs ProjectShowAllProjectsPolicy and is also limited to
            // non-desktop builds in list view.
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment<AuthenticationState>)(managePolicy => content =>
            {
                if (!CyraNexStaticInfo.IsDesktop && CurrentViewType == ProjectViewType.List)
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
                    content.OpenComponent<ValdetorSimpleInputCheckbox>(2);
                    // OnValueChanged reloads with the new scope; ValueChanged keeps the bound flag
                    // in step with the checkbox.
                    content.AddComponentParameter(3, "OnValueChanged", EventCallback.Factory.Create<bool>(this, ToggleShowAllProjects));
                    content.AddComponentParameter(4, "Value", ShowingAllProjects);
                    content.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ShowingAllProjects = value));
                    content.CloseComponent();
                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "class", "tw-text-xs tw-font-bold");
                    content.AddContent(8, L["Project.ShowAllProjects"].Value);
                    content.CloseElement();
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(8, "<div>&Iota;</div>");

            // The grid switch has no policy check, so every user can return to grid view.
            builder.OpenElement(9, "svg");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchViewMode(ProjectViewType.Grid)));
            builder.AddAttribute(11, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(12, "class", "tw-w-4 tw-h-4 tw-cursor-pointer");
            builder.AddAttribute(13, "fill", "currentColor");
            builder.AddAttribute(14, "viewBox", "0 0 24 24");
            builder.OpenElement(15, "title");
            builder.AddContent(16, L["Project.GridView"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(17, GridViewPath);
            builder.CloseElement();

            // The list switch is shown only to users meeting ProjectManagePolicy, so others stay
            // in grid view.
            builder.OpenComponent<AuthorizeView>(18);
            builder.AddComponentParameter(19, "Policy", "ProjectManagePolicy");
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment<AuthenticationState>)(managePolicyList => content =>
            {
                content.OpenElement(0, "svg");
                content.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchViewMode(ProjectViewType.List)));
                content.AddAttribute(2, "xmlns", "http://www.w3.org/2000/svg");
                content.AddAttribute(3, "fill", "none");
                content.AddAttribute(4, "viewBox", "0 0 24 24");
                content.AddAttribute(5, "stroke-width", "2");
                content.AddAttribute(6, "stroke", "currentColor");
                content.AddAttribute(7, "class", "tw-w-5 tw-h-5 tw-cursor-pointer");
                content.OpenElement(8, "title");
                content.AddContent(9, L["Project.ListView"].Value);
                content.CloseElement();
                content.AddMarkupContent(10, ListViewPath);
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Grid view has up to three collapsible sections: shared projects (non-desktop only),
        /// personal projects and getting started.
        /// </summary>
        private void RenderGridView(RenderTreeBuilder builder)
        {
            // Desktop builds skip the shared section entirely, so there only personal projects
            // appear as cards.
            if (!CyraNexStaticInfo.IsDesktop)
            {
                builder.OpenRegion(0);
                // The toggle lambda flips the flag; the event callback re-renders, and the next
                // render shows or hides the cards.
                RenderSectionHeader(builder, CollapseSharedProject, () => CollapseSharedProject = !CollapseSharedProject, "Project.SharedProjects");
                builder.CloseRegion();
                if (!CollapseSharedProject)
                {
                    builder.OpenRegion(1);
                    RenderProjectCards(builder, GetSharedProjects());
                    builder.CloseRegion();
                }
            }

            builder.OpenRegion(2);
            RenderSectionHeader(builder, CollapseMyProject, () => CollapseMyProject = !CollapseMyProject, "Project.MyProjects");
            builder.CloseRegion();
            if (!CollapseMyProject)
            {
                builder.OpenRegion(3);
                RenderProjectCards(builder, GetMyProjects());
                builder.CloseRegion();
            }

            builder.OpenRegion(4);
            // This section starts collapsed whenever the last load found projects (see
            // GetProjects).
            RenderSectionHeader(builder, CollapseGettingStarted, () => CollapseGettingStarted = !CollapseGettingStarted, "Project.GettingStarted");
            builder.CloseRegion();
            if (!CollapseGettingStarted)
            {
                builder.OpenComponent<ProjectWelcome>(5);
                builder.AddComponentParameter(6, "OnCreateProject", EventCallback.Factory.Create(this, OpenNewProjectDialog));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Renders a clickable section title with a right chevron when collapsed and a down chevron
        /// when expanded, followed by a divider.
        /// </summary>
        private void RenderSectionHeader(RenderTreeBuilder builder, bool collapsed, Action toggle, string titleKey)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3 tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover");
            // EventCallback runs the toggle and then re-renders this component, which is how the
            // collapse flags take effect.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            builder.AddMarkupContent(5, collapsed ? ChevronRightSvg : ChevronDownSvg);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-bold");
            builder.AddContent(8, L[titleKey].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, SectionDivider);
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out one card per project in a responsive grid and wires every card action back to
        /// this page's handlers.
        /// </summary>
        private void RenderProjectCards(RenderTreeBuilder builder, IEnumerable<TblProject> projects)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-3 lg:tw-grid-cols-4 xl:tw-grid-cols-5");
            // Every card reuses the same sequence numbers; each loop pass emits a separate
            // component frame at that position.
            foreach (var project in projects)
            {
                builder.OpenComponent<ProjectCard>(4);
                builder.AddComponentParameter(5, "Project", project);
                builder.AddComponentParameter(6, "OnExportProject", EventCallback.Factory.Create<TblProject>(this, SaveProjectPackageAsync));
                builder.AddComponentParameter(7, "OnAssignSelfToProject", EventCallback.Factory.Create<TblProject>(this, AssignSelfToProject));
                builder.AddComponentParameter(8, "OnDeleteProject", EventCallback.Factory.Create<TblProject>(this, OpenDeleteProjectDialog));
                builder.AddComponentParameter(9, "OnOpenAssignUserDialog", EventCallback.Factory.Create<TblProject>(this, OpenAssignUserDialog));
                builder.AddComponentParameter(10, "OnOpenEditProjectDialog", EventCallback.Factory.Create<TblProject>(this, OpenEditProjectDialog));
                builder.AddComponentParameter(11, "OnGoToProject", EventCallback.Factory.Create<TblProject>(this, GoToProject));
                builder.AddComponentParameter(12, "IsLoading", false);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the list view: a header row and a scrolling body with one row per loaded
        /// project, sharing one grid column template.
        /// </summary>
        private void RenderListView(RenderTreeBuilder builder)
        {
            // Two wide columns for name and description, plus equal columns: 4 on non-desktop
            // (created by, date, users, actions) and 3 on desktop, where the users column is left
            // out.
            var columnsStyle = "grid-template-columns: minmax(0,2fr) minmax(0,2fr) repeat(" + (CyraNexStaticInfo.IsDesktop ? 3 : 4) + ",minmax(0,1fr));";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-font-Poppins tw-rounded-lg tw-divide-y tw-overflow-hidden");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-bg-background tw-grid tw-gap-3 tw-py-3 tw-px-6 tw-font-bold tw-text-sm ");
            builder.AddAttribute(4, "style", columnsStyle);
            builder.OpenElement(5, "div");
            builder.AddContent(6, L["Label.Name"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddContent(8, L["Label.Description"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddContent(10, L["Project.CreatedBy"].Value);
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddContent(12, L["Project.DateCreated"].Value);
            builder.CloseElement();
            // Header and rows must drop the users column together, or the columns would shift
            // against the template.
            if (!CyraNexStaticInfo.IsDesktop)
            {
                builder.OpenElement(13, "div");
                builder.AddContent(14, L["Project.Users"].Value);
                builder.CloseElement();
            }
            // Empty header cell above the actions column.
            builder.AddMarkupContent(15, "<div></div>");
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y");
            // Lists Projects as loaded, not split into shared and personal as grid view is.
            foreach (var project in Projects)
            {
                // Null entries are skipped.
                if (project != null)
                {
                    builder.OpenRegion(18);
                    RenderProjectRow(builder, project, columnsStyle);
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one list row: clickable name, description, creator, formatted date, user badges
        /// (non-desktop only) and the action icons.
        /// </summary>
        private void RenderProjectRow(RenderTreeBuilder builder, TblProject project, string columnsStyle)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-bg-background tw-text-secondary");
            builder.AddAttribute(2, "style", columnsStyle);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-cursor-pointer hover:tw-underline hover:tw-font-semibold");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToProject(project)));
            builder.AddContent(6, project.Name);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddContent(8, project.Description);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddContent(10, project.CreatedByNavigation?.DisplayName);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddContent(12, FormatDate(project.DateCreated));
            builder.CloseElement();

            if (!CyraNexStaticInfo.IsDesktop)
            {
                // Permissions are computed once per row and used for both the visible badges and
                // the overflow badge.
                var permissions = GetProjectPermissions(project);
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-space-x-1.5");
                // Example with SkipAmount 8 and 11 permissions: eight initials badges are drawn,
                // then one "+3" badge whose tooltip lists the remaining three.
                foreach (var permission in permissions.Take(SkipAmount))
                {
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "title", permission.RoleAlias);
                    builder.AddAttribute(17, "class", "tw-flex tw-items-center tw-justify-center tw-border tw-text-tiny tw-font-semibold tw-w-5 tw-h-5 tw-rounded-full");
                    builder.AddAttribute(18, "style", "border-color:" + permission.Color + ";");
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "tw-p-1");
                    builder.AddContent(21, permission.Initials);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // With SkipAmount or fewer permissions this is empty and no overflow badge is
                // drawn.
                var overflowPermissions = permissions.Skip(SkipAmount).ToArray();
                if (overflowPermissions.Length > 0)
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "title", GetOverflowAppPermissions(overflowPermissions));
                    builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-border-secondary tw-justify-center tw-border tw-text-tiny tw-font-semibold tw-w-5 tw-h-5 tw-rounded-full");
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-p-1");
                    builder.AddContent(27, "+" + overflowPermissions.Length);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex tw-px-4 tw-items-center tw-justify-between");

            // Shows the claim-ownership icon only when AllowedToAdd allows it; clicking it runs
            // AssignSelfToProject and reloads.
            if (AllowedToAdd(project))
            {
                builder.OpenElement(30, "svg");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AssignSelfToProject(project)));
                builder.AddAttribute(32, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(33, "fill", "currentColor");
                builder.AddAttribute(34, "class", ActionIconClass);
                builder.AddAttribute(35, "viewBox", "0 0 24 24");
                builder.OpenElement(36, "title");
                builder.AddContent(37, L["Project.AssignMyselfAsOwner"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(38, AssignOwnerPath);
                builder.CloseElement();
            }
            else
            {
                // Placeholders keep each icon in the same spot whether or not the icons before it
                // are shown.
                builder.AddMarkupContent(39, HiddenIconPlaceholder);
            }

            // Only owners see the edit icon, which opens the create/edit dialog for this project.
            if (IsProjectOwner(project))
            {
                builder.OpenElement(40, "svg");
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditProjectDialog(project)));
                builder.AddAttribute(42, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(43, "viewBox", "0 0 24 24");
                builder.AddAttribute(44, "fill", "currentColor");
                builder.AddAttribute(45, "class", ActionIconClass);
                builder.OpenElement(46, "title");
                builder.AddContent(47, L["Project.EditProject"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(48, EditProjectPaths);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(49, HiddenIconPlaceholder);
            }

            // The row menu is shown only to users meeting ProjectManagePolicy.
            builder.OpenComponent<AuthorizeView>(50);
            builder.AddComponentParameter(51, "Policy", "ProjectManagePolicy");
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment<AuthenticationState>)(context => content => RenderProjectMenu(content, project)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the row menu in a dropdown with a fixed toggle icon and menu items built per
        /// project.
        /// </summary>
        private void RenderProjectMenu(RenderTreeBuilder builder, TblProject project)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-center");
            builder.OpenComponent<ValdetorDropdown>(2);
            builder.AddComponentParameter(3, "AutoElevate", true);
            builder.AddComponentParameter(4, "ScrollIntoView", true);
            builder.AddComponentParameter(5, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(0, DropdownToggleMarkup)));
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(menu => RenderProjectMenuItems(menu, project)));
            // Each rendered dropdown assigns its component to DropdownRef; the import and
            // remove-colour handlers close the menu through it.
            builder.AddComponentReferenceCapture(7, value => DropdownRef = (ValdetorDropdown)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the row menu items; assign users requires an owner on non-desktop, delete
        /// requires an owner, and export, both imports and colour removal are always listed.
        /// </summary>
        private void RenderProjectMenuItems(RenderTreeBuilder builder, TblProject project)
        {
            builder.OpenComponent<ValdetorDropdownItemsContainer>(0);
            builder.AddComponentParameter(1, "class", "tw-absolute tw-bg-background tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-headertext");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(items =>
            {
                // Each item sits in its own region, so items appearing or disappearing do not
                // disturb the numbering of the others.
                if (!CyraNexStaticInfo.IsDesktop && IsProjectOwner(project))
                {
                    items.OpenRegion(0);
                    RenderMenuItem(items, () => OpenAssignUserDialog(project), AssignUsersSvg, "Project.AssignUsers");
                    items.CloseRegion();
                }

                items.OpenRegion(1);
                RenderMenuItem(items, () => SaveProjectPackageAsync(project), SavePackageSvg, "Project.SaveProjectPackage");
                items.CloseRegion();

                items.OpenRegion(2);
                // The input id embeds the project id so each row's label opens its own hidden file
                // input.
                RenderImportMenuItem(items, $"importProjectColors_{project.ProjectId}", "Project.ImportApplicationColors", e => HandleOnImportApplicationColors(e, project));
                items.CloseRegion();

                items.OpenRegion(3);
                RenderImportMenuItem(items, $"importProjectChartColors_{project.ProjectId}", "Project.ImportChartColors", e => HandleOnImportApplicationChartColors(e, project));
                items.CloseRegion();

                items.OpenRegion(4);
                RenderMenuItem(items, () => RemoveProjectThemeSettings(project), RemoveColorsSvg, "Project.RemoveProjectColorSettings");
                items.CloseRegion();

                // Deletion is listed only for project owners.
                if (IsProjectOwner(project))
                {
                    items.OpenRegion(5);
                    RenderMenuItem(items, () => OpenDeleteProjectDialog(project), DeleteSvg, "Project.DeleteProject");
                    items.CloseRegion();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one dropdown entry: icon markup and localized text, with onClick run through an
        /// EventCallback so the page re-renders after it finishes.
        /// </summary>
        private void RenderMenuItem(RenderTreeBuilder builder, Func<Task> onClick, string iconSvg, string textKey)
        {
            builder.OpenComponent<ValdetorDropdownItem>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                item.AddAttribute(2, "class", MenuItemClass);
                item.AddMarkupContent(3, iconSvg);
                item.OpenElement(4, "div");
                item.AddAttribute(5, "class", MenuItemTextClass);
                item.AddContent(6, L[textKey].Value);
                item.CloseElement();
                item.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders an import entry as a label bound to a hidden file input; clicking the label
        /// opens the file picker, and picking a file runs onChange.
        /// </summary>
        private void RenderImportMenuItem(RenderTreeBuilder builder, string inputId, string textKey, Func<InputFileChangeEventArgs, Task> onChange)
        {
            builder.OpenElement(0, "div");
            // Click propagation is stopped so the label click stays inside this entry and does not
            // reach enclosing click handlers.
            builder.AddEventStopPropagationAttribute(1, "onclick", true);
            builder.AddAttribute(2, "class", "tw-overflow-hidden");
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group hover:tw-text-headertext-hover");
            // The label's "for" must equal the input's id below, or clicking the text would not
            // open the picker.
            builder.AddAttribute(5, "for", inputId);
            builder.AddMarkupContent(6, ImportSvg);
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", MenuItemTextClass);
            builder.AddContent(9, L[textKey].Value);
            builder.CloseElement();
            builder.OpenComponent<InputFile>(10);
            builder.AddEventStopPropagationAttribute(11, "onclick", true);
            builder.AddComponentParameter(12, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, onChange));
            builder.AddComponentParameter(13, "id", inputId);
            // Visually hidden but still in the page, so the label can activate it.
            builder.AddComponentParameter(14, "class", "tw-sr-only");
            builder.AddComponentParameter(15, "accept", "mcl");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
