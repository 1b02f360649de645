using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Blazor.Grid.DataTable
{
    /// <summary>
    /// Shows a DataTable as an HTML table: the RowHeader rows first, then the GridData rows.
    /// Columns flagged "Hidden" in their ExtendedProperties are left out; columns flagged
    /// "ColumnTemplate" are drawn by ColumnTemplate; columns named in LinkColumn are links that
    /// raise OnLinkClicked. A header click sorts by that column (again: the other direction) unless
    /// DisableSorting; each header offers a value filter unless DisableFilter. Sorting and
    /// filtering work on a copy, so GridData itself is never changed.
    /// </summary>
    public class ValdetorDataTableGrid : ComponentBase
    {
        [Parameter]
        public System.Data.DataTable GridData { get; set; }

        [Parameter]
        public System.Data.DataTable RowHeader { get; set; }

        [Parameter]
        public bool DisableFilter { get; set; }

        [Parameter]
        public bool DisableSorting { get; set; }

        [Parameter]
        public string SortedColumn { get; set; }

        [Parameter]
        public bool IsAsc { get; set; } = true;

        [Parameter]
        public List<string> LinkColumn { get; set; }

        [Parameter]
        public EventCallback<(DataColumn, DataRow)> OnLinkClicked { get; set; }

        /// <summary>
        /// Raised after a sort with the column name, the direction and the sorted rows.
        /// </summary>
        [Parameter]
        public EventCallback<(string, bool, System.Data.DataTable)> Sorted { get; set; }

        [Parameter]
        public RenderFragment<(DataRow, DataColumn)> ColumnTemplate { get; set; }

        [Parameter]
        public IGridFormatter Formatter { get; set; } = new DefaultGridFormatter();

        /// <summary>
        /// The columns shown, in table order; filled by SetValidDisplayColumns.
        /// </summary>
        public List<DataColumn> ValidDisplayColumns { get; private set; }

        /// <summary>
        /// The names of the shown columns, for hosts that export what the grid shows.
        /// </summary>
        public List<string> DisplayedColumnNames { get; private set; } = new List<string>();

        private List<DataColumnFilter> ColumnFilters { get; set; } = new List<DataColumnFilter>();

        private System.Data.DataTable LastGridData { get; set; }

        protected override void OnParametersSet()
        {
            if (!ReferenceEquals(LastGridData, GridData))
            {
                LastGridData = GridData;
                ColumnFilters = new List<DataColumnFilter>();
            }
            SetValidDisplayColumns();
        }

        public void SetValidDisplayColumns()
        {
            ValidDisplayColumns = GridData == null
                ? new List<DataColumn>()
                : GridData.Columns.Cast<DataColumn>().Where(c => !(c.ExtendedProperties["Hidden"] as bool? ?? false)).ToList();
            DisplayedColumnNames = ValidDisplayColumns.Select(c => c.ColumnName).ToList();
        }

        /// <summary>
        /// The GridData rows that pass every column filter, in the current sort.
        /// </summary>
        public List<DataRow> GetDisplayedRows()
        {
            if (GridData == null)
                return new List<DataRow>();

            IEnumerable<DataRow> rows = GridData.Rows.Cast<DataRow>();
            foreach (var filter in ColumnFilters)
            {
                var kept = filter.Filters.Where(f => f.Value).Select(f => f.Key.Value).ToList();
                rows = rows.Where(r => kept.Any(v => Equals(v, r[filter.ColumnName])));
            }

            if (!string.IsNullOrEmpty(SortedColumn) && GridData.Columns.Contains(SortedColumn))
            {
                rows = IsAsc
                    ? rows.OrderBy(r => r[SortedColumn] is DBNull ? null : r[SortedColumn], Comparer<object>.Default)
                    : rows.OrderByDescending(r => r[SortedColumn] is DBNull ? null : r[SortedColumn], Comparer<object>.Default);
            }
            return rows.ToList();
        }

        private async Task HandleOnHeaderClicked(DataColumn column)
        {
            if (DisableSorting)
                return;

            IsAsc = column.ColumnName == SortedColumn ? !IsAsc : true;
            SortedColumn = column.ColumnName;

            var sorted = GridData.Clone();
            foreach (var row in GetDisplayedRows())
                sorted.ImportRow(row);
            await Sorted.InvokeAsync((SortedColumn, IsAsc, sorted));
        }

        private Dictionary<ColumnFilterValue, bool> GetFilterList(DataColumn column)
        {
            var existing = ColumnFilters.FirstOrDefault(f => f.ColumnName == column.ColumnName);
            var list = new Dictionary<ColumnFilterValue, bool>();
            foreach (var value in GridData.Rows.Cast<DataRow>().Select(r => r[column]).Distinct())
            {
                var isChecked = existing == null || existing.Filters.Any(f => f.Value && Equals(f.Key.Value, value));
                list.Add(new ColumnFilterValue { Value = value, DisplayValue = FormatValue(value, column) }, isChecked);
            }
            return list;
        }

        private void HandleOnFilterAdded(DataColumn column, Dictionary<ColumnFilterValue, bool> filters)
        {
            ColumnFilters.RemoveAll(f => f.ColumnName == column.ColumnName);
            if (filters.Any(f => !f.Value))
                ColumnFilters.Add(new DataColumnFilter { ColumnName = column.ColumnName, Filters = filters });
            StateHasChanged();
        }

        private void HandleOnFilterReset(DataColumn column)
        {
            ColumnFilters.RemoveAll(f => f.ColumnName == column.ColumnName);
            StateHasChanged();
        }

        private string FormatValue(object value, DataColumn column)
        {
            return Formatter.Format(value, column.DataType, column.ColumnName);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (GridData == null)
                return;

            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "tw-w-full tw-text-left tw-font-Roboto tw-text-xs");
            builder.OpenElement(2, "thead");
            builder.OpenElement(3, "tr");
            foreach (var column in ValidDisplayColumns)
            {
                builder.OpenElement(4, "th");
                builder.SetKey(column);
                builder.AddAttribute(5, "class", "tw-p-2 tw-relative tw-whitespace-nowrap");
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", DisableSorting ? "" : "tw-cursor-pointer");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnHeaderClicked(column)));
                builder.AddContent(9, string.IsNullOrEmpty(column.Caption) ? column.ColumnName : column.Caption);
                if (column.ColumnName == SortedColumn)
                    builder.AddContent(10, IsAsc ? " \u25B2" : " \u25BC");
                builder.CloseElement();
                if (!DisableFilter)
                {
                    builder.OpenComponent<ValdetorGridColumnHeaderFilter>(11);
                    builder.AddComponentParameter(12, "FilterList", GetFilterList(column));
                    builder.AddComponentParameter(13, "IsFiltered", ColumnFilters.Any(f => f.ColumnName == column.ColumnName));
                    builder.AddComponentParameter(14, "OnAdd", EventCallback.Factory.Create<Dictionary<ColumnFilterValue, bool>>(this, filters => HandleOnFilterAdded(column, filters)));
                    builder.AddComponentParameter(15, "OnReset", EventCallback.Factory.Create(this, () => HandleOnFilterReset(column)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "tbody");
            var headerRows = RowHeader?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>();
            foreach (var row in headerRows)
                RenderRow(builder, row, "tw-border-b tw-font-semibold");
            foreach (var row in GetDisplayedRows())
                RenderRow(builder, row, "tw-border-b");
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderRow(RenderTreeBuilder builder, DataRow row, string css)
        {
            builder.OpenElement(20, "tr");
            builder.AddAttribute(21, "class", css);
            foreach (var column in ValidDisplayColumns)
            {
                var cellColumn = row.Table.Columns.Contains(column.ColumnName) ? row.Table.Columns[column.ColumnName] : null;
                builder.OpenElement(22, "td");
                builder.AddAttribute(23, "class", "tw-p-2");
                if (cellColumn != null && ColumnTemplate != null && (cellColumn.ExtendedProperties["ColumnTemplate"] as bool? ?? false))
                {
                    builder.AddContent(24, ColumnTemplate((row, cellColumn)));
                }
                else if (cellColumn != null && LinkColumn != null && LinkColumn.Contains(cellColumn.ColumnName))
                {
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "class", "tw-text-primary tw-underline tw-cursor-pointer");
                    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLinkClicked.InvokeAsync((cellColumn, row))));
                    builder.AddContent(28, FormatValue(row[cellColumn], cellColumn));
                    builder.CloseElement();
                }
                else if (cellColumn != null)
                {
                    builder.AddContent(29, FormatValue(row[cellColumn], cellColumn));
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
