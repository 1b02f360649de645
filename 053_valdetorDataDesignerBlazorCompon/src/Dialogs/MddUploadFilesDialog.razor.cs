/*
 * Uploads one browser-selected file into the active project's folder for the given Category,
 * refusing names that already exist or that would resolve outside that folder. Category sets both
 * the picker's accept filter and the target directory. HandleFileSelected runs the checks, the
 * copy and the parent notification, while the status fields decide what BuildDialogContent shows.
 */
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

public class MddUploadFilesDialog : ComponentBase
{
    private bool _uploading;
    private string _successMessage;
    private string _errorMessage;

    [Inject] private MddProjectState ProjectState { get; set; }

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public string Category { get; set; }

    [Parameter]
    public EventCallback OnUploaded { get; set; }

    private string AcceptFilter => Category switch
    {
        "Python" => ".py",
        "CaseAttributes" or "Activities" => ".sql",
        "Schema" => ".json,.yaml,.yml",
        "Documentation" => ".md,.txt",
        "Copilot" => ".json,.md",
        "Playground" => "*/*",
        _ => "*/*"
    };

    protected override void OnParametersSet()
    {
        // Every parameter update while IsOpen is true clears the status, not only the one that
        // opens the dialog.
        if (IsOpen)
        {
            _uploading = false;
            _successMessage = null;
            _errorMessage = null;
        }
    }

    private async Task HandleFileSelected(IBrowserFile file)
    {
        // A missing category or no active project returns before any state changes, so the user
        // sees nothing.
        if (Category == null)
            return;

        var project = ProjectState.ActiveProject;
        if (project == null)
            return;

        _uploading = true;
        _successMessage = null;
        _errorMessage = null;
        // Rendering before the await lets the spinner show during the copy; the early returns
        // inside the try still reach finally, which clears it.
        StateHasChanged();

        try
        {
            var directory = GetCategoryDirectory(project, Category);
            if (directory == null)
            {
                _errorMessage = $"Unknown category: {Category}";
                return;
            }

            var fileName = System.IO.Path.GetFileName(file.Name);
            // GetFileName drops any folder part of the browser's name, GetFullPath resolves what
            // is left, and the result must start with the directory plus a trailing separator.
            // E.g. with '/p/Python', 'a.py' gives '/p/Python/a.py' and passes, while '..' resolves
            // to '/p' and is rejected; the trailing separator also keeps a sibling such as
            // '/p/Python2' from matching.
            var basePath = System.IO.Path.TrimEndingDirectorySeparator(directory.FullName) + System.IO.Path.DirectorySeparatorChar;
            var targetPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(directory.FullName, fileName));

            if (string.IsNullOrEmpty(fileName) || !targetPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                _errorMessage = $"Invalid file name: {file.Name}";
                return;
            }

            // An existing file is never overwritten; a clash with an existing name is reported as
            // an error.
            if (System.IO.File.Exists(targetPath))
            {
                _errorMessage = $"A file named '{fileName}' already exists in {Category}.";
                return;
            }

            // 100 MB max file size
            await using var readStream = file.OpenReadStream(104857600);
            // The outer catch shows the rethrown exception's own message to the user.
            try
            {
                await using var writeStream = new System.IO.FileStream(targetPath, System.IO.FileMode.Create);
                await readStream.CopyToAsync(writeStream);
            }
            catch
            {
                // Remove the partial file so the same name can be uploaded again.
                System.IO.File.Delete(targetPath);
                throw;
            }

            // This is reached only after the copy has finished and the write stream has been
            // disposed.
            _successMessage = $"Uploaded '{fileName}' to {Category}.";
            await OnUploaded.InvokeAsync();
        }
        catch (Exception exception)
        {
            _errorMessage = exception.Message;
        }
        finally
        {
            _uploading = false;
        }
    }

    /// <summary>
    /// Any other category gives null, which HandleFileSelected reports as an unknown category.
    /// </summary>
    private static System.IO.DirectoryInfo GetCategoryDirectory(valdetor.DataDesigner.Common.ProjectHelper project, string category)
    {
        return category switch
        {
            "Python" => project.PythonDirectory,
            "CaseAttributes" => project.CaseAttributesDirectory,
            "Activities" => project.ActivitiesDirectory,
            "Schema" => project.SchemaDirectory,
            "Documentation" => project.DocumentationDirectory,
            "Copilot" => project.CopilotDirectory,
            "Playground" => project.PlaygroundDirectory,
            _ => null
        };
    }

    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        // The title carries the category, e.g. 'Upload to Python'.
        builder.AddComponentParameter(2, "Title", "Upload to " + Category);
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[450px]");
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildDialogContent));
        builder.AddAttribute(6, "Footer", new RenderFragment(BuildDialogFooter));
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-gap-3");

        builder.OpenComponent<MddFileInput>(2);
        builder.AddComponentParameter(3, "Accept", AcceptFilter);
        builder.AddComponentParameter(4, "OnFileSelected", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileSelected));
        builder.AddComponentParameter(5, "Label", "Select file to upload");
        builder.CloseComponent();

        if (_uploading)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400 tw-text-xs");
            builder.OpenComponent<MddProgressRing>(8);
            builder.AddComponentParameter(9, "Size", 14);
            builder.AddComponentParameter(10, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.AddMarkupContent(11, "<span>Uploading...</span>");
            builder.CloseElement();
        }

        if (_successMessage != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-text-green-400 tw-text-xs");
            builder.AddContent(14, _successMessage);
            builder.CloseElement();
        }

        if (_errorMessage != null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-text-red-400 tw-text-xs");
            builder.AddContent(17, _errorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildDialogFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddButton>(0);
        builder.AddComponentParameter(1, "Appearance", MddButtonAppearance.Neutral);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(3, "ChildContent", new RenderFragment(content => content.AddContent(0, "Close")));
        builder.CloseComponent();
    }
}
