using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
    /// <summary>
    /// Shows a DataTable: a toolbar (header content, search box, export button), a header row of
    /// SuperDataTableHeaderTemplate (frozen columns first), virtualized rows of
    /// SuperDataTableCellTemplate and a footer with the row count. Search, sort and filter work on
    /// a list of the table's rows; the table itself is never changed.
    /// </summary>
    public class SuperDataTableGrid : ComponentBase
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public DataTable GridData { get; set; }

        [Parameter]
        public bool EnableFooter { get; set; }

        [Parameter]
        public bool EnableSort { get; set; }

        [Parameter]
        public bool EnableSearch { get; set; }

        [Parameter]
        public bool EnableExport { get; set; }

        [Parameter]
        public bool EnableFilter { get; set; }

        [Parameter]
        public GridSelectionMode SelectionMode { get; set; }

        [Parameter]
        public EventCallback<GridSelectionResult> OnDataSelected { get; set; }

        [Parameter]
        public EventCallback<GridSortResult> OnDataSorted { get; set; }

        /// <summary>
        /// The sort the grid starts with.
        /// </summary>
        [Parameter]
        public GridSortResult SortOption { get; set; }

        [Parameter]
        public List<SuperDataTableLinkColumnStyle> LinkedColumnStyles { get; set; }

        /// <summary>
        /// The columns named here are drawn first, in the frozen group, with these styles.
        /// </summary>
        [Parameter]
        public List<SuperDataTableFreezeColumnStyle> FreezeColumnStyles { get; set; }

        [Parameter]
        public List<SuperDataTableColumnFormatter> ColumnFormatters { get; set; }

        /// <summary>
        /// Column names (matched exactly) that are neither shown nor exported.
        /// </summary>
        [Parameter]
        public List<string> HiddenColumns { get; set; }

        [Parameter]
        public bool ShowHeaderIcon { get; set; }

        [Parameter]
        public RenderFragment<DataColumn> HeaderIconContent { get; set; }

        [Parameter]
        public RenderFragment GridHeaderContent { get; set; }

        [Parameter]
        public string ExportButtonText { get; set; }

        /// <summary>
        /// When set, export hands the shown rows to OnExportDatatable as a DataTable instead of
        /// downloading a CSV file.
        /// </summary>
        [Parameter]
        public bool ReturnExportTable { get; set; }

        [Parameter]
        public EventCallback<DataTable> OnExportDatatable { get; set; }

        [Parameter]
        public EventCallback<Exception> OnExportException { get; set; }

        public List<DataColumn> FrozenColumns { get; private set; } = new();

        public List<DataColumn> VisibleColumns { get; private set; } = new();

        /// <summary>
        /// The rows shown, after search, filters and sort.
        /// </summary>
        public List<DataRow> Rows { get; private set; } = new();

        public GridSortResult CurrentSort { get; private set; }

        public string SearchText { get; private set; } = string.Empty;

        private readonly Dictionary<string, object> filters = new();

        private DataTable shownTable;

        protected override void OnParametersSet()
        {
            if (!ReferenceEquals(shownTable, GridData))
            {
                shownTable = GridData;
                CurrentSort = SortOption;
                filters.Clear();
                SetColumns();
            }
            ApplyView();
        }

        private void SetColumns()
        {
            var columns = GridData?.Columns.Cast<DataColumn>()
                .Where(c => HiddenColumns == null || !HiddenColumns.Contains(c.ColumnName))
                .ToList() ?? new List<DataColumn>();
            var frozenNames = FreezeColumnStyles?.Select(f => f.ColumnName).ToList() ?? new List<string>();
            FrozenColumns = frozenNames
                .Select(name => columns.FirstOrDefault(c => c.ColumnName == name))
                .Where(c => c != null)
                .ToList();
            VisibleColumns = columns.Except(FrozenColumns).ToList();
        }

        private IEnumerable<DataColumn> ShownColumns => FrozenColumns.Concat(VisibleColumns);

        /// <summary>
        /// Rebuilds Rows from the table: rows with a shown column containing the search text
        /// (ignoring case), matching every filter, in the current sort order.
        /// </summary>
        private void ApplyView()
        {
            IEnumerable<DataRow> rows = GridData?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>();

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var columns = ShownColumns.ToList();
                rows = rows.Where(row => columns.Any(c =>
                    Convert.ToString(row[c], CultureInfo.CurrentCulture)?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true));
            }

            foreach (var filter in filters)
            {
                rows = rows.Where(row => Equals(row[filter.Key], filter.Value));
            }

            var sortColumn = CurrentSort?.Column == null ? null : GridData?.Columns[CurrentSort.Column.ColumnName];
            if (sortColumn != null)
            {
                rows = CurrentSort.SortOrder switch
                {
                    GridSortOrder.Ascending => rows.OrderBy(r => r[sortColumn], CellComparer.Instance),
                    GridSortOrder.Descending => rows.OrderByDescending(r => r[sortColumn], CellComparer.Instance),
                    _ => rows
                };
            }

            Rows = rows.ToList();
        }

        private async Task HandleSearch(ChangeEventArgs args)
        {
            SearchText = $"{args.Value}";
            ApplyView();
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleSort(GridSortResult sort)
        {
            CurrentSort = sort;
            ApplyView();
            await InvokeAsync(StateHasChanged);
            await OnDataSorted.InvokeAsync(sort);
        }

        /// <summary>
        /// A filter with a null value removes the filter on that column.
        /// </summary>
        private async Task HandleFilter(GridFilterResult filter)
        {
            if (filter?.Column == null)
            {
                return;
            }

            if (filter.Value == null)
            {
                filters.Remove(filter.Column.ColumnName);
            }
            else
            {
                filters[filter.Column.ColumnName] = filter.Value;
            }
            ApplyView();
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleSelected(GridSelectionResult selection)
        {
            selection.SelectionMode = SelectionMode;
            await OnDataSelected.InvokeAsync(selection);
        }

        /// <summary>
        /// The shown rows and columns as a new table, in the order shown.
        /// </summary>
        public DataTable GetShownTable()
        {
            var table = new DataTable(GridData?.TableName);
            var columns = ShownColumns.ToList();
            foreach (var column in columns)
            {
                table.Columns.Add(column.ColumnName, column.DataType).Caption = column.Caption;
            }
            foreach (var row in Rows)
            {
                table.Rows.Add(columns.Select(c => row[c]).ToArray());
            }
            return table;
        }

        /// <summary>
        /// The shown table as CSV (comma separated, invariant culture, fields quoted when needed).
        /// </summary>
        public static string ToCsv(DataTable table)
        {
            static string Field(object value)
            {
                var text = value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
                return text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
            }

            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Field(c.ColumnName))));
            foreach (DataRow row in table.Rows)
            {
                csv.AppendLine(string.Join(",", row.ItemArray.Select(Field)));
            }
            return csv.ToString();
        }

        private async Task HandleExport()
        {
            var table = GetShownTable();
            if (ReturnExportTable)
            {
                await OnExportDatatable.InvokeAsync(table);
                return;
            }

            var fileName = (string.IsNullOrWhiteSpace(GridData?.TableName) ? "export" : GridData.TableName) + ".csv";
            var module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/valdetor/Super.Components/js/components.js");
            await module.InvokeVoidAsync("downloadFile", fileName, Convert.ToBase64String(Encoding.UTF8.GetBytes(ToCsv(table))));
        }

        private SuperDataTableColumnFormatter GetColumnFormatter(DataColumn column) =>
            ColumnFormatters?.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));

        private SuperDataTableLinkColumnStyle GetLinkStyle(DataColumn column) =>
            LinkedColumnStyles?.FirstOrDefault(x => x.ColumnName == column.ColumnName);

        private bool IsSorted(DataColumn column) => CurrentSort?.Column?.ColumnName == column.ColumnName;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<SuperDataTableGrid>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildGrid);
            builder.CloseComponent();
        }

        private void BuildGrid(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "tw-flex tw-bg-background tw-flex-col tw-h-full tw-min-w-full tw-border tw-rounded-lg tw-flex-1 tw-overflow-hidden tw-text-xs");

            if (GridHeaderContent != null || EnableSearch || EnableExport)
            {
                b.OpenElement(2, "div");
                b.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-p-2 tw-border-b tw-space-x-4");
                b.AddContent(4, GridHeaderContent);
                if (EnableSearch)
                {
                    b.OpenElement(5, "input");
                    b.AddAttribute(6, "type", "search");
                    b.AddAttribute(7, "placeholder", "Search");
                    b.AddAttribute(8, "class", "tw-border tw-rounded-md tw-px-2 tw-py-1");
                    b.AddAttribute(9, "value", SearchText);
                    b.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSearch));
                    b.CloseElement();
                }
                if (EnableExport)
                {
                    b.OpenComponent<GridExportButton>(11);
                    b.AddComponentParameter(12, "ButtonText", ExportButtonText);
                    b.AddComponentParameter(13, "OnExport", EventCallback.Factory.Create<byte[]>(this, HandleExport));
                    b.AddComponentParameter(14, "OnException", OnExportException);
                    b.CloseComponent();
                }
                b.CloseElement();
            }

            b.OpenElement(15, "div");
            b.AddAttribute(16, "class", "tw-flex-grow tw-overflow-auto");
            b.OpenElement(17, "table");
            b.AddAttribute(18, "class", "tw-relative tw-w-full tw-table-auto tw-border-collapse");
            b.OpenElement(19, "thead");
            b.OpenElement(20, "tr");
            b.AddAttribute(21, "class", "tw-bg-background tw-sticky tw-top-0 tw-font-medium");
            if (FrozenColumns.Any())
            {
                b.OpenComponent<SuperDataTableFreezeColumnHeaderGroup>(22);
                b.AddComponentParameter(23, "Columns", FrozenColumns);
                b.AddComponentParameter(24, "ColumnStyles", FreezeColumnStyles);
                b.AddComponentParameter(25, "ColumnFormatters", ColumnFormatters);
                b.AddComponentParameter(26, "EnableSort", EnableSort);
                b.AddComponentParameter(27, "EnableFilter", EnableFilter);
                b.AddComponentParameter(28, "SortOption", CurrentSort);
                b.AddComponentParameter(29, "OnSort", EventCallback.Factory.Create<GridSortResult>(this, HandleSort));
                b.AddComponentParameter(30, "OnFilter", EventCallback.Factory.Create<GridFilterResult>(this, HandleFilter));
                b.AddComponentParameter(31, "ShowHeaderIcon", ShowHeaderIcon);
                b.AddComponentParameter(32, "HeaderIconContent", HeaderIconContent);
                b.CloseComponent();
            }
            foreach (var column in VisibleColumns)
            {
                b.OpenElement(33, "th");
                b.SetKey(column);
                b.OpenComponent<SuperDataTableHeaderTemplate>(34);
                b.AddComponentParameter(35, "Column", column);
                b.AddComponentParameter(36, "EnableSort", EnableSort);
                b.AddComponentParameter(37, "EnableFilter", EnableFilter);
                b.AddComponentParameter(38, "SortOption", CurrentSort);
                b.AddComponentParameter(39, "IsSorted", IsSorted(column));
                b.AddComponentParameter(40, "OnSort", EventCallback.Factory.Create<GridSortResult>(this, HandleSort));
                b.AddComponentParameter(41, "OnFilter", EventCallback.Factory.Create<GridFilterResult>(this, HandleFilter));
                b.AddComponentParameter(42, "ColumnFormatter", GetColumnFormatter(column));
                b.AddComponentParameter(43, "ShowHeaderIcon", ShowHeaderIcon);
                b.AddComponentParameter(44, "HeaderIconContent", HeaderIconContent);
                b.CloseComponent();
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(45, "tbody");
            b.AddAttribute(46, "class", "tw-divide-y");
            b.OpenComponent<Virtualize<DataRow>>(47);
            b.AddComponentParameter(48, "Items", (ICollection<DataRow>)Rows);
            b.AddComponentParameter(49, "ChildContent", (RenderFragment<DataRow>)(row => r =>
            {
                r.OpenElement(50, "tr");
                r.AddAttribute(51, "class", "tw-group");
                r.SetKey(row);
                if (FrozenColumns.Any())
                {
                    r.OpenComponent<SuperDataTableFreezeColumnCellGroup>(52);
                    r.AddComponentParameter(53, "Columns", FrozenColumns);
                    r.AddComponentParameter(54, "Row", row);
                    r.AddComponentParameter(55, "ColumnFormatters", ColumnFormatters);
                    r.AddComponentParameter(56, "LinkedColumnStyles", LinkedColumnStyles);
                    r.AddComponentParameter(57, "FreezeColumnStyles", FreezeColumnStyles);
                    r.AddComponentParameter(58, "SelectionMode", SelectionMode);
                    r.AddComponentParameter(59, "OnSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleSelected));
                    r.CloseComponent();
                }
                foreach (var column in VisibleColumns)
                {
                    r.OpenComponent<SuperDataTableCellTemplate>(60);
                    r.SetKey(column);
                    r.AddComponentParameter(61, "Column", column);
                    r.AddComponentParameter(62, "Row", row);
                    r.AddComponentParameter(63, "SelectionMode", SelectionMode);
                    r.AddComponentParameter(64, "OnSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleSelected));
                    r.AddComponentParameter(65, "ColumnFormatter", GetColumnFormatter(column));
                    r.AddComponentParameter(66, "LinkedColumnStyle", GetLinkStyle(column));
                    r.CloseComponent();
                }
                r.CloseElement();
            }));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            if (EnableFooter)
            {
                b.OpenElement(67, "div");
                b.AddAttribute(68, "class", "tw-flex tw-items-center tw-justify-end tw-p-2 tw-border-t tw-font-medium");
                b.AddContent(69, $"Total Rows: {Rows.Count}");
                b.CloseElement();
            }

            b.CloseElement();
        }

        /// <summary>
        /// Orders cell values: DBNull and null first, then values of one type by their own
        /// comparison, and values of different types by their text.
        /// </summary>
        private sealed class CellComparer : IComparer<object>
        {
            public static readonly CellComparer Instance = new();

            public int Compare(object x, object y)
            {
                var xNull = x == null || x == DBNull.Value;
                var yNull = y == null || y == DBNull.Value;
                if (xNull || yNull)
                {
                    return xNull == yNull ? 0 : xNull ? -1 : 1;
                }
                if (x.GetType() == y.GetType() && x is IComparable comparable)
                {
                    return comparable.CompareTo(y);
                }
                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.Ordinal);
            }
        }
    }
}
