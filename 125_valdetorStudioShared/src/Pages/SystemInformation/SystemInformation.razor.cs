/*
 * Renders an admin page that shows the machine's memory load as seen by the GC, lists the current
 * project's datasets with their load state and estimated memory, and offers actions to force a
 * collection, clear block execution, download error logs as a zip, and list loaded dataset names.
 * OnInitialized fills the memory strings, the dataset list and the loaded-name list once. The
 * handlers set flags that BuildRenderTree reads to swap a button for a spinner, refresh the memory
 * strings and re-render. The log download copies subfolders of the shared application-data log
 * folder into a GUID-named temp folder, zips it, sends it through ExportDataService and deletes
 * both copies in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;
using Cache = valdetor.Studio.TenantCache.ValdetorCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Status;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;

namespace valdetor.Studio.Shared.Pages.SystemInformation
{
    [Authorize(Policy = "ManageTenantsPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/admin/system-information")]
    public class SystemInformation : ComponentBase
    {
        /// <summary>
        /// Shared Tailwind classes for the four action buttons and the close button of the
        /// loaded-datasets panel.
        /// </summary>
        private const string ActionButtonClass = "tw-group tw-p-3 tw-flex tw-items-center tw-font-Roboto text-sm tw-bg-containerwrapper tw-rounded-lg hover:tw-bg-primary/75 tw-cursor-pointer";

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        DatasetService DatasetService { get; set; }

        [Inject]
        public required ILogger<SystemInformation> Logger { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Despite the name, this holds MB text when the load is 1024 MB or less; see
        /// SetMemoryInfo.
        /// </summary>
        public string UsedMemoryGB { get; set; }
        public string TotalMemoryGB { get; set; }
        public List<TblDataset> TenantDatasets { get; set; }
        public List<string> LoadedDatasets { get; set; }
        /// <summary>
        /// Pairs of dataset id and cached log for the current tenant, kept so each grid row can
        /// look up its own memory estimate.
        /// </summary>
        private List<KeyValuePair<Guid, SuperLog>> LoadedLogs { get; set; }
        /// <summary>
        /// One flag serves both the clean-memory and remove-data-views actions; while set, the
        /// broom button is replaced by a spinner.
        /// </summary>
        private bool CleaningMemory { get; set; }
        private bool DownloadingErrorLogs { get; set; }
        public bool ShowLoadedTenants { get; set; }

        /// <summary>
        /// Order matters: TenantDatasets must be loaded before SetLoadedDatasets, which resolves
        /// cached ids to names through it. Both reads need the cascading state to carry a current
        /// project and tenant.
        /// </summary>
        protected override void OnInitialized()
        {
            UsedMemoryGB = string.Empty;
            TotalMemoryGB = string.Empty;
            SetMemoryInfo();
            TenantDatasets = DatasetService.GetAllDatasetsByProjectId(ApplicationState.ApplicationStateContainer.CurrentProject.ProjectId);
            SetLoadedDatasets();
        }

        /// <summary>
        /// Cache entries whose id matches no dataset of the current project are dropped. Entries
        /// that do match contribute only their name, so load status elsewhere on the page is
        /// matched by name rather than id.
        /// </summary>
        private void SetLoadedDatasets()
        {
            LoadedLogs = Cache.GetLoadedLogs(ApplicationState.ApplicationStateContainer.CurrentTenant.Name);
            LoadedDatasets = new List<string>();
            foreach (var log in LoadedLogs)
            {
                var d = TenantDatasets.FirstOrDefault(d => d.DatasetId.Equals(log.Key));
                if (d != null)
                {
                    LoadedDatasets.Add(d.DatasetName);
                }
            }
        }

        /// <summary>
        /// MemoryLoadBytes and TotalAvailableMemoryBytes come from the GC's view at its last
        /// collection, not from the Process object. For example, 3,221,225,472 bytes is 3072 MB,
        /// which is over 1024, so the text becomes "3 GB". Exactly 1024 MB is not over the limit
        /// and stays "1024 MB".
        /// </summary>
        private void SetMemoryInfo()
        {
            var processInfo = Process.GetCurrentProcess();
            var gcmemoryInfo = GC.GetGCMemoryInfo();
            long memoryLoad = gcmemoryInfo.MemoryLoadBytes;
            long totalMemory = gcmemoryInfo.TotalAvailableMemoryBytes;

            // The "#.##" format drops trailing zeros and a leading zero, so 1.5 GB prints "1.5 GB"
            // and 0.5 MB prints ".5 MB".
            if(ConvertBytesToMegabytes(memoryLoad) > 1024)
            {
                UsedMemoryGB = ConvertMegabytesToGigabytes(ConvertBytesToMegabytes(memoryLoad)).ToString("#.## GB");
            }
            else
            {
                UsedMemoryGB = ConvertBytesToMegabytes(memoryLoad).ToString("#.## MB");
            }

            // The total is always shown in GB, whatever its size.
            TotalMemoryGB = ConvertMegabytesToGigabytes(ConvertBytesToMegabytes(totalMemory)).ToString("#.## GB");
        }

        private double ConvertBytesToKilobytes(long bytes)
        {
            return bytes / 1024D;
        }

        private double ConvertBytesToMegabytes(long bytes)
        {
            return bytes / 1024D / 1024D;
        }

        private double ConvertMegabytesToGigabytes(double megabytes)
        {
            return megabytes / 1024D;
        }

        private string IsDatasetLoaded(string datasetName)
        {
            if (LoadedDatasets.Contains(datasetName))
            {
                return L["System.Loaded"];
            }
            else
            {
                return L["System.NotLoaded"];
            }
        }

        /// <summary>
        /// Compares by name against LoadedDatasets, so a dataset counts as loaded if any loaded
        /// dataset shares its name.
        /// </summary>
        private bool IsDatasetLoaded(TblDataset dataset)
        {
            var datasetName = dataset.DatasetName;
            if (LoadedDatasets.Contains(datasetName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs for every grid row on each render.
        /// </summary>
        private string GetDatasetEstimatedMemoryUsage(TblDataset dataset)
        {
            // FirstOrDefault on a list of KeyValuePair returns a default pair with a null Value
            // when nothing matches, which is why Value is tested rather than the pair itself.
            var item = LoadedLogs.FirstOrDefault(l => l.Key.Equals(dataset.DatasetId));
            if (item.Value != null)
            {
                long memory = item.Value.GetEstimatedMemoryUsage();
                // The fixed "0.00" format always keeps two decimals: 1,572,864 bytes is 1.5 MB and
                // prints "1.50 MB".
                return ConvertBytesToMegabytes(memory).ToString("0.00 MB");
            }
            else
            {
                return "0.00 MB";
            }
        }

        /// <summary>
        /// async void because it is bound as a click callback. Exceptions are caught here, logged
        /// with the type and method name, and shown to the user.
        /// </summary>
        private async void HandleOnGarbageCollect()
        {
            try
            {
                CleaningMemory = true;
                // Yielding once lets the click handling finish, so the following render shows the
                // spinner before the blocking collection starts.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // A forced, blocking collection of every generation. SetMemoryInfo runs after it
                // so the figures reflect the reclaimed memory.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                SetMemoryInfo();
                CleaningMemory = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Calls ClearExecute on every block returned by the current project, then forces a full
        /// collection so the memory figures can show the effect.
        /// </summary>
        private async void HandleOnRemoveDataViews()
        {
            try
            {
                CleaningMemory = true;
                // Same yield-then-render step as in HandleOnGarbageCollect, so the spinner appears
                // before the work starts.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                var blocks = ApplicationState.ApplicationStateContainer.CurrentProject.GetAllBlocks();
                foreach (var block in blocks)
                {
                    block.ClearExecute();
                }
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                SetMemoryInfo();
                CleaningMemory = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// A fresh GUID names both the temp folder and the zip, so concurrent downloads never share
        /// paths. Layout: &lt;CommonApplicationData&gt;/valdetor/Temp/&lt;guid&gt;/ receives the
        /// copied logs, and &lt;...&gt;/Temp/valdetorErrorLogs-&lt;guid&gt;.zip is the archive.
        /// </summary>
        private async Task HandleOnDownloadErrorLogs()
        {
            var logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor");
            var date = $"{Guid.NewGuid()}";
            var fileName = "valdetorErrorLogs-" + date + ".zip";
            var tempDir = Path.Combine(logDir, "Temp");
            var logTempDir = Path.Combine(tempDir, $"{date}");
            var fileDir = Path.Combine(tempDir, $"{fileName}");
            try
            {
                DownloadingErrorLogs = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Returning here still runs the finally block, which finds nothing to delete and
                // clears the spinner.
                if (!Directory.Exists(logDir))
                {
                    MessageService.ShowError(L["System.NoLogsToDownload"]);
                    return;
                }

                InitializeDirectories(tempDir, logTempDir, fileDir);
                // Steps must run in this order: create the folders, collect the log subfolders
                // except Temp, copy them, zip the copy, then send the zip.
                var directories = GetLogDirectories(logDir, tempDir);
                CopyLogsToTemp(directories, logTempDir);
                ZipLogsInTemp(logTempDir, fileDir);
                // Sent before the finally block deletes the zip.
                await ExportDataService.DownloadFileAsync(new FileInfo(fileDir));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
            finally
            {
                // Runs on success, failure and early return alike, so neither the copied logs nor
                // the zip stays on disk.
                CleanUpTempFiles(logTempDir, fileDir);
                DownloadingErrorLogs = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Each path is checked first, so calling this when a step failed before creating it is
        /// harmless.
        /// </summary>
        private void CleanUpTempFiles(string logTempDir, string fileDir)
        {
            if (Directory.Exists(logTempDir))
            {
                Directory.Delete(logTempDir, true);
            }
            if (File.Exists(fileDir))
            {
                File.Delete(fileDir);
            }
        }

        /// <summary>
        /// Deleting a leftover zip matters because ZipFile.CreateFromDirectory throws if the
        /// destination file already exists.
        /// </summary>
        private void InitializeDirectories(string tempDir, string logTempDir, string fileDir)
        {
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            if (!Directory.Exists(logTempDir))
            {
                Directory.CreateDirectory(logTempDir);
            }

            if (File.Exists(fileDir))
            {
                File.Delete(fileDir);
            }
        }

        private void ZipLogsInTemp(string logTempDir, string fileDir)
        {
            // This overload stores entries relative to logTempDir without the folder itself, so
            // each copied log subfolder becomes a top-level folder in the archive.
            ZipFile.CreateFromDirectory(logTempDir, fileDir);
        }

        private void CopyLogsToTemp(IEnumerable<string> directories, string logTempDir)
        {
            if (directories is not null && directories.Any())
            {
                foreach (var dir in directories)
                {
                    CopyDirectory(dir, logTempDir);
                }
            }
        }

        /// <summary>
        /// Recursively copies source into destination/&lt;source name&gt;. The target folder is
        /// created only when source holds files, but Directory.CreateDirectory on a deeper level
        /// creates missing parents, so a folder with no files of its own still appears if any
        /// descendant has files. Folders with no files at any depth are skipped. Example: Api/a.txt
        /// and Api/Jobs/b.txt become &lt;logTempDir&gt;/Api/a.txt and
        /// &lt;logTempDir&gt;/Api/Jobs/b.txt.
        /// </summary>
        void CopyDirectory(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                var dir = new DirectoryInfo(source);
                var files = dir.GetFiles();
                var newDir = Path.Combine(destination, dir.Name);

                if (files is not null && files.Any())
                {
                    Directory.CreateDirectory(newDir);
                    foreach (var file in files)
                    {
                        if (file.Exists)
                        {
                            // File.Copy without overwrite would throw on an existing target; the
                            // freshly created GUID folder keeps targets unique.
                            File.Copy(file.FullName, Path.Combine(newDir, file.Name));
                        }
                    }
                }

                var directories = Directory.GetDirectories(source);

                if (directories is not null && directories.Any())
                {
                    foreach (var dir2 in directories)
                    {
                        CopyDirectory(dir2, newDir);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the loaded-datasets panel. The explicit StateHasChanged re-renders right away, in
        /// addition to the render that follows any EventCallback.
        /// </summary>
        private void CloseShowTenantDialog(bool state)
        {
            ShowLoadedTenants = false;
            StateHasChanged();
        }

        /// <summary>
        /// Only subdirectories are returned, so files lying directly in the log root are not
        /// collected. Temp is excluded with a case-insensitive compare, which works because both
        /// sides are built by Path.Combine from the same root.
        /// </summary>
        private IEnumerable<string> GetLogDirectories(string baseLogDir, string tempDir)
        {
            return Directory.GetDirectories(baseLogDir).Where(s => !s.Equals(tempDir, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// The markup is built by hand. Sequence numbers are fixed per source position, so the
        /// diffing matches the same frame on every render even inside conditional branches and
        /// loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-pt-8 tw-max-w-screen-2xl tw-mx-auto tw-flex-shrink-0 tw-w-full");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-secondary tw-truncate");
            builder.AddContent(10, L["System.Title"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Memory info and actions
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-between tw-max-w-screen-2xl tw-mx-auto tw-flex-shrink-0 tw-w-full tw-pt-8");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-space-x-4 tw-font-Poppins tw-font-medium");
            builder.OpenElement(16, "div");
            // The localized MemoryUsage text must be a format string with two placeholders: used
            // memory first, total second.
            builder.AddContent(17, string.Format(L["System.MemoryUsage"].Value, UsedMemoryGB, TotalMemoryGB));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex tw-items-center tw-space-x-3 tw-flex-shrink-0 tw-items-end");
            // Swaps only the broom button for a spinner; the remove-data-views button next to it
            // stays rendered.
            if (CleaningMemory)
            {
                builder.OpenComponent<SuperLoadingComponent>(21);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", ActionButtonClass);
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnGarbageCollect));
                builder.AddAttribute(25, "title", L["System.CleanMemory"].Value);
                builder.AddMarkupContent(26, "<i class=\"fas fa-broom tw-cursor-pointer group-hover:tw-text-white\"></i>");
                builder.CloseElement();
            }

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", ActionButtonClass);
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnRemoveDataViews));
            builder.AddAttribute(30, "title", L["System.RemoveDataViews"].Value);
            builder.AddMarkupContent(31, "<i class=\"fas fa-trash tw-cursor-pointer group-hover:tw-text-white\"></i>");
            builder.CloseElement();

            if (DownloadingErrorLogs)
            {
                builder.OpenComponent<SuperLoadingComponent>(32);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", ActionButtonClass);
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDownloadErrorLogs));
                builder.AddAttribute(36, "title", L["System.DownloadErrorLogs"].Value);
                builder.AddMarkupContent(37, "<i class=\"fas fa-file-archive tw-cursor-pointer group-hover:tw-text-white\"></i>");
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", ActionButtonClass);
            // No explicit StateHasChanged is needed: an EventCallback bound to this component
            // re-renders it after the callback runs.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowLoadedTenants = true; }));
            builder.AddAttribute(41, "title", L["System.LoadedTenants"].Value);
            builder.AddMarkupContent(42, "<i class=\"fas fa-building tw-cursor-pointer group-hover:tw-text-white\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The panel lists LoadedDatasets, the dataset names resolved in SetLoadedDatasets, not
            // tenant names.
            if (ShowLoadedTenants)
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "tw-max-w-screen-2xl tw-mx-auto tw-w-full tw-pt-4");
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", ActionButtonClass);
                builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseShowTenantDialog(false)));
                builder.AddMarkupContent(84, "<i class=\"fas fa-times tw-cursor-pointer group-hover:tw-text-white\"></i>");
                builder.CloseElement();
                builder.OpenElement(85, "ul");
                // Every list item reuses sequence 86; this is allowed because each iteration emits
                // the same frame shape.
                foreach (var name in LoadedDatasets)
                {
                    builder.OpenElement(86, "li");
                    builder.AddContent(87, name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Dataset grid
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-py-4 tw-w-full tw-max-w-screen-2xl tw-mx-auto tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-hidden");
            // TenantDatasets is null only if the dataset service returned null; the loading
            // component then shows the NoData text in place of the grid.
            if (TenantDatasets != null)
            {
                builder.OpenComponent<SuperDataGrid<TblDataset>>(46);
                builder.AddComponentParameter(47, "Data", TenantDatasets);
                builder.AddComponentParameter(48, "SelectionMode", ESuperDataGridSelectionMode.None);
                builder.AddComponentParameter(49, "AllowFiltering", false);
                builder.AddComponentParameter(50, "AllowSorting", false);
                builder.AddComponentParameter(51, "AllowPaging", false);
                builder.AddComponentParameter(52, "ShowHeader", true);
                builder.AddComponentParameter(53, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<SuperDataGridColumn<TblDataset>>(54);
                    // The first column binds directly to DatasetName through an expression; the
                    // other two build their cells from templates.
                    columns.AddComponentParameter(55, "Expression", (Expression<Func<TblDataset, object>>)(x => x.DatasetName));
                    columns.AddComponentParameter(56, "Title", "Dataset Name");
                    columns.CloseComponent();

                    columns.OpenComponent<SuperDataGridColumn<TblDataset>>(58);
                    columns.AddComponentParameter(59, "Title", "Memory Usage");
                    // The template receives each row's dataset and calls
                    // GetDatasetEstimatedMemoryUsage, so a dataset without a cached log shows
                    // "0.00 MB".
                    columns.AddAttribute(60, "ChildContent", (RenderFragment<TblDataset>)(dataset => cell =>
                    {
                        cell.OpenElement(61, "div");
                        cell.AddContent(62, GetDatasetEstimatedMemoryUsage(dataset));
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<SuperDataGridColumn<TblDataset>>(64);
                    columns.AddComponentParameter(65, "Title", "");
                    columns.AddAttribute(66, "ChildContent", (RenderFragment<TblDataset>)(dataset => cell =>
                    {
                        // Load status is read from LoadedDatasets, which was filled once at
                        // initialization; none of the action handlers refresh it.
                        if (IsDatasetLoaded(dataset))
                        {
                            cell.OpenElement(67, "div");
                            cell.AddAttribute(68, "class", "tw-flex tw-w-full tw-bg-background tw-items-center tw-space-x-4 tw-text-green-500");
                            cell.AddMarkupContent(69, "<i class=\"fas fa-check-circle fa-lg\"></i>");
                            cell.OpenElement(70, "p");
                            cell.AddContent(71, L["System.Loaded"].Value);
                            cell.CloseElement();
                            cell.CloseElement();
                        }
                        else
                        {
                            cell.OpenElement(72, "div");
                            cell.AddAttribute(73, "class", "tw-flex tw-w-full tw-items-center tw-space-x-4 tw-text-danger");
                            cell.AddMarkupContent(74, "<i class=\"fas fa-times-circle fa-lg\"></i>");
                            cell.OpenElement(75, "p");
                            cell.AddContent(76, L["System.NotLoaded"].Value);
                            cell.CloseElement();
                            cell.CloseElement();
                        }
                    }));
                    columns.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SuperLoadingComponent>(77);
                builder.AddComponentParameter(78, "Text", L["System.NoData"].Value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
