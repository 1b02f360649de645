/*
 * Imports a project from an uploaded .zip in two steps. First, HandleFileSelected copies the
 * upload into a fresh temporary folder, extracts it and proposes a name. Then ImportProject
 * validates the name and copies the extracted tree into the projects directory through
 * ProjectHelper. BuildContent and BuildFooter read the fields as a small state machine:
 * _extracting and _importing show spinners, _extractedSourceDir reveals the name input and Import
 * button, and the message fields show the outcome. _extractedTempDir holds the temporary folder,
 * which CleanupTempDir deletes when the dialog opens, a new file is picked, the user cancels or an
 * import succeeds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// <summary>
/// Dialog for uploading a .zip backup and creating a new project from it.
/// Unzips into a temp directory for preview, lets the user pick a name,
/// then copies the backup content into the projects directory.
/// </summary>
public class MddUploadProjectDialog : ComponentBase
{
    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback<string> OnProjectImported { get; set; }

    private string _projectName = "";
    private bool _extracting = false;
    private bool _importing = false;
    private string? _successMessage = null;
    private string? _errorMessage = null;
    /// <summary>
    /// Folder whose contents become the project: either the extract root or its single subfolder.
    /// Non-null means a usable extract exists, which shows the name input and Import button.
    /// </summary>
    private string? _extractedSourceDir = null;
    /// <summary>
    /// Root of the temporary folder holding backup.zip and the extract; this whole folder is what
    /// CleanupTempDir deletes.
    /// </summary>
    private string? _extractedTempDir = null;
    /// <summary>
    /// IsOpen from the previous parameter set, used to detect the closed-to-open transition.
    /// </summary>
    private bool _wasOpen = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Upload Project");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[450px]");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
        // Sequence 41 follows the 6 to 40 used in BuildContent so every frame number in this
        // source stays unique.
        builder.AddAttribute(41, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(6, "div");
        content.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");
        content.AddMarkupContent(8, "<div class=\"tw-text-neutral-400 tw-text-xs\">\r\n                Upload a .zip backup file to create a new project.\r\n            </div>\r\n\r\n            ");

        content.OpenComponent<MddFileInput>(9);
        content.AddComponentParameter(10, "Accept", ".zip");
        content.AddComponentParameter(11, "OnFileSelected", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileSelected));
        content.AddComponentParameter(12, "Label", "Select project backup (.zip)");
        content.CloseComponent();

        if (_extracting)
        {
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400 tw-text-xs");
            content.OpenComponent<MddProgressRing>(15);
            content.AddComponentParameter(16, "Size", 14);
            content.AddComponentParameter(17, "CssClass", "tw-text-accent");
            content.CloseComponent();
            content.AddMarkupContent(18, "\r\n                    ");
            content.AddMarkupContent(19, "<span>Reading backup file...</span>");
            content.CloseElement();
        }

        if (_extractedSourceDir != null)
        {
            content.OpenElement(20, "div");
            content.AddMarkupContent(21, "<label class=\"tw-block tw-text-neutral-400 tw-text-xs tw-mb-1\">Project Name</label>\r\n                    ");
            content.OpenElement(22, "input");
            content.AddAttribute(23, "type", "text");
            content.AddAttribute(24, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none");
            content.AddAttribute(25, "placeholder", "Enter project name...");
            content.AddAttribute(26, "value", BindConverter.FormatValue(_projectName));
            content.AddAttribute(27, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => { _projectName = value; }, _projectName));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();
        }

        if (_importing)
        {
            content.OpenElement(28, "div");
            content.AddAttribute(29, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400 tw-text-xs");
            content.OpenComponent<MddProgressRing>(30);
            content.AddComponentParameter(31, "Size", 14);
            content.AddComponentParameter(32, "CssClass", "tw-text-accent");
            content.CloseComponent();
            content.AddMarkupContent(33, "\r\n                    ");
            content.AddMarkupContent(34, "<span>Importing project...</span>");
            content.CloseElement();
        }

        if (_successMessage != null)
        {
            content.OpenElement(35, "div");
            content.AddAttribute(36, "class", "tw-text-green-400 tw-text-xs");
            content.AddContent(37, _successMessage);
            content.CloseElement();
        }

        if (_errorMessage != null)
        {
            content.OpenElement(38, "div");
            content.AddAttribute(39, "class", "tw-text-red-400 tw-text-xs");
            content.AddContent(40, _errorMessage);
            content.CloseElement();
        }

        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<MddButton>(42);
        footer.AddComponentParameter(43, "Appearance", MddButtonAppearance.Neutral);
        footer.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, Cancel));
        // The label reads Close once _successMessage is set and Cancel otherwise; both call
        // Cancel, which discards the temp folder.
        footer.AddAttribute(45, "ChildContent", (RenderFragment)(label => label.AddContent(46, _successMessage != null ? "Close" : "Cancel")));
        footer.CloseComponent();

        // Import appears only when an extract is ready and no success has been reported, and is
        // disabled while the name is blank or _importing is set.
        if (_extractedSourceDir != null && _successMessage == null)
        {
            footer.OpenComponent<MddButton>(47);
            footer.AddComponentParameter(48, "Appearance", MddButtonAppearance.Accent);
            footer.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create(this, ImportProject));
            footer.AddComponentParameter(50, "Disabled", string.IsNullOrWhiteSpace(_projectName) || _importing);
            footer.AddAttribute(51, "ChildContent", (RenderFragment)(label => label.AddContent(52, "Import")));
            footer.CloseComponent();
        }
    }

    /// <summary>
    /// The reset runs only when the dialog opens, so a parent re-render while open keeps the
    /// messages and the typed name. On opening it also deletes any extracted preview.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen && !_wasOpen)
        {
            _extracting = false;
            _importing = false;
            _successMessage = null;
            _errorMessage = null;
            _projectName = "";
            // CleanupTempDir also clears _extractedSourceDir, so a reopened dialog starts without
            // the name input or Import button.
            CleanupTempDir();
        }
        _wasOpen = IsOpen;
    }

    private async Task HandleFileSelected(IBrowserFile file)
    {
        // Without a tenant the upload is refused before anything is written to disk.
        if (!ProjectState.IsTenantSelected)
        {
            _errorMessage = "No tenant selected.";
            return;
        }

        _extracting = true;
        _successMessage = null;
        _errorMessage = null;
        _projectName = "";
        CleanupTempDir();
        // Renders the spinner and the cleared fields before the copy and extraction begin; the
        // render after the handler finishes comes from the EventCallback.
        StateHasChanged();

        // Each upload gets its own folder under the system temp path, named with a GUID in 'N'
        // format (32 hex digits, no dashes), so repeated uploads do not collide.
        try
        {
            // Create temp directory and save the zip file there
            var tempDir = Path.Combine(Path.GetTempPath(), $"mdd_import_{Guid.NewGuid():N}");
            Directory.CreateDirectory(tempDir);

            var tempZip = Path.Combine(tempDir, "backup.zip");
            // Reads at most 500 * 1024 * 1024 = 524,288,000 bytes; a larger file makes the stream
            // throw, which lands in the catch below and is shown as the error.
            await using (var stream = file.OpenReadStream(maxAllowedSize: 500 * 1024 * 1024))
            await using (var fileStream = new FileStream(tempZip, FileMode.Create))
            {
                await stream.CopyToAsync(fileStream);
            }

            // Extract to temp directory for preview
            var extractDir = Path.Combine(tempDir, "extracted");
            // An invalid archive makes ExtractToDirectory throw, and the exception ends in the
            // catch below.
            ZipFile.ExtractToDirectory(tempZip, extractDir);

            // Check if the zip contains a single top-level directory
            var dirContents = Directory.GetDirectories(extractDir);
            // Only folders are counted, so loose top-level files do not change the choice.
            // Example: 'backup.zip' holding only 'Sales/' gives source extracted/Sales and name
            // 'Sales'; a zip with files at the top and no folder, or with two folders, uses the
            // upload's name, so 'Sales.zip' gives 'Sales'.
            if (dirContents.Length == 1)
            {
                // The zip contains a subdirectory - use it as the source
                _extractedSourceDir = dirContents[0];
                _projectName = Path.GetFileName(_extractedSourceDir);
            }
            else
            {
                // The zip contents are the project directly
                _extractedSourceDir = extractDir;
                // Use zip filename (without extension) as default project name
                _projectName = Path.GetFileNameWithoutExtension(file.Name);
            }

            _extractedTempDir = tempDir;
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
            // Clearing the source hides the name input and Import button after a failed read.
            _extractedSourceDir = null;
        }
        finally
        {
            // Clears the spinner on both success and failure.
            _extracting = false;
        }
    }

    private async Task ImportProject()
    {
        // Mirrors the footer condition; with no extract or a blank name the call does nothing.
        if (string.IsNullOrWhiteSpace(_projectName) || _extractedSourceDir == null)
            return;

        var trimmed = _projectName.Trim();

        // Validate name for illegal characters (common across Windows/Linux/macOS)
        var invalidChars = Path.GetInvalidFileNameChars();
        // Same test as in the create dialog: any character from Path.GetInvalidFileNameChars,
        // whose set depends on the operating system, rejects the name.
        if (trimmed.IndexOfAny(invalidChars) >= 0)
        {
            _errorMessage = "Project name contains invalid characters.";
            return;
        }

        // Check if project already exists
        var projectPath = Path.Combine(ProjectState.ProjectsDirectoryPath, trimmed);
        // Existence is checked on disk under ProjectsDirectoryPath rather than through the project
        // list; on file systems that ignore case, 'sales' also matches an existing 'Sales' folder.
        if (Directory.Exists(projectPath))
        {
            _errorMessage = $"Project '{trimmed}' already exists. Please choose a different name.";
            return;
        }

        _importing = true;
        _errorMessage = null;
        // The spinner and disabled Import button are rendered before the copy begins.
        StateHasChanged();

        try
        {
            // Create the project directory
            Directory.CreateDirectory(projectPath);

            // Copy the extracted content into the project directory
            var helper = new ProjectHelper(new DirectoryInfo(projectPath));
            // ProjectHelper gets the new folder both as its root and as the copy target. The temp
            // preview is deleted only after this copy returns, so if it throws, the extract is
            // kept and Import can be tried again with another name.
            helper.CreateProjectFromBackup(_extractedSourceDir, projectPath);

            // Clean up temp
            CleanupTempDir();
            _extractedSourceDir = null;

            // Notify parent and close
            await OnProjectImported.InvokeAsync(trimmed);
            // The parent receives the trimmed name before being asked to close.
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Failures show the exception message as is and leave the extract in place.
            _errorMessage = ex.Message;
        }
        finally
        {
            _importing = false;
        }
    }

    private async Task Cancel()
    {
        // The preview is cleaned up before the parent is told to close, so an abandoned upload
        // does not keep its temp folder referenced.
        CleanupTempDir();
        await OnClose.InvokeAsync();
    }

    private void CleanupTempDir()
    {
        // Errors from Delete are swallowed, and both fields are cleared even then, so the
        // component stops referring to the folder whether or not it was removed.
        if (_extractedTempDir != null && Directory.Exists(_extractedTempDir))
        {
            try
            {
                Directory.Delete(_extractedTempDir, recursive: true);
            }
            catch
            {
                // Best-effort cleanup
            }
        }
        _extractedTempDir = null;
        _extractedSourceDir = null;
    }
}
