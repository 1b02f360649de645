/*
 * A Blazor dialog, with its render tree built by hand, that imports an uploaded CSV file, or every
 * top-level CSV inside an uploaded ZIP, into a SQLite database file chosen from the project's
 * databases directory. Opening the dialog resets its state and lists the *.db files. When a file
 * is picked, HandleFileSelected copies it into a scratch folder and imports each CSV through
 * SqLiteDatabaseHelper, adding an entry to the import log per file. The fields _uploading,
 * _currentFileName and _importLog drive what the body shows. A database must be selected before a
 * file, or the upload is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.Engine.IO.SQLite;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// <summary>
/// Simple dialog for uploading CSV (or ZIP containing CSVs) to create/append to SQLite database tables.
/// Table names are derived from CSV filenames.
/// </summary>
public class MddUploadCsvDialog : ComponentBase
{
    /// <summary>
    /// Shared by the "Target database" and "Import Log" label markup so both labels look the same.
    /// </summary>
    private const string LabelCssClass = "tw-text-neutral-300 tw-text-xs tw-font-medium tw-block tw-mb-1";

    /// <summary>
    /// Passed straight to MddDialog for visibility, and also compared with _wasOpen to detect the
    /// moment the dialog opens.
    /// </summary>
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised once after the import loop ends, even if every file failed. It is not raised on an
    /// unsupported type, an empty ZIP or an outer exception.
    /// </summary>
    [Parameter]
    public EventCallback OnUploaded { get; set; }

    /// <summary>
    /// Optional: Pre-select a specific database when dialog opens.
    /// Used when opening from a database's context menu.
    /// </summary>
    [Parameter]
    public string? PreselectedDatabase { get; set; }

    /// <summary>
    /// Supplies DatabasesDirectoryPath, which is read on open to list databases and again on each
    /// upload to build the target and scratch paths.
    /// </summary>
    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    /// <summary>
    /// Track previous IsOpen state to detect transition to open
    /// </summary>
    private bool _wasOpen;

    /// <summary>
    /// Holds a bare file name such as "sales.db", as listed in the select. An empty string means
    /// nothing is chosen and blocks uploads.
    /// </summary>
    private string _selectedDatabase = string.Empty;
    /// <summary>
    /// Refreshed only when the dialog opens, so databases created while it is open appear only
    /// after reopening.
    /// </summary>
    private string[] _availableDatabases = Array.Empty<string>();
    /// <summary>
    /// Accumulates entries across several uploads during one opening and is cleared only on the
    /// next open.
    /// </summary>
    private readonly List<ImportLogEntry> _importLog = new();
    private bool _uploading;
    private string? _currentFileName;
    private MddFileInput? _fileInput;

    /// <summary>
    /// Runs on every parameter update, not just on open. If the parent re-renders while IsOpen
    /// stays true, _wasOpen is already true and nothing resets, so the log and selection survive.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Check if dialog is transitioning from closed to open
        if (IsOpen && !_wasOpen)
        {
            // Reset form state when dialog opens
            _uploading = false;
            _currentFileName = null;
            _importLog.Clear();

            // Load available databases
            LoadAvailableDatabases();

            // Pre-select database if specified (from context menu), otherwise reset
            if (!string.IsNullOrEmpty(PreselectedDatabase))
            {
                // The preselection is applied only at the opening transition; later changes to
                // PreselectedDatabase while open are ignored.
                _selectedDatabase = PreselectedDatabase;
            }
            else
            {
                _selectedDatabase = string.Empty;
            }
        }

        // Track current state for next change
        _wasOpen = IsOpen;
    }

    private void LoadAvailableDatabases()
    {
        var databasesPath = ProjectState.DatabasesDirectoryPath;
        if (Directory.Exists(databasesPath))
        {
            // OfType<string> drops the nullable results of Path.GetFileName, leaving names like
            // "a.db" sorted by the default string comparer.
            _availableDatabases = Directory.GetFiles(databasesPath, "*.db")
                .Select(p => Path.GetFileName(p))
                .OfType<string>()
                .OrderBy(n => n)
                .ToArray();
        }
        else
        {
            _availableDatabases = Array.Empty<string>();
        }
    }

    private async Task HandleFileSelected(IBrowserFile file)
    {
        // Checked before any file work, so no scratch folder is created when no database is
        // chosen.
        if (string.IsNullOrEmpty(_selectedDatabase))
        {
            _importLog.Add(new ImportLogEntry(false, "Please select a target database first."));
            _fileInput?.ClearSelection();
            return;
        }

        _uploading = true;
        _currentFileName = file.Name;
        // Renders now so the spinner and file name show before the long-running awaits below.
        StateHasChanged();

        string extractPath = string.Empty;
        try
        {
            var databasesPath = ProjectState.DatabasesDirectoryPath;
            // Path.GetFileName keeps only the name part of the selection, so the database path is
            // always built inside the databases directory.
            var dbPath = Path.Combine(databasesPath, Path.GetFileName(_selectedDatabase));
            var dbDisplayName = Path.GetFileNameWithoutExtension(_selectedDatabase);

            // Create temp folder for extraction
            extractPath = Path.Combine(databasesPath, "_csv_temp");
            // The scratch folder has a fixed name, so it is wiped and recreated to keep leftovers
            // from an earlier run out of the CSV scan.
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }
            Directory.CreateDirectory(extractPath);

            // Save uploaded file
            var originalName = file.Name;
            var originalExtension = Path.GetExtension(originalName);
            var tempFilePath = Path.Combine(extractPath, Path.GetFileName(originalName));

            // Matches the 500 MB MaxFileSize given to the file input. A larger file makes
            // OpenReadStream throw, which lands in the outer catch with the generic message.
            await using (var stream = file.OpenReadStream(maxAllowedSize: 500 * 1024 * 1024)) // 500MB max
            await using (var fileStream = new FileStream(tempFilePath, FileMode.Create))
            {
                await stream.CopyToAsync(fileStream);
            }

            // Get list of CSV files to import
            var csvFiles = new List<string>();

            // The extension test ignores case, so "DATA.ZIP" and "data.csv" are both accepted.
            if (originalExtension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Extract ZIP file
                ZipFile.ExtractToDirectory(tempFilePath, extractPath, true);
                // Only CSV files at the top of the scratch folder are found; CSVs in ZIP
                // subfolders are not imported, and the saved .zip itself never matches *.csv.
                csvFiles.AddRange(Directory.EnumerateFiles(extractPath, "*.csv"));

                if (csvFiles.Count == 0)
                {
                    _importLog.Add(new ImportLogEntry(false, $"{originalName} -> No .csv files found in ZIP"));
                    // Returning here still runs the finally block, so the scratch folder is
                    // removed.
                    return;
                }
            }
            else if (originalExtension.Equals(".csv", StringComparison.OrdinalIgnoreCase))
            {
                csvFiles.Add(tempFilePath);
            }
            else
            {
                _importLog.Add(new ImportLogEntry(false, $"{originalName} -> Unsupported file type: {originalExtension}"));
                return;
            }

            // Import each CSV file
            foreach (var csvFilePath in csvFiles)
            {
                var filename = Path.GetFileName(csvFilePath);
                _currentFileName = filename;
                await InvokeAsync(StateHasChanged);

                // Each file gets its own try and its own helper, disposed at the end of the
                // iteration, so one bad CSV is logged and the loop moves on to the next.
                try
                {
                    using var dbHelper = new SqLiteDatabaseHelper(dbPath);
                    dbHelper.OpenOrCreateDatabase();
                    // Set after opening and before ImportCsvFile, so the setting applies to this
                    // import.
                    dbHelper.TimeFormat = DateTimeFormatEnum.DayFirst;

                    var result = dbHelper.ImportCsvFile(csvFilePath);

                    if (result.Success)
                    {
                        // Falls back to 0 columns when the result carries no detected-column
                        // array.
                        var columnCount = result.CsvDetectedColumns?.Length ?? 0;
                        _importLog.Add(new ImportLogEntry(true, $"{filename} -> {dbDisplayName} ({columnCount} columns)"));
                    }
                    else
                    {
                        _importLog.Add(new ImportLogEntry(false, $"{filename} -> Error: {result.ErrorMessage}"));
                    }
                }
                catch (Exception ex)
                {
                    _importLog.Add(new ImportLogEntry(false, $"{filename} -> Error: {ex.Message}"));
                }
            }

            // Always logged as a success, even if some files failed. For example, three files into
            // "sales.db" gives "Done - imported 3 files into sales".
            _importLog.Add(new ImportLogEntry(true,
                csvFiles.Count > 1 ? $"Done - imported {csvFiles.Count} files into {dbDisplayName}" : $"Done - imported into {dbDisplayName}"));
            await OnUploaded.InvokeAsync();

            // Don't close dialog automatically - let user review log and close manually
        }
        catch (Exception ex)
        {
            // The full exception goes to Serilog with the database name, while the user sees only
            // a generic message.
            Log.Error(ex, "MddUploadCsvDialog - Error importing CSV to {Database}", _selectedDatabase);
            _importLog.Add(new ImportLogEntry(false, $"{file.Name} -> Failed to import. Check the file format and try again."));
        }
        finally
        {
            // Resets the progress state on every exit path, including the early returns.
            _uploading = false;
            _currentFileName = null;

            // Clear file input
            _fileInput?.ClearSelection();

            // Cleanup temp folder
            if (!string.IsNullOrEmpty(extractPath))
            {
                try
                {
                    if (Directory.Exists(extractPath))
                    {
                        Directory.Delete(extractPath, true);
                    }
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Only notifies the parent; closing happens when the parent sets IsOpen to false.
    /// </summary>
    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed literals, which Blazor's diffing needs to be stable per call
    /// site. The body uses 6–51, and the footer uses 52–57 so the ranges do not overlap.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Upload CSV to Database");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[700px]");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildDialogBody);
        builder.AddAttribute(52, "Footer", (RenderFragment)BuildDialogFooter);
        builder.CloseComponent();
    }

    private void BuildDialogBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");

        // Target database selection
        builder.OpenElement(8, "div");
        builder.AddMarkupContent(9, $"<label class=\"{LabelCssClass}\">Target database</label>");
        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-1.5 tw-text-neutral-200 tw-text-sm focus:tw-outline-none focus:tw-border-accent");
        // Together with the binder and SetUpdatesAttributeName, this is the hand-written form of
        // @bind on the select: the value is written out and read back on change.
        builder.AddAttribute(12, "value", BindConverter.FormatValue(_selectedDatabase));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _selectedDatabase = value), _selectedDatabase));
        builder.SetUpdatesAttributeName("value");

        builder.OpenElement(14, "option");
        // The empty-value option maps back to an empty _selectedDatabase, which triggers the
        // "select a target database" guard.
        builder.AddAttribute(15, "value");
        builder.AddContent(16, "-- Select database --");
        builder.CloseElement();

        foreach (var database in _availableDatabases)
        {
            builder.OpenElement(17, "option");
            builder.AddAttribute(18, "value", database);
            builder.AddContent(19, database);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // File picker
        builder.OpenComponent<MddFileInput>(21);
        builder.AddComponentParameter(22, "Accept", ".csv,.zip");
        builder.AddComponentParameter(23, "OnFileSelected", EventCallback.Factory.Create<IBrowserFile>(this, HandleFileSelected));
        builder.AddComponentParameter(24, "Label", "Select CSV or ZIP file");
        builder.AddComponentParameter(25, "MaxFileSize", 500L * 1024 * 1024);
        // Captures the child so HandleFileSelected can call ClearSelection after both refused and
        // finished uploads.
        builder.AddComponentReferenceCapture(26, reference => _fileInput = (MddFileInput)reference);
        builder.CloseComponent();

        builder.AddMarkupContent(28,
            "<div class=\"tw-text-neutral-500 tw-text-xs\">Upload a .csv file or a .zip containing multiple .csv files. Table names are derived from filenames. Column types are auto-detected.</div>");

        // Import log
        builder.OpenElement(29, "div");
        builder.AddMarkupContent(30, $"<label class=\"{LabelCssClass}\">Import Log</label>");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "tw-h-48 tw-bg-neutral-900 tw-border tw-border-neutral-700 tw-rounded tw-p-2 tw-overflow-y-auto tw-text-xs tw-font-mono");

        // The spinner row is drawn above any existing log entries while an upload runs.
        if (_uploading)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400");
            builder.OpenComponent<MddProgressRing>(35);
            builder.AddComponentParameter(36, "Size", 14);
            builder.AddComponentParameter(37, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.OpenElement(39, "span");
            builder.AddContent(40, "Importing ");
            builder.AddContent(41, _currentFileName);
            builder.AddContent(42, "...");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The placeholder shows only when idle with an empty log. During the first upload, the
        // else branch renders no entries, so only the spinner is visible.
        if (_importLog.Count == 0 && !_uploading)
        {
            builder.AddMarkupContent(43, "<div class=\"tw-text-neutral-600 tw-italic\">No imports yet</div>");
        }
        else
        {
            foreach (var entry in _importLog)
            {
                if (entry.Success)
                {
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "tw-text-green-400");
                    builder.AddContent(46, "[+] ");
                    builder.AddContent(47, entry.Message);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "tw-text-red-400");
                    builder.AddContent(50, "[X] ");
                    builder.AddContent(51, entry.Message);
                    builder.CloseElement();
                }
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildDialogFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddButton>(53);
        builder.AddComponentParameter(54, "Appearance", MddButtonAppearance.Neutral);
        builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create(this, Cancel));
        // The button text is an inline RenderFragment; its 57 continues the footer's sequence
        // numbers.
        builder.AddAttribute(56, "ChildContent", (RenderFragment)(content => content.AddContent(57, "Close")));
        builder.CloseComponent();
    }

    /// <summary>
    /// One log line, where Success chooses the green "[+]" or red "[X]" styling.
    /// </summary>
    private record ImportLogEntry(bool Success, string Message);
}
