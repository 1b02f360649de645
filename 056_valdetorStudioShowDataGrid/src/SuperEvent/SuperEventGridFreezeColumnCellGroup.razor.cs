/*
 * Renders the frozen left-hand part of an event row as one sticky cell. That cell holds a nested
 * table whose single row has a SuperEventGridCellTemplate per given column. Each cell gets a
 * formatter built from the current view's column setting with the same column name; when none
 * matches, it receives null and builds its own. All cells use cell selection mode, are marked
 * frozen, and forward clicks to this component's OnSelected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Model.Super;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace valdetor.Studio.ShowDataGrid.SuperEvent;

public class SuperEventGridFreezeColumnCellGroup : ComponentBase
{
    [Parameter] public List<SuperColumn> Columns { get; set; }

    [Parameter] public SuperEventRow Row { get; set; }

    [Parameter] public DatasetAttributeViewSettings CurrentView { get; set; }

    /// <summary>
    ///     when the grid value is selected
    /// </summary>
    [Parameter]
    public EventCallback<SuperGridSelectionResult> OnSelected { get; set; }

    [Parameter] public SuperLog Log { get; set; }

    [Parameter] public EventCallback<Exception> OnException { get; set; }

    [Inject] public required SharedComponentData ComponentData { get; set; }

    /// <summary>
    /// Builds a formatter in the browser locale from the matching column setting, or returns null
    /// when none matches. A failure, such as an unknown locale name passed to CultureInfo, goes to
    /// OnException without awaiting. It also yields null, so the cell falls back to its own
    /// formatter.
    /// </summary>
    private IDisplayFormatter GetDisplayFormat(SuperColumn column)
    {
        try
        {
            var columnFormat = GetColumnFormat(column);
            if (columnFormat != null)
                return DisplayFormatterFactory.CreateFormatter(columnFormat.Format,
                    new DisplayFormatterOption { Culture = new CultureInfo(ComponentData.BrowserLocal) }
                );
        }
        catch (Exception ex)
        {
            OnException.InvokeAsync(ex);
        }

        return null;
    }

    /// <summary>
    /// Returns null for no view, no column or empty settings. Otherwise it returns the first
    /// setting whose name equals the column's name, or null when none does.
    /// </summary>
    private SuperDataTableColumnFormatter GetColumnFormat(SuperColumn column)
    {
        if (CurrentView == null) return null;
        return column == null || CurrentView.DataColumnSettings == null ||
               !CurrentView.DataColumnSettings.Any()
            ? null
            : CurrentView.DataColumnSettings.FirstOrDefault(d => d.ColumnName == column.ColumnName);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without columns not even the outer cell is rendered, so the row gets one fewer cell.
        if (Columns == null) return;

        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", "tw-sticky tw-left-0 tw-p-0");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "tw-w-full");
        builder.OpenElement(4, "tr");
        // tw-group lets each cell's group-hover class react to hovering this inner row.
        builder.AddAttribute(5, "class", "tw-group");

        foreach (var column in Columns)
        {
            builder.OpenComponent<SuperEventGridCellTemplate>(6);
            builder.AddComponentParameter(7, "Column", column);
            builder.AddComponentParameter(8, "Row", Row);
            builder.AddComponentParameter(9, "Log", Log);
            builder.AddComponentParameter(10, "SelectionMode", GridSelectionMode.Cell);
            builder.AddComponentParameter(11, "OnSelected", EventCallback.Factory.Create<SuperGridSelectionResult>(this, OnSelected));
            // Called on every render, so a fresh formatter is created each time. The cell only
            // uses the formatter during its own initialisation.
            builder.AddComponentParameter(12, "DisplayFormatter", GetDisplayFormat(column));
            builder.AddComponentParameter(13, "Frozen", true);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
