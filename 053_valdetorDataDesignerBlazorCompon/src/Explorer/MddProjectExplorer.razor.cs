/*
 * Shows the active project's files as a collapsible tree of nine fixed categories and sends
 * per-file and per-category actions to dialogs, JavaScript helpers and the shared tab and project
 * state. The category arrays are filled from the active project in several cases: when project
 * state reports an open project, after a dialog finishes a change, or when a FileSystemWatcher on
 * the project directory sees files created, deleted or renamed. Clicking a file records it as
 * selected and raises OnFileSelected for the parent. The rename, move, delete and data-source
 * dialogs share one context file chosen from a row's menu, and each result callback updates open
 * editor tabs before reloading the tree. Dispose releases the watcher, its debounce timer and the
 * project-state subscriptions.
 */
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.DataDesigner.Blazor.Components.Dialogs;
using valdetor.DataDesigner.Blazor.Components.Pages;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.Engine.TranformData;

namespace valdetor.DataDesigner.Blazor.Components.Explorer
{
    /// <summary>
    /// Project file explorer tree, grouped by category, with per-file and per-category actions.
    /// Communicates back via OnFileSelected.
    /// </summary>
    public class MddProjectExplorer : ComponentBase, IDisposable
    {
        /// <summary>
        /// Raised with the clicked file after _selectedFile has been updated, so the parent decides
        /// what to open.
        /// </summary>
        [Parameter] public EventCallback<FileInfo> OnFileSelected { get; set; }

        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private MddTabService TabService { get; set; }
        [Inject] private MddProjectState ProjectState { get; set; }

        // Category file lists
        private FileInfo[] _pythonFiles = Array.Empty<FileInfo>();
        private FileInfo[] _caseAttrFiles = Array.Empty<FileInfo>();
        private FileInfo[] _activityFiles = Array.Empty<FileInfo>();
        private FileInfo[] _schemaFiles = Array.Empty<FileInfo>();
        private FileInfo[] _docFiles = Array.Empty<FileInfo>();
        private FileInfo[] _copilotFiles = Array.Empty<FileInfo>();
        private FileInfo[] _playgroundFiles = Array.Empty<FileInfo>();
        private FileInfo[] _backupFiles = Array.Empty<FileInfo>();
        private FileInfo[] _buildFiles = Array.Empty<FileInfo>();

        // UI state
        private bool _pythonExpanded = true;
        private bool _caseAttrExpanded = true;
        private bool _activityExpanded = true;
        private bool _schemaExpanded = true;
        private bool _docExpanded = true;
        private bool _copilotExpanded = true;
        private bool _playgroundExpanded = true;
        /// <summary>
        /// Backup is the only category that starts collapsed; every other expanded flag starts
        /// true, so those files are listed on first render.
        /// </summary>
        private bool _backupExpanded;
        private bool _buildExpanded = true;
        /// <summary>
        /// Full path of the selected file, compared against FileInfo.FullName to highlight one row;
        /// null means nothing is selected.
        /// </summary>
        private string _selectedFile;

        // File watcher
        private FileSystemWatcher _watcher;
        /// <summary>
        /// One-shot timer replaced on every watcher event, so only the last event in a burst
        /// triggers a reload.
        /// </summary>
        private System.Threading.Timer _debounceTimer;

        // Context menu state
        private string _openFileMenu;
        /// <summary>
        /// _openFileMenu holds the full path of the file whose menu is open and this field holds
        /// the category name; the toggles keep at most one of the two non-null.
        /// </summary>
        private string _openCategoryMenu;

        // Dialog state
        private FileInfo _contextFile;
        /// <summary>
        /// _contextFile is shared by the rename, move, delete and data-source dialogs; whichever
        /// opener ran last sets it, and closing a dialog does not clear it.
        /// </summary>
        private bool _showRenameDialog;
        private bool _showMoveDialog;
        private bool _showDeleteDialog;
        private bool _showUploadDialog;
        private bool _showSetDataSourceDialog;
        /// <summary>
        /// Category name handed to the upload dialog; only ShowUploadDialog sets it.
        /// </summary>
        private string _uploadCategory;

        // ── Lifecycle ──

        protected override void OnInitialized()
        {
            // OnProjectOpened only reloads the lists, while OnStateChanged also rebuilds the
            // watcher, or clears everything when no project is open.
            ProjectState.OnProjectOpened += LoadFiles;
            ProjectState.OnProjectClosed += ClearFiles;
            ProjectState.OnStateChanged += HandleStateChanged;

            // Events raised before this component subscribed are not seen, so a project that is
            // already open is loaded and watched here directly.
            if (ProjectState.IsProjectOpen)
            {
                LoadFiles();
                SetupFileWatcher();
            }
        }

        /// <summary>
        /// Runs on every project-state change; SetupFileWatcher disposes any previous watcher
        /// first, so repeated calls leave a single watcher on the current project directory.
        /// </summary>
        private void HandleStateChanged()
        {
            if (ProjectState.IsProjectOpen)
            {
                LoadFiles();
                SetupFileWatcher();
            }
            else
            {
                ClearFiles();
            }
        }

        /// <summary>Public method to reload the file tree.</summary>
        public void Reload()
        {
            // LoadFiles already queues a render, so the InvokeAsync below only queues one more
            // pass for outside callers.
            LoadFiles();
            InvokeAsync(StateHasChanged);
        }

        // ── File loading ──

        private void LoadFiles()
        {
            var project = ProjectState.ActiveProject;
            // With no active project the current arrays are left as they are; ClearFiles is what
            // empties them.
            if (project == null) return;

            // Each category is fetched under its own guard, so one missing folder empties only
            // that category.
            _pythonFiles = SafeGetFiles(() => project.GetPythonFiles(null));
            _caseAttrFiles = SafeGetFiles(() => project.GetCaseAttributeFiles(null));
            _activityFiles = SafeGetFiles(() => project.GetActivityFiles(null));
            _schemaFiles = SafeGetFiles(() => project.GetSchemaFiles());
            _docFiles = SafeGetFiles(() => project.GetDocumentation());
            _copilotFiles = SafeGetFiles(() => project.GetCopilotFiles());
            _playgroundFiles = SafeGetFiles(() => project.GetPlayground());
            _backupFiles = SafeGetFiles(() => project.GetBackup());
            _buildFiles = SafeGetFiles(() => project.GetBuildFiles());

            // InvokeAsync moves the render onto the component's dispatcher, which matters when
            // this runs from the debounce timer's thread-pool callback.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Turns a missing directory or any other IOException into an empty category; exceptions of
        /// other types still propagate.
        /// </summary>
        private static FileInfo[] SafeGetFiles(Func<IEnumerable<FileInfo>> getter)
        {
            try
            {
                // ToArray forces the enumeration inside the try, so a lazily enumerated getter
                // that throws while walking a directory is caught here and not later during
                // rendering.
                return getter().ToArray();
            }
            catch (DirectoryNotFoundException)
            {
                return Array.Empty<FileInfo>();
            }
            catch (IOException)
            {
                return Array.Empty<FileInfo>();
            }
        }

        /// <summary>
        /// Resets every category, drops the selection and stops watching; it runs when the project
        /// closes or the state reports no open project.
        /// </summary>
        private void ClearFiles()
        {
            _pythonFiles = Array.Empty<FileInfo>();
            _caseAttrFiles = Array.Empty<FileInfo>();
            _activityFiles = Array.Empty<FileInfo>();
            _schemaFiles = Array.Empty<FileInfo>();
            _docFiles = Array.Empty<FileInfo>();
            _copilotFiles = Array.Empty<FileInfo>();
            _playgroundFiles = Array.Empty<FileInfo>();
            _backupFiles = Array.Empty<FileInfo>();
            _buildFiles = Array.Empty<FileInfo>();
            _selectedFile = null;
            DisposeWatcher();
            InvokeAsync(StateHasChanged);
        }

        // ── File selection (notifies parent) ──

        private async Task SelectFile(FileInfo file)
        {
            // Selection is recorded before the parent is awaited, so the highlight follows the
            // click even while the parent's handler is still running.
            _selectedFile = file.FullName;
            await OnFileSelected.InvokeAsync(file);
        }

        // ── Context menus ──

        private void ToggleFileMenu(FileInfo file)
        {
            // Opening a file menu closes any category menu. Clicking the same file's button again
            // compares equal and closes it. Example: with a.sql's menu open, clicking a.sql gives
            // null, and clicking b.sql gives b.sql's full path.
            _openCategoryMenu = null;
            _openFileMenu = _openFileMenu == file.FullName ? null : file.FullName;
        }

        private void CloseFileMenu() => _openFileMenu = null;

        private void ToggleCategoryMenu(string name)
        {
            // Mirrors ToggleFileMenu, keyed by category name instead of path.
            _openFileMenu = null;
            _openCategoryMenu = _openCategoryMenu == name ? null : name;
        }

        private void CloseCategoryMenu() => _openCategoryMenu = null;

        // ── Dialog openers (context is local) ──

        private void ShowRenameDialog(FileInfo file)
        {
            // The dialog reads this file through its File parameter on the re-render that
            // EventCallback performs after this handler.
            _contextFile = file;
            _showRenameDialog = true;
        }

        private void ShowMoveDialog(FileInfo file)
        {
            _contextFile = file;
            _showMoveDialog = true;
        }

        private void ShowDeleteDialog(FileInfo file)
        {
            _contextFile = file;
            _showDeleteDialog = true;
        }

        private void ShowUploadDialog(string category)
        {
            // Upload is keyed by category and not by a file, so it uses its own field instead of
            // _contextFile.
            _uploadCategory = category;
            _showUploadDialog = true;
        }

        // ── New file from explorer ──

        private void ShowNewFileForCategory(string category)
        {
            // This component owns no New File dialog. It writes the static MddDialogState request
            // and raises OnChanged so the subscriber opens the dialog with this category
            // preselected. Both fields are set before the event fires.
            MddDialogState.NewFileCategory = category;
            MddDialogState.ShowNewFile = true;
            MddDialogState.OnChanged?.Invoke();
        }

        // ── Dialog callbacks ──

        private void HandleFileRenamed((FileInfo oldFile, FileInfo newFile) result)
        {
            // Open tabs are matched by exact full path of the file as it was before the rename.
            var tab = TabService.Tabs.FirstOrDefault(t => t.Path == result.oldFile.FullName);
            if (tab != null)
            {
                // Retitles the tab in place, so it stays open under the new name and path.
                tab.SetName(result.newFile.Name, result.newFile.FullName);
                if (tab.ProjectFile != null)
                {
                    // Replaces the tab's file model with a fresh one for the new path and fills it
                    // from disk, so later saves target the renamed file; content held in the old
                    // model is not carried over.
                    tab.ProjectFile = new MddProjectFile { FileInfo = result.newFile };
                    tab.ProjectFile.Content = File.ReadAllText(result.newFile.FullName);
                    tab.ProjectFile.HasLoaded = true;
                }
            }
            // Reloads the tree so the renamed entry appears; the watcher may trigger a second
            // reload shortly after.
            LoadFiles();
        }

        private void HandleFileMoved((FileInfo oldFile, FileInfo newFile) result)
        {
            var tab = TabService.Tabs.FirstOrDefault(t => t.Path == result.oldFile.FullName);
            if (tab != null)
            {
                // A moved file's tab is not retitled: its change flag is cleared first, then the
                // tab is closed.
                tab.SetHasChanges(false);
                TabService.CloseTab(tab);
            }
            LoadFiles();
        }

        private void HandleFileDeleted(FileInfo file)
        {
            // Same tab handling as a move: any tab on the deleted path is marked unchanged and
            // closed.
            var tab = TabService.Tabs.FirstOrDefault(t => t.Path == file.FullName);
            if (tab != null)
            {
                tab.SetHasChanges(false);
                TabService.CloseTab(tab);
            }
            LoadFiles();
        }

        private void HandleFileUploaded()
        {
            // The upload callback carries no file list, so the whole tree is reloaded.
            LoadFiles();
        }

        // ── Download ──

        private async Task DownloadFile(FileInfo file)
        {
            // Files removed since the last reload are skipped without an error.
            if (!file.Exists) return;

            // The whole file is read into memory and passed as base64 through JS interop, together
            // with the file name for the browser-side helper.
            var bytes = await File.ReadAllBytesAsync(file.FullName);
            var base64 = Convert.ToBase64String(bytes);
            await JS.InvokeVoidAsync("mddFileOperations.downloadFile", file.Name, base64);
        }

        private async Task CopyFilePath(FileInfo file)
        {
            // Copies the server-side full path, not a path relative to the project.
            await JS.InvokeVoidAsync("mddFileOperations.copyToClipboard", file.FullName);
        }

        // ── ZIP download ──

        private async Task DownloadCategoryAsZip(string categoryName, FileInfo[] files)
        {
            // An empty category produces no download at all.
            if (files.Length == 0) return;

            using var memoryStream = new MemoryStream();
            // leaveOpen is true, so disposing the archive, which writes the ZIP central directory,
            // leaves memoryStream readable; the bytes are complete only after this block closes.
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    // Entry names use only the file name, so the archive is flat; files gone since
                    // the last reload are skipped.
                    if (!file.Exists) continue;
                    var entry = archive.CreateEntry(file.Name);
                    await using var entryStream = entry.Open();
                    await using var fileStream = file.OpenRead();
                    await fileStream.CopyToAsync(entryStream);
                }
            }

            memoryStream.Position = 0;
            var base64 = Convert.ToBase64String(memoryStream.ToArray());
            // Example: project Sales and category Python give Sales_Python.zip.
            var zipName = $"{ProjectState.ActiveProjectName}_{categoryName}.zip";
            await JS.InvokeVoidAsync("mddFileOperations.downloadFile", zipName, base64);
        }

        // ── Data Source Binding ──

        private bool HasFileDataSource(FileInfo file)
        {
            // Returns false when the project or its transform project is missing, so rows render
            // without a link icon instead of failing.
            var helper = ProjectState.ActiveProject;
            if (helper == null) return false;
            var project = helper.GetTransformProject();
            if (project == null) return false;
            return project.HasFileDataSource(file.FullName);
        }

        private string GetFileDataSourceName(FileInfo file)
        {
            // Same lookup chain as HasFileDataSource, returning null where that returns false; the
            // result is used as the link icon's tooltip.
            var helper = ProjectState.ActiveProject;
            if (helper == null) return null;
            var project = helper.GetTransformProject();
            if (project == null) return null;
            return project.GetFileDataSourceName(file.FullName);
        }

        private void ShowSetDataSourceDialog(FileInfo file)
        {
            // HandleDataSourceSet later reads this shared _contextFile back when the dialog
            // reports a choice.
            _contextFile = file;
            _showSetDataSourceDialog = true;
        }

        private void HandleDataSourceSet(string dataSourceName)
        {
            // Guards the context file and then each step of the project chain; any missing piece
            // makes the call a no-op.
            if (_contextFile == null) return;

            var helper = ProjectState.ActiveProject;
            if (helper == null) return;

            var project = helper.GetTransformProject();
            if (project == null) return;

            // Works on a list copy of the bindings and writes the whole array back before saving.
            var bindings = project.FileDataSources.ToList();
            // The stored path is relative to the project directory. Example: directory C:\p and
            // file C:\p\sql\q.sql give sql\q.sql.
            var relPath = Path.GetRelativePath(helper.CurrentProjectDirectoryPath, _contextFile.FullName);

            // Existing bindings are matched by file name alone, not by relative path, and every
            // match is removed, so the new binding replaces them.
            bindings.RemoveAll(x => Path.GetFileName(x.FilePath ?? "") == _contextFile.Name);

            bindings.Add(new FileDataSource
            {
                DataSourceName = dataSourceName,
                FilePath = relPath
            });
            project.FileDataSources = bindings.ToArray();
            // Persists through the helper, then queues a render so the link icon and menu entries
            // refresh.
            helper.SaveProject(project);
            InvokeAsync(StateHasChanged);
        }

        private void RemoveFileDataSource(FileInfo file)
        {
            var helper = ProjectState.ActiveProject;
            if (helper == null) return;

            var project = helper.GetTransformProject();
            if (project == null) return;

            var bindings = project.FileDataSources.ToList();
            // Only the first binding with the same file name is removed, unlike
            // HandleDataSourceSet, which removes every match; nothing is saved when none matches.
            var existing = bindings.FirstOrDefault(x => Path.GetFileName(x.FilePath ?? "") == file.Name);
            if (existing != null)
            {
                bindings.Remove(existing);
                project.FileDataSources = bindings.ToArray();
                helper.SaveProject(project);
            }
            // A render is queued whether or not a binding was removed.
            InvokeAsync(StateHasChanged);
        }

        // ── File watcher ──

        private void SetupFileWatcher()
        {
            // Any previous watcher is released first, so one watcher at most covers the current
            // directory.
            DisposeWatcher();

            var projectDir = ProjectState.ActiveProject?.ProjectDirectoryInfo?.FullName;
            // A project without a directory on disk gets no watcher; its tree then refreshes only
            // through explicit reloads and dialog callbacks.
            if (projectDir == null || !Directory.Exists(projectDir)) return;

            // Watches the whole project tree. The filter limits events to file and directory
            // names, and only Created, Deleted and Renamed are handled, so edits to file contents
            // do not refresh the tree.
            _watcher = new FileSystemWatcher(projectDir)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
            };
            _watcher.Created += OnFileSystemChanged;
            _watcher.Deleted += OnFileSystemChanged;
            _watcher.Renamed += OnFileSystemRenamed;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Both handlers ignore the event details: any name change reloads every category.
        /// </summary>
        private void OnFileSystemChanged(object sender, FileSystemEventArgs e) => DebouncedRefresh();

        private void OnFileSystemRenamed(object sender, RenamedEventArgs e) => DebouncedRefresh();

        private void DebouncedRefresh()
        {
            // Disposing the pending timer cancels a reload that has not fired yet. Example: events
            // at 0, 100 and 250 ms give one reload at about 550 ms.
            _debounceTimer?.Dispose();
            // A due time of 300 ms with an Infinite period makes the timer fire once; the callback
            // runs on a thread-pool thread, which is why LoadFiles renders through InvokeAsync.
            _debounceTimer = new System.Threading.Timer(_ =>
            {
                LoadFiles();
            }, null, 300, System.Threading.Timeout.Infinite);
        }

        private void DisposeWatcher()
        {
            if (_watcher != null)
            {
                // Raising is switched off before Dispose so no further events arrive, and the
                // field is nulled so the next setup starts fresh.
                _watcher.EnableRaisingEvents = false;
                _watcher.Dispose();
                _watcher = null;
            }
        }

        public void Dispose()
        {
            // Removes the same handlers added in OnInitialized, so ProjectState events no longer
            // reach this component, then releases the timer and watcher.
            ProjectState.OnProjectOpened -= LoadFiles;
            ProjectState.OnProjectClosed -= ClearFiles;
            ProjectState.OnStateChanged -= HandleStateChanged;
            _debounceTimer?.Dispose();
            DisposeWatcher();
        }

        // ── Rendering ──

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per call site so the renderer can diff frames;
            // the nested fragments reuse the same numbers on every loop iteration.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-bg-neutral-900 tw-overflow-auto tw-text-xs");
            builder.AddMarkupContent(2, "<div class=\"tw-p-3 tw-text-neutral-500 tw-uppercase tw-tracking-wider tw-font-semibold tw-border-b tw-border-neutral-700 tw-mb-1\">Explorer</div>");

            // Categories appear only while a project is active. Each toggle lambda flips its own
            // expanded flag, and the EventCallback created with this as receiver re-renders
            // afterwards.
            if (ProjectState.ActiveProject == null)
            {
                builder.AddMarkupContent(3, "<div class=\"tw-p-3 tw-text-neutral-500 tw-text-sm\">No project open</div>");
            }
            else
            {
                builder.AddContent(4, RenderCategory("Python", _pythonFiles, _pythonExpanded, () => { _pythonExpanded = !_pythonExpanded; }));
                builder.AddContent(5, RenderCategory("CaseAttributes", _caseAttrFiles, _caseAttrExpanded, () => { _caseAttrExpanded = !_caseAttrExpanded; }));
                builder.AddContent(6, RenderCategory("Activities", _activityFiles, _activityExpanded, () => { _activityExpanded = !_activityExpanded; }));
                builder.AddContent(7, RenderCategory("Schema", _schemaFiles, _schemaExpanded, () => { _schemaExpanded = !_schemaExpanded; }));
                builder.AddContent(8, RenderCategory("Documentation", _docFiles, _docExpanded, () => { _docExpanded = !_docExpanded; }));
                builder.AddContent(9, RenderCategory("Copilot", _copilotFiles, _copilotExpanded, () => { _copilotExpanded = !_copilotExpanded; }));
                builder.AddContent(10, RenderCategory("Playground", _playgroundFiles, _playgroundExpanded, () => { _playgroundExpanded = !_playgroundExpanded; }));
                builder.AddContent(11, RenderCategory("Backup", _backupFiles, _backupExpanded, () => { _backupExpanded = !_backupExpanded; }));
                builder.AddContent(12, RenderCategory("Build", _buildFiles, _buildExpanded, () => { _buildExpanded = !_buildExpanded; }));
            }
            builder.CloseElement();

            // Rename
            builder.OpenComponent<MddRenameFileDialog>(20);
            // Every dialog is always rendered and shown or hidden through IsOpen; OnClose only
            // clears the flag, while the result callbacks refresh tabs and the tree.
            builder.AddComponentParameter(21, "IsOpen", _showRenameDialog);
            builder.AddComponentParameter(22, "File", _contextFile);
            builder.AddComponentParameter(23, "OnClose", EventCallback.Factory.Create(this, () => { _showRenameDialog = false; }));
            builder.AddComponentParameter(24, "OnRenamed", EventCallback.Factory.Create<(FileInfo, FileInfo)>(this, HandleFileRenamed));
            builder.CloseComponent();

            // Move
            builder.OpenComponent<MddMoveFileDialog>(30);
            builder.AddComponentParameter(31, "IsOpen", _showMoveDialog);
            builder.AddComponentParameter(32, "File", _contextFile);
            builder.AddComponentParameter(33, "OnClose", EventCallback.Factory.Create(this, () => { _showMoveDialog = false; }));
            builder.AddComponentParameter(34, "OnMoved", EventCallback.Factory.Create<(FileInfo, FileInfo)>(this, HandleFileMoved));
            builder.CloseComponent();

            // Delete
            builder.OpenComponent<MddDeleteFileDialog>(40);
            builder.AddComponentParameter(41, "IsOpen", _showDeleteDialog);
            builder.AddComponentParameter(42, "File", _contextFile);
            builder.AddComponentParameter(43, "OnClose", EventCallback.Factory.Create(this, () => { _showDeleteDialog = false; }));
            builder.AddComponentParameter(44, "OnDeleted", EventCallback.Factory.Create<FileInfo>(this, HandleFileDeleted));
            builder.CloseComponent();

            // Upload
            builder.OpenComponent<MddUploadFilesDialog>(50);
            builder.AddComponentParameter(51, "IsOpen", _showUploadDialog);
            builder.AddComponentParameter(52, "Category", _uploadCategory);
            builder.AddComponentParameter(53, "OnClose", EventCallback.Factory.Create(this, () => { _showUploadDialog = false; }));
            builder.AddComponentParameter(54, "OnUploaded", EventCallback.Factory.Create(this, HandleFileUploaded));
            builder.CloseComponent();

            // Data source binding
            builder.OpenComponent<MddSetFileDataSourceDialog>(60);
            builder.AddComponentParameter(61, "IsOpen", _showSetDataSourceDialog);
            builder.AddComponentParameter(62, "File", _contextFile);
            builder.AddComponentParameter(63, "OnClose", EventCallback.Factory.Create(this, () => { _showSetDataSourceDialog = false; }));
            builder.AddComponentParameter(64, "OnDataSourceSet", EventCallback.Factory.Create<string>(this, HandleDataSourceSet));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one category: a header with chevron, icon, name and file count, an actions menu
        /// when the category allows it and, when expanded, one row per file with its own menu. The
        /// files array is captured, so Download as ZIP uses the list as it stood at this render.
        /// </summary>
        private RenderFragment RenderCategory(string name, FileInfo[] files, bool expanded, Action toggle) => builder =>
        {
            var categoryIcon = MddEditorLanguage.GetCategoryIcon(name);
            var chevron = expanded ? "fa-chevron-down" : "fa-chevron-right";

            builder.OpenElement(0, "div");

            // Category header
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tw-flex tw-items-center tw-group");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "tw-flex-1 tw-flex tw-items-center tw-gap-1.5 tw-px-3 tw-py-1.5 tw-text-neutral-300 hover:tw-bg-neutral-800 tw-cursor-pointer");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", "fas " + chevron + " tw-text-[9px] tw-w-3 tw-text-neutral-500");
            builder.CloseElement();
            builder.OpenElement(8, "i");
            builder.AddAttribute(9, "class", categoryIcon + " tw-text-neutral-400 tw-text-[11px]");
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "tw-font-medium");
            builder.AddContent(12, name);
            builder.CloseElement();
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "tw-text-neutral-600 tw-ml-auto");
            builder.AddContent(15, files.Length);
            builder.CloseElement();
            builder.CloseElement();

            // Backup and Build get no Add, Upload or ZIP menu, though their file rows still have
            // menus.
            if (IsMutableCategory(name))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-relative");
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "tw-text-neutral-500 hover:tw-text-neutral-200 tw-px-1.5 tw-py-1 tw-opacity-0 group-hover:tw-opacity-100 tw-transition-opacity");
                builder.AddAttribute(24, "title", "Category actions");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCategoryMenu(name)));
                // Keeps the ellipsis click from bubbling to enclosing elements.
                builder.AddEventStopPropagationAttribute(26, "onclick", true);
                builder.AddMarkupContent(27, "<i class=\"fas fa-ellipsis-h tw-text-[10px]\"></i>");
                builder.CloseElement();

                builder.OpenComponent<MddContextMenu>(28);
                // Open only when this category's name is the one stored in _openCategoryMenu.
                builder.AddComponentParameter(29, "IsOpen", _openCategoryMenu == name);
                builder.AddComponentParameter(30, "OnClose", EventCallback.Factory.Create(this, CloseCategoryMenu));
                builder.AddComponentParameter(31, "PositionStyle", "top: 100%; right: 0;");
                builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(menu =>
                {
                    menu.AddContent(0, RenderCategoryMenuItem("Add File", "fas fa-file-medical", () => ShowNewFileForCategory(name)));
                    menu.AddContent(1, RenderCategoryMenuItem("Upload File", "fas fa-upload", () => ShowUploadDialog(name)));
                    menu.AddContent(2, RenderCategoryMenuDivider());
                    menu.AddContent(3, RenderCategoryMenuItemAsync("Download as ZIP", "fas fa-file-archive", () => DownloadCategoryAsZip(name, files)));
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // File rows
            if (expanded)
            {
                foreach (var file in files)
                {
                    var fileIcon = MddEditorLanguage.GetFileIcon(file.Extension);
                    // The highlight depends on the full path matching _selectedFile; other rows
                    // get only a hover style.
                    var rowClass = _selectedFile == file.FullName ? "tw-bg-neutral-700" : "hover:tw-bg-neutral-800/70";

                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "tw-flex tw-items-center tw-group/file");

                    builder.OpenElement(42, "button");
                    builder.AddAttribute(43, "class", "tw-flex-1 tw-flex tw-items-center tw-gap-1.5 tw-pl-7 tw-pr-1 tw-py-1 tw-text-neutral-400 tw-cursor-pointer " + rowClass);
                    builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectFile(file)));
                    builder.OpenElement(45, "i");
                    builder.AddAttribute(46, "class", fileIcon + " tw-text-[10px]");
                    builder.CloseElement();
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "class", "tw-truncate");
                    builder.AddContent(49, file.Name);
                    builder.CloseElement();
                    // The link icon appears for any bound file, whatever its extension, with the
                    // data source name as its tooltip.
                    if (HasFileDataSource(file))
                    {
                        builder.OpenElement(50, "i");
                        builder.AddAttribute(51, "class", "fas fa-link tw-text-[8px] tw-text-accent tw-ml-auto tw-flex-shrink-0");
                        builder.AddAttribute(52, "title", GetFileDataSourceName(file));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "tw-relative");
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "class", "tw-text-neutral-500 hover:tw-text-neutral-200 tw-px-1.5 tw-py-1 tw-opacity-0 group-hover/file:tw-opacity-100 tw-transition-opacity tw-flex-shrink-0");
                    builder.AddAttribute(64, "title", "File actions");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleFileMenu(file)));
                    builder.AddEventStopPropagationAttribute(66, "onclick", true);
                    builder.AddMarkupContent(67, "<i class=\"fas fa-ellipsis-h tw-text-[10px]\"></i>");
                    builder.CloseElement();

                    builder.OpenComponent<MddContextMenu>(68);
                    // Each row's menu is open only when its full path equals _openFileMenu, so at
                    // most one file menu shows.
                    builder.AddComponentParameter(69, "IsOpen", _openFileMenu == file.FullName);
                    builder.AddComponentParameter(70, "OnClose", EventCallback.Factory.Create(this, CloseFileMenu));
                    builder.AddComponentParameter(71, "PositionStyle", "top: 100%; right: 0;");
                    builder.AddComponentParameter(72, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.AddContent(0, RenderCategoryMenuItem("Rename", "fas fa-pen", () => ShowRenameDialog(file)));
                        menu.AddContent(1, RenderCategoryMenuItem("Move to...", "fas fa-arrows-alt", () => ShowMoveDialog(file)));
                        // Data source entries are offered only for .sql files, compared
                        // case-insensitively, showing Remove or Set depending on the current
                        // binding; the two branches use distinct sequence numbers.
                        if (file.Extension.Equals(".sql", StringComparison.OrdinalIgnoreCase))
                        {
                            menu.AddContent(2, RenderCategoryMenuDivider());
                            if (HasFileDataSource(file))
                            {
                                menu.AddContent(3, RenderCategoryMenuItem("Remove Data Source", "fas fa-unlink", () => RemoveFileDataSource(file)));
                            }
                            else
                            {
                                menu.AddContent(4, RenderCategoryMenuItem("Set Data Source", "fas fa-link", () => ShowSetDataSourceDialog(file)));
                            }
                        }
                        menu.AddContent(5, RenderCategoryMenuDivider());
                        menu.AddContent(6, RenderCategoryMenuItemAsync("Download", "fas fa-download", () => DownloadFile(file)));
                        menu.AddContent(7, RenderCategoryMenuItemAsync("Copy Path", "fas fa-copy", () => CopyFilePath(file)));
                        menu.AddContent(8, RenderCategoryMenuDivider());
                        menu.AddContent(9, RenderCategoryMenuItem("Delete", "fas fa-trash", () => ShowDeleteDialog(file)));
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        };

        private RenderFragment RenderCategoryMenuItem(string label, string icon, Action onClick) => builder =>
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "tw-w-full tw-text-left tw-px-4 tw-py-1.5 tw-text-neutral-200 tw-text-xs hover:tw-bg-neutral-700 tw-flex tw-items-center tw-gap-2");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Runs the action first, then closes both menus, so a dialog opener sets its flag
                // before the re-render that hides the menu.
                onClick();
                CloseCategoryMenu();
                CloseFileMenu();
            }));
            builder.OpenElement(3, "i");
            builder.AddAttribute(4, "class", icon + " tw-text-neutral-400 tw-w-4 tw-text-center tw-text-[10px]");
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseElement();
        };

        private RenderFragment RenderCategoryMenuItemAsync(string label, string icon, Func<Task> onClick) => builder =>
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "tw-w-full tw-text-left tw-px-4 tw-py-1.5 tw-text-neutral-200 tw-text-xs hover:tw-bg-neutral-700 tw-flex tw-items-center tw-gap-2");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                // Menus close before awaiting, so they disappear on the render Blazor performs
                // when the task first yields, while a download may still be running.
                CloseCategoryMenu();
                CloseFileMenu();
                await onClick();
            }));
            builder.OpenElement(3, "i");
            builder.AddAttribute(4, "class", icon + " tw-text-neutral-400 tw-w-4 tw-text-center tw-text-[10px]");
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseElement();
        };

        private RenderFragment RenderCategoryMenuDivider() => builder =>
        {
            // A divider is a plain bordered div with no handler.
            builder.AddMarkupContent(0, "<div class=\"tw-border-t tw-border-neutral-700 tw-my-1\"></div>");
        };

        /// <summary>
        /// Only these two names are excluded; every other category string counts as mutable.
        /// </summary>
        private static bool IsMutableCategory(string name) => name != "Backup" && name != "Build";
    }
}
