/*
 * Runs a duplicate-invoice calculator on a block's output case view and renders the result as a
 * Blazor panel with summary cards, two tabbed, virtualized grids and a group-details dialog.
 * SetData does the work on first render and again after every block execution. It runs the
 * calculator, then splits the calculator's first table into unresolved rows (Duplicates) and
 * resolved rows (Resolved). It then derives the column lists, the formatters and the row lists
 * that BuildRenderTree reads. SetData must assign Calculator and CaseView before building tables,
 * because column lookup and formatter choice both read them. The Loading and ResetGrid flags
 * switch the render between a spinner and the grids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using global::valdetor.BlockViews;
using global::valdetor.Engine.Blocks;
using global::valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using global::valdetor.Engine.Model.Super;
using global::valdetor.Super.Components.Status;
using global::valdetor.Types.Formatters;
using global::valdetor.Types.Formatters.Number;

namespace valdetor.CalculatorViews.Advanced.DuplicateInvoices
{
    /// <summary>
    /// Blazor component for the duplicate-invoice calculator. Its public properties are written by
    /// SetData and the dialog handlers, and read by the hand-built render tree below.
    /// </summary>
    public class CalculatorDuplicateInvoicesDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// These two constants are the tab labels, the values stored in CurrentTab and the case
        /// labels of the switch in BuildRenderTree, so all three stay in step.
        /// </summary>
        internal const string DuplicateTabName = "Duplicates";
        internal const string ResolvedTabName = "Resolved";

        public CalculatorDuplicateInvoices Calculator { get; private set; }
        public CalculatorDuplicateInvoicesOutput CalculatorOutput { get; private set; }

        /// <summary>
        /// Both tables are null when the calculator produced no table or when no row fell into that
        /// bucket. The render tree then shows the "Data N/A" markup instead of a grid.
        /// </summary>
        public DataTable DuplicateTable { get; private set; }
        public DataTable ResolvedTable { get; private set; }

        /// <summary>
        /// Materialized row lists, because the Virtualize component below needs an ICollection
        /// rather than a DataRowCollection.
        /// </summary>
        public List<DataRow> DuplicateRows { get; private set; }
        public List<DataRow> ResolvedRows { get; private set; }

        public List<SuperColumn> DuplicateColumns { get; private set; }
        /// <summary>
        /// True only when the block's output log has the "InvDup_GroupName" column. When false, the
        /// panel shows "Enrichment Required" in place of everything except the reset spinner.
        /// </summary>
        public bool HasValidColumns { get; private set; }

        public string CurrentGroupName { get; private set; }
        public bool GroupDetailsDialogVisible { get; private set; }

        public DataRow CurrentRow { get; private set; }
        public SuperCaseView CaseView { get; private set; }

        /// <summary>
        /// While true, the render tree replaces the grids with a spinner. CloseDuplicateDialog
        /// toggles it on and off to tear down and rebuild the Virtualize grid.
        /// </summary>
        public bool ResetGrid { get; set; }

        /// <summary>
        /// Formats the closest due date as year-month-day. It is an empty string when the output or
        /// the date is null, because interpolating null yields nothing.
        /// </summary>
        public string LatestDueDateText => $"{CalculatorOutput?.ClosestDueDate:yyyy-MM-dd}";

        /// <summary>
        /// Preformatted with two decimals by SetTotalDuplicateAmount. It is null when there is no
        /// calculator output.
        /// </summary>
        public string TotalDuplicateValue { get; private set; }
        public string CurrentTab { get; private set; }

        public List<SuperColumn> ResolvedColumns { get; private set; }

        public IDisplayFormatter DisplayFormatter { get; private set; }
        public Dictionary<string, IDisplayFormatter> DuplicateFormatterList { get; private set; }
        public Dictionary<string, IDisplayFormatter> ResolvedFormatterList { get; private set; }

        public bool Loading { get; private set; }
        /// <summary>
        /// Only sets up state; the data itself is loaded later in OnAfterRenderAsync. CurrentTab is
        /// set only when a block exists, so with no block the tab switch in BuildRenderTree matches
        /// no case and renders no grid.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    CurrentTab = DuplicateTabName;
                    // This handler runs SetData again every time the block executes. It is
                    // attached once per component instance and detached at Dispose.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;

                    // Computed here as well as in SetData so the first render, which happens
                    // before SetData runs, already chooses correctly between the "Enrichment
                    // Required" message and the normal layout.
                    if (ExistingBlock?.OutputCaseView?.Log != null)
                    {
                        HasValidColumns = ExistingBlock.OutputCaseView.Log.HasColumn("InvDup_GroupName");
                    }
                }
            
                // The method does no real asynchronous work. This await only satisfies the async
                // signature and completes at once.
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Exceptions are passed to the base class's RaiseException instead of escaping
                // into the Blazor lifecycle.
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Event handlers must match the event's void signature, so this is async void and the
        /// block cannot await it. SetData catches its own exceptions, so none escape from here.
        /// </summary>
        private async void OnBlockExecuted(BaseBlock block)
        {
            await SetData();
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// Loading is deferred until after the first render, so the component appears first (empty
        /// or with the enrichment message) and is then filled by SetData.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await SetData();
            }
        }
        /// <summary>
        /// Recomputes everything the render tree shows. It runs after the first render, after each
        /// block execution and after the dialog closes. Loading is raised first and lowered last,
        /// so a spinner covers the recalculation.
        /// </summary>
        public async Task SetData()
        {
            try
            {
                Loading = true;
                // The one-millisecond delay yields control so the spinner can render before the
                // synchronous calculation below blocks the thread. InvokeAsync marshals
                // StateHasChanged onto the renderer's context, which matters when this is reached
                // from the block's event.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                if (ExistingBlock?.OutputCaseView?.Log != null)
                {
                    HasValidColumns = ExistingBlock.OutputCaseView.Log.HasColumn("InvDup_GroupName");
                }

                CaseView = ExistingBlock?.OutputCaseView;
                if (ExistingBlock != null)
                {
                    // If the block is not a CalculatorBlock, or its calculator is not a
                    // CalculatorDuplicateInvoices, Calculator becomes null. Output and
                    // CalculatorOutput then end up null, and so do the tables, through the
                    // null-conditional calls.
                    var block = ExistingBlock as CalculatorBlock;
                    Calculator = block?.Calculator as CalculatorDuplicateInvoices;

                    if (CaseView != null)
                    {
                        var output = Calculator?.Calculate(CaseView);
                        CalculatorOutput = output as CalculatorDuplicateInvoicesOutput;
                        
                        // Must follow the CalculatorOutput assignment, because it reads that
                        // property.
                        SetTotalDuplicateAmount();

                        // Both tables come from the same first table of the output: one keeps the
                        // unresolved rows and the other the resolved rows. GenerateDuplicateTable
                        // also refreshes DuplicateColumns and GenerateResolvedTable refreshes
                        // ResolvedColumns as side effects.
                        DuplicateTable = GenerateDuplicateTable(output?.GetFirstTable());
                        ResolvedTable = GenerateResolvedTable(output?.GetFirstTable());
                        DuplicateRows = DuplicateTable?.Rows.OfType<DataRow>().ToList();
                        ResolvedRows = ResolvedTable?.Rows.OfType<DataRow>().ToList();
                    }
                }
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // On failure the spinner is still lowered, so the panel does not stay stuck in the
                // loading state. Properties assigned before the exception keep their new values.
                RaiseException(ex);
                Loading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Keeps rows whose "InvDup_IsResolved" is false or null, so a missing flag counts as
        /// unresolved. The result is a string-only table of formatted values.
        /// </summary>
        private DataTable GenerateDuplicateTable(DataTable table)
        {
            if (table == null)
            {
                return null;
            }

            // Sort order: match type ascending, then group value descending, then group count
            // descending. For example, two rows of the same match type with group values 500 and
            // 120 list the 500 group first. Field<bool?> throws if the column is absent, and
            // SetData's catch handles that.
            var filtered  = table.AsEnumerable()
                .Where(row => !(row.Field<bool?>("InvDup_IsResolved") ?? false))
                .OrderBy(row => row["InvDup_MatchType"])
                .ThenByDescending(row => row["InvDup_GroupValue"])
                .ThenByDescending(row => row["InvDup_GroupCount"]).ToList();

            // CopyToDataTable throws on an empty row sequence, so an empty result is turned into
            // null here. The tab then shows "Data N/A".
            if (!filtered.Any())
            {
                return null;
            }

            var tblFiltered = filtered.CopyToDataTable();
            return UpdateDuplicateColumns(tblFiltered);
        }

        /// <summary>
        /// Builds the grid for the Duplicates tab. A column survives only if its name is not blank,
        /// is not "CaseView" and resolves to a SuperColumn with a non-blank name in the case view's
        /// log. Surviving columns keep the filtered table's column order. Each cell is then
        /// converted to display text with that column's formatter.
        /// </summary>
        private DataTable UpdateDuplicateColumns(DataTable tblFiltered)
        {
            // Recreated on every call so formatters from an earlier calculation never carry over.
            DuplicateFormatterList = new Dictionary<string, IDisplayFormatter>();

            var columns = tblFiltered.Columns
                .OfType<DataColumn>()
                .Select(column => column.ColumnName)
                .Where(name => !string.IsNullOrWhiteSpace(name) && name != "CaseView").ToList();

            DuplicateColumns = new List<SuperColumn>();

            foreach (var column in columns)
            {
                // The log supplies the display name and engine display format that the
                // calculator's table does not carry.
                var superColumn = CaseView?.Log.GetColumn(column);

                if (!string.IsNullOrWhiteSpace(superColumn?.ColumnName))
                {
                    // The engine's display format is mapped to the formatter library's enum.
                    // GetFormatterForColumn then applies its amount-column override and its
                    // fallback for a null format.
                    var displayFormat = valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(superColumn.DisplayFormat);
                    var formatter = GetFormatterForColumn(superColumn.ColumnName, displayFormat);

                    // TryAdd keeps the first formatter when the same column name appears again,
                    // instead of throwing.
                    DuplicateFormatterList.TryAdd(superColumn.ColumnName, formatter);
                    DuplicateColumns.Add(superColumn);
                }
            }

            var duplicateSummaryTable = new DataTable();

            foreach (var column in DuplicateColumns)
            {
                // Every column is typed string because it holds already formatted text. Caption
                // carries the human-readable name, while the header cells use
                // SuperColumn.DisplayName directly.
                duplicateSummaryTable.Columns.Add(new DataColumn(column.ColumnName, typeof(string)) { Caption = column.DisplayName });
            }

            foreach (DataRow row in tblFiltered.Rows)
            {
                var summaryRow = duplicateSummaryTable.NewRow();

                foreach (var column in DuplicateColumns)
                {
                    IDisplayFormatter formatter = null;
                    // When no formatter is stored, or the stored one is null, the raw value is
                    // copied unformatted.
                    DuplicateFormatterList.TryGetValue(column.ColumnName, out formatter);
                    if (formatter != null)
                    {
                        summaryRow[column.ColumnName] = formatter.Format(row[column.ColumnName]);
                    }
                    else
                    {
                        summaryRow[column.ColumnName] = row[column.ColumnName];
                    }
                }

                duplicateSummaryTable.Rows.Add(summaryRow);
            }

            return duplicateSummaryTable;
        }

        /// <summary>
        /// Keeps only rows whose "InvDup_IsResolved" is true, in the same sort order as the
        /// Duplicates tab.
        /// </summary>
        private DataTable GenerateResolvedTable(DataTable table)
        {
            if (table == null)
            {
                return null;
            }

            var filtered = table.AsEnumerable()
                .Where(row => row.Field<bool?>("InvDup_IsResolved") ?? false)
                .OrderBy(row => row["InvDup_MatchType"])
                .ThenByDescending(row => row["InvDup_GroupValue"])
                .ThenByDescending(row => row["InvDup_GroupCount"]).ToList();

            if (!filtered.Any())
            {
                return null;
            }

            var tblFiltered = filtered.CopyToDataTable();
            // This call sets ResolvedColumns and ResolvedFormatterList. The method then returns
            // the filtered copy, so the Resolved tab's cells show the calculator's values as
            // stored, picked out by ResolvedColumns.
            UpdateResolvedColumns(tblFiltered);

            return tblFiltered;
        }

        /// <summary>
        /// Same column selection and per-cell formatting as UpdateDuplicateColumns, applied to the
        /// resolved rows and stored in the Resolved properties.
        /// </summary>
        private DataTable UpdateResolvedColumns(DataTable tblFiltered)
        {
            ResolvedFormatterList = new Dictionary<string, IDisplayFormatter>();

            var columns = tblFiltered.Columns
                .OfType<DataColumn>()
                .Select(column => column.ColumnName)
                .Where(name => !string.IsNullOrWhiteSpace(name) && name != "CaseView").ToList();

            ResolvedColumns = new List<SuperColumn>();

            foreach (var column in columns)
            {
                // Columns unknown to the log are dropped here, so they appear neither as headers
                // nor as cells on the Resolved tab.
                var superColumn = CaseView?.Log.GetColumn(column);

                if (!string.IsNullOrWhiteSpace(superColumn?.ColumnName))
                {
                    var displayFormat = valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(superColumn.DisplayFormat);
                    var formatter = GetFormatterForColumn(superColumn.ColumnName, displayFormat);

                    ResolvedFormatterList.TryAdd(superColumn.ColumnName, formatter);
                    ResolvedColumns.Add(superColumn);
                }
            }

            var resolvedSummaryTable = new DataTable();

            foreach (var column in ResolvedColumns)
            {
                resolvedSummaryTable.Columns.Add(new DataColumn(column.ColumnName, typeof(string)) { Caption = column.DisplayName });
            }

            foreach (DataRow row in tblFiltered.Rows)
            {
                var summaryRow = resolvedSummaryTable.NewRow();

                foreach (var column in ResolvedColumns)
                {
                    IDisplayFormatter formatter = null;
                    ResolvedFormatterList.TryGetValue(column.ColumnName, out formatter);
                    if (formatter != null)
                    {
                        summaryRow[column.ColumnName] = formatter.Format(row[column.ColumnName]);
                    }
                    else
                    {
                        summaryRow[column.ColumnName] = row[column.ColumnName];
                    }
                }

                resolvedSummaryTable.Rows.Add(summaryRow);
            }

            return resolvedSummaryTable;
        }

        /// <summary>
        /// Clears the text when there is no output, so a later run without output does not keep
        /// showing an old total.
        /// </summary>
        private void SetTotalDuplicateAmount()
        {
            if (CalculatorOutput == null)
            {
                TotalDuplicateValue = null;
                return;
            }

            // The total always uses two decimals, whatever the column's own display format, to
            // match the amount columns in the grids.
            var formatter = new TwoDecimalNumberDisplayFormatter() as IDisplayFormatter ;
            TotalDuplicateValue = formatter.Format(CalculatorOutput.TotalDuplicateValue);
        }

        /// <summary>
        /// Formats one cell for display. It returns "N/A" for a column without a name, and an empty
        /// string for null or DBNull data or when formatting throws.
        /// </summary>
        private string GetRowValue(DataRow row, SuperColumn column)
        {
            if (string.IsNullOrWhiteSpace(column?.ColumnName))
            {
                return "N/A";
            }

            var data = row[column.ColumnName];
            if (data == DBNull.Value || data == null)
            {
                return String.Empty;
            }

            try
            {
                var displayFormat = valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(column.DisplayFormat);

                // TimeSpan values pick a unit scaled to their size, through GetProperTime, instead
                // of the column's fixed display format.
                if (column.DataType == valdetor.Engine.Model.TypeEnum.TimeSpan && data is TimeSpan)
                {
                    var tm = (TimeSpan)data;
                    displayFormat = GetProperTime(tm);
                }
                return GetFormatterForColumn(column.ColumnName, displayFormat).Format(data);
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// The invoice amount column named by the calculator and the "InvDup_GroupValue" column
        /// always get two decimals, whatever format the log gives them. Any other column gets a
        /// formatter from the factory, created with the browser's culture. A null format falls back
        /// to AutoByDataType.
        /// </summary>
        private IDisplayFormatter GetFormatterForColumn(string columnName, valdetor.Types.Formatters.DisplayFormat? displayFormat)
        {
            // Reads Calculator, so SetData must assign it before building the tables. With a null
            // Calculator, only "InvDup_GroupValue" gets the override.
            if (columnName == this.Calculator?.InvoiceAmountColumnName || columnName == "InvDup_GroupValue")
            {
                return new TwoDecimalNumberDisplayFormatter();
            }

            if (!displayFormat.HasValue)
            {
                displayFormat = valdetor.Types.Formatters.DisplayFormat.AutoByDataType;
            }

            var result = DisplayFormatterFactory.CreateFormatter(displayFormat.Value, new DisplayFormatterOption()
            {
                Culture = new System.Globalization.CultureInfo(ComponentData.BrowserLocal)
            });

            return result;
        }

        /// <summary>
        /// Chooses a TimeSpan display unit from the total days. Under 1 day it defers to the
        /// sub-day rules, 1 to 6 gives days, 7 to 28 weeks, 29 to 364 months, and 365 or more
        /// years. Values between the bands fall to the final else. For example, 6.5 days gives days
        /// and 28.5 days gives days, while 10 days gives weeks.
        /// </summary>
        private valdetor.Types.Formatters.DisplayFormat? GetProperTime(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return null;
            }

            // TotalDays is fractional, so 12 hours gives 0.5 and takes the sub-day branch.
            var total = time?.TotalDays;
            if (total < 1)
            {
                return GetProperTimeLessThanADay(time);
            }
            else if (total >= 1 && total <= 6)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanDays);
            }
            else if (total >= 7 && total <= 28)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanWeeks);
            }
            else if (total >= 29 && total <= 364)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanMonths);
            }
            else if (total >= 365)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanYears);
            }
            else
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanDays);
            }
        }

        /// <summary>
        /// Chooses a unit for spans under a day from the total minutes. Under 1 minute gives
        /// seconds, 1 to 59 gives minutes, and 60 or more gives hours. For example, 90 seconds (1.5
        /// minutes) gives minutes, 59.5 minutes falls to the else and also gives minutes, and 3
        /// hours (180) gives hours.
        /// </summary>
        private valdetor.Types.Formatters.DisplayFormat? GetProperTimeLessThanADay(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return null;
            }

            var total = time?.TotalMinutes;
            if (total < 1)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanSeconds);
            }
            else if (total >= 1 && total <= 59)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanMinutes);
            }
            else if (total >= 60)
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanHours);
            }
            else
            {
                return valdetor.DisplayMapper.DisplayMapper.GetDisplayTypeFromEngineType(valdetor.Engine.Types.DisplayFormatEnum.TimeSpanMinutes);
            }
        }

        public string GetCurrentDisplaySettings()
        {
            return String.Empty;
        }

        public string GetCurrentDisplayType()
        {
            return String.Empty;
        }

        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>(); 
        }

        /// <summary>
        /// The row comes from the grid's source table. On the Duplicates tab that is the formatted
        /// table, which has "InvDup_GroupName" only when the log knows that column, and
        /// HasValidColumns gates the grid on exactly that. Interpolation turns a DBNull group name
        /// into an empty string.
        /// </summary>
        private async Task OpenDuplicateDialog(DataRow row)
        {
            CurrentGroupName = $"{row["InvDup_GroupName"]}";
            GroupDetailsDialogVisible = true;
            CurrentRow = row;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called by the dialog after a group is marked as not duplicate. It switches to Resolved
        /// first, so the refreshed panel opens on the tab where that group now appears.
        /// </summary>
        private async Task HandleSetNotDuplicate()
        {
            CurrentTab = ResolvedTabName;
            await CloseDuplicateDialog();
        }

        /// <summary>
        /// Clears the dialog state and recalculates through SetData. It then renders once with
        /// ResetGrid true and once with it false. The first render removes the Virtualize grid from
        /// the tree and the second creates a fresh one over the new row lists, so no stale item or
        /// scroll state remains.
        /// </summary>
        private async Task CloseDuplicateDialog()
        {
            GroupDetailsDialogVisible = false;
            CurrentGroupName = null;
            CurrentRow = null;
            await SetData();
            ResetGrid = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            ResetGrid = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns the highlight classes for the tab matching CurrentTab and the hover style for
        /// the other. With a null CurrentTab, neither tab is highlighted.
        /// </summary>
        private string GetActiveClass(string tab)
        {
            var activeClass = "tw-text-white tw-bg-secondary";
            var inactiveClass = "hover:tw-shadow-inner  hover:tw-text-secondary tw-text-bodytext";

            if (CurrentTab != null && CurrentTab == tab)
            {
                return activeClass;
            }
            return inactiveClass;
        }

        /// <summary>
        /// Only switches which grid the render tree shows; no data is recalculated.
        /// </summary>
        public async Task SetActiveTab(string tab)
        {
            CurrentTab = tab;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Hand-written render tree. Each sequence number is a fixed literal tied to its place in
        /// the code, which Blazor's diffing relies on to match elements between renders, so new
        /// nodes need unused numbers rather than renumbering. Branch priority is ResetGrid, then
        /// missing enrichment columns, then Loading, then the results.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            const string cardClass = "tw-flex tw-items-center tw-justify-between tw-flex-1 tw-rounded-lg tw-p-3 tw-border";
            const string tabClass = "tw-px-4 tw-py-2 tw-rounded-t-lg tw-flex-1 tw-flex tw-items-center tw-border tw-justify-center tw-cursor-pointer ";
            const string tabInnerClass = "tw-grow tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-text-center";
            const string tableClass = "tw-w-full  tw-text-left tw-border-collapse tw-rounded tw-table-auto";
            const string headerRowClass = "tw-border-b tw-border-slate-300 tw-bg-background";
            const string headerCellClass = "tw-h-10 tw-whitespace-nowrap tw-px-6 tw-bg-background tw-text-xs tw-font-medium tw-stroke-slate-700 tw-text-slate-700 tw-sticky tw-top-0";
            const string rowClass = "tw-border-b tw-border-slate-200 hover:tw-bg-slate-100 tw-cursor-pointer";
            const string cellClass = "tw-h-10 tw-whitespace-nowrap tw-px-6 tw-text-xs tw-transition tw-duration-300 tw-border-slate-200 tw-stroke-slate-500 tw-text-slate-500";
            const string noDataMarkup = "<div class=\"tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center tw-text-secondary tw-font-Poppins tw-font-semibold\">Data N/A</div>";

            __builder.OpenElement(0, "div");
            // A new Guid is generated on every render, so this element's id changes each time the
            // component re-renders.
            __builder.AddAttribute(1, "id", $"block-display-{Guid.NewGuid()}");
            __builder.AddAttribute(2, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-font-Poppins tw-p-4");

            // Checked before Loading and HasValidColumns, so the reset render always shows the
            // spinner and drops the grid component.
            if (ResetGrid)
            {
                __builder.OpenElement(116, "div");
                __builder.AddAttribute(117, "class", "tw-w-full tw-h-full tw-min-h-60 tw-flex tw-items-center tw-justify-center");
                __builder.OpenComponent<SuperLoadingComponent>(118);
                __builder.AddComponentParameter(119, "Text", "Loading...");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else if (!HasValidColumns)
            {
                __builder.AddMarkupContent(115, "<div>Enrichment Required</div>");
            }
            else if (Loading)
            {
                __builder.OpenElement(111, "div");
                __builder.AddAttribute(112, "class", "tw-w-full tw-min-h-60 tw-h-full tw-flex tw-items-center tw-justify-center");
                __builder.OpenComponent<SuperLoadingComponent>(113);
                __builder.AddComponentParameter(114, "Text", "Loading...");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else if (CalculatorOutput != null)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "tw-flex tw-space-x-6 tw-items-center tw-text-secondary tw-py-6");

                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", cardClass);
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-space-y-1");
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "tw-font-black tw-text-2xl");
                __builder.AddContent(11, TotalDuplicateValue);
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "<div class=\"tw-font-medium tw-text-sm\">Total Duplicate Value</div>");
                __builder.CloseElement();
                __builder.AddMarkupContent(15, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M17 12c-3.313 0-6 2.687-6 6s2.687 6 6 6 6-2.687 6-6-2.687-6-6-6zm.5 8.474v.526h-.5v-.499c-.518-.009-1.053-.132-1.5-.363l.228-.822c.478.186 1.114.383 1.612.27.574-.13.692-.721.057-1.005-.465-.217-1.889-.402-1.889-1.622 0-.681.52-1.292 1.492-1.425v-.534h.5v.509c.362.01.768.073 1.221.21l-.181.824c-.384-.135-.808-.257-1.222-.232-.744.043-.81.688-.29.958.856.402 1.972.7 1.972 1.773.001.858-.672 1.315-1.5 1.432zm1.624-10.179c1.132-.223 2.162-.626 2.876-1.197v.652c0 .499-.386.955-1.007 1.328-.581-.337-1.208-.6-1.869-.783zm-2.124-5.795c2.673 0 5-1.007 5-2.250s-2.327-2.25-5-2.25c-2.672 0-5 1.007-5 2.25s2.328 2.25 5 2.25zm.093-2.009c-.299-.09-1.214-.166-1.214-.675 0-.284.334-.537.958-.593v-.223h.321v.211c.234.005.494.03.784.09l-.116.342c-.221-.051-.467-.099-.708-.099l-.072.001c-.482.02-.521.287-.188.399.547.169 1.267.292 1.267.74 0 .357-.434.548-.967.596v.22h-.321v-.208c-.328-.003-.676-.056-.962-.152l.147-.343c.244.063.552.126.828.126l.208-.014c.369-.053.443-.3.035-.418zm-11.093 13.009c1.445 0 2.775-.301 3.705-.768.311-.69.714-1.329 1.198-1.899-.451-1.043-2.539-1.833-4.903-1.833-2.672 0-5 1.007-5 2.25s2.328 2.25 5 2.25zm.093-2.009c-.299-.09-1.214-.166-1.214-.675 0-.284.335-.537.958-.593v-.223h.321v.211c.234.005.494.03.784.09l-.117.342c-.22-.051-.466-.099-.707-.099l-.072.001c-.482.02-.52.287-.188.399.547.169 1.267.292 1.267.74 0 .357-.434.548-.967.596v.22h-.321v-.208c-.329-.003-.676-.056-.962-.152l.147-.343c.244.063.552.126.828.126l.208-.014c.368-.053.443-.3.035-.418zm4.003 8.531c-.919.59-2.44.978-4.096.978-2.672 0-5-1.007-5-2.25v-.652c1.146.918 3.109 1.402 5 1.402 1.236 0 2.499-.211 3.549-.611.153.394.336.773.547 1.133zm-9.096-3.772v-.651c1.146.917 3.109 1.401 5 1.401 1.039 0 2.094-.151 3.028-.435.033.469.107.926.218 1.37-.888.347-2.024.565-3.246.565-2.672 0-5-1.007-5-2.25zm0-2.5v-.652c1.146.918 3.109 1.402 5 1.402 1.127 0 2.275-.176 3.266-.509-.128.493-.21 1.002-.241 1.526-.854.298-1.903.483-3.025.483-2.672 0-5-1.007-5-2.25zm11-11v-.652c1.146.918 3.109 1.402 5 1.402 1.892 0 3.854-.484 5-1.402v.652c0 1.243-2.327 2.25-5 2.25-2.672 0-5-1.007-5-2.25zm0 5v-.652c.713.571 1.744.974 2.876 1.197-.661.183-1.287.446-1.868.783-.622-.373-1.008-.829-1.008-1.328zm0-2.5v-.651c1.146.917 3.109 1.401 5 1.401 1.892 0 3.854-.484 5-1.401v.651c0 1.243-2.327 2.25-5 2.25-2.672 0-5-1.007-5-2.25z\"></path></svg>");
                __builder.CloseElement();

                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", cardClass);
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "tw-flex tw-flex-col tw-space-y-1");
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "tw-font-black tw-text-2xl");
                // Cast to object so the nullable count goes through the object overload. A null
                // count renders nothing.
                __builder.AddContent(23, (object)CalculatorOutput?.NumberOfDuplicates);
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "<div class=\"tw-font-medium tw-text-sm\">Number Of Duplicates</div>");
                __builder.CloseElement();
                __builder.AddMarkupContent(27, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M21 2h-19v19h-2v-21h21v2zm3 2v20h-20v-20h20zm-2 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-6l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-1.93v16h16v-16zm-3 6h-10v1h10v-1zm0 3h-10v1h10v-1zm0 3h-10v1h10v-1z\"></path></svg></svg>");
                __builder.CloseElement();

                // The due-date card appears only when the calculator reported a closest due date.
                if (CalculatorOutput?.ClosestDueDate != null)
                {
                    __builder.OpenElement(28, "div");
                    __builder.AddAttribute(29, "class", cardClass);
                    __builder.OpenElement(30, "div");
                    __builder.AddAttribute(31, "class", "tw-flex tw-flex-col tw-space-y-1");
                    __builder.OpenElement(32, "div");
                    __builder.AddAttribute(33, "class", "tw-font-black tw-text-2xl");
                    __builder.AddContent(34, LatestDueDateText);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(36, "<div class=\"tw-font-medium tw-text-sm\">Next Due Date</div>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M20 20h-4v-4h4v4zm-6-10h-4v4h4v-4zm6 0h-4v4h4v-4zm-12 6h-4v4h4v-4zm6 0h-4v4h4v-4zm-6-6h-4v4h4v-4zm16-8v22h-24v-22h3v1c0 1.103.897 2 2 2s2-.897 2-2v-1h10v1c0 1.103.897 2 2 2s2-.897 2-2v-1h3zm-2 6h-20v14h20v-14zm-2-7c0-.552-.447-1-1-1s-1 .448-1 1v2c0 .552.447 1 1 1s1-.448 1-1v-2zm-14 2c0 .552-.447 1-1 1s-1-.448-1-1v-2c0-.552.447-1 1-1s1 .448 1 1v2z\"></path></svg>");
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.OpenElement(40, "div");
                __builder.AddAttribute(41, "class", "tw-flex tw-font-Poppins tw-text-xs tw-font-bold");

                __builder.OpenElement(42, "div");
                __builder.AddAttribute(43, "class", tabClass + GetActiveClass(DuplicateTabName));
                __builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SetActiveTab(DuplicateTabName)));
                __builder.OpenElement(45, "div");
                __builder.AddAttribute(46, "class", tabInnerClass);
                __builder.OpenElement(47, "div");
                __builder.AddContent(48, DuplicateTabName);
                __builder.AddContent(49, " (");
                // Tab labels show the row count of each table, and "0" when the table is null.
                __builder.AddContent(50, DuplicateTable?.Rows == null ? "0" : (object)DuplicateTable.Rows.Count);
                __builder.AddContent(51, ")");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(52, "<div class=\"tw-w-6 tw-border-b\"></div>");

                __builder.OpenElement(53, "div");
                __builder.AddAttribute(54, "class", tabClass + GetActiveClass(ResolvedTabName));
                __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SetActiveTab(ResolvedTabName)));
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", tabInnerClass);
                __builder.OpenElement(58, "div");
                __builder.AddContent(59, ResolvedTabName);
                __builder.AddContent(60, " (");
                __builder.AddContent(61, ResolvedTable?.Rows == null ? "0" : (object)ResolvedTable.Rows.Count);
                __builder.AddContent(62, ")");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "tw-grow tw-flex tw-flex-col tw-border tw-border-t-0 tw-space-y-3 tw-overflow-hidden");
                __builder.OpenElement(66, "div");
                // On a dashboard the grid area stretches to fill the panel; elsewhere it has a
                // fixed height. The reserved scrollbar gutter keeps columns from shifting when a
                // scrollbar appears.
                __builder.AddAttribute(67, "class", (IsDisplayingOnDashboard ? "tw-flex-1" : "tw-h-80") + " tw-overflow-auto tw-w-full");
                __builder.AddAttribute(68, "style", "scrollbar-gutter: stable;");

                switch (CurrentTab)
                {
                    case DuplicateTabName:
                        if (DuplicateTable != null)
                        {
                            __builder.OpenElement(69, "table");
                            __builder.AddAttribute(70, "class", tableClass);
                            __builder.AddAttribute(71, "cellspacing", "0");
                            __builder.OpenElement(72, "tbody");
                            // The header row sits inside the tbody, ahead of the virtualized rows.
                            // headerCellClass makes its cells sticky at the top while the rows
                            // scroll.
                            __builder.OpenElement(73, "tr");
                            __builder.AddAttribute(74, "class", headerRowClass);
                            if (DuplicateColumns != null)
                            {
                                foreach (var column in DuplicateColumns)
                                {
                                    __builder.OpenElement(75, "th");
                                    __builder.AddAttribute(76, "scope", "col");
                                    __builder.AddAttribute(77, "class", headerCellClass);
                                    __builder.AddContent(78, column.DisplayName);
                                    __builder.CloseElement();
                                }
                            }
                            __builder.CloseElement();

                            if (DuplicateColumns != null && DuplicateTable?.Rows != null)
                            {
                                // Virtualize renders only the rows near the visible area plus 25
                                // extra on each side, which keeps large duplicate lists
                                // responsive.
                                __builder.OpenComponent<Virtualize<DataRow>>(79);
                                __builder.AddComponentParameter(80, "OverscanCount", 25);
                                __builder.AddComponentParameter(81, "Items", (ICollection<DataRow>)DuplicateRows);
                                __builder.AddAttribute(82, "ChildContent", (RenderFragment<DataRow>)(row => rowBuilder =>
                                {
                                    rowBuilder.OpenElement(83, "tr");
                                    rowBuilder.AddAttribute(84, "class", rowClass);
                                    // Each row captures its own DataRow, so a click opens the
                                    // details dialog for that row's group.
                                    rowBuilder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OpenDuplicateDialog(row)));
                                    foreach (var column in DuplicateColumns)
                                    {
                                        rowBuilder.OpenElement(86, "td");
                                        rowBuilder.AddAttribute(87, "class", cellClass);
                                        // These cells already hold formatted strings from
                                        // UpdateDuplicateColumns.
                                        rowBuilder.AddContent(88, row[column.ColumnName]);
                                        rowBuilder.CloseElement();
                                    }
                                    rowBuilder.CloseElement();
                                }));
                                __builder.CloseComponent();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.AddMarkupContent(89, noDataMarkup);
                        }
                        break;
                    case ResolvedTabName:
                        // Same layout as the Duplicates tab, driven by ResolvedColumns and
                        // ResolvedRows. Clicking a row opens the same dialog.
                        if (ResolvedTable != null)
                        {
                            __builder.OpenElement(90, "table");
                            __builder.AddAttribute(91, "class", tableClass);
                            __builder.AddAttribute(92, "cellspacing", "0");
                            __builder.OpenElement(93, "tbody");
                            __builder.OpenElement(94, "tr");
                            __builder.AddAttribute(95, "class", headerRowClass);
                            if (ResolvedColumns != null)
                            {
                                foreach (var column in ResolvedColumns)
                                {
                                    __builder.OpenElement(96, "th");
                                    __builder.AddAttribute(97, "scope", "col");
                                    __builder.AddAttribute(98, "class", headerCellClass);
                                    __builder.AddContent(99, column.DisplayName);
                                    __builder.CloseElement();
                                }
                            }
                            __builder.CloseElement();

                            if (ResolvedColumns != null && ResolvedTable?.Rows != null)
                            {
                                __builder.OpenComponent<Virtualize<DataRow>>(100);
                                __builder.AddComponentParameter(101, "OverscanCount", 25);
                                __builder.AddComponentParameter(102, "Items", (ICollection<DataRow>)ResolvedRows);
                                __builder.AddAttribute(103, "ChildContent", (RenderFragment<DataRow>)(row => rowBuilder =>
                                {
                                    rowBuilder.OpenElement(104, "tr");
                                    rowBuilder.AddAttribute(105, "class", rowClass);
                                    rowBuilder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OpenDuplicateDialog(row)));
                                    foreach (var column in ResolvedColumns)
                                    {
                                        rowBuilder.OpenElement(107, "td");
                                        rowBuilder.AddAttribute(108, "class", cellClass);
                                        // Values come from the filtered copy returned by
                                        // GenerateResolvedTable, so they render through their
                                        // default text conversion.
                                        rowBuilder.AddContent(109, row[column.ColumnName]);
                                        rowBuilder.CloseElement();
                                    }
                                    rowBuilder.CloseElement();
                                }));
                                __builder.CloseComponent();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.AddMarkupContent(110, noDataMarkup);
                        }
                        break;
                }

                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();

            // The dialog is rendered outside the main container, so it still appears while the
            // grid area shows a spinner or a message.
            if (GroupDetailsDialogVisible)
            {
                __builder.OpenComponent<DuplicateInvoicesGroupDetailsDialog>(120);
                __builder.AddComponentParameter(121, "CaseView", CaseView);
                __builder.AddComponentParameter(122, "UserDisplayName", CurrentUserDisplayName);
                __builder.AddComponentParameter(123, "CurrentGroupName", CurrentGroupName);
                __builder.AddComponentParameter(124, "Calculator", Calculator);
                // The dialog reports its outcome through these two callbacks. Marking a group as
                // not duplicate switches to the Resolved tab before the same close-and-refresh
                // path runs.
                __builder.AddComponentParameter(125, "OnSetNotDuplicate", EventCallback.Factory.Create(this, new Func<Task>(HandleSetNotDuplicate)));
                __builder.AddComponentParameter(126, "OnClose", EventCallback.Factory.Create(this, new Func<Task>(CloseDuplicateDialog)));
                __builder.CloseComponent();
            }
        }
    }
}
