/*
 * Blazor dialog that downloads a dataset as a file, with optional anonymization of columns the
 * user picks. After the first render it logs the start and loads the dataset's log through the
 * cache to build a sorted list of columns the user can pick. Ticking column checkboxes fills a set
 * of names. The Download button runs DownloadDataset, which either unpacks the stored encrypted
 * original or writes the loaded log's case view as CSV. A cancellation source with a five-minute
 * timeout exists only while a download runs, and the cancel handler or Dispose can cancel it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.Studio.Shared.Layout;
using System.Threading.Tasks;
using valdetor.Actions;
using valdetor.Engine.IO.Csv;
using valdetor.Shared;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using valdetor.Compress;
using System.Threading;
using valdetor.Studio.TenantCache;
using SpinnerComponent = valdetor.Shared.Components.Spinner.Spinner;


namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement;

public class DatasetDownloadDialog : ComponentBase, IDisposable
{
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Visible is a parent parameter that the cancel handler also sets to false locally before
    /// raising OnClose.
    /// </summary>
    [Parameter] public bool Visible { get; set; } = false;
    [Parameter] public TblDataset Dataset { get; set; }
    [Parameter] public EventCallback<Exception> OnException { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }


    /// <summary>
    /// Stays empty until LoadData finishes, and while it is empty the body shows a spinner in place
    /// of the column list.
    /// </summary>
    private IEnumerable<string> DownloadDatasetColumnNames { get; set; } = Enumerable.Empty<string>();
    private bool DownloadDatasetAnonymize { get; set; }
    /// <summary>
    /// Only read when DownloadDatasetAnonymize is true; as a set, ticking the same column twice
    /// keeps one entry.
    /// </summary>
    private HashSet<string> DownloadDatasetColumnsToAnonymize { get; set; } = new HashSet<string>();

    [Inject] protected ActionLogScopedService ActionLogScoped { get; set; }
    [Inject] public ExportDataService ExportDataService { get; set; }
    [Inject] public MessageService MessageService { get; set; }


    /// <summary>
    /// Created in HandleOnDownloadDialogUpdate and disposed and nulled in its finally block, so
    /// outside a download the null-conditional Cancel calls do nothing.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    protected override void OnInitialized()
    {
        DownloadDatasetColumnsToAnonymize = new HashSet<string>();
        DownloadDatasetColumnNames = Enumerable.Empty<string>();
    }

    // on after first render
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once, after the first render, so the dialog can show before the log is
        // loaded.
        if (firstRender)
        {
            try
            {
                ActionLogScoped.LogSimpleAction("DownloadBegin", "OnAfterRenderAsync", "Dataset", Dataset?.DatasetId, Dataset?.DatasetName);
                await LoadData();
                // Yields once, then asks for a re-render, since finishing OnAfterRenderAsync does
                // not re-render the component by itself.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Failures in logging or loading go to the parent's OnException callback instead
                // of propagating out of the render cycle.
                await OnException.InvokeAsync(ex);
            }
        }
    }

    private async Task LoadData()
    {
        var superLog = await ValdetorCache.GetOrLoadLogAsync(Dataset);
        var columnNames = new List<string>();

        // Only visible case columns that are neither calculated nor derived can be picked.
        var caseTableColumns = superLog.CaseTable.ColumnList.Where(p => !p.Hidden && p.IsCalculated == false && p.IsDerived == false).Select(p => p.ColumnName);
        if (caseTableColumns != null)
        {
            foreach (var columnName in caseTableColumns)
            {
                // Null names are skipped so the list holds only real column names.
                if (columnName != null)
                {
                    columnNames.Add(columnName);
                }
            }
        }

        // Event columns use the same filter, and also drop any name containing "_Activity".
        var eventTableColumns = superLog.EventTable.ColumnList
            .Where(p => !p.Hidden
                && p.IsCalculated == false
                && p.IsDerived == false
                && !p.ColumnName.Contains("_Activity"))
            .Select(p => p.ColumnName);
        if (eventTableColumns != null)
        {
            foreach (var columnName in eventTableColumns)
            {
                if (columnName != null)
                {
                    columnNames.Add(columnName);
                }
            }
        }

        // Case and event names are merged and then sorted, so a name in both tables appears twice;
        // for example case ["Region"] plus event ["Amount","Region"] gives "Amount", "Region",
        // "Region".
        DownloadDatasetColumnNames = columnNames.OrderBy(x => x);
    }

    /// <summary>
    /// Used by the Cancel button, by the dialog's own close, and after a successful download to
    /// close the dialog.
    /// </summary>
    private async Task HandleOnDownloadDialogCancel()
    {
        _cancellationTokenSource?.Cancel();
        Visible = false;
        await OnClose.InvokeAsync();
    }

    private async Task HandleDownloadDatasetColumnOnCheckboxChanged(ChangeEventArgs args, string columnName)
    {
        try
        {
            // The checkbox value arrives as text; true adds the column, false removes it, and text
            // that does not parse changes nothing.
            if (bool.TryParse(args.Value?.ToString(), out var shouldAnonymize))
            {
                if (shouldAnonymize)
                {
                    DownloadDatasetColumnsToAnonymize.Add(columnName);
                }
                else
                {
                    if (DownloadDatasetColumnsToAnonymize.Contains(columnName))
                    {
                        DownloadDatasetColumnsToAnonymize.Remove(columnName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await OnException.InvokeAsync(ex);
        }
    }

    private async Task HandleOnDownloadDialogUpdate()
    {
        // The log item started here receives exactly one outcome from the branches below.
        var item = ActionLogScoped.StartLogAction("Download", "DatasetDownloadDialog.HandleOnDownloadDialogUpdate", "Dataset", Dataset?.DatasetId, Dataset?.DatasetName);
        try
        {
            // The token only reaches the CSV-writing branch, so reading and unpacking the stored
            // original is not bounded by this timeout.
            _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5)); // Set timeout for export operation
            await DownloadDataset(Dataset);
            // Closing through the cancel handler after success is harmless, since nothing is left
            // to cancel.
            await HandleOnDownloadDialogCancel();
            ActionLogScoped.OutcomeSuccess(item);
        }
        catch (OperationCanceledException)
        {
            // A timeout or user cancel is logged as an error and shown as a warning, and the
            // dialog stays open.
            ActionLogScoped.OutcomeError(item, new Exception("Export operation was cancelled"));
            MessageService?.ShowWarning("Export operation was cancelled");
        }
        catch (Exception ex)
        {
            ActionLogScoped.OutcomeError(item, ex);
            await OnException.InvokeAsync(ex);
        }
        finally
        {
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    private async Task DownloadDataset(TblDataset dataset)
    {
        // The tenant supplies the storage name and the AES key and IV used to unpack the stored
        // original.
        var tenant = ApplicationState.ApplicationStateContainer.CurrentTenant;
        byte[]? fileBytes;

        var fileStorage = ValdetorStorageHelper.GetTenantStorage();
        var fileName =
            DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(dataset.ProjectId, dataset.DatasetId);
        // The stored original holds the raw values, so an anonymized download is written from the
        // loaded log instead.
        if (!DownloadDatasetAnonymize && fileStorage.FileExists(tenant.Name, fileName))
        {
            var encryptedBytes = await fileStorage.ReadAllBytesAsync(tenant.Name, fileName);
            // Unpacking with the tenant's key and IV yields the file bytes as they were first
            // uploaded.
            fileBytes = CompressAndEncryptHelper.UnpackArray(
                encryptedBytes,
                tenant.AesEncryptionKey, tenant.AesEncryptionIv);
        }
        else
        {
            // Reached when anonymizing, or when no stored original exists for this dataset.
            var superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
            if (DownloadDatasetAnonymize)
            {
                // If anonymize is ticked but no column is selected, the CSV is written from the
                // log unchanged, not from the stored original.
                foreach (var columnName in DownloadDatasetColumnsToAnonymize)
                {
                    superLog.AnonymizeColumn(columnName);
                }
            }
            var csv = new CsvHelper();
            var cancellationToken = _cancellationTokenSource?.Token ?? CancellationToken.None;
            // Only the case view is exported, and cancellation or timeout here raises
            // OperationCanceledException to the caller.
            fileBytes = await csv.WriteToCsvMemoryArrayAsync(superLog.CaseView, cancellationToken);
        }

        // A missing service or null bytes shows an error message instead of throwing.
        if (ExportDataService != null && fileBytes != null)
        {
            // The download keeps the dataset's original file name even when the content is the
            // generated CSV.
            await ExportDataService.Download(fileBytes, dataset.OriginalFileName);
        }
        else
        {
            MessageService?.ShowError("Unable to export data.");
        }
    }

    public void Dispose()
    {
        // Cancels any export still running when the component is removed.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders;
    /// keep each one constant when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "40%");
        // Dialog visibility follows the Visible parameter.
        builder.AddComponentParameter(2, "IsDialogShown", Visible);
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnDownloadDialogCancel));
        builder.AddAttribute(4, "Header", (RenderFragment)RenderHeader);
        builder.AddAttribute(8, "Body", (RenderFragment)RenderBody);
        builder.AddAttribute(46, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
        builder.AddContent(7, L["Dataset.DownloadDataset"].Value);
        builder.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "form-check");
        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", "checkbox");
        builder.AddAttribute(15, "class", "form-check-input");
        builder.AddAttribute(16, "id", "anonymizeDataset");
        builder.AddAttribute(17, "checked", BindConverter.FormatValue(DownloadDatasetAnonymize));
        // The binder writes the parsed bool back to DownloadDatasetAnonymize, and the following
        // call marks "checked" as updated by this event.
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => DownloadDatasetAnonymize = value, DownloadDatasetAnonymize));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(19, " ");
        builder.OpenElement(20, "label");
        builder.AddAttribute(21, "class", "form-check-label");
        builder.AddAttribute(22, "for", "anonymizeDataset");
        builder.AddContent(23, L["Dataset.AnonymizeDataset"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // The column picker appears only while anonymize is ticked; an empty name list, whether
        // still loading or with no eligible columns, shows the spinner.
        if (DownloadDatasetAnonymize)
        {
            if (DownloadDatasetColumnNames?.Any() == true)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-flex tw-flex-col tw-w-full tw-h-80 mt-4");
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "tw-font-Poppins tw-font-semibold tw-text-headertext tw-text-md tw-ml-6");
                builder.AddContent(28, L["Dataset.ColumnsToAnonymize"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(29, " ");
                builder.OpenElement(30, "ul");
                builder.AddAttribute(31, "class", "tw-overflow-y-auto tw-flex-1");
                foreach (var columnName in DownloadDatasetColumnNames)
                {
                    builder.OpenElement(32, "li");
                    builder.AddAttribute(33, "class", "tw-flex tw-space-x-2 tw-items-center tw-border-b  tw-py-2");
                    builder.OpenElement(34, "input");
                    builder.AddAttribute(35, "type", "checkbox");
                    // The ticked state is rebuilt from the selection set on every render.
                    builder.AddAttribute(36, "checked", DownloadDatasetColumnsToAnonymize.Any(x => x.Equals(columnName)));
                    // Each handler captures its own loop's columnName, so each checkbox toggles
                    // only its own column.
                    builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleDownloadDatasetColumnOnCheckboxChanged(args, columnName)));
                    builder.CloseElement();
                    builder.AddMarkupContent(38, " ");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "tw-font-Poppins tw-text-md tw-text-headertext");
                    builder.AddContent(41, columnName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "tw-flex tw-w-full tw-h-full tw-items-center tw-justify-center");
                builder.OpenComponent<SpinnerComponent>(44);
                builder.AddComponentParameter(45, "Visible", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
        builder.OpenComponent<SuperButton>(49);
        // Download runs the whole export and logging flow in HandleOnDownloadDialogUpdate.
        builder.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDownloadDialogUpdate));
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(content => content.AddContent(52, L["Action.Download"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(53, " ");
        builder.OpenElement(54, "button");
        builder.AddAttribute(55, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
        // Shares the close path with the dialog's own close callback, so it also cancels a running
        // export.
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDownloadDialogCancel));
        builder.AddContent(57, L["Action.Cancel"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

}
