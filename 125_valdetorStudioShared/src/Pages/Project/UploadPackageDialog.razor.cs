/*
 * Runs a Blazor dialog in which the user picks an .mpz package. The dialog copies the package to a
 * temporary file and passes that path to ProjectService.ImportProjectAsync along with the current
 * tenant, the user and the tenant's case limit. Two flags, UploadingPackage and PackageUploaded,
 * choose what is rendered: the file picker and Cancel when both are false, a spinner while
 * uploading, and then a result panel with an editable name, a thumbnail, an Open Project link and
 * a Close button. A rename is buffered by HandleProjectNameInput and saved by
 * HandleProjectNameKeydown when Enter is pressed. The parent receives the imported project through
 * OnCloseDialog, and OnCancel is raised only from the picker state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Blazor.SimpleComponents.Spinners;
using valdetor.Shared;
using System.Runtime.CompilerServices;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;

namespace valdetor.Studio.Shared.Pages.Project
{
    public class UploadPackageDialog : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ProjectService ProjectService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public EventCallback<TblProject> OnCloseDialog { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }


        /// <summary>
        /// Passed to SuperDialog as IsDialogShown; it starts true and is set false only after a
        /// successful import.
        /// </summary>
        private bool DialogVisible { get; set; } = true;

        private bool PackageUploaded { get; set; } = false;

        private string PackageName { get; set; }

        private bool UploadingPackage { get; set; } = false;

        private string? UploadResultMessage { get; set; }

        /// <summary>
        /// Assigned only when an import succeeds and returns a project, so it stays null after a
        /// rejected file or a failed import, and later handlers check for that.
        /// </summary>
        public TblProject NewProject { get; private set; }
        public string NewProjectName { get; private set; } = "";
        public string? ProjectThumbnail { get; private set; }

        private bool IsEditingProjectName { get; set; } = false;

        /// <summary>
        /// Falls back to the application logo when the imported project has no thumbnail or only
        /// whitespace, so the result panel's img always gets a source.
        /// </summary>
        private string GetProjectImage()
        {
            if (string.IsNullOrWhiteSpace(ProjectThumbnail))
            {
                // If the thumbnail is null or empty, return the logo image
                return ApplicationState.LogoUrl;
            }
            return ProjectThumbnail;
        }

        private async Task HandlePackageUpload(InputFileChangeEventArgs e)
        {
            UploadingPackage = true;
            PackageUploaded = false;

            // 2 GB - 24 MB
            long MAX_FILE_SIZE = 2122317824L;

            // GetTempFileName creates an empty file on disk before the try block, so the finally
            // block deletes it on every exit, including the early validation returns.
            string packageFilename = System.IO.Path.GetTempFileName();

            try
            {
                var file = e.File;
                if(file == null)
                {
                    UploadResultMessage = "Error uploading file.";
                    return;
                }

                // Sizes are in bytes and the limit works out to 2147483648 - 25165824 =
                // 2122317824, so a file of exactly that size passes.
                if(file.Size > MAX_FILE_SIZE)
                {
                    UploadResultMessage = "Unsupported file size. Maximum allowed size is 2 GB.";
                    return;
                }

                if(string.IsNullOrEmpty(file.Name))
                {
                    UploadResultMessage = "File name cannot be empty.";
                    return;
                }

                // filter the types of file uploaded
                // We check for only MPZ files
                string fileExtension = System.IO.Path.GetExtension(file.Name);
                // The comparison is case-sensitive: "Pkg.MPZ" yields ".MPZ" and is rejected. The
                // accept attribute on the InputFile only filters the browser picker, so this check
                // is what enforces the type.
                if (fileExtension != ".mpz")
                {
                    UploadResultMessage = "Unsupported file type. Only MPZ are allowed.";
                    return;
                }

                // The same limit is given to OpenReadStream, which throws if more bytes arrive
                // than allowed, and the catch below turns that into the shown message.
                using (var fileStream = file.OpenReadStream(MAX_FILE_SIZE))
                {
                    // FileShare.None blocks other opens while the copy is written, and leaving the
                    // inner using closes the file before ImportProjectAsync reads it back by path.
                    using (var outputStream = new FileStream(packageFilename, FileMode.Create, FileAccess.Write, FileShare.None, 8192, useAsync: true))
                    {
                        await fileStream.CopyToAsync(outputStream);
                    }
                }

                // Get max allowed cases for current tenant
                int maxCases = ApplicationState.GetMaxAllowedCurrentTenantCases();
                
                // The import works from the file path rather than the upload stream, which is why
                // the full copy must finish first.
                var importResult = await ProjectService.ImportProjectAsync(packageFilename, ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentUserId(), maxCases);
                if (importResult.Success)
                {
                    // A successful result with no project is treated as a failure, and NewProject
                    // stays null.
                    if (importResult.Project == null)
                    {
                        UploadResultMessage = "Failed to import package: Project is null";
                        return;
                    }

                    NewProject = importResult.Project;                 
                    NewProjectName = importResult.Project.Name;
                    ProjectThumbnail = importResult.Project.Thumbnail;

                    UploadingPackage = false;
                    PackageUploaded = true;
                    // Hiding the dialog and calling StateHasChanged renders the closed state
                    // before the parent is notified through OnCloseDialog.
                    DialogVisible = false;

                    StateHasChanged();

                    if (NewProject != null)
                    {
                        await OnCloseDialog.InvokeAsync(NewProject);
                    }
                }
                else
                {
                    UploadResultMessage = "Failed to import package: " + importResult.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is shown in the red message
                // line under the panel.
                UploadResultMessage = ex.ToString();
            }
            finally
            {
                // Errors while deleting the temporary file are swallowed so they neither escape
                // the handler nor overwrite UploadResultMessage.
                try
                {
                    if (System.IO.File.Exists(packageFilename))
                    {
                        System.IO.File.Delete(packageFilename);
                    }
                }
                catch
                {
                }
                
                // This runs on every exit path, rejected files included, so the picker is always
                // replaced by the result panel and Close button. The picker is not shown again in
                // this dialog instance.
                UploadingPackage = false;
                PackageUploaded = true;
            }
        }

        /// <summary>
        /// Wired to SuperDialog's own close callback. It clears the upload state and notifies the
        /// parent only when an import produced a project.
        /// </summary>
        private async Task HandleClose()
        {
            PackageUploaded = false;
            PackageName = null;
            if (NewProject != null)
            {
                await OnCloseDialog.InvokeAsync(NewProject);
            }
        }

        private async Task HandleCancel()
        {
            await OnCancel.InvokeAsync();
        }

        /// <summary>
        /// The parent is notified before ApplicationState loads the project by its id with
        /// automatic navigation. Nothing happens when no project was imported.
        /// </summary>
        private async Task OpenProject()
        {
            if (NewProject != null)
            {
                // Close the dialog first
                await OnCloseDialog.InvokeAsync(NewProject);

                await ApplicationState.LoadProjectWithAutoNavigation(NewProject.ProjectId);
            }
        }

        private void EnableEditProjectName()
        {
            IsEditingProjectName = true;
        }

        /// <summary>
        /// Only Enter commits a rename, and other keys are ignored. Edit mode ends before any
        /// check, so the input closes even when the name is rejected.
        /// </summary>
        private async Task HandleProjectNameKeydown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                IsEditingProjectName = false;

                if (NewProject == null)
                {
                    return;
                }
                ArgumentNullException.ThrowIfNull(NewProjectName);

                // The tenant, the new name and the project's own id go to the duplicate check. On
                // a clash the shown name reverts to the last saved one.
                if (ProjectService.ProjectNameExists(ApplicationState.GetCurrentTenantId(), NewProjectName, NewProject.ProjectId))
                {
                    UploadResultMessage = "Project name already exists.";

                    //setting the project name back to the original, so user don't see the wrong one on this popup
                    NewProjectName = NewProject.Name;

                    return;
                }

                // NewProject.Name changes only after a successful update, so a later cancel or a
                // failed update reverts to the name that was actually saved.
                var result = ProjectService.UpdateProjectWithResult(NewProject.ProjectId, NewProjectName, null, null, ApplicationState.GetCurrentUserId());

                if (result.Success)
                {
                    NewProject.Name = NewProjectName;
                }
                else
                {
                    UploadResultMessage = result.ErrorMessage ?? "Failed to update project name";
                    NewProjectName = NewProject.Name;
                }
            }
        }

        /// <summary>
        /// Bound to oninput, so this runs on every keystroke. A blank value only sets the message
        /// and leaves NewProjectName at its last non-blank value; for example, deleting "Ab" one
        /// character at a time leaves "A", and pressing Enter would commit "A".
        /// </summary>
        private void HandleProjectNameInput(ChangeEventArgs e)
        {
            try
            {
                var value = e.Value?.ToString();
                if (string.IsNullOrWhiteSpace(value))
                {
                    UploadResultMessage = "Project name cannot be empty.";
                    return;
                }

                // A valid keystroke clears any earlier message, including a duplicate-name or
                // update error.
                UploadResultMessage = null;
                NewProjectName = value;
            }
            catch (Exception ex)
            {
                UploadResultMessage = "Error updating project name: " + ex.Message;
            }
        }

        private void CancelProjectNameEdit()
        {
            // Cancelling is only reachable from the result panel. After a failed import NewProject
            // is null, so the shown name is left as it is.
            if (NewProject != null)
            {
                NewProjectName = NewProject.Name;
            }
            IsEditingProjectName = false;
        }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers, which Blazor uses to diff
        /// renders. Any new element or attribute needs a number not used elsewhere in this method,
        /// in increasing source order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "Height", "50%");
            builder.AddComponentParameter(3, "IsDialogShown", DialogVisible);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            // The dialog's built-in close button is hidden, so this callback runs only when
            // SuperDialog itself raises its close event.
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));

            // Header, Body and Footer are passed to SuperDialog as RenderFragment parameters and
            // are rebuilt on each render of this component.
            builder.AddAttribute(6, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(7, "div");
                header.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-py-2 tw-border-b-4 tw-border-l-4 tw-border-blue-600 tw-bg-blue-100 tw-pl-4");
                header.AddContent(9, L["Project.UploadPackage"].Value);
                header.CloseElement();
            }));

            builder.AddAttribute(10, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(11, "div");
                body.AddAttribute(12, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-6");

                body.OpenElement(13, "div");
                body.AddAttribute(14, "class", "tw-flex tw-space-x-4 tw-items-center");

                // The picker, the spinner and the result panel are mutually exclusive, chosen by
                // the two upload flags.
                if (!UploadingPackage && !PackageUploaded)
                {
                    body.OpenElement(15, "div");
                    // Clicks inside the picker stop at this div and do not bubble to enclosing
                    // elements.
                    body.AddEventStopPropagationAttribute(16, "onclick", true);
                    body.AddAttribute(17, "class", "tw-w-auto");

                    body.OpenElement(18, "label");
                    body.AddAttribute(19, "class", "tw-flex tw-items-center tw-px-4 tw-py-3 tw-group tw-bg-gray-50 tw-rounded-md tw-shadow-sm hover:tw-bg-containerwrapper-alternate tw-cursor-pointer");
                    // The label's for value matches the InputFile id, so clicking the visible
                    // label opens the file input, which tw-sr-only hides visually.
                    body.AddAttribute(20, "for", "importProjectFile");
                    body.AddMarkupContent(21, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-w-5 tw-h-5 tw-text-gray-500\" viewBox=\"0 0 24 24\"><path d=\"M9 8h-4l7-8 7 8h-4v9h-6v-9zm12 11v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>");

                    body.OpenElement(22, "span");
                    body.AddAttribute(23, "class", "tw-flex-1 tw-px-3 tw-text-sm tw-font-semibold tw-text-gray-700");
                    body.AddContent(24, L["Project.SelectApplicationPackage"].Value);
                    body.CloseElement();

                    body.OpenComponent<InputFile>(26);
                    body.AddEventStopPropagationAttribute(27, "onclick", true);
                    // Each file selection starts HandlePackageUpload, which then flips the flags
                    // so this picker is no longer rendered.
                    body.AddComponentParameter(28, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandlePackageUpload));
                    body.AddAttribute(29, "id", "importProjectFile");
                    body.AddAttribute(30, "class", "tw-sr-only");
                    body.AddAttribute(31, "accept", ".mpz");
                    body.CloseComponent();

                    body.CloseElement();
                    body.CloseElement();
                }

                if (UploadingPackage)
                {
                    body.OpenComponent<ValdetorSpinner>(32);
                    body.AddComponentParameter(33, "SpinnerText", L["Project.CreatingProjectWait"].Value);
                    body.CloseComponent();
                }
                else if (PackageUploaded)
                {
                    body.OpenElement(34, "div");
                    body.AddAttribute(35, "class", "tw-text-sm tw-font-semibold tw-text-gray-800 tw-w-full tw-border-4 tw-border-gray-400 tw-rounded-lg tw-shadow-lg tw-p-6 tw-flex tw-flex-col tw-items-center tw-justify-center");

                    body.OpenElement(36, "div");
                    body.AddAttribute(37, "class", "tw-flex tw-items-center tw-space-x-2 tw-w-full");

                    // Edit mode shows a text input with a cancel icon, and display mode shows the
                    // name with an edit icon.
                    if (IsEditingProjectName)
                    {
                        body.OpenElement(38, "input");
                        body.AddAttribute(39, "class", "tw-text-lg tw-font-bold tw-border-b tw-border-gray-400 tw-w-[400px] tw-flex-grow tw-text-center");
                        body.AddAttribute(40, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleProjectNameKeydown));
                        body.AddAttribute(41, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleProjectNameInput));
                        // The value is bound one way. NewProjectName is kept in step by the
                        // oninput handler and reverted by the keydown and cancel handlers.
                        body.AddAttribute(42, "value", NewProjectName);
                        body.CloseElement();

                        body.OpenElement(44, "i");
                        body.AddAttribute(45, "class", "fas fa-times tw-text-gray-500 hover:tw-text-red-600 tw-cursor-pointer");
                        body.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelProjectNameEdit));
                        body.CloseElement();
                    }
                    else
                    {
                        body.OpenElement(47, "span");
                        body.AddAttribute(48, "class", "tw-text-lg tw-font-bold");
                        body.AddContent(49, L["Project.ProjectName"].Value);
                        body.AddContent(50, ": ");
                        body.AddContent(51, NewProjectName);
                        body.CloseElement();

                        body.OpenElement(53, "i");
                        body.AddAttribute(54, "class", "fas fa-edit tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
                        body.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnableEditProjectName()));
                        body.CloseElement();
                    }

                    body.CloseElement();

                    body.OpenElement(57, "img");
                    body.AddAttribute(58, "class", "tw-object-contain tw-w-[250px] tw-h-[90px] tw-rounded-md tw-border tw-border-gray-400 tw-shadow-md tw-mt-4");
                    // GetProjectImage supplies the application logo when the project has no
                    // thumbnail.
                    body.AddAttribute(59, "src", GetProjectImage());
                    body.CloseElement();

                    body.OpenElement(61, "div");
                    body.AddAttribute(62, "class", "tw-flex tw-justify-center tw-items-center tw-mt-4");
                    body.OpenElement(63, "a");
                    body.AddAttribute(64, "href", "#");
                    body.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProject));
                    body.AddAttribute(66, "class", "tw-text-blue-600 tw-underline tw-font-medium hover:tw-text-blue-800");
                    body.AddContent(67, L["Project.OpenProject"].Value);
                    body.CloseElement();
                    body.CloseElement();

                    body.CloseElement();
                }

                body.CloseElement();

                // The red message line appears under whichever panel is showing, whenever a
                // validation, import or rename message is set.
                if (!string.IsNullOrEmpty(UploadResultMessage))
                {
                    body.OpenElement(68, "div");
                    body.AddAttribute(69, "class", "tw-text-xs tw-text-red-600 tw-font-medium");
                    body.AddContent(70, UploadResultMessage);
                    body.CloseElement();
                }

                body.CloseElement();
            }));

            builder.AddAttribute(71, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(72, "div");
                footer.AddAttribute(73, "class", "tw-w-full tw-flex tw-justify-end tw-space-x-2");

                // Cancel appears only before an upload starts. While the spinner shows, the footer
                // has no buttons.
                if (!UploadingPackage && !PackageUploaded)
                {
                    footer.OpenComponent<SuperButton>(74);
                    footer.AddComponentParameter(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                    footer.AddComponentParameter(76, "ButtonStyle", ButtonStyle.Outline);
                    footer.AddComponentParameter(77, "ButtonClassColor", "danger");
                    footer.AddAttribute(78, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(79, L["Action.Cancel"].Value);
                    }));
                    footer.CloseComponent();
                }

                if (PackageUploaded)
                {
                    footer.OpenComponent<SuperButton>(80);
                    // Unlike HandleClose, this button passes NewProject to the parent directly, so
                    // after a failed import the callback receives null.
                    footer.AddComponentParameter(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCloseDialog.InvokeAsync(NewProject)));
                    footer.AddComponentParameter(82, "ButtonStyle", ButtonStyle.Outline);
                    footer.AddComponentParameter(83, "ButtonClassColor", "success");
                    footer.AddAttribute(84, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(85, L["Action.Close"].Value);
                    }));
                    footer.CloseComponent();
                }

                footer.CloseElement();
            }));

            builder.CloseComponent();
        }
    }
}
