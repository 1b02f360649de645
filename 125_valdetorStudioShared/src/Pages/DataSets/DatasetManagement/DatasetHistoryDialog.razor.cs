/*
 * Lets a user browse the stored history snapshots of one dataset, select two of them to compare,
 * and restore the dataset from a chosen snapshot. On initialization the component scans the
 * tenant's history files and keeps those whose path contains the dataset id and a parseable
 * timestamp in parentheses, sorted oldest first. Row clicks feed a two-slot selection that
 * CompareLogs reads, decrypts and diffs. The restore icon opens a confirmation dialog whose
 * confirm handler decrypts the snapshot, saves it as the dataset's data, updates the database row
 * and reloads the project cache. The render tree is built by hand, and the Restoring and
 * CalculatingCompareResults flags decide which panel the body shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Shared.Extensions;
using valdetor.Shared.Helpers;
using valdetor.Engine.Storage;
using valdetor.Engine.FilterAndCalculator.Compare;
using valdetor.IO.Binary;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Status;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement;

/// <summary>
/// Dialog for comparing dataset versions and restoring dataset to a version
/// </summary>
public class DatasetHistoryDialog : ComponentBase
{
    [Inject]
    private ILogger<DatasetHistoryDialog> Log { get; set; }
    [Inject]
    private valdetor.Shared.Services.MessageService MessageService { get; set; }
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public TblDataset Dataset { get; set; }

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public EventCallback<bool> OnCloseDialog { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    /// <summary>
    /// Each entry gets a Guid created during the scan rather than read from storage, so entry
    /// identities last only until the list is rebuilt. The timestamp is parsed from the path, and
    /// the path is the storage key passed to later reads.
    /// </summary>
    public List<(Guid fileId, DateTime dateTime, string path)> HistoryItems { get; private set; }

    /// <summary>
    /// Holds at most two entries in click order. CompareLogs uses the first as the first argument
    /// of the diff and the last as the second.
    /// </summary>
    public List<(Guid fileId, DateTime dateTime, string path)> CompareItems { get; private set; }

    /// <summary>
    /// When null or empty, the body shows the no-results text. When filled, the first two entries
    /// are the compared paths and the remaining entries are the lines of the diff text.
    /// </summary>
    public List<string> CompareResult { get; private set; }

    /// <summary>
    /// Progress label shown by the loading component while Restoring is true. RestoreDataset sets
    /// it to fixed English strings at each stage.
    /// </summary>
    public string RestoreStatus { get; private set; }

    public bool Restoring { get; private set; }

    /// <summary>
    /// Snapshot picked for restore, held from the moment the confirmation dialog opens until it is
    /// confirmed or cancelled.
    /// </summary>
    public (Guid fileId, DateTime dateTime, string path)? CurrentItem { get; private set; }

    public bool RestoreConfirmationDialogVisible { get; private set; }

    /// <summary>
    /// While true, the body shows a spinner instead of results and AddForCompare ignores row
    /// clicks, so the selection cannot change during a comparison.
    /// </summary>
    public bool CalculatingCompareResults { get; set; }

    protected override void OnInitialized()
    {
        try
        {
            // Both lists must exist before the first render because RenderBody reads
            // CompareItems.Count without a null check. The history scan runs only here, so
            // snapshots written later appear only when the component is created again.
            CompareItems = new List<(Guid fileId, DateTime dateTime, string path)>();
            CompareResult = new List<string>();
            GetDatasetHistory();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            this.MessageService.ShowError(ex);
        }
    }
    /// <summary>
    /// Reports closing to the parent with false. Both the dialog's own close event and the footer
    /// Close button use this handler.
    /// </summary>
    private async Task HandleOnCloseNewDialog()
    {
        await OnCloseDialog.InvokeAsync(false);
    }

    /// <summary>
    /// Rebuilds HistoryItems from tenant storage. A file is kept when its path contains the dataset
    /// id and the text Between returns for the parentheses parses exactly as
    /// year_month_day_hour_minute_second with underscores. Any other path is skipped silently.
    /// Failures are logged and shown, leaving whatever list was built so far.
    /// </summary>
    private void GetDatasetHistory()
    {
        try
        {
            var storage = ValdetorStorageHelper.GetTenantStorage();
            // Reset first, so a missing storage or an empty scan leaves an empty list rather than
            // a null one.
            HistoryItems = new List<(Guid fileId, DateTime dateTime, string path)>();

            if (storage != null)
            {
                var allPaths = ValdetorStorageHelper.GetAllDatasetHistoryFiles(ApplicationState.ApplicationStateContainer.CurrentTenant.Name);

                if (allPaths != null && allPaths.Any())
                {
                    // Plain substring match on the id's string form anywhere in the path,
                    // including folder names.
                    var histories = allPaths.Where(x => x.Contains(Dataset.DatasetId.ToString()));
                    if (histories != null && histories.Any())
                    {
                        foreach (var path in histories)
                        {
                            var dateTimeString = path.Between("(", ")");
                            // AssumeUniversal reads the stamp as UTC. Because AdjustToUniversal is
                            // not set, the parsed value comes back converted to the server's local
                            // time, and that local value is what gets displayed.
                            if (!string.IsNullOrEmpty(dateTimeString) && DateTime.TryParseExact(dateTimeString, "yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dateTime))
                            {
                                // A fresh Guid per entry gives each row an identity for the
                                // selection checks, even when two paths carry the same stamp.
                                HistoryItems.Add((Guid.NewGuid(), dateTime, path));
                            }
                        }
                    }
                }
            }

            // Sorted ascending by timestamp so the oldest snapshot is listed first.
            HistoryItems = HistoryItems?.OrderBy(x => x.dateTime).ToList();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            this.MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Toggles a row in the two-slot selection. Clicking a selected row removes it. Clicking a new
    /// row when two are already picked clears both and starts a new pair with that row. Otherwise
    /// the row is appended. For example, with A and B selected, clicking C leaves only C, while
    /// clicking B leaves only A. Any previous diff is discarded first, so results never describe a
    /// pair that is no longer selected.
    /// </summary>
    private async Task AddForCompare((Guid fileId, DateTime dateTime, string path) historyItem)
    {
        try
        {
            // Clicks are dropped while a comparison is running.
            if (CalculatingCompareResults) return;
            CompareResult = null;
            CalculatingCompareResults = false;
            // Yields briefly and re-renders so the cleared result panel is painted before the
            // selection changes.
            await Task.Delay(50);
            StateHasChanged();

            if (CompareItems.Count == 2)
            {
                if (CompareItems.Any(x => x.fileId == historyItem.fileId))
                {
                    // Remove relies on tuple value equality, which matches here because the
                    // clicked row passes the same tuple that is stored in the list.
                    CompareItems.Remove(historyItem);
                    return;
                }
                else
                {
                    // A third distinct pick starts a fresh pair instead of growing the list past
                    // two.
                    CompareItems.Clear();
                }
            }

            if (CompareItems.Any(x => x.fileId == historyItem.fileId))
            {
                CompareItems.Remove(historyItem);
                return;
            }

            if (CompareItems.Count < 2)
            {
                CompareItems.Add(historyItem);
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            this.MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Returns the extra CSS classes that highlight a selected row, or an empty string. Rows are
    /// matched by their per-scan Guid, not by path.
    /// </summary>
    private string IsComapreItemSelected((Guid fileId, DateTime dateTime, string path) historyItem)
    {
        try
        {
            if (CompareItems != null && CompareItems.Any(x => x.fileId == historyItem.fileId))
            {
                return "tw-bg-primary tw-cursor-pointer tw-text-white";
            }

            return string.Empty;
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            this.MessageService.ShowError(ex);
            return string.Empty;
        }
    }

    /// <summary>
    /// A snapshot counts as current when its file name equals the dataset's OriginalFileName,
    /// ignoring case. RestoreDataset sets that field to the restored snapshot's file name, so the
    /// Current badge moves to the restored row.
    /// </summary>
    private bool IsCurrentDataset(string path)
    {
        if (string.Equals(Path.GetFileName(path), Dataset.OriginalFileName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    private void OpenRestoreConfirmationDialog((Guid fileId, DateTime dateTime, string path) historyItem)
    {
        // Stored because the confirmation dialog's confirm callback reads CurrentItem when
        // clicked; it is not tied to the row that opened the dialog.
        CurrentItem = historyItem;
        RestoreConfirmationDialogVisible = true;
    }

    private void CloseRestoreConfirmationDialog()
    {
        CurrentItem = null;
        RestoreConfirmationDialogVisible = false;
    }

    /// <summary>
    /// Runs the restore in stages, updating RestoreStatus and re-rendering between each one: read
    /// the snapshot bytes, unpack them with the tenant key and IV, save them encrypted as the
    /// dataset's current data, read the saved bytes back to measure them, update the database row,
    /// and reload the project cache. Restoring stays true until the end or an error, and the
    /// history list is hidden meanwhile. HistoryItems is not rebuilt afterwards.
    /// </summary>
    private async Task RestoreDataset((Guid fileId, DateTime dateTime, string path) historyItem)
    {
        try
        {
            // Hides the confirmation dialog before the long work begins; CurrentItem keeps its
            // value.
            RestoreConfirmationDialogVisible = false;
            Restoring = true;
            // Each short delay yields to the renderer so the new status text is painted before the
            // next long step starts.
            await Task.Delay(10);
            StateHasChanged();

            RestoreStatus = "Fetching File";
            await Task.Delay(10);
            StateHasChanged();

            var storage = ValdetorStorageHelper.GetTenantStorage();
            var tenant = ApplicationState.ApplicationStateContainer.CurrentTenant;

            var binaryData = await storage.ReadAllBytesAsync(tenant.Name, historyItem.path);

            // A null read is treated as a missing file and aborts before anything is written or
            // updated.
            if (binaryData == null)
            {
                this.MessageService.ShowError("File not found.");
                Restoring = false;
                await Task.Delay(10);
                StateHasChanged();
                return;
            }

            RestoreStatus = "Restoring Dataset";
            await Task.Delay(10);
            StateHasChanged();

            // A missing key or IV throws into the catch below, which shows the error and clears
            // Restoring.
            ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey);
            ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv);

            var log = BinaryHelper.LoadFromPackedArray(binaryData, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
            // Overwrites the dataset's stored data with the unpacked snapshot. The next step reads
            // back what is written here.
            await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, Dataset.ProjectId, Dataset.DatasetId, log, tenant.AesEncryptionKey);

            // Read back only to record the stored size; a null result records a size of zero.
            var newMzpBytes = await ValdetorStorageHelper.LoadDatasetEncryptedBytesAsync(tenant.Name, Dataset.ProjectId, Dataset.DatasetId);

            RestoreStatus = "Updating Dataset";
            await Task.Delay(10);
            StateHasChanged();

            // Points OriginalFileName at the snapshot so IsCurrentDataset marks that row as
            // current on the next render.
            Dataset.OriginalFileName = Path.GetFileName(historyItem.path);
            Dataset.OriginalFileSize = 0;
            Dataset.BinaryFileSize = newMzpBytes?.Length ?? 0;
            Dataset.FormatVersion = 3;
            Dataset.MigrationError = null;
            DbService.Database.Datasets.UpdateDataset(Dataset);

            RestoreStatus = "Reloading Tenant";
            await Task.Delay(10);
            StateHasChanged();
            // Refreshes the cached project for the current user, role and project so other views
            // see the restored data.
            await ValdetorCache.ReloadProject(ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentRoleName(), ApplicationState.GetCurrentProject().ProjectId);
            RestoreStatus = "Restore Complete";
            await Task.Delay(50);
            StateHasChanged();
            Restoring = false;
            await Task.Delay(50);
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            this.MessageService.ShowError(ex);
            Restoring = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Diffs the two selected snapshots. Both are read from tenant storage and unpacked with the
    /// tenant key and IV, then their CaseView values go to CompareTwoLogs. The result text is split
    /// into lines and placed after the two file paths, and RenderBody shows one line per row. Each
    /// failure path shows a message, resets the busy flag and re-renders.
    /// </summary>
    private async Task CompareLogs()
    {
        try
        {
            CompareResult = null;
            // Raises the busy flag first, so the spinner shows and AddForCompare ignores clicks
            // for the whole comparison.
            CalculatingCompareResults = true;
            await Task.Delay(50);
            StateHasChanged();

            // Rejects zero or one selection. AddForCompare keeps the count at two or fewer, and
            // the Compare button is visible only at exactly two.
            if (CompareItems == null || !CompareItems.Any() || CompareItems.Count == 1)
            {
                this.MessageService.ShowError("Please Select 2 valid items to compare.");
                CompareResult = null;
                CalculatingCompareResults = false;
                await Task.Delay(50);
                StateHasChanged();
                return;
            }

            var tenantStorage = ValdetorStorageHelper.GetTenantStorage();

            var binaryFile1 = await tenantStorage.ReadAllBytesAsync(ApplicationState.ApplicationStateContainer.CurrentTenant.Name, CompareItems.First().path);
            if (binaryFile1 == null)
            {
                this.MessageService.ShowError("Cannot generate Binary file for " + Path.GetFileName(CompareItems.First().path));
                CompareResult = null;
                CalculatingCompareResults = false;
                await Task.Delay(50);
                StateHasChanged();
                return;
            }

            var binaryFile2 = await tenantStorage.ReadAllBytesAsync(ApplicationState.ApplicationStateContainer.CurrentTenant.Name, CompareItems.Last().path);
            if (binaryFile2 == null)
            {
                this.MessageService.ShowError("Cannot generate Binary file for " + Path.GetFileName(CompareItems.Last().path));
                CompareResult = null;
                CalculatingCompareResults = false;
                await Task.Delay(50);
                StateHasChanged();
                return;
            }

            var file1Log = BinaryHelper.LoadFromPackedArray(binaryFile1, ApplicationState.ApplicationStateContainer.CurrentTenant.AesEncryptionKey, ApplicationState.ApplicationStateContainer.CurrentTenant.AesEncryptionIv);
            var file2Log = BinaryHelper.LoadFromPackedArray(binaryFile2, ApplicationState.ApplicationStateContainer.CurrentTenant.AesEncryptionKey, ApplicationState.ApplicationStateContainer.CurrentTenant.AesEncryptionIv);
            // If either unpack returns null, control falls through to the generic comparison
            // error.
            if (file1Log != null && file2Log != null)
            {
                var result = valdetor.Engine.FilterAndCalculator.Compare.CompareLogs.CompareTwoLogs(file1Log.CaseView, file2Log.CaseView);
                CompareResult = new List<string>();
                CompareResult.Add(CompareItems.First().path);
                CompareResult.Add(CompareItems.Last().path);
                // StringSplitOptions.None keeps empty lines, so blank lines in the diff text
                // become empty rows.
                CompareResult.AddRange(result.ToString().Split(Environment.NewLine, StringSplitOptions.None).ToList());
                CalculatingCompareResults = false;
                await Task.Delay(50);
                StateHasChanged();
                return;
            }

            this.MessageService.ShowError("Error comparing logs.");
            // CompareResult is still null from the start of the method on this path, so it stays
            // null and the no-results text shows.
            CompareResult?.Clear();
            CalculatingCompareResults = false;
            await Task.Delay(50);
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            this.MessageService.ShowError(ex);
            CalculatingCompareResults = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Uses the short date and short time pattern "g" of the tenant's culture code. When there is
    /// no application state or no tenant id, it falls back to en-US.
    /// </summary>
    private string FormatDateTime(DateTime dateTime)
    {
        var tenantId = ApplicationState?.GetCurrentTenantId();
        var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(tenantId.HasValue
            ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
            : "en-US");
        return dateTime.ToString("g", cultureInfo);
    }

    /// <summary>
    /// Renders the main dialog with its header, body and footer fragments. The restore confirmation
    /// dialog is added after it only while RestoreConfirmationDialogVisible is true. The sequence
    /// numbers are fixed literals per call site, and the fragments continue the same numeric range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "70%");
        builder.AddComponentParameter(2, "Height", "85%");
        builder.AddComponentParameter(3, "IsDialogShown", Visible);
        builder.AddComponentParameter(4, "HideCloseButton", true);
        builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseNewDialog));
        builder.AddComponentParameter(6, "Header", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(10, "Body", (RenderFragment)RenderBody);
        builder.AddComponentParameter(91, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();

        if (RestoreConfirmationDialogVisible)
        {
            // With no CurrentItem, GetValueOrDefault yields a default tuple whose path is null,
            // and GetFileNameWithoutExtension returns null for null input.
            var fileName = Path.GetFileNameWithoutExtension(CurrentItem.GetValueOrDefault().path);

            builder.OpenComponent<SuperConfirmationDialog>(100);
            builder.AddComponentParameter(101, "IsDialogShown", RestoreConfirmationDialogVisible);
            builder.AddComponentParameter(102, "OnCancelClick", EventCallback.Factory.Create(this, CloseRestoreConfirmationDialog));
            // The lambda reads CurrentItem when clicked, so it restores the item most recently
            // opened for confirmation.
            builder.AddComponentParameter(103, "OnConfirmClick", EventCallback.Factory.Create(this, () => RestoreDataset(CurrentItem.GetValueOrDefault())));
            builder.AddComponentParameter(104, "Title", L["Dataset.RestoreDataset"].Value);
            builder.AddComponentParameter(105, "Width", "30%");
            builder.AddComponentParameter(106, "Text", "Are you sure you want to restore dataset to version, " + fileName + "?");
            builder.CloseComponent();
        }
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-text-headertext tw-font-bold tw-text-2xl");
        builder.AddContent(9, L["Dataset.DatasetHistory"].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Shows one of three states: a message when Dataset is null, the loading panel during a
    /// restore, or the history table with the difference panel below it.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        if (Dataset == null)
        {
            builder.AddMarkupContent(90, "<div class=\"tw-flex tw-items-center tw-justify-center tw-text-lg tw-font-bold tw-font-Poppins tw-text-primary\">Dataset cannot be null.</div>");
            return;
        }

        if (Restoring)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-w-full tw-h-full tw-items-center tw-justify-center");
            builder.OpenComponent<SuperLoadingComponent>(13);
            builder.AddComponentParameter(14, "Text", RestoreStatus);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-h-full tw-overflow-y-auto tw-w-full");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tw-font-Poppins tw-font-medium tw-mb-4");
        builder.AddContent(19, L["Dataset.SelectTwoToCompare"].Value);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-flex tw-flex-1 tw-flex-col tw-h-full tw-overflow-y-auto");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", " tw-flex tw-flex-col tw-font-semibold tw-text-headertext tw-w-full tw-pb-2 tw-border-b-2 tw-border-primary");
        // The column header row is omitted when the history scan never produced a list.
        if (HistoryItems != null)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "tw-flex tw-w-ful");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "tw-w-3/5 tw-flex-shrink-0");
            builder.AddContent(29, L["Label.Name"].Value);
            builder.CloseElement();
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "tw-flex-1");
            builder.AddContent(33, L["Label.Modified"].Value);
            builder.CloseElement();
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "tw-flex tw-justify-end tw-w-1/7");
            builder.AddContent(37, L["Dataset.Restore"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", " tw-flex tw-space-y-1 tw-flex-col tw-text-sm tw-font-semibold tw-text-headertext tw-w-full tw-py-2");
        if (HistoryItems != null)
        {
            foreach (var item in HistoryItems)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "tw-flex tw-p-2 tw-w-full hover:tw-bg-containerwrapper-alternate hover:tw-text-headertext tw-cursor-pointer " + IsComapreItemSelected(item));
                // The foreach variable is a fresh copy in each iteration, so each row's handler
                // receives its own tuple.
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddForCompare(item)));

                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "tw- flex tw-items-center tw-w-3/5 tw-flex-shrink-0");
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "tw-pr-4");
                // Every row shows the dataset's name. Rows differ only by their timestamp and the
                // Current badge.
                builder.AddContent(48, Dataset.DatasetName);
                builder.CloseElement();
                if (IsCurrentDataset(item.path))
                {
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "tw-rounded tw-px-1 tw-text-tiny tw-bg-secondary tw-text-white tw-font-semibold");
                    builder.AddContent(51, L["Label.Current"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "tw-flex-1");
                builder.AddContent(55, FormatDateTime(item.dateTime));
                builder.CloseElement();

                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "tw-flex tw-justify-end tw-w-1/7 tw-cursor-pointer hover:tw-text-primary");
                // Opens the confirmation dialog for this row; the restore itself waits for the
                // confirm click.
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRestoreConfirmationDialog(item)));
                builder.AddMarkupContent(60, "<i class=\"fas fa-history\"></i>");
                builder.CloseElement();

                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", " tw-flex tw-w-full tw-pb-2 tw-border-b-2 tw-border-primary tw-space-x-4 tw-mb-2");

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "tw-font-semibold tw-text-headertext");
        builder.AddContent(66, L["Dataset.Difference"].Value);
        builder.CloseElement();

        builder.OpenElement(68, "div");
        // Clear Selection is hidden with CSS rather than removed when nothing is selected, so the
        // surrounding layout keeps its spacing.
        builder.AddAttribute(69, "class", "tw-rounded tw-bg-primary tw-text-white tw-px-2 tw-py-1 tw-text-tiny tw-font-medium tw-flex tw-items-center tw-justify-center tw-w-max tw-cursor-pointer  " + (CompareItems.Count > 0 ? "tw-visible" : "tw-invisible"));
        builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // Clears the pair and any shown diff. The event callback re-renders the component
            // afterwards, which shows the change.
            CompareItems.Clear();
            CompareResult = null;
        }));
        builder.OpenElement(71, "span");
        builder.AddContent(72, L["Dataset.ClearSelection"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(74, "div");
        // Compare is visible only when exactly two rows are selected.
        builder.AddAttribute(75, "class", "tw-rounded tw-bg-primary tw-text-white tw-px-2 tw-py-1 tw-text-tiny tw-font-medium tw-flex tw-items-center tw-justify-center tw-w-max tw-cursor-pointer  " + (CompareItems.Count == 2 ? "tw-visible" : "tw-invisible"));
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompareLogs));
        builder.OpenElement(77, "span");
        builder.AddContent(78, L["Dataset.Compare"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The spinner takes precedence over results. An empty result list shows the no-results
        // text, the same as null.
        if (CalculatingCompareResults)
        {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "tw-flex tw-w-full tw-flex-1 tw-items-center tw-justify-center");
            builder.OpenComponent<SuperLoadingComponent>(81);
            builder.AddComponentParameter(82, "Text", L["Dataset.Calculating"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (CompareResult != null && CompareResult.Any())
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "tw-flex tw-flex-col tw-flex-1 tw-text-sm tw-font-semibold tw-text-headertext tw-px-2 tw-overflow-auto");
            // Every result line gets the same sequence number inside the loop. This is the usual
            // pattern for repeated content, with no keys set.
            foreach (var line in CompareResult)
            {
                builder.OpenElement(85, "div");
                builder.AddContent(86, line);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "tw-flex tw-flex-1 tw-text-sm tw-font-semibold tw-text-headertext tw-px-2");
            builder.AddContent(89, L["Dataset.NoResults"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Footer with a single Close button wired to the same close handler as the dialog itself.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
        builder.OpenComponent<SuperButton>(94);
        builder.AddComponentParameter(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseNewDialog));
        builder.AddComponentParameter(96, "ButtonStyle", ButtonStyle.Outline);
        builder.AddComponentParameter(97, "ButtonClassColor", "danger");
        builder.AddComponentParameter(98, "ChildContent", (RenderFragment)(content => content.AddContent(99, L["Action.Close"].Value)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
