/*
 * Renders a large dialog for one group of suspected duplicate invoices, building the Blazor render
 * tree by hand: three summary cards, an action bar and a table with one row per case in the group.
 * After the first render, SetGrid pulls the group's cases from the calculator, reads the group
 * total from the first case and builds the visible column list. While that runs, the RefreshGrid
 * flag swaps the table for a loading indicator. Row checkboxes feed SelectedRows, which enables
 * the row actions, and double-clicking a cell publishes a single-row case view on the session bus.
 * The two resolve actions write outcome, resolver and UTC time values straight into the case rows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.DisplayMapper;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Dropdown;
using valdetor.Super.Components.Status;
using valdetor.Types.Formatters;
using valdetor.Types.Formatters.Number;
using System.Globalization;

namespace valdetor.CalculatorViews.Advanced.DuplicateInvoices;

/// <summary>
/// Parameters are set before OnInitialized, which only validates them. Loading, column ordering and
/// the row actions run later, from OnAfterRenderAsync and from button, checkbox and cell events.
/// </summary>
public class DuplicateInvoicesGroupDetailsDialog : ComponentBase
{
    /// <summary>
    /// Inline SVG markup added as raw markup on the group name card. The other two icon constants
    /// are used the same way on the value card and the invoice-count card.
    /// </summary>
    private const string GroupIcon = "<svg clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" fill=\"currentColor\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m2.394 15.759s7.554 4.246 9.09 5.109c.165.093.333.132.492.132.178 0 .344-.049.484-.127 1.546-.863 9.155-5.113 9.155-5.113.246-.138.385-.393.385-.656 0-.566-.614-.934-1.116-.654 0 0-7.052 3.958-8.539 4.770-.211.115-.444.161-.722.006-1.649-.928-8.494-4.775-8.494-4.775-.502-.282-1.117.085-1.117.653 0 .262.137.517.382.655zm0-3.113s7.554 4.246 9.09 5.109c.165.093.333.132.492.132.178 0 .344-.049.484-.127 1.546-.863 9.155-5.113 9.155-5.113.246-.138.385-.393.385-.656 0-.566-.614-.934-1.116-.654 0 0-7.052 3.958-8.539 4.77-.211.115-.444.161-.722.006-1.649-.928-8.494-4.775-8.494-4.775-.502-.282-1.117.085-1.117.653 0 .262.137.517.382.655zm10.271-9.455c-.246-.128-.471-.191-.692-.191-.223 0-.443.065-.675.191l-8.884 5.005c-.276.183-.414.444-.414.698 0 .256.139.505.414.664l8.884 5.006c.221.133.447.203.678.203.223 0 .452-.065.689-.203l8.884-5.006c.295-.166.451-.421.451-.68 0-.25-.145-.503-.451-.682zm-8.404 5.686 7.721-4.349 7.72 4.349-7.72 4.35z\" fill-rule=\"nonzero\"></path></svg>";

    private const string ValueIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M17 12c-3.313 0-6 2.687-6 6s2.687 6 6 6 6-2.687 6-6-2.687-6-6-6zm.5 8.474v.526h-.5v-.499c-.518-.009-1.053-.132-1.5-.363l.228-.822c.478.186 1.114.383 1.612.27.574-.13.692-.721.057-1.005-.465-.217-1.889-.402-1.889-1.622 0-.681.52-1.292 1.492-1.425v-.534h.5v.509c.362.01.768.073 1.221.21l-.181.824c-.384-.135-.808-.257-1.222-.232-.744.043-.81.688-.29.958.856.402 1.972.7 1.972 1.773.001.858-.672 1.315-1.5 1.432zm1.624-10.179c1.132-.223 2.162-.626 2.876-1.197v.652c0 .499-.386.955-1.007 1.328-.581-.337-1.208-.6-1.869-.783zm-2.124-5.795c2.673 0 5-1.007 5-2.25s-2.327-2.250-5-2.250c-2.672 0-5 1.007-5 2.25s2.328 2.25 5 2.25zm.093-2.009c-.299-.09-1.214-.166-1.214-.675 0-.284.334-.537.958-.593v-.223h.321v.211c.234.005.494.03.784.09l-.116.342c-.221-.051-.467-.099-.708-.099l-.072.001c-.482.02-.521.287-.188.399.547.169 1.267.292 1.267.74 0 .357-.434.548-.967.596v.22h-.321v-.208c-.328-.003-.676-.056-.962-.152l.147-.343c.244.063.552.126.828.126l.208-.014c.369-.053.443-.3.035-.418zm-11.093 13.009c1.445 0 2.775-.301 3.705-.768.311-.69.714-1.329 1.198-1.899-.451-1.043-2.539-1.833-4.903-1.833-2.672 0-5 1.007-5 2.25s2.328 2.25 5 2.25zm.093-2.009c-.299-.09-1.214-.166-1.214-.675 0-.284.335-.537.958-.593v-.223h.321v.211c.234.005.494.03.784.09l-.117.342c-.22-.051-.466-.099-.707-.099l-.072.001c-.482.02-.52.287-.188.399.547.169 1.267.292 1.267.74 0 .357-.434.548-.967.596v.22h-.321v-.208c-.329-.003-.676-.056-.962-.152l.147-.343c.244.063.552.126.828.126l.208-.014c.368-.053.443-.3.035-.418zm4.003 8.531c-.919.59-2.44.978-4.096.978-2.672 0-5-1.007-5-2.25v-.652c1.146.918 3.109 1.402 5 1.402 1.236 0 2.499-.211 3.549-.611.153.394.336.773.547 1.133zm-9.096-3.772v-.651c1.146.917 3.109 1.401 5 1.401 1.039 0 2.094-.151 3.028-.435.033.469.107.926.218 1.37-.888.347-2.024.565-3.246.565-2.672 0-5-1.007-5-2.25zm0-2.5v-.652c1.146.918 3.109 1.402 5 1.402 1.127 0 2.275-.176 3.266-.509-.128.493-.21 1.002-.241 1.526-.854.298-1.903.483-3.025.483-2.672 0-5-1.007-5-2.25zm11-11v-.652c1.146.918 3.109 1.402 5 1.402 1.892 0 3.854-.484 5-1.402v.652c0 1.243-2.327 2.25-5 2.25-2.672 0-5-1.007-5-2.25zm0 5v-.652c.713.571 1.744.974 2.876 1.197-.661.183-1.287.446-1.868.783-.622-.373-1.008-.829-1.008-1.328zm0-2.5v-.651c1.146.917 3.109 1.401 5 1.401 1.892 0 3.854-.484 5-1.401v.651c0 1.243-2.327 2.25-5 2.25-2.672 0-5-1.007-5-2.25z\"></path></svg>";

    private const string InvoicesIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M21 2h-19v19h-2v-21h21v2zm3 2v20h-20v-20h20zm-2 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-6l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-1.93v16h16v-16zm-3 6h-10v1h10v-1zm0 3h-10v1h10v-1zm0 3h-10v1h10v-1z\"></path></svg></svg>";

    /// <summary>
    /// Supplies the case table used for single-row views and the log whose column metadata decides
    /// which columns appear and how they are formatted. A null value sets Error during
    /// initialization.
    /// </summary>
    [Parameter]
    public SuperCaseView? CaseView { get; set; }

    /// <summary>
    /// Name of the group whose cases are loaded, also shown on the first summary card. A blank or
    /// whitespace value sets Error.
    /// </summary>
    [Parameter]
    public string? CurrentGroupName { get; set; }

    /// <summary>
    /// Provides the vendor, invoice and due-date column names that join the fixed column set, and
    /// the invoice amount column that is formatted with two decimals.
    /// </summary>
    [Parameter]
    public CalculatorDuplicateInvoices? Calculator { get; set; }

    /// <summary>
    /// Written into InvDup_ResolvedBy by both resolve actions.
    /// </summary>
    [Parameter]
    public string? UserDisplayName { get; set; }

    /// <summary>
    /// Raised by the dialog's own close event and by the Close button. The dialog is rendered with
    /// IsDialogShown always true, so hiding it is up to the handler.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised after every case in the group has been marked as not a duplicate. This path does not
    /// reload the grid, so any refresh is up to the handler.
    /// </summary>
    [Parameter]
    public EventCallback OnSetNotDuplicate { get; set; }

    [Inject]
    public MessageService? MessageService { get; set; }

    /// <summary>
    /// Carries ShowDataDialogEvent when a cell is double-clicked. When it is null, the double-click
    /// publishes nothing.
    /// </summary>
    [Inject]
    public ISessionBus? SessionBus { get; set; }

    /// <summary>
    /// Its BrowserLocal value builds the CultureInfo handed to the factory-made cell formatters.
    /// </summary>
    [Inject]
    public required SharedComponentData ComponentData { get; set; }

    /// <summary>
    /// Set by OnInitialized when a required parameter is missing. BuildRenderTree still opens the
    /// dialog and only adds an error marker after it, and OnAfterRenderAsync does not read this
    /// flag.
    /// </summary>
    public bool Error { get; private set; } = false;

    /// <summary>
    /// While true, BuildDialogContent renders a loading indicator in place of the table. Toggling
    /// it therefore removes the table from the render tree and builds it again on a later render.
    /// </summary>
    public bool RefreshGrid { get; private set; } = false;

    /// <summary>
    /// Cases of the current group, assigned by SetGrid. Null until the first load and whenever the
    /// lookup returns null.
    /// </summary>
    public SuperCaseRow[]? DuplicateCases { get; private set; }

    /// <summary>
    /// Formatter chosen by the most recent GetSuperRowValue call. It carries over between cells, so
    /// a cell whose column yields no display type is formatted with whatever the previous cell
    /// used.
    /// </summary>
    public IDisplayFormatter? DisplayFormatter { get; private set; }

    /// <summary>
    /// Only validates parameters; data loading waits for OnAfterRenderAsync. The group name check
    /// runs only when CaseView is present.
    /// </summary>
    protected override void OnInitialized()
    {
        if (CaseView == null)
        {
            Error = true;
            return;
        }

        if (string.IsNullOrWhiteSpace(CurrentGroupName))
        {
            Error = true;
            return;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after the first render only. SetGrid already ends with RefreshGrid false, so the
        // steps below show the loading indicator again for about 100 ms and then render the table
        // afresh.
        if (firstRender)
        {
            await SetGrid();

            RefreshGrid = true;

            await Task.Delay(100);
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher after the delay, which
            // is needed because the code resumes after an await.
            await InvokeAsync(StateHasChanged);

            RefreshGrid = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Formatted total of the group, taken from the first case's InvDup_GroupValue and shown on the
    /// second summary card.
    /// </summary>
    public string? GroupTotalValue { get; set; }

    private async Task SetGrid()
    {
        // The loading state is set and a render is requested before the cases are fetched, and the
        // flag is cleared with another render afterwards.
        RefreshGrid = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        // Static lookup on the calculator type, so it works without the Calculator parameter.
        DuplicateCases = CalculatorDuplicateInvoices.GetCasesForGroup(
                groupName: CurrentGroupName,
                caseView: CaseView);

        if (DuplicateCases != null)
        {
            // Column names and the group total are taken from the first case alone. With an empty
            // array firstCase is null, so columnNames is null and GetGroupValue receives null.
            var firstCase = DuplicateCases.FirstOrDefault();
            var columnNames = firstCase?.Table.GetColumnNames();

            GroupTotalValue = GetGroupValue(firstCase);

            // OfType<string> drops null names before the columns are ordered.
            SetOrderedColumns(columnNames?.OfType<string>().ToArray() ?? null);
        }

        RefreshGrid = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Columns rendered as table headers and cells, in the order SetOrderedColumns produced, with
    /// hidden columns left out.
    /// </summary>
    public List<SuperColumn>? SortedSuperColumns { get; private set; }

    /// <summary>
    /// Wraps one row in a new SuperCaseView that shares the current case table, so the data dialog
    /// shows just that case. A null row publishes nothing.
    /// </summary>
    private void ShowCaseView(SuperCaseRow caseRow)
    {
        if (caseRow != null)
        {
            var temp = new SuperCaseView(
            caseTable: CaseView.CaseTable,
            rows: new List<SuperCaseRow> { caseRow }
            );

            SessionBus?.Publish(new ShowDataDialogEvent()
            {
                CaseView = temp
            });
        }
    }

    /// <summary>
    /// Builds SortedSuperColumns from a fixed set of identity and resolution column names plus the
    /// case table's own columns sorted by type. Names that are blank or unknown to the log are
    /// dropped, and hidden columns are removed at the end.
    /// </summary>
    private void SetOrderedColumns(string[]? columnNames)
    {
        var sortedSuperColumns = new List<SuperColumn>();
        // Resolves each case-table name against the log and drops names the log does not know, so
        // the type sort below works on column metadata.
        var orderedColumns = columnNames?.Select(x => CaseView.Log.GetColumn(x)).Where(c => c != null).ToList();
        // Calculator members may be null; the blank check in the final loop skips such entries.
        // Because this is a set, a table column that matches a fixed name is not added a second
        // time.
        var sortedColumnNames = new HashSet<string>
        {
            CaseView.CaseTable.CaseIdColumnName,
            "ActivityStartTime",
            Calculator.VendorColumnName,
            Calculator.InvoiceNumberColumnName,
            Calculator.InvoiceDateColumnName,
            Calculator.InvoiceAmountColumnName,
            Calculator.DueDateColumnName,
            "InvDup_NotADuplicate",
            "InvDup_IsResolved",
            "InvDup_Outcome",
            "InvDup_Comments",
            "InvDup_ResolvedTime",
            "InvDup_ResolvedBy"
        };

        if (orderedColumns != null)
        {
            // OrderBy on a bool puts false before true, so each key moves its type later in the
            // list. Traced through: columns of any other type come first, then TimeSpan, String,
            // DateTime, Double, Boolean, and Int32 last, with each type group sorted by
            // DisplayName. For example, an Int32 column has keys (true, false, …) and sorts after
            // a Boolean column with keys (false, true, …).
            var sortedStringColumns = orderedColumns
                .OrderBy(c => c.DataType == TypeEnum.Int32)
                .ThenBy(c => c.DataType == TypeEnum.Boolean)
                .ThenBy(c => c.DataType == TypeEnum.Double)
                .ThenBy(c => c.DataType == TypeEnum.DateTime)
                .ThenBy(c => c.DataType == TypeEnum.String)
                .ThenBy(c => c.DataType == TypeEnum.TimeSpan)
                .ThenBy(c => c.DisplayName)
                .Where(x => !String.IsNullOrWhiteSpace(x.ColumnName))
                .Select(x => x?.ColumnName ?? "").ToList();

            if (sortedStringColumns != null)
            {
                foreach (var column in sortedStringColumns)
                {
                    sortedColumnNames.Add(column);
                }
            }
        }

        // Each name is looked up in the log again, so a fixed name with no log column produces no
        // table column.
        foreach (var sortedColumnName in sortedColumnNames)
        {
            if (!String.IsNullOrWhiteSpace(sortedColumnName))
            {
                var superColumn = CaseView.Log.GetColumn(sortedColumnName);
                if (superColumn != null)
                {
                    sortedSuperColumns.Add(superColumn);
                }
            }
        }

        // Hidden is checked only here, after lookup, so hidden columns are removed whether they
        // came from the fixed set or from the case table.
        sortedSuperColumns?.RemoveAll(x => x.Hidden == true);

        SortedSuperColumns = sortedSuperColumns;
    }

    /// <summary>
    /// Formats with two decimals whatever the column's own display format is. A null row passes a
    /// null value to the formatter.
    /// </summary>
    private string GetGroupValue(SuperCaseRow caseRow)
    {
        var superRowValue = caseRow?.GetValue("InvDup_GroupValue");
        var displayFormatter = new TwoDecimalNumberDisplayFormatter();

        return displayFormatter?.Format(superRowValue);
    }

    /// <summary>
    /// Produces one cell's text. The display type comes from the column's DisplayFormat, except for
    /// TimeSpan columns, whose format GetProperTime picks from the value's size. Returns "N/A" for
    /// a null column and an empty string for a null value or for any exception, including a failed
    /// TimeSpan cast.
    /// </summary>
    private string GetSuperRowValue(SuperCaseRow row, SuperColumn? column)
    {
        try
        {
            if (column == null) return "N/A";

            var superRowValue = row?.GetValue(column.ColumnName);
            var displayType = DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(column.DisplayFormat);

            if (column.DataType == TypeEnum.TimeSpan)
            {
                if (superRowValue != null)
                {
                    displayType = GetProperTime((TimeSpan)superRowValue);
                }
            }

            if (displayType != null)
            {
                // The invoice amount and group value columns get two decimals whatever their
                // display type says. Every other column gets a formatter built for its display
                // type and the browser culture, and a new formatter is created for each cell.
                if (column.ColumnName == Calculator?.InvoiceAmountColumnName ||
                    column.ColumnName == "InvDup_GroupValue")
                {
                    DisplayFormatter = new TwoDecimalNumberDisplayFormatter();
                }
                else
                {
                    DisplayFormatter = DisplayFormatterFactory.CreateFormatter((DisplayFormat)displayType, new DisplayFormatterOption()
                    {
                        Culture = new CultureInfo(ComponentData.BrowserLocal)
                    }, null!);
                }
            }

            if (DisplayFormatter != null)
            {
                if (superRowValue != null)
                {
                    return DisplayFormatter.Format(superRowValue);
                }
            }

            return string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Marks every loaded case in the group, not only the selected rows, as a resolved
    /// non-duplicate with the current user and UTC time, then notifies the parent. Throws
    /// ArgumentNullException while DuplicateCases is null.
    /// </summary>
    private async Task SetGroupToNotDuplicate()
    {
        ArgumentNullException.ThrowIfNull(DuplicateCases, nameof(DuplicateCases));

        foreach (var caseRow in DuplicateCases)
        {
            var superRow = (SuperRow)caseRow;
            superRow.SetValue("InvDup_NotADuplicate", true);
            superRow.SetValue("InvDup_IsResolved", true);
            superRow.SetValue("InvDup_Outcome", "Not A Duplicate");
            superRow.SetValue("InvDup_ResolvedBy", UserDisplayName);
            superRow.SetValue("InvDup_ResolvedTime", DateTime.UtcNow);
        }

        await OnSetNotDuplicate.InvokeAsync();
    }

    /// <summary>
    /// Resolves only the selected rows. Unlike the group action, it leaves InvDup_NotADuplicate
    /// untouched and records the outcome "Manually Resolved". The button is disabled when nothing
    /// is selected, and the guard throws if SelectedRows was never created.
    /// </summary>
    private async Task ManuallyResolve()
    {
        ArgumentNullException.ThrowIfNull(SelectedRows, nameof(SelectedRows));

        foreach (var caseRow in SelectedRows)
        {
            var superRow = (SuperRow)caseRow;

            superRow.SetValue("InvDup_IsResolved", true);
            superRow.SetValue("InvDup_Outcome", "Manually Resolved");
            superRow.SetValue("InvDup_ResolvedBy", UserDisplayName);
            superRow.SetValue("InvDup_ResolvedTime", DateTime.UtcNow);
        }

        // Reloads the cases and columns so the table shows the new values. The table is removed
        // and recreated during the reload.
        await SetGrid();

        // The selection is cleared after the reload. The EventCallback created with this component
        // as receiver re-renders it when the handler finishes, which disables the row buttons
        // again.
        SelectedRows = new List<SuperCaseRow>();
    }

    /// <summary>
    /// Rows ticked in the table, in the order they were ticked; null until the first checkbox
    /// change. Drives the Disabled state of the row actions and supplies the rows for
    /// ManuallyResolve.
    /// </summary>
    public List<SuperCaseRow>? SelectedRows { get; private set; }

    /// <summary>
    /// Creates the list on first use. Ticking adds the row and unticking removes its first
    /// occurrence; unticking a row that is not in the list changes nothing.
    /// </summary>
    private void HandleRowSelection(bool selected, SuperCaseRow caseRow)
    {
        if (SelectedRows == null)
        {
            SelectedRows = new List<SuperCaseRow>();
        }

        if (selected)
        {
            SelectedRows.Add(caseRow);
        }
        else
        {
            SelectedRows.Remove(caseRow);
        }
    }

    /// <summary>
    /// The ranges use whole-day bounds with gaps between them. For example, 6.5, 28.5 or 364.5 days
    /// match no branch and fall through to TimeSpanDays at the end. A negative span counts as
    /// less than a day.
    /// </summary>
    private DisplayFormat? GetProperTime(TimeSpan? time)
    {
        if (time == null) return null;

        // For example, 3 days gives TotalDays 3 and the days format, 10 days the weeks format, 45
        // days the months format and 400 days the years format.
        var totalDays = time?.TotalDays;

        if (totalDays < 1)
        {
            return GetProperTimeLessThanADay(time);
        }
        else if (totalDays >= 1 && totalDays <= 6)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanDays);
        }
        else if (totalDays >= 7 && totalDays <= 28)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanWeeks);
        }
        else if (totalDays >= 29 && totalDays <= 364)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMonths);
        }
        else if (totalDays >= 365)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanYears);
        }

        return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanDays);
    }

    /// <summary>
    /// The gaps work the same way here. For example, 59.5 minutes matches no branch and falls
    /// through to TimeSpanMinutes.
    /// </summary>
    private DisplayFormat? GetProperTimeLessThanADay(TimeSpan? time)
    {
        if (time == null) return null;

        // For example, 30 seconds gives TotalMinutes 0.5 and the seconds format, 20 minutes gives
        // the minutes format, and 5 hours (300 minutes) gives the hours format.
        var totalMinutes = time?.TotalMinutes;

        if (totalMinutes < 1)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanSeconds);
        }
        else if (totalMinutes >= 1 && totalMinutes <= 59)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMinutes);
        }
        else if (totalMinutes >= 60)
        {
            return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanHours);
        }

        return DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(DisplayFormatEnum.TimeSpanMinutes);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog is always shown and has no built-in close button. Closing goes through
        // OnCloseDialog and the Close button, both of which forward to OnClose.
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "HideCloseButton", true);
        builder.AddComponentParameter(2, "IsDialogShown", true);
        builder.AddComponentParameter(3, "ContainerMode", true);
        builder.AddComponentParameter(4, "Width", "90%");
        builder.AddComponentParameter(5, "Height", "90%");
        builder.AddComponentParameter(6, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
        // The content is passed as a delegate, so BuildDialogContent reads this component's
        // current fields each time the dialog renders it.
        builder.AddAttribute(7, "ContainerContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();

        // The error marker is added after the dialog, not instead of it.
        if (Error)
        {
            builder.AddMarkupContent(8, "<div>Error</div>");
            return;
        }

        builder.AddMarkupContent(9, "<div class=\"tw-flex tw-flex-col\"></div>");
    }

    private void BuildDialogContent(RenderTreeBuilder content)
    {
        // Computed once per render. Four action buttons use it for Disabled, while the Not A
        // Duplicate button stays enabled and acts on the whole group.
        var noRowsSelected = SelectedRows == null || !SelectedRows.Any();

        content.OpenElement(0, "div");
        content.AddAttribute(1, "class", "tw-w-full tw-h-full tw-relative tw-rounded-xl");
        content.AddMarkupContent(2, "<div class=\"tw-absolute tw-h-1/2 tw-w-full tw-top-0 tw-left-0 tw-bg-secondary\"></div>");

        content.OpenElement(3, "div");
        content.AddAttribute(4, "class", "tw-absolute tw-w-full tw-h-full tw-p-12 tw-top-0 tw-left-0 tw-bg-shadow tw-relative tw-flex tw-flex-col tw-space-y-6");
        content.AddMarkupContent(5, "<div class=\"tw-text-3xl tw-font-black tw-text-white tw-flex tw-items-center tw-space-x-3\"><div>Duplicate Invoice Group Details</div></div>");

        content.OpenElement(6, "div");
        content.AddAttribute(7, "class", "tw-flex tw-space-x-6 tw-items-center tw-text-white tw-py-6 tw-font-Poppins");
        // Each card opens its own region inside AddSummaryCard, so the outer sequence numbers 8, 9
        // and 10 stay distinct.
        AddSummaryCard(content, 8, CurrentGroupName, "Group Name", GroupIcon);
        AddSummaryCard(content, 9, GroupTotalValue, "Total Group Value", ValueIcon);
        // Count of loaded cases. While DuplicateCases is null, the card shows no number.
        AddSummaryCard(content, 10, DuplicateCases?.Count(), "Total Invoices", InvoicesIcon);
        content.CloseElement();

        content.OpenElement(11, "div");
        content.AddAttribute(12, "class", "tw-w-full tw-flex-1 tw-p-6 tw-bg-background tw-shadow-lg tw-rounded-xl tw-relative tw-overflow-hidden tw-flex tw-flex-col tw-space-y-6");

        content.OpenElement(13, "div");
        content.AddAttribute(14, "class", "tw-flex tw-space-x-6 tw-items-center");
        content.AddMarkupContent(15, "<div class=\"tw-text-xl tw-text-secondary tw-text-medium\">Duplicate Invoices</div>");

        content.OpenComponent<SuperButton>(16);
        content.AddComponentParameter(17, "ButtonSize", ButtonSize.Small);
        content.AddComponentParameter(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetGroupToNotDuplicate));
        content.AddAttribute(19, "ChildContent", (RenderFragment)(child => child.AddContent(0, "Not A Duplicate")));
        content.CloseComponent();

        content.AddMarkupContent(20, "<div>&nbsp;</div>");

        content.OpenComponent<SuperButton>(21);
        content.AddComponentParameter(22, "Disabled", noRowsSelected);
        content.AddComponentParameter(23, "ButtonSize", ButtonSize.Small);
        content.AddAttribute(24, "ChildContent", (RenderFragment)(child => child.AddContent(0, "Set Invoice Hold")));
        content.CloseComponent();

        content.OpenComponent<SuperButton>(25);
        content.AddComponentParameter(26, "Disabled", noRowsSelected);
        content.AddComponentParameter(27, "ButtonSize", ButtonSize.Small);
        content.AddAttribute(28, "ChildContent", (RenderFragment)(child => child.AddContent(0, "Set Payment Block")));
        content.CloseComponent();

        content.OpenComponent<SuperButton>(29);
        content.AddComponentParameter(30, "Disabled", noRowsSelected);
        content.AddComponentParameter(31, "ButtonSize", ButtonSize.Small);
        content.AddAttribute(32, "ChildContent", (RenderFragment)(child => child.AddContent(0, "Share Invoice")));
        content.CloseComponent();

        content.OpenComponent<SuperButton>(33);
        content.AddComponentParameter(34, "Disabled", noRowsSelected);
        content.AddComponentParameter(35, "ButtonSize", ButtonSize.Small);
        content.AddComponentParameter(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ManuallyResolve));
        content.AddAttribute(37, "ChildContent", (RenderFragment)(child => child.AddContent(0, "Manually Resolve")));
        content.CloseComponent();
        content.CloseElement();

        content.OpenElement(38, "div");
        content.AddAttribute(39, "class", "tw-w-full tw-overflow-auto tw-min-h-fit tw-flex-1");

        // Only the table swaps with the loading indicator; the surrounding scroll container stays
        // in place.
        if (!RefreshGrid)
        {
            BuildGrid(content);
        }
        else
        {
            content.OpenElement(40, "div");
            content.AddAttribute(41, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-min-h-96");
            content.OpenComponent<SuperLoadingComponent>(42);
            content.AddComponentParameter(43, "Text", "Loading");
            content.CloseComponent();
            content.CloseElement();
        }

        content.CloseElement();
        content.CloseElement();

        content.OpenElement(44, "div");
        content.AddAttribute(45, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-3");
        content.OpenComponent<SuperButton>(46);
        content.AddComponentParameter(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync()));
        content.AddComponentParameter(48, "ButtonStyle", ButtonStyle.Outline);
        content.AddComponentParameter(49, "ButtonClassColor", "danger");
        content.AddAttribute(50, "ChildContent", (RenderFragment)(child => child.AddContent(0, "Close")));
        content.CloseComponent();
        content.CloseElement();

        content.CloseElement();
        content.CloseElement();
    }

    /// <summary>
    /// The region lets the table's sequence numbers restart at 0 without clashing with those in
    /// BuildDialogContent. Inside the loops the same numbers repeat for each row and column and no
    /// keys are set, so a re-render matches rows and cells by position.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder content)
    {
        content.OpenRegion(0);

        content.OpenElement(0, "table");
        content.AddAttribute(1, "class", "tw-w-full tw-h-full tw-block tw-text-left tw-border-collapse tw-rounded tw-overflow-y-auto tw-table-auto");
        content.AddAttribute(2, "cellspacing", "0");
        content.OpenElement(3, "tbody");

        content.OpenElement(4, "tr");
        content.AddAttribute(5, "class", "tw-border-b tw-border-slate-300 tw-bg-background");

        if (SortedSuperColumns != null)
        {
            // Empty header cell above the checkbox column, so the headers line up with the data
            // cells.
            content.AddMarkupContent(6, "<th scope=\"col\" class=\"tw-h-10 tw-px-6 tw-bg-background tw-text-sm tw-font-medium tw-stroke-slate-700 tw-text-slate-700 tw-sticky tw-top-0\"></th>");

            foreach (var column in SortedSuperColumns)
            {
                content.OpenElement(7, "th");
                content.AddAttribute(8, "scope", "col");
                content.AddAttribute(9, "class", "tw-h-10 tw-whitespace-nowrap tw-px-6 tw-bg-background tw-text-xs tw-font-medium tw-stroke-slate-700 tw-text-slate-700 tw-sticky tw-top-0");
                content.AddContent(10, column.DisplayName);
                content.CloseElement();
            }
        }

        content.CloseElement();

        if (DuplicateCases != null)
        {
            foreach (var row in DuplicateCases)
            {
                content.OpenElement(11, "tr");
                content.AddAttribute(12, "class", "tw-border-b tw-border-slate-200 hover:tw-bg-slate-100");

                content.OpenElement(13, "td");
                content.AddAttribute(14, "class", "tw-h-10 tw-px-6 tw-text-sm tw-transition tw-duration-300 tw-border-slate-200 tw-stroke-slate-500 tw-text-slate-500");
                content.OpenComponent<ValdetorSimpleInputCheckbox>(15);
                // The lambda captures this iteration's row, so each checkbox reports its own row
                // to HandleRowSelection. No value parameter is passed, so the checkbox state is
                // not set from SelectedRows.
                content.AddComponentParameter(16, "OnValueChanged", EventCallback.Factory.Create<bool>(this, selected => HandleRowSelection(selected, row)));
                content.CloseComponent();
                content.CloseElement();

                if (SortedSuperColumns != null)
                {
                    foreach (var column in SortedSuperColumns)
                    {
                        content.OpenElement(17, "td");
                        // Double-clicking any data cell of the row opens that single case.
                        content.AddAttribute(18, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowCaseView(row)));
                        content.AddAttribute(19, "class", "tw-h-10 tw-cursor-pointer tw-whitespace-nowrap tw-px-6 tw-text-xs tw-transition tw-duration-300 tw-border-slate-200 tw-stroke-slate-500 tw-text-slate-500 tw-truncate");
                        content.AddContent(20, GetSuperRowValue(row, column));
                        content.CloseElement();
                    }
                }

                content.CloseElement();
            }
        }

        content.CloseElement();
        content.CloseElement();

        content.CloseRegion();
    }

    /// <summary>
    /// Renders one summary card with the value in bold above its label and the icon markup after
    /// them. The value goes through AddContent, which renders it as text, while the label and icon
    /// are inserted as raw markup.
    /// </summary>
    private static void AddSummaryCard(RenderTreeBuilder content, int sequence, object? value, string label, string icon)
    {
        // The region scopes inner sequence numbers 0–8 to this card, so three calls can reuse the
        // same inner numbers.
        content.OpenRegion(sequence);

        content.OpenElement(0, "div");
        content.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-flex-1 tw-rounded-lg tw-p-3 tw-border-2 tw-border-white");

        content.OpenElement(2, "div");
        content.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-1");
        content.OpenElement(4, "div");
        content.AddAttribute(5, "class", "tw-font-black tw-text-lg tw-truncate");
        content.AddContent(6, value);
        content.CloseElement();
        content.AddMarkupContent(7, $"<div class=\"tw-font-medium tw-text-xs\">{label}</div>");
        content.CloseElement();

        content.AddMarkupContent(8, icon);
        content.CloseElement();

        content.CloseRegion();
    }
}
