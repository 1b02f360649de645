/*
 * Renders the header for the frozen columns: one th stuck to both the top and left edges, holding
 * a nested table whose header row has a SuperDataTableHeaderTemplate for each column. Each header
 * gets its background class from the freeze styles and its formatter by case-insensitive name. It
 * is also told whether it is the sorted column, and it receives the sort and filter switches and
 * callbacks passed through from the parent. Nothing renders when Columns is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace valdetor.Super.Components.Grid.SuperDataTable;

public class SuperDataTableFreezeColumnHeaderGroup :  ComponentBase
{
    [Parameter]
    public List<DataColumn> Columns { get; set; }

    [Parameter]
    public List<SuperDataTableFreezeColumnStyle>? ColumnStyles { get; set; }

	/// <summary>
	/// The list of column formatters. This is optional and will allow you to format the column names in the UI based on a key value pair.
	/// </summary>
	[Parameter]
	public List<SuperDataTableColumnFormatter> ColumnFormatters { get; set; }
	
	/// <summary>
	/// Enable sorting on the columns
	/// </summary>
    [Parameter]
    public bool EnableSort { get; set; }

	/// <summary>
	/// Enable filtering on the columns
	/// </summary>
    [Parameter]
    public bool EnableFilter { get; set; }

	[Parameter]
    public GridSortResult SortOption { get; set; } = null;

	[Parameter]
    public EventCallback<GridSortResult> OnSort { get; set; }

	[Parameter]
    public EventCallback<GridFilterResult> OnFilter { get; set; }

    [Parameter]
    public bool ShowHeaderIcon { get; set; } = false;

    [Parameter]
    public RenderFragment<DataColumn>? HeaderIconContent { get; set; }

    /// <summary>
    /// Get the default columns name style that was passed into the grid
    /// </summary>
    public SuperDataTableColumnFormatter GetColumnFormatter(DataColumn column)
    {
        // First case-insensitive name match, or null when the column or list is null or nothing
        // matches.
        if (column != null && this.ColumnFormatters != null)
        {
            return this.ColumnFormatters.FirstOrDefault(x => string.Equals(column.ColumnName, x.ColumnName, StringComparison.OrdinalIgnoreCase));
        }
        return null;
    }
    
	// We need to check each tableColumn column for a matching ColumnHeaderStyle
	private string GetColumnStyle(
		DataColumn? column)
	{
		// Unlike the formatter lookup, this match is case-sensitive, so "Price" and "price" do not
		// pair here.
		if (column != null && ColumnStyles != null)
		{
			SuperDataTableFreezeColumnStyle? c = ColumnStyles.FirstOrDefault(c => c.ColumnName == column.ColumnName);
			if (c != null)
				return c.ColumnHeaderStyle;
		}
		// A null column, or one without a freeze style, gets the default background class.
		return "tw-bg-background";
	}
	
    /// <summary>
    /// True only when the column and SortOption are both present and the names match exactly; a
    /// SortOption with no Column gives false.
    /// </summary>
    private bool CheckIfSortedColumn(
	    DataColumn? column)
    {
	    if (column == null || SortOption == null)
		    return false;
	    return column.ColumnName == SortOption.Column?.ColumnName;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
	    if (Columns != null)
	    {
		    builder.OpenElement(0, "th");
		    // Pinned to both the top and left edges, with z-10 raising it in the stacking order.
		    builder.AddAttribute(1, "class", "tw-sticky tw-top-0 tw-left-0 tw-z-10 tw-p-0");
		    // Keying on the Columns list instance makes the renderer discard and rebuild this
		    // header whenever a different list object is passed, even one with equal contents.
		    builder.SetKey(Columns);
		    builder.OpenElement(2, "table");
		    builder.AddAttribute(3, "class", "tw-w-full");
		    builder.OpenElement(4, "thead");
		    builder.OpenElement(5, "tr");
		    foreach (DataColumn column in Columns)
		    {
			    builder.OpenElement(6, "th");
			    builder.AddAttribute(7, "class", GetColumnStyle(column));
			    builder.OpenComponent<SuperDataTableHeaderTemplate>(8);
			    builder.AddComponentParameter(9, "Column", column);
			    builder.AddComponentParameter(10, "EnableSort", EnableSort);
			    builder.AddComponentParameter(11, "EnableFilter", EnableFilter);
			    // All headers get the same SortOption, but each is told separately whether it is
			    // the sorted one.
			    builder.AddComponentParameter(12, "IsSorted", CheckIfSortedColumn(column));
			    builder.AddComponentParameter(13, "SortOption", SortOption);
			    // Sort and filter events from any header are forwarded to the parent's OnSort and
			    // OnFilter.
			    builder.AddComponentParameter(14, "OnSort", EventCallback.Factory.Create<GridSortResult>(this, OnSort));
			    builder.AddComponentParameter(15, "OnFilter", EventCallback.Factory.Create<GridFilterResult>(this, OnFilter));
			    builder.AddComponentParameter(16, "ColumnFormatter", GetColumnFormatter(column));
			    builder.AddComponentParameter(17, "ShowHeaderIcon", ShowHeaderIcon);
			    builder.AddComponentParameter(18, "HeaderIconContent", HeaderIconContent);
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
