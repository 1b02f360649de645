/*
 * Renders the frozen columns of one data row as a single td stuck to the left, holding a nested
 * one-row table with a SuperDataTableCellTemplate for each column. For each column it finds the
 * matching formatter, link style and freeze style by case-insensitive column name. It passes
 * these, the row, the selection mode and the OnSelected callback down to the cell. When Columns is
 * null nothing is rendered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace valdetor.Super.Components.Grid.SuperDataTable
{
    public class SuperDataTableFreezeColumnCellGroup : ComponentBase
	{
		[Parameter]
		public List<DataColumn> Columns { get; set; }

		[Parameter]
		public DataRow Row { get; set; }

		[Parameter] 
		public List<SuperDataTableColumnFormatter>? ColumnFormatters { get; set; }

        [Parameter]
        public List<SuperDataTableLinkColumnStyle>? LinkedColumnStyles { get; set; }

        [Parameter] 
		public List<SuperDataTableFreezeColumnStyle>? FreezeColumnStyles { get; set; }

		[Parameter]
		public GridSelectionMode SelectionMode { get; set; }

        [Parameter]
        public EventCallback<GridSelectionResult> OnSelected { get; set; }


        /// <summary>
        /// Returns the first formatter whose name matches ignoring case, or null when the column or
        /// list is null or nothing matches. Later duplicates are ignored.
        /// </summary>
        private SuperDataTableColumnFormatter GetColumnFormatter(DataColumn column)
        {
            if (column != null && this.ColumnFormatters != null)
            {
                return this.ColumnFormatters.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));
            }
            return null;
        }
        /// <summary>
        /// Same first-match, case-insensitive lookup, over link styles.
        /// </summary>
        private SuperDataTableLinkColumnStyle GetColumnStyle(DataColumn column)
        {
            if (column != null && this.LinkedColumnStyles != null)
            {
                return this.LinkedColumnStyles.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));
            }
            return null;
        }

        /// <summary>
        /// Same lookup over freeze styles; a null result leaves the cell without freeze classes.
        /// </summary>
        private SuperDataTableFreezeColumnStyle? GetFreezeColumnStyle(DataColumn column)
        {
			if (column != null && this.FreezeColumnStyles != null)
			{
				return this.FreezeColumnStyles.FirstOrDefault(c => string.Equals(column.ColumnName, c.ColumnName, StringComparison.OrdinalIgnoreCase));
			}
			return null;
		}

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
			if (Columns != null)
			{
				builder.OpenElement(0, "td");
				builder.AddAttribute(1, "class", "tw-sticky tw-left-0 tw-p-0");
				builder.OpenElement(2, "table");
				builder.AddAttribute(3, "class", "tw-w-full");
				builder.OpenElement(4, "tr");
				// tw-group on this row lets Row mode's group-hover highlight all frozen cells of
				// the row together.
				builder.AddAttribute(5, "class", "tw-group");
				foreach (DataColumn column in Columns)
				{
					// Sequence numbers stay fixed inside the loop and no key is set, so cells are
					// matched by position across renders.
					builder.OpenComponent<SuperDataTableCellTemplate>(6);
					builder.AddComponentParameter(7, "Column", column);
					builder.AddComponentParameter(8, "Row", Row);
					builder.AddComponentParameter(9, "ColumnFormatter", GetColumnFormatter(column));
					builder.AddComponentParameter(10, "LinkedColumnStyle", GetColumnStyle(column));
					builder.AddComponentParameter(11, "FreezeColumnStyle", GetFreezeColumnStyle(column));
					builder.AddComponentParameter(12, "SelectionMode", SelectionMode);
					// The parent's OnSelected is handed to each cell, so a click in any frozen
					// cell reaches the same handler.
					builder.AddComponentParameter(13, "OnSelected", EventCallback.Factory.Create<GridSelectionResult>(this, OnSelected));
					builder.CloseComponent();
				}
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
		}
	}
}
