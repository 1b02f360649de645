/*
 * Lists the .db files in the project's databases directory as cards and opens dialogs to create,
 * upload or delete them, or to upload CSV into one. The file list is read into _databases on
 * initialization, when the databases tab is activated and after a dialog reports success, and
 * rendering only reads that cached array. Boolean flags choose which of the four dialogs is open,
 * _openMenuDb names the one row whose action menu is shown, and _statusMessage with _statusIsError
 * drives the colored status line. Downloads go through JavaScript interop, as one base64 string or
 * as a start, append and finish sequence of chunks, while _downloading blocks overlapping
 * downloads. The tab-service subscription made in OnInitialized is removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.DataDesigner.Blazor.Components.Dialogs;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Database
{
    public class MddManageDatabases : ComponentBase, IDisposable
    {
        [Inject] private MddTabService TabService { get; set; } = null!;
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private MddProjectState ProjectState { get; set; } = null!;

        /// <summary>
        /// Cached snapshot of the directory listing; it changes only when LoadDatabases runs, so
        /// files added or removed on disk appear only after the next reload.
        /// </summary>
        private System.IO.FileInfo[] _databases = Array.Empty<System.IO.FileInfo>();
        private string? _statusMessage;
        private bool _statusIsError;
        /// <summary>
        /// True while DownloadDatabase runs; it makes later download calls return early and renders
        /// the Download menu item disabled.
        /// </summary>
        private bool _downloading;

        // Dialog state
        private bool _showCreateDialog;
        private bool _showDeleteDialog;
        private bool _showUploadDbDialog;
        private bool _showUploadCsvDialog;
        private string? _deleteFileName;
        /// <summary>
        /// File name handed to the CSV dialog as its preselected database; it keeps its last value
        /// after the dialog closes.
        /// </summary>
        private string? _uploadCsvTargetDb;

        // Menu state
        private string? _openMenuDb;

        protected override void OnInitialized()
        {
            // Subscribing before the first load means a later activation of the databases tab
            // rereads the directory and picks up changes made while another tab was shown.
            TabService.OnTabActivated += HandleTabActivated;
            LoadDatabases();
        }

        private void HandleTabActivated(Models.MddTab tab)
        {
            if (tab.TabType == MddTabType.Databases)
            {
                // The reload and re-render are queued through InvokeAsync so they run on the
                // component's dispatcher whatever context raises the event; the returned task is
                // discarded.
                _ = InvokeAsync(() =>
                {
                    LoadDatabases();
                    StateHasChanged();
                });
            }
        }

        public void Dispose()
        {
            // Removing the handler stops the tab service from calling into this instance after it
            // is disposed.
            TabService.OnTabActivated -= HandleTabActivated;
        }

        /// <summary>
        /// Reads only the top level of the directory and sorts by file name; a missing directory
        /// gives an empty array, which renders the empty-state message instead of throwing.
        /// </summary>
        private void LoadDatabases()
        {
            var path = ProjectState.DatabasesDirectoryPath;
            if (Directory.Exists(path))
            {
                _databases = new DirectoryInfo(path)
                    .GetFiles("*.db")
                    .OrderBy(f => f.Name)
                    .ToArray();
            }
            else
            {
                _databases = Array.Empty<FileInfo>();
            }
        }

        private void ToggleMenu(string dbName)
        {
            // Clicking the button of the row that is already open closes its menu; clicking
            // another row moves the menu there. For example, with "a.db" open, toggling "a.db"
            // gives null and toggling "b.db" gives "b.db".
            _openMenuDb = _openMenuDb == dbName ? null : dbName;
        }

        private void ShowUploadCsvForDb(FileInfo db)
        {
            // Menu actions clear _openMenuDb first so the popup is gone on the re-render that
            // follows the click.
            _openMenuDb = null;
            _uploadCsvTargetDb = db.Name;
            _showUploadCsvDialog = true;
            // Clearing the status keeps an earlier success or error line from showing while the
            // dialog is open.
            _statusMessage = null;
        }

        private async Task DownloadFromMenu(FileInfo db)
        {
            _openMenuDb = null;
            await DownloadDatabase(db);
        }

        private void DeleteFromMenu(FileInfo db)
        {
            _openMenuDb = null;
            _deleteFileName = db.Name;
            _showDeleteDialog = true;
            _statusMessage = null;
        }

        private void ShowDeleteDialog(FileInfo db)
        {
            _deleteFileName = db.Name;
            _showDeleteDialog = true;
            _statusMessage = null;
        }

        /// <summary>
        /// Reloading before setting the message lets the new file and the confirmation appear in
        /// the same render that follows this callback.
        /// </summary>
        private void HandleDatabaseCreated()
        {
            LoadDatabases();
            _statusMessage = "Database created.";
            _statusIsError = false;
        }

        private void HandleDatabaseDeleted()
        {
            LoadDatabases();
            _statusMessage = "Database deleted.";
            _statusIsError = false;
        }

        private void HandleDatabaseUploaded()
        {
            LoadDatabases();
            _statusMessage = "File uploaded.";
            _statusIsError = false;
        }

        private async Task DownloadDatabase(FileInfo db)
        {
            // Returns without any message when the file is not there or another download is still
            // running.
            if (!db.Exists || _downloading) return;
            _downloading = true;
            _statusMessage = null;
            // Renders before the first await so the cleared status and the disabled Download item
            // are shown while the file is read.
            StateHasChanged();

            try
            {
                // The limit is 50 * 1024 * 1024 = 52,428,800 bytes; files up to that size are read
                // whole and sent as one base64 string, larger ones are streamed.
                if (db.Length <= 50 * 1024 * 1024)
                {
                    byte[] bytes = await File.ReadAllBytesAsync(db.FullName);
                    string base64 = Convert.ToBase64String(bytes);
                    await JS.InvokeVoidAsync("mddFileOperations.downloadFile", db.Name, base64);
                }
                else
                {
                    // The three interop calls must stay in this order: start names the file, each
                    // append delivers one piece, and finish closes the download.
                    await JS.InvokeVoidAsync("mddFileOperations.startChunkedDownload", db.Name);
                    await using var stream = new FileStream(db.FullName, FileMode.Open, FileAccess.Read);
                    // Each read fills at most 1 MiB; a full chunk becomes 1,398,104 base64
                    // characters, so no single interop message grows with the file size.
                    var buffer = new byte[1024 * 1024];
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer)) > 0)
                    {
                        // Only bytesRead bytes are encoded, so a short final read does not resend
                        // stale bytes left in the buffer. Each chunk is a complete base64 string
                        // with its own padding, since 1,048,576 is not a multiple of 3.
                        string chunk = Convert.ToBase64String(buffer, 0, bytesRead);
                        await JS.InvokeVoidAsync("mddFileOperations.appendChunk", chunk);
                    }
                    await JS.InvokeVoidAsync("mddFileOperations.finishChunkedDownload", db.Name);
                }
            }
            catch (Exception ex)
            {
                // Any failure from reading the file or from the interop calls is logged and shown
                // as a red status line instead of ending the component.
                Serilog.Log.Error(ex, "MddManageDatabases - Error downloading database {Name}", db.Name);
                _statusMessage = "Download failed: " + ex.Message;
                _statusIsError = true;
            }
            finally
            {
                // Reset in finally so one failed download does not block every later one.
                _downloading = false;
            }
        }

        /// <summary>
        /// Picks the largest unit the value reaches, with one decimal for KB and MB and two for GB.
        /// For example, 1023 gives "1023 B", 1536 gives "1.5 KB" and 5,242,880 gives "5.0 MB".
        /// </summary>
        private static string FormatFileSize(long bytes) => bytes switch
        {
            < 1024 => $"{bytes} B",
            < 1024 * 1024 => $"{bytes / 1024.0:F1} KB",
            < 1024L * 1024 * 1024 => $"{bytes / (1024.0 * 1024):F1} MB",
            _ => $"{bytes / (1024.0 * 1024 * 1024):F2} GB"
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the renderer can match elements between
            // renders; rows in the loop reuse 20 to 45 on each pass.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-overflow-hidden tw-bg-neutral-900");

            // Header with title and toolbar
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-3 tw-border-b tw-border-neutral-700");
            builder.AddMarkupContent(4,
                "<div class=\"tw-flex tw-items-center tw-gap-2\">" +
                "<i class=\"fas fa-database tw-text-accent tw-text-sm\"></i> " +
                "<h2 class=\"tw-text-neutral-100 tw-text-sm tw-font-semibold\">Databases</h2></div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-gap-2");
            RenderToolbarButton(builder, 7, MddButtonAppearance.Neutral, "fa-upload", "Upload .db", () => { _showUploadDbDialog = true; });
            RenderToolbarButton(builder, 8, MddButtonAppearance.Accent, "fa-plus", "New Database", () => { _showCreateDialog = true; });
            builder.CloseElement();
            builder.CloseElement();

            // Database list
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex-1 tw-overflow-auto tw-p-4");
            // An empty array, whether from an empty directory or a missing one, shows guidance
            // text instead of the grid.
            if (_databases.Length == 0)
            {
                builder.AddMarkupContent(12,
                    "<div class=\"tw-text-center tw-py-12\">" +
                    "<i class=\"fas fa-database tw-text-neutral-600 tw-text-3xl tw-mb-3\"></i>" +
                    "<p class=\"tw-text-neutral-400 tw-text-sm\">No databases found.</p>" +
                    "<p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">Create a new database or upload an existing .db file.</p></div>");
            }
            else
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-grid tw-gap-2");
                foreach (var db in _databases)
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded tw-px-4 tw-py-3 tw-flex tw-items-center tw-gap-4");
                    builder.AddMarkupContent(22, "<i class=\"fas fa-database tw-text-accent tw-text-sm tw-flex-shrink-0\"></i>");

                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "tw-flex-1 tw-min-w-0");
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-text-neutral-100 tw-text-sm tw-font-medium");
                    builder.AddContent(27, db.Name);
                    builder.CloseElement();
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "tw-text-neutral-500 tw-text-xs tw-mt-0.5");
                    // Uses the local last-write time, formatted to the minute, beside the size
                    // from FormatFileSize.
                    builder.AddContent(30, $"{FormatFileSize(db.Length)} - Modified {db.LastWriteTime.ToString("yyyy-MM-dd HH:mm")}");
                    builder.CloseElement();
                    builder.CloseElement();

                    // Actions menu
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "tw-relative tw-flex-shrink-0");
                    builder.OpenElement(33, "button");
                    builder.AddAttribute(34, "class", "tw-text-neutral-400 hover:tw-text-neutral-100 tw-p-1.5 tw-rounded hover:tw-bg-neutral-700");
                    builder.AddAttribute(35, "title", "Actions");
                    builder.AddAttribute(36, "aria-label", "Database actions");
                    // The lambda captures this pass's db, so each row's button toggles its own
                    // menu.
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleMenu(db.Name)));
                    builder.AddMarkupContent(38, "<i class=\"fas fa-ellipsis-v tw-text-xs\"></i>");
                    builder.CloseElement();

                    // The popup is only added to the tree for the row whose name matches
                    // _openMenuDb.
                    if (_openMenuDb == db.Name)
                    {
                        builder.OpenElement(40, "div");
                        builder.AddAttribute(41, "class", "tw-absolute tw-right-0 tw-top-8 tw-z-50 tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded tw-shadow-lg tw-min-w-[160px]");
                        RenderMenuItem(builder, 42, "tw-text-neutral-200", "fa-file-csv", "Upload CSV",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowUploadCsvForDb(db)));
                        RenderMenuItem(builder, 43, "tw-text-neutral-200", "fa-download", "Download",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadFromMenu(db)), _downloading);
                        builder.AddMarkupContent(44, "<div class=\"tw-border-t tw-border-neutral-700\"></div>");
                        RenderMenuItem(builder, 45, "tw-text-red-400", "fa-trash", "Delete",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteFromMenu(db)));
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The status line sits inside the scrolling list area below the rows and takes red or
            // green from _statusIsError.
            if (_statusMessage != null)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "tw-mt-3 tw-text-xs " + (_statusIsError ? "tw-text-red-400" : "tw-text-green-400"));
                builder.AddContent(52, _statusMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Dialogs
            builder.OpenComponent<MddCreateDatabaseDialog>(60);
            builder.AddComponentParameter(61, "IsOpen", _showCreateDialog);
            builder.AddComponentParameter(62, "OnClose", EventCallback.Factory.Create(this, () => { _showCreateDialog = false; }));
            builder.AddComponentParameter(63, "OnCreated", EventCallback.Factory.Create(this, HandleDatabaseCreated));
            builder.CloseComponent();

            builder.OpenComponent<MddDeleteDatabaseDialog>(64);
            builder.AddComponentParameter(65, "IsOpen", _showDeleteDialog);
            builder.AddComponentParameter(66, "FileName", _deleteFileName);
            builder.AddComponentParameter(67, "OnClose", EventCallback.Factory.Create(this, () => { _showDeleteDialog = false; }));
            builder.AddComponentParameter(68, "OnDeleted", EventCallback.Factory.Create(this, HandleDatabaseDeleted));
            builder.CloseComponent();

            builder.OpenComponent<MddUploadDatabaseDialog>(69);
            builder.AddComponentParameter(70, "IsOpen", _showUploadDbDialog);
            builder.AddComponentParameter(71, "OnClose", EventCallback.Factory.Create(this, () => { _showUploadDbDialog = false; }));
            builder.AddComponentParameter(72, "OnUploaded", EventCallback.Factory.Create(this, HandleDatabaseUploaded));
            builder.CloseComponent();

            builder.OpenComponent<MddUploadCsvDialog>(73);
            builder.AddComponentParameter(74, "IsOpen", _showUploadCsvDialog);
            builder.AddComponentParameter(75, "PreselectedDatabase", _uploadCsvTargetDb);
            builder.AddComponentParameter(76, "OnClose", EventCallback.Factory.Create(this, () => { _showUploadCsvDialog = false; }));
            // Both the database upload and the CSV upload reuse HandleDatabaseUploaded, so both
            // reload the list and show "File uploaded."
            builder.AddComponentParameter(77, "OnUploaded", EventCallback.Factory.Create(this, HandleDatabaseUploaded));
            builder.CloseComponent();
        }

        private void RenderToolbarButton(RenderTreeBuilder builder, int sequence, MddButtonAppearance appearance, string icon, string text, Action onClick)
        {
            RenderFragment iconStart = b => b.AddMarkupContent(0, $"<i class=\"fas {icon} tw-text-xs\"></i>");
            RenderFragment childContent = b => b.AddContent(0, text);

            // The region gives the button its own sequence space, so its inner numbers 0 to 4
            // cannot clash with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MddButton>(0);
            builder.AddComponentParameter(1, "Appearance", appearance);
            // The plain Action is wrapped as an EventCallback with this as receiver, so the flag
            // it sets is rendered right after the click.
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, onClick));
            builder.AddComponentParameter(3, "IconStart", iconStart);
            builder.AddComponentParameter(4, "ChildContent", childContent);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void RenderMenuItem(RenderTreeBuilder builder, int sequence, string textColor, string icon, string text, EventCallback<MouseEventArgs> onClick, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", $"tw-w-full tw-text-left tw-px-3 tw-py-2 tw-text-sm {textColor} hover:tw-bg-neutral-700 tw-flex tw-items-center tw-gap-2");
            // Blazor leaves a boolean attribute out when its value is false, so only a disabled
            // item carries the disabled attribute.
            builder.AddAttribute(2, "disabled", disabled);
            builder.AddAttribute(3, "onclick", onClick);
            builder.AddMarkupContent(4, $"<i class=\"fas {icon} tw-text-xs tw-w-4\"></i> {text}");
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
