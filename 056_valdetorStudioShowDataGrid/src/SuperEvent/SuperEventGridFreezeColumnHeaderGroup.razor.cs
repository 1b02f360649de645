/*
 * Renders the frozen header block that matches the frozen cell group. A sticky header cell holds a
 * nested table with one SuperEventGridHeaderTemplate per column. Each header gets its display name
 * from the current view's column settings, a flag for whether it is the sorted column, and the
 * shared sort order. Sort requests pass straight through to OnSort. If no sort state is supplied,
 * initialisation starts with the first column and no order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Model.Super;
using valdetor.Studio.DatasetAttributeView;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.Studio.ShowDataGrid.SuperEvent;

public class SuperEventGridFreezeColumnHeaderGroup : ComponentBase
{
    [Parameter] 
    public List<SuperColumn> Columns { get; set; }

    [Parameter] 
    public EventCallback<SuperGridSortResult> OnSort { get; set; }

    [Parameter]
    public SuperGridSortResult CurrentSortedResult { get; set; }

    [Parameter] public DatasetAttributeViewSettings CurrentView { get; set; }

    [Parameter] public EventCallback<Exception> OnException { get; set; }

    /// <summary>
    /// Only fills in a default; a sort result supplied by the parent is kept as given. With no
    /// columns, the default has a null Column, so no header reports as sorted.
    /// </summary>
    protected override void OnInitialized()
    {
        if (CurrentSortedResult == null)
            CurrentSortedResult = new SuperGridSortResult
            {
                Column = Columns?.FirstOrDefault(),
                SortOrder = GridSortOrder.None
            };
    }

    /// <summary>
    /// Returns the display name from the matching column setting. It returns an empty string when
    /// there is no match or the lookup throws, and the exception goes to OnException without
    /// awaiting.
    /// </summary>
    private string GetColumnDisplayName(SuperColumn column)
    {
        try
        {
            var columnFormat = GetColumnFormat(column);
            if (columnFormat != null) return columnFormat.DisplayName;
        }
        catch (Exception ex)
        {
            OnException.InvokeAsync(ex);
        }

        return string.Empty;
    }

    private SuperDataTableColumnFormatter GetColumnFormat(SuperColumn column)
    {
        if (CurrentView == null) return null;
        return column == null || CurrentView.DataColumnSettings == null ||
               !CurrentView.DataColumnSettings.Any()
            ? null
            : CurrentView.DataColumnSettings.FirstOrDefault(d => d.ColumnName == column.ColumnName);
    }

    /// <summary>
    /// Matches by column name, not by reference, so a sort result built from another column object
    /// still marks the right header.
    /// </summary>
    private bool CheckIfSortedColumn(SuperColumn column)
    {
        return CurrentSortedResult?.Column != null && column.ColumnName == CurrentSortedResult.Column.ColumnName;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Columns == null) return;

        builder.OpenElement(0, "th");
        // Sticky to both top and left with a raised z-index, so the frozen header stays over cells
        // scrolling beneath it in either direction.
        builder.AddAttribute(1, "class", "tw-sticky tw-top-0 tw-left-0 tw-z-10 tw-p-0");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "tw-w-full");
        builder.OpenElement(4, "thead");
        builder.OpenElement(5, "tr");

        foreach (var column in Columns)
        {
            builder.OpenElement(6, "th");
            builder.AddAttribute(7, "class", "tw-bg-containerwrapper");
            builder.OpenComponent<SuperEventGridHeaderTemplate>(8);
            builder.AddComponentParameter(9, "Column", column);
            builder.AddComponentParameter(10, "OnSort", EventCallback.Factory.Create<SuperGridSortResult>(this, OnSort));
            builder.AddComponentParameter(11, "AllowSorting", true);
            builder.AddComponentParameter(12, "IsSorted", CheckIfSortedColumn(column));
            // Every header gets the same order; IsSorted tells the template whether that order
            // applies to it.
            builder.AddComponentParameter(13, "SortOrder", CurrentSortedResult?.SortOrder ?? GridSortOrder.None);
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
