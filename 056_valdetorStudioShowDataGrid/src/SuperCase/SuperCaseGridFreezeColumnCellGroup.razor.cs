/*
 * Renders the frozen, sticky-left part of one grid row: a single td holding a nested one-row table
 * with a SuperCaseGridCellTemplate for each entry in Columns. For each column it finds a link
 * style by case-insensitive name and a display formatter from the current view's column settings
 * by exact name. It passes both to the cell, along with row selection mode and the frozen flag.
 * When Columns is null, nothing renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Model.Super;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace valdetor.Studio.ShowDataGrid.SuperCase
{
    public class SuperCaseGridFreezeColumnCellGroup : ComponentBase
    {
        [Parameter]
        public List<SuperColumn> Columns { get; set; }
        [Parameter]
        public SuperCaseRow Row { get; set; }
        [Parameter]
        public DatasetAttributeViewSettings CurrentView { get; set; }
        [Parameter]
        public EventCallback<SuperGridSelectionResult> OnSelected { get; set; }
        [Parameter]
        public List<SuperDataTableLinkColumnStyle> LinkedColumnStyles { get; set; }
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }
        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Returns null when the view has no setting for the column, which leaves the cell template
        /// to choose its own formatter. A creation failure is sent to OnException and also yields
        /// null.
        /// </summary>
        private IDisplayFormatter GetDisplayFormat(SuperColumn column)
        {
            try
            {
                var columnFormat = GetColumnFormat(column);
                if (columnFormat != null)
                {
                    return DisplayFormatterFactory.CreateFormatter(columnFormat.Format, new DisplayFormatterOption { Culture = new CultureInfo(ComponentData.BrowserLocal) });
                }
            }
            catch (Exception ex)
            {
                OnException.InvokeAsync(ex);
            }

            return null;
        }

        private SuperDataTableLinkColumnStyle GetColumnStyle(SuperColumn column)
        {
            if (column != null && LinkedColumnStyles != null)
            {
                // This name match ignores case, unlike the format lookup in GetColumnFormat, which
                // compares exactly.
                return LinkedColumnStyles.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));
            }
            return null;
        }

        private SuperDataTableColumnFormatter GetColumnFormat(SuperColumn column)
        {
            if (CurrentView == null)
            {
                return null;
            }

            if (column != null && CurrentView.DataColumnSettings != null && CurrentView.DataColumnSettings.Any())
            {
                // Returns the first setting whose ColumnName matches exactly; any later duplicates
                // are ignored.
                return CurrentView.DataColumnSettings.FirstOrDefault(d => d.ColumnName == column.ColumnName);
            }

            return null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Columns != null)
            {
                builder.OpenElement(0, "td");
                // The sticky left-0 classes keep this whole block in place while the rest of the
                // row scrolls sideways.
                builder.AddAttribute(1, "class", "tw-sticky tw-left-0 tw-p-0");
                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "tw-w-full");
                builder.OpenElement(4, "tr");
                // tw-group lets all cells in Row selection mode highlight together through
                // group-hover.
                builder.AddAttribute(5, "class", "tw-group");
                foreach (var column in Columns)
                {
                    builder.OpenComponent<SuperCaseGridCellTemplate>(6);
                    builder.AddComponentParameter(7, "Column", column);
                    builder.AddComponentParameter(8, "Row", Row);
                    builder.AddComponentParameter(9, "LinkedColumnStyle", GetColumnStyle(column));
                    // Frozen cells always select by row and use the frozen background.
                    builder.AddComponentParameter(10, "SelectionMode", GridSelectionMode.Row);
                    builder.AddComponentParameter(11, "OnSelected", EventCallback.Factory.Create<SuperGridSelectionResult>(this, OnSelected));
                    // A new formatter is built on every render, but the cell template reads it
                    // only in OnInitialized.
                    builder.AddComponentParameter(12, "DisplayFormatter", GetDisplayFormat(column));
                    builder.AddComponentParameter(13, "Frozen", true);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
