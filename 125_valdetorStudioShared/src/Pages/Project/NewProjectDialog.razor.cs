/*
 * Shows a large modal offering three ways to start a project: an empty project through
 * CreateProjectDialog, an uploaded package through UploadPackageDialog, or a template picked from
 * a gallery. OnInitializedAsync fills PackageList from ProjectTemplateHelper, and BuildRenderTree
 * draws one clickable row per entry. Clicking a row stores SelectedPackage and opens a
 * confirmation dialog. Its Create button runs StartDownloadAndInstall, which delegates to
 * DownloadAndInstallPackage to find the local template file and import it through ProjectService.
 * On success it closes via OnClose and loads the new project. The visibility flags and
 * UploadResultMessage are shared state between these handlers and the render tree.
 */
using valdetor.Api.Dto.ValdetorPackages;
using valdetor.Blazor.SimpleComponents.Spinners;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Components.ActivityInfo;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Project;

/// <summary>
/// The markup is built by hand in BuildRenderTree, so every visible change depends on the flags
/// below plus a re-render, either from StateHasChanged or from an event callback bound to this
/// component.
/// </summary>
public class NewProjectDialog : ComponentBase
{
    /*
     * Injected Dependencies
     */
    [Inject]
    public required ILogger<ActivityInfoEditor> Logger { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required ProjectService ProjectService { get; set; }

    /*
     * Cascade Paramters
     */
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /*
     * Paramters
     */
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Declared for the owner to supply, but none of the flows below invoke it; installation goes
    /// through ProjectService instead.
    /// </summary>
    [Parameter]
    public EventCallback<ValdetorPackageInfo> OnDownload { get; set; }

    /*
     * Private Variables
     */
    private string? UploadResultMessage { get; set; }

    /*
     * Public Variables
     */
    public TblProject? NewProject { get; private set; }
    public string? ProjectThumbnail { get; private set; }
    /// <summary>
    /// Public and settable, so an owner can also open the empty-project dialog; BuildRenderTree
    /// renders CreateProjectDialog whenever this is true.
    /// </summary>
    public bool CreateDialogVisible { get; set; } = false;
    /// <summary>
    /// Passed as ProjectId to CreateProjectDialog; within this class it is only ever reset to null
    /// in CloseCreateDialog.
    /// </summary>
    public Guid? CurrentProjectId { get; private set; }
    /// <summary>
    /// Filled once in OnInitializedAsync; the gallery iterates it in list order, one row per entry.
    /// </summary>
    public List<ValdetorPackageInfo> PackageList { get; set; } = new();
    /*
     * Private Variables
     */
    private bool DialogVisible { get; set; } = true;

    /// <summary>
    /// Set together with NewProject and ProjectThumbnail after a successful template import.
    /// </summary>
    public string NewProjectName { get; private set; } = "";

    private bool UploadPackageDialogVisible { get; set; } = false;
    /// <summary>
    /// Starts true so the gallery shows the loading text until the package list arrives. If loading
    /// throws, it stays true and the loading text remains.
    /// </summary>
    private bool IsFilling { get; set; } = true;
    /// <summary>
    /// Loads the template list once when the component starts. Failures are only logged, so the
    /// dialog still opens with an empty gallery area.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            var packages = await ProjectTemplateHelper.GetPackageInfos();
            PackageList = packages.ToList();
            IsFilling = false;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // No message is shown to the user here, unlike the install path, which reports errors
            // through MessageService.
            Logger.LogError(ex, "Error loading package list");
        }
    }
    /// <summary>
    /// Set by OpenPackageDialog and read both by the confirmation dialog and by
    /// StartDownloadAndInstall.
    /// </summary>
    private ValdetorPackageInfo? SelectedPackage { get; set; }
    private bool SelectedPackageDialogVisible { get; set; } = false;

    /// <summary>
    /// While true, the gallery shows a spinner and the main footer's Close button is not rendered.
    /// </summary>
    private bool IsInstalling { get; set; } = false;

    /// <summary>
    /// Runs when Create is clicked in the confirmation dialog. It copies the selection first, then
    /// hides the confirmation and shows the spinner before the long import starts.
    /// </summary>
    private async Task StartDownloadAndInstall()
    {
        var package = SelectedPackage;
        SelectedPackageDialogVisible = false;
        IsInstalling = true;
        StateHasChanged();
        try
        {
            var installationResult = await DownloadAndInstallPackage(package);
            // This runs before the result is checked, so the global log entry is sent for failed
            // imports as well as successful ones.
            ApplicationState.SendEntityGlobalLogSession(
                "AddProjectFromTemplate",
                "Project",
                "Added project from template: " + package.PackageName,
                null);
            // The spinner is turned off before either outcome is handled, so the gallery is usable
            // again after a failure.
            IsInstalling = false;
            StateHasChanged();
            // On failure UploadResultMessage holds the reason set by DownloadAndInstallPackage,
            // for example "Package file not found: x.zip" when the template file is missing.
            if (!installationResult)
            {
                MessageService.ShowError("Error downloading package: " + UploadResultMessage, null);
            }
            // Both a true result and a stored project are required. DownloadAndInstallPackage only
            // returns true after assigning NewProject, so this holds after any successful call.
            if (installationResult && NewProject != null)
            {
                // The main dialog is closed and the owner notified before navigation, so the
                // project loads without this dialog still on top.
                CloseDialog();
                StateHasChanged();

                await ApplicationState.LoadProjectWithAutoNavigation(NewProject.ProjectId);
            }
        }
        catch (Exception ex)
        {
            MessageService.ShowError("Error downloading package", ex);
        }
    }
    /// <summary>
    /// Returns true only when ProjectService reports success and returns a project. Every false
    /// path sets UploadResultMessage, except the exception path, which shows its own error through
    /// MessageService and leaves the message as it was.
    /// </summary>
    private async Task<bool> DownloadAndInstallPackage(ValdetorPackageInfo? package)
    {
        try
        {
            // Covers both a null package and a package without a filename.
            if (package?.PackageFilename == null)
            {
                UploadResultMessage = "No package selected";
                return false;
            }

            // Check if this is a local package (not from server)
            var fullFilePath = ProjectTemplateHelper.GetLocalProjectTemplateFilepath(package.PackageFilename);

            // A package listed in the gallery whose file is gone from disk ends here instead of
            // reaching the import.
            if (!File.Exists(fullFilePath))
            {
                UploadResultMessage = "Package file not found: " + package.PackageFilename;
                return false;
            }

            // Use ProjectService to handle the complete import process
            var maxCases = ApplicationState.GetMaxAllowedCurrentTenantCases();
            // The import is scoped to the current tenant and user, and it receives the tenant's
            // case limit from ApplicationState.
            var importResult = await ProjectService.ImportProjectAsync(
                fullFilePath,
                ApplicationState.GetCurrentTenantId(),
                ApplicationState.GetCurrentUserId(),
                maxCases
            );

            if (importResult.Success)
            {
                // A result can report success yet carry no project; that case is treated as a
                // failure so NewProject is never set to null here.
                if (importResult.Project == null)
                {
                    UploadResultMessage = "Failed to import package: Project is null";
                    return false;
                }

                // These fields are what StartDownloadAndInstall reads afterwards to load and
                // navigate to the new project.
                NewProject = importResult.Project;
                NewProjectName = importResult.Project.Name;
                ProjectThumbnail = importResult.Project.Thumbnail;
                return true;
            }
            else
            {
                UploadResultMessage = "Failed to import package: " + importResult.ErrorMessage;
            }
        }
        catch (Exception e)
        {
            MessageService.ShowError("Error installing package", e);
        }

        return false;
    }

    /// <summary>
    /// The main SuperDialog is rendered with IsDialogShown fixed to true, not with DialogVisible,
    /// so closing is signalled to the owner through OnClose. The call is not awaited.
    /// </summary>
    private void CloseDialog()
    {
        DialogVisible = false;
        StateHasChanged();
        OnClose.InvokeAsync();
    }
    /// <summary>
    /// Only opens CreateProjectDialog. The project itself is created there and comes back through
    /// HandleCreateProjectDialog.
    /// </summary>
    private void CreateEmptyProject()
    {
        CreateDialogVisible = true;
        StateHasChanged();
    }
    /// <summary>
    /// Renders UploadPackageDialog, whose result returns through HandlePackageResult or whose
    /// cancel returns through CloseUploadDialog.
    /// </summary>
    private void OpenUploadPackageDialog()
    {
        UploadPackageDialogVisible = true;
        StateHasChanged();
    }
    /// <summary>
    /// Stores the clicked gallery entry and shows the confirmation dialog that displays its
    /// thumbnail, name and description.
    /// </summary>
    private void OpenPackageDialog(ValdetorPackageInfo package)
    {
        SelectedPackage = package;
        SelectedPackageDialogVisible = true;
        StateHasChanged();
    }
    /// <summary>
    /// The child dialog is closed first, then the main dialog, and only then does navigation to the
    /// newly created project begin.
    /// </summary>
    private async Task HandleCreateProjectDialog(TblProject tblProject)
    {
        CloseCreateDialog();
        CloseDialog();
        await ApplicationState.LoadProjectWithAutoNavigation(tblProject.ProjectId);
    }
    /// <summary>
    /// Prefers a local thumbnail URL derived from the package filename. For example, a package with
    /// a filename but no local thumbnail falls back to LogoUrl; if LogoUrl is also null, the img
    /// src is empty.
    /// </summary>
    private string GetThumbnail(ValdetorPackageInfo package)
    {
        // Check if the package has a local thumbnail filename first
        if (package.PackageFilename != null)
        {
            var localThumbnailUrl = ProjectTemplateHelper.GetLocalThumbnailUrl(package.PackageFilename);
            if (localThumbnailUrl != null)
            {
                return localThumbnailUrl;
            }
        }

        // Fall back to ApplicationState's LogoUrl or empty string
        return ApplicationState.LogoUrl ?? "";
    }
    /// <summary>
    /// Clearing CurrentProjectId means the next opening of CreateProjectDialog again receives a
    /// null ProjectId.
    /// </summary>
    private void CloseCreateDialog()
    {
        CreateDialogVisible = false;
        CurrentProjectId = null;
        StateHasChanged();
    }
    /// <summary>
    /// Called by UploadPackageDialog's OnCloseDialog with the imported project. It hides the
    /// template confirmation, closes the main dialog, then loads and navigates to that project.
    /// </summary>
    private async Task HandlePackageResult(TblProject tblProject)
    {
        SelectedPackageDialogVisible = false;
        CloseDialog();
        StateHasChanged();
        await ApplicationState.LoadProjectWithAutoNavigation(tblProject.ProjectId);
    }
    /// <summary>
    /// Cancel path of the upload dialog; the main dialog stays open.
    /// </summary>
    private void CloseUploadDialog()
    {
        UploadPackageDialogVisible = false;
        StateHasChanged();
    }

    /*
     * Layout
     */
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position, which Blazor's diffing relies
        // on. Rows in the gallery loop reuse the same numbers 55–75 for every package, and child
        // dialogs are appended after the main dialog so they render on top of it.
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "80%");
        builder.AddComponentParameter(2, "Height", "90%");
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "HideCloseButton", true);
        // Routes the dialog's own close request to CloseDialog, the same path the footer Close
        // button uses.
        builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDialog));
        builder.AddAttribute(6, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(7, "div");
            header.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            header.AddContent(9, L["Project.NewProject"].Value);
            header.CloseElement();
        }));
        builder.AddAttribute(10, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(11, "div");
            body.AddAttribute(12, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-overflow-hidden tw-space-y-3 tw-font-Poppins tw-text-headertext");

            // Actions: empty project and package upload
            body.OpenElement(13, "div");
            body.AddAttribute(14, "class", "tw-flex tw-flex-col tw-w-full tw-space-y-3 tw-bg-containerwrapper tw-rounded-lg tw-p-6");
            body.OpenElement(15, "div");
            body.AddAttribute(16, "class", "tw-w-full tw-flex tw-space-x-6 @*tw-justify-between*@");

            body.OpenElement(17, "div");
            body.AddAttribute(18, "class", "tw-flex tw-flex-col tw-space-y-2 tw-w-40 hover:tw-font-bold tw-cursor-pointer");
            // Opens CreateProjectDialog; the tile itself holds no project logic.
            body.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateEmptyProject));
            body.AddMarkupContent(20, "<div class=\"tw-h-32 tw-w-full tw-rounded-lg tw-border tw-border-secondary tw-overflow-hidden\"><div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-bg-containerwrapper-alternate\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" class=\"tw-h-8 tw-w-8 tw-text-headertext\" viewBox=\"0 0 24 24\"><path d=\"M24 6h-24v-4h24v4zm0 4h-24v4h24v-4zm0 8h-24v4h24v-4z\"></path></svg></div></div>\r\n                        ");
            body.OpenElement(21, "div");
            body.AddAttribute(22, "class", "tw-text-xs tw-text-center");
            body.AddContent(23, L["Project.CreateEmptyProject"].Value);
            body.CloseElement();
            body.CloseElement();

            body.AddMarkupContent(24, "\r\n\r\n\r\n                    ");
            body.OpenElement(25, "div");
            body.AddAttribute(26, "class", "tw-flex tw-space-x-8");
            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "tw-flex tw-flex-col tw-space-y-2 tw-w-40 hover:tw-font-bold tw-cursor-pointer");
            // Opens UploadPackageDialog on top of this dialog.
            body.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUploadPackageDialog));
            body.AddMarkupContent(30, "<div class=\"tw-h-32 tw-w-full tw-rounded-lg tw-border tw-border-secondary tw-overflow-hidden\"><div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-bg-containerwrapper-alternate\"><svg fill=\"currentColor\" class=\"tw-h-8 tw-w-8 tw-text-headertext\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M16 0h-8v6h8v-6zm-10 18h-6v6h6v-6zm18 0h-6v6h6v-6zm-9 0h-6v6h6v-6zm6-2h-2c0-3.75-4.967-1.207-6.942-4.753-1.965 3.526-7.135 1.016-7.142 4.753h-1.916c.003-6.521 7.384-1.532 8-8h2c.616 6.473 8 1.469 8 8z\"></path></svg></div></div>\r\n                            ");
            body.OpenElement(31, "div");
            body.AddAttribute(32, "class", "tw-text-xs tw-text-center");
            body.AddContent(33, L["Project.UploadPackage"].Value);
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();

            body.CloseElement();
            body.CloseElement();

            // Project gallery
            body.AddMarkupContent(34, "\r\n\r\n            \r\n            ");
            body.OpenElement(35, "div");
            body.AddAttribute(36, "class", "tw-flex-1 tw-bg-containerwrapper tw-rounded-lg tw-p-6 tw-overflow-hidden");
            body.OpenElement(37, "div");
            body.AddAttribute(38, "class", "tw-h-full tw-w-full tw-overflow-hidden tw-flex tw-flex-col tw-space-y-1 tw-overflow-y-auto");
            body.OpenElement(39, "div");
            body.AddAttribute(40, "class", "tw-w-full tw-flex tw-items-center tw-justify-between");
            body.OpenElement(41, "h2");
            body.AddAttribute(42, "class", "tw-text-xl tw-font-semibold tw-text-headertext");
            body.AddContent(43, L["Project.ProjectGallery"].Value);
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(44, "\r\n                    ");
            body.AddMarkupContent(45, "<div class=\"tw-w-full tw-flex tw-items-center\"><div class=\"tw-w-full tw-h-px tw-border-b-2 \"></div></div>\r\n\r\n                    \r\n                    <div class=\"tw-h-4\"></div>\r\n\r\n                    \r\n                    ");
            body.OpenElement(46, "div");
            body.AddAttribute(47, "class", "tw-flex-1 tw-overflow-y-auto tw-pr-4");

            // This check is independent of IsFilling, so the spinner can appear above an already
            // populated gallery during an install.
            if (IsInstalling)
            {
                body.OpenElement(48, "div");
                body.AddAttribute(49, "class", "tw-flex tw-justify-center tw-items-center");
                body.OpenComponent<ValdetorSpinner>(50);
                body.AddComponentParameter(51, "SpinnerText", L["Project.DownloadingPackage"].Value);
                body.CloseComponent();
                body.CloseElement();
            }

            if (IsFilling)
            {
                body.OpenElement(52, "div");
                body.AddAttribute(53, "class", "tw-flex tw-justify-center tw-items-center tw-h-full");
                body.AddContent(54, L["Common.Loading"].Value);
                body.CloseElement();
            }
            else
            {
                // A C# foreach variable is fresh on each iteration, so each row's click lambda
                // opens its own package rather than the last one in the list.
                foreach (var package in PackageList)
                {
                    body.OpenElement(55, "div");
                    body.AddAttribute(56, "class", "tw-flex tw-items-center tw-cursor-pointer tw-py-4 tw-px-6 tw-bg-gray-100 tw-rounded-md tw-mb-4");
                    body.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPackageDialog(package)));

                    body.OpenElement(58, "div");
                    body.AddAttribute(59, "class", "tw-w-[320px] tw-flex-shrink-0 tw-p-4 tw-rounded-md tw-mr-6");
                    body.OpenElement(60, "div");
                    body.AddAttribute(61, "class", "tw-w-[300px] tw-h-[90px] tw-flex tw-items-center tw-justify-center tw-rounded-md");
                    body.OpenElement(62, "img");
                    body.AddAttribute(63, "class", "tw-object-contain tw-max-w-full tw-max-h-full");
                    // Gallery rows and the confirmation dialog share GetThumbnail, so both show
                    // the same image or fallback.
                    body.AddAttribute(64, "src", GetThumbnail(package));
                    body.AddAttribute(65, "alt", package.PackageName);
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();

                    body.AddMarkupContent(66, "\r\n\r\n                                    \r\n                                    ");
                    body.OpenElement(67, "div");
                    body.AddAttribute(68, "class", "tw-flex-grow tw-pr-4");
                    body.OpenElement(69, "div");
                    body.AddAttribute(70, "class", "tw-text-lg tw-font-semibold");
                    body.AddContent(71, package.PackageName);
                    body.CloseElement();
                    body.AddMarkupContent(72, "\r\n                                        ");
                    body.OpenElement(73, "div");
                    body.AddAttribute(74, "class", "tw-text-sm");
                    body.AddContent(75, package.Description);
                    body.CloseElement();
                    body.CloseElement();

                    body.CloseElement();
                }
            }

            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
        }));
        builder.AddAttribute(76, "Footer", (RenderFragment)(footer =>
        {
            // No Close button is rendered while a template install is running; the empty footer
            // fragment is still passed.
            if (!IsInstalling)
            {
                footer.OpenElement(77, "div");
                footer.AddAttribute(78, "class", "tw-w-full tw-flex tw-justify-end tw-space-x-2");
                footer.OpenComponent<SuperButton>(79);
                footer.AddComponentParameter(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
                footer.AddComponentParameter(81, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(82, "ButtonClassColor", "danger");
                footer.AddAttribute(83, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(84, L["Action.Close"].Value);
                }));
                footer.CloseComponent();
                footer.CloseElement();
            }
        }));
        builder.CloseComponent();

        // Rendered as a sibling after the main dialog. Closing returns through CloseCreateDialog
        // and submitting through HandleCreateProjectDialog.
        if (CreateDialogVisible)
        {
            builder.OpenComponent<CreateProjectDialog>(85);
            builder.AddComponentParameter(86, "OnClose", EventCallback.Factory.Create(this, CloseCreateDialog));
            builder.AddComponentParameter(87, "ProjectId", CurrentProjectId);
            builder.AddComponentParameter(88, "OnSubmit", EventCallback.Factory.Create<TblProject>(this, HandleCreateProjectDialog));
            builder.CloseComponent();
        }

        if (UploadPackageDialogVisible)
        {
            builder.OpenComponent<UploadPackageDialog>(89);
            // The upload dialog reports a finished import through its OnCloseDialog callback with
            // the resulting project, not merely a close.
            builder.AddComponentParameter(90, "OnCloseDialog", EventCallback.Factory.Create<TblProject>(this, HandlePackageResult));
            builder.AddComponentParameter(91, "OnCancel", EventCallback.Factory.Create(this, CloseUploadDialog));
            builder.CloseComponent();
        }

        // The null check keeps the fragments below from dereferencing a missing selection even if
        // the flag is set.
        if (SelectedPackageDialogVisible && SelectedPackage != null)
        {
            // The body fragment captures this local, so it draws the package that was selected
            // when this render ran.
            var selected = SelectedPackage;
            builder.OpenComponent<SuperDialog>(92);
            builder.AddComponentParameter(93, "IsDialogShown", SelectedPackageDialogVisible);
            builder.AddComponentParameter(94, "Width", "45%");
            builder.AddComponentParameter(95, "HideCloseButton", true);
            // Only the flag changes here; a callback created with this component as receiver
            // re-renders it after the handler, which removes the dialog.
            builder.AddComponentParameter(96, "OnCloseDialog", EventCallback.Factory.Create(this, () => { SelectedPackageDialogVisible = false; }));
            builder.AddAttribute(97, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(98, "div");
                body.AddAttribute(99, "class", "tw-w-full tw-h-full tw-flex");
                body.OpenElement(100, "div");
                body.AddAttribute(101, "class", "tw-flex-1 tw-flex tw-space-x-8 tw-h-full");

                body.OpenElement(102, "div");
                body.AddAttribute(103, "class", "tw-flex-1 aspect-video tw-overflow-hidden tw-border tw-broder-secondary tw-rounded-lg tw-bg-containerwrapper-alternate");
                body.OpenElement(104, "div");
                body.AddAttribute(105, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-overflow-hidden tw-bg-background");
                body.OpenElement(106, "img");
                body.AddAttribute(107, "class", "tw-object-contain tw-h-full tw-w-full");
                body.AddAttribute(108, "src", GetThumbnail(selected));
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                body.AddMarkupContent(109, "\r\n                    ");
                body.OpenElement(110, "div");
                body.AddAttribute(111, "class", "tw-flex tw-flex-1 tw-flex-col tw-font-Poppins tw-space-y-3 tw-w-80");
                body.OpenElement(112, "div");
                body.AddAttribute(113, "class", "tw-text-lg tw-font-semibold tw-text-gray-800");
                body.AddContent(114, selected.PackageName);
                body.CloseElement();
                body.AddMarkupContent(115, "\r\n                        ");
                body.OpenElement(116, "div");
                body.AddAttribute(117, "class", "tw-text-sm tw-text-gray-600");
                body.AddContent(118, selected.Description);
                body.CloseElement();
                body.CloseElement();

                body.CloseElement();
                body.CloseElement();
            }));
            builder.AddAttribute(119, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(120, "div");
                footer.AddAttribute(121, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                footer.OpenComponent<SuperButton>(122);
                // Cancel works like the dialog's own close: it hides the confirmation and keeps
                // SelectedPackage until the next row click replaces it.
                footer.AddComponentParameter(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectedPackageDialogVisible = false; }));
                footer.AddComponentParameter(124, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(125, "ButtonClassColor", "danger");
                footer.AddAttribute(126, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(127, L["Action.Cancel"].Value);
                }));
                footer.CloseComponent();

                footer.AddMarkupContent(128, "\r\n                ");
                footer.OpenComponent<SuperButton>(129);
                // Create starts the install for the selected package; StartDownloadAndInstall
                // hides this dialog before the import begins.
                footer.AddComponentParameter(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartDownloadAndInstall));
                footer.AddAttribute(131, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(132, L["Action.Create"].Value);
                }));
                footer.CloseComponent();

                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
