/*
 * Lets the user pick a SQLite database file in the browser, saves it in the active project's
 * databases directory with a .db extension, and registers it as a data source. A chosen file
 * enters through HandleFileSelected. If no file of that name exists, it goes straight to
 * UploadFile. Otherwise it is held in _pendingFile and _conflictFileName, and the dialog offers
 * ReplaceExisting or SaveAsNewName, both of which end in UploadFile. UploadFile writes through a
 * temporary file, then calls RegisterDatasource and notifies the parent, while the hand-built
 * render tree shows whatever the status fields hold.
 */
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

public class MddUploadDatabaseDialog : ComponentBase
{
    /// <summary>
    /// The same limit goes to the file input and to OpenReadStream, so the picker and the server
    /// read agree; reading a larger file fails, and UploadFile reports that as a failed upload.
    /// </summary>
    private const long MaxUploadSize = 10L * 1024 * 1024 * 1024; // 10 GB

    /// <summary>
    /// True only while UploadFile runs; BuildDialogContent shows the progress ring while it is set.
    /// </summary>
    private bool _uploading;
    private string _successMessage;
    private string _errorMessage;

    /// <summary>
    /// The normalized name of the existing file that blocks the upload; while it is non-null the
    /// replace and rename controls are shown, and it is set back to null as soon as either choice
    /// goes ahead.
    /// </summary>
    private string _conflictFileName;
    /// <summary>
    /// The file held while the user resolves a name conflict; it is cleared only by a successful
    /// upload or by ResetState.
    /// </summary>
    private IBrowserFile _pendingFile;
    /// <summary>
    /// Captured in BuildDialogContent so a successful upload can clear the picker; it is null until
    /// the first render has run.
    /// </summary>
    private MddFileInput _fileInput;
    private string _newFileName = string.Empty;
    /// <summary>
    /// IsOpen from the previous parameter set, used to detect the moment the dialog goes from
    /// closed to open.
    /// </summary>
    private bool _wasOpen;

    [Inject] private MddProjectState ProjectState { get; set; }

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnUploaded { get; set; }

    protected override void OnParametersSet()
    {
        // Resetting only on the closed-to-open edge means a parent re-render while the dialog is
        // open keeps a pending conflict and its messages, while each reopening starts clean.
        if (IsOpen && !_wasOpen)
            ResetState();
        _wasOpen = IsOpen;
    }

    private void ResetState()
    {
        _uploading = false;
        _successMessage = null;
        _errorMessage = null;
        _conflictFileName = null;
        _newFileName = string.Empty;
        _pendingFile = null;
    }

    /// <summary>
    /// Keeps the name without its last extension and adds .db, e.g. 'sales.sqlite3' becomes
    /// 'sales.db', 'sales' becomes 'sales.db' and 'a.b.db' stays 'a.b.db'.
    /// </summary>
    private static string NormalizeToDb(string fileName)
    {
        var baseName = Path.GetFileNameWithoutExtension(fileName);
        return baseName + ".db";
    }

    private async Task HandleFileSelected(IBrowserFile file)
    {
        _successMessage = null;
        _errorMessage = null;
        _conflictFileName = null;

        var databasesDir = ProjectState.DatabasesDirectoryPath;
        // CreateDirectory does nothing when the directory already exists, so the first upload into
        // a new project still has a place to go.
        Directory.CreateDirectory(databasesDir);

        var normalizedName = NormalizeToDb(file.Name);
        var targetPath = Path.Combine(databasesDir, normalizedName);

        // An existing file is not overwritten at this point: the file is held and a new name is
        // proposed, e.g. 'sales.sqlite' maps to the existing 'sales.db' and the text box is
        // prefilled with 'sales_copy.db'. Returning here ends the event callback, whose re-render
        // then shows the choice.
        if (File.Exists(targetPath))
        {
            _pendingFile = file;
            _conflictFileName = normalizedName;
            var baseName = Path.GetFileNameWithoutExtension(normalizedName);
            _newFileName = baseName + "_copy.db";
            return;
        }

        await UploadFile(file, targetPath);
    }

    private async Task ReplaceExisting()
    {
        if (_pendingFile == null || _conflictFileName == null)
            return;

        // Reusing the conflicting name makes UploadFile's move overwrite the existing database;
        // clearing _conflictFileName first hides the choice controls during the upload.
        var targetPath = Path.Combine(ProjectState.DatabasesDirectoryPath, _conflictFileName);
        _conflictFileName = null;
        await UploadFile(_pendingFile, targetPath);
    }

    private async Task SaveAsNewName()
    {
        if (_pendingFile == null)
            return;

        // The typed name is trimmed and normalized, e.g. ' report.sqlite ' becomes 'report.db'; if
        // that name is also taken, only an error is set and the conflict controls stay so another
        // name can be tried.
        var chosen = _newFileName.Trim();
        if (string.IsNullOrEmpty(chosen))
        {
            _errorMessage = "Please enter a file name.";
            return;
        }

        chosen = NormalizeToDb(chosen);
        var targetPath = Path.Combine(ProjectState.DatabasesDirectoryPath, chosen);

        if (File.Exists(targetPath))
        {
            _errorMessage = $"A database named '{chosen}' also already exists.";
            return;
        }

        _conflictFileName = null;
        await UploadFile(_pendingFile, targetPath);
    }

    private async Task UploadFile(IBrowserFile file, string targetPath)
    {
        _uploading = true;
        _successMessage = null;
        _errorMessage = null;
        // Rendering before the first await lets the progress ring and the cleared messages show
        // while the copy runs.
        StateHasChanged();

        try
        {
            await using var readStream = file.OpenReadStream(MaxUploadSize);
            // The copy goes to a temporary file and is moved over the target only once complete,
            // which is how "Replace existing" overwrites.
            var tempPath = targetPath + ".tmp";
            await using (var writeStream = new FileStream(tempPath, FileMode.Create))
                await readStream.CopyToAsync(writeStream);
            File.Move(tempPath, targetPath, true);

            var savedName = Path.GetFileName(targetPath);
            // RegisterDatasource runs only after the file is in place and logs its own failures,
            // so a failed registration still leaves the upload reported as successful.
            RegisterDatasource(savedName, targetPath);
            _successMessage = $"Uploaded '{savedName}'.";
            _pendingFile = null;
            _fileInput?.ClearSelection();
            await OnUploaded.InvokeAsync();
        }
        catch (Exception exception)
        {
            // The details go to the log and the user sees a generic message; _pendingFile is kept,
            // and the finally block clears the spinner on both paths.
            Log.Error(exception, "MddUploadDatabaseDialog - Error uploading database {FileName}", file.Name);
            _errorMessage = "Failed to upload database file. Please try again.";
        }
        finally
        {
            _uploading = false;
        }
    }

    /// <summary>
    /// Records the database as a SQLITE data source in the tenant database, named after the file
    /// without its extension, e.g. 'sales_copy.db' becomes 'sales_copy'. When no project is active
    /// it returns early, so the file is saved but not registered.
    /// </summary>
    private void RegisterDatasource(string dbFileName, string dbPath)
    {
        try
        {
            var project = ProjectState.ActiveProject;
            if (project == null)
                return;

            var repository = new EtlDatasourceRepository(project.GetTenantDatabase());
            var datasourceName = Path.GetFileNameWithoutExtension(dbFileName);

            // Replace the entry if one with this name already exists.
            var existing = repository.Find(datasourceName);
            // Deleting before adding means a re-upload under the same name replaces the entry
            // rather than adding a second one.
            if (existing != null)
                repository.Delete(datasourceName);

            // The stored connection string is 'DataSource=' plus the full path, encrypted with the
            // tenant key and IV, so anything reading the table has to decrypt it with the same
            // pair.
            var connectionString = valdetor.Compress.EncryptionAesHelper.EncryptStringToString(
                "DataSource=" + dbPath,
                TenantStorageHelper.AesEncryptionKey,
                TenantStorageHelper.AesEncryptionIv);

            var datasource = new TblEtlDatasource
            {
                DatasourceName = datasourceName,
                DatasourceType = "SQLITE",
                ConnectionString = connectionString,
                Description = "Auto-created data source for " + dbFileName,
                CreatedBy = "DataDesigner"
            };
            repository.Add(datasource);
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "MddUploadDatabaseDialog - Failed to register datasource for {FileName}", dbFileName);
        }
    }

    /// <summary>
    /// Both the dialog's own close and the footer button come here; it only asks the parent to
    /// close, since IsOpen is a parameter and the dialog stays open until the parent changes it.
    /// </summary>
    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match frames from one render
    /// to the next; each fragment method numbers its own frames from zero.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Upload Database");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[500px]");
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildDialogContent));
        builder.AddAttribute(6, "Footer", new RenderFragment(BuildDialogFooter));
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-gap-3");

        builder.OpenComponent<MddFileInput>(2);
        builder.AddComponentParameter(3, "Accept", ".db,.sqlite,.sqlite3");
        builder.AddComponentParameter(4, "OnFileSelected", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileSelected));
        builder.AddComponentParameter(5, "Label", "Select a database file");
        builder.AddComponentParameter(6, "MaxFileSize", MaxUploadSize);
        builder.AddComponentReferenceCapture(7, value => _fileInput = (MddFileInput)value);
        builder.CloseComponent();

        builder.AddMarkupContent(8, "<div class=\"tw-text-neutral-500 tw-text-xs\">Uploaded files are saved with the .db extension. A data source is registered automatically.</div>");

        // The conflict block is shown only while a name collision waits for a choice.
        if (_conflictFileName != null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-text-amber-400 tw-text-xs");
            builder.AddContent(11, "A database named '");
            builder.AddContent(12, _conflictFileName);
            builder.AddContent(13, "' already exists.");
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-gap-2");

            builder.OpenComponent<MddButton>(16);
            builder.AddComponentParameter(17, "Appearance", MddButtonAppearance.Accent);
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, ReplaceExisting));
            builder.AddAttribute(19, "ChildContent", new RenderFragment(content => content.AddContent(0, "Replace existing")));
            builder.CloseComponent();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-items-center tw-gap-2");

            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "text");
            builder.AddAttribute(24, "class", "tw-flex-1 tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-1.5 tw-text-neutral-200 tw-text-sm focus:tw-outline-none focus:tw-border-accent");
            builder.AddAttribute(25, "value", BindConverter.FormatValue(_newFileName));
            // Two-way binding written by hand: value shows _newFileName and onchange writes the
            // typed text back, and SetUpdatesAttributeName tells the renderer that this event
            // updates 'value'.
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _newFileName = value, _newFileName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenComponent<MddButton>(27);
            builder.AddComponentParameter(28, "Appearance", MddButtonAppearance.Accent);
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, SaveAsNewName));
            builder.AddAttribute(30, "ChildContent", new RenderFragment(content => content.AddContent(0, "Save as new name")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        if (_uploading)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400 tw-text-xs");
            builder.OpenComponent<MddProgressRing>(33);
            builder.AddComponentParameter(34, "Size", 14);
            builder.AddComponentParameter(35, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.AddMarkupContent(36, "<span>Uploading...</span>");
            builder.CloseElement();
        }

        if (_successMessage != null)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-text-green-400 tw-text-xs");
            builder.AddContent(39, _successMessage);
            builder.CloseElement();
        }

        if (_errorMessage != null)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-text-red-400 tw-text-xs");
            builder.AddContent(42, _errorMessage);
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
