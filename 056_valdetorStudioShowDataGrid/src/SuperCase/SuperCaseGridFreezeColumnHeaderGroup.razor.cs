/*
 * Renders the frozen header block, sticky on both top and left: one th holding a nested table with
 * a SuperCaseGridHeaderTemplate for each column. Each header gets its display name from the
 * current view's column settings, a flag saying whether it is the sorted column, and the current
 * sort order. Sort clicks from any header pass unchanged to the parent through OnSort. When
 * Columns is null, nothing renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components.Grid.SuperDataTable;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.ShowDataGrid.SuperCase
{
    public class SuperCaseGridFreezeColumnHeaderGroup : ComponentBase
    {
        [Parameter]
        public List<SuperColumn> Columns { get; set; }
        [Parameter]
        public EventCallback<SuperGridSortResult> OnSort { get; set; }
        [Parameter]
        public SuperGridSortResult CurrentSortedResult { get; set; }
        [Parameter]
        public DatasetAttributeViewSettings CurrentView { get; set; }
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// Seeds an unsorted state on the first column so rendering can read SortOrder without a
        /// null check; the seeded column is null when Columns is null or empty.
        /// </summary>
        protected override void OnInitialized()
        {
            if (CurrentSortedResult == null)
            {
                CurrentSortedResult = new SuperGridSortResult
                {
                    Column = Columns?.FirstOrDefault(),
                    SortOrder = GridSortOrder.None
                };
            }
        }

        /// <summary>
        /// Returns an empty string when no column setting exists or the lookup throws; the
        /// exception is sent to OnException.
        /// </summary>
        private string GetColumnDisplayName(SuperColumn column)
        {
            try
            {
                var columnFormat = GetColumnFormat(column);
                if (columnFormat != null)
                {
                    return columnFormat.DisplayName;
                }
            }
            catch (Exception ex)
            {
                OnException.InvokeAsync(ex);
            }

            return string.Empty;
        }

        private SuperDataTableColumnFormatter GetColumnFormat(SuperColumn column)
        {
            if (CurrentView == null)
            {
                return null;
            }

            if (column != null && CurrentView.DataColumnSettings != null && CurrentView.DataColumnSettings.Any())
            {
                // Exact, case-sensitive match on ColumnName; the first matching setting wins.
                return CurrentView.DataColumnSettings.FirstOrDefault(d => d.ColumnName == column.ColumnName);
            }

            return null;
        }

        /// <summary>
        /// Compares by ColumnName rather than by object reference, so a column instance the parent
        /// recreates still matches.
        /// </summary>
        private bool CheckIfSortedColumn(SuperColumn column)
        {
            // A sort result without a column, as seeded from a null or empty Columns list, matches
            // no column.
            return CurrentSortedResult != null && CurrentSortedResult.Column != null && column.ColumnName == CurrentSortedResult.Column.ColumnName;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Columns != null)
            {
                builder.OpenElement(0, "th");
                // Sticky on both axes, with z-10 keeping this corner block stacked above the
                // content that scrolls beneath it.
                builder.AddAttribute(1, "class", "tw-sticky tw-top-0 tw-left-0 tw-z-10 tw-p-0");
                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "tw-w-full");
                builder.OpenElement(4, "thead");
                builder.OpenElement(5, "tr");
                foreach (var column in Columns)
                {
                    builder.OpenElement(6, "th");
                    builder.AddAttribute(7, "class", "tw-bg-containerwrapper");
                    builder.OpenComponent<SuperCaseGridHeaderTemplate>(8);
                    builder.AddComponentParameter(9, "Column", column);
                    // This component never changes CurrentSortedResult after seeding it, so the
                    // sorted highlight moves only when the parent passes a new result.
                    builder.AddComponentParameter(10, "OnSort", EventCallback.Factory.Create<SuperGridSortResult>(this, OnSort));
                    builder.AddComponentParameter(11, "AllowSorting", true);
                    builder.AddComponentParameter(12, "IsSorted", CheckIfSortedColumn(column));
                    // Every header receives the same current SortOrder next to its own IsSorted
                    // flag.
                    builder.AddComponentParameter(13, "SortOrder", CurrentSortedResult.SortOrder);
                    builder.AddComponentParameter(14, "ColumnName", GetColumnDisplayName(column));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
