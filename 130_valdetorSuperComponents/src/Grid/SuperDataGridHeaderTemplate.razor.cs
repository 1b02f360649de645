using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Dropdown;
using System;

namespace valdetor.Super.Components.Grid
{
    public partial class SuperDataGridHeaderTemplate<TRowData> : ComponentBase
    {
		// EventCallbacks

		/// <summary>
		/// Set Value to ColumnTitle and State to ESuperDataGridSortOrder To Sort the Columns in the Grid
		/// </summary>
		[Parameter]
		public EventCallback<(string columnNameOrTitle, ESuperDataGridSortOrder sortOrder, Guid ColumnId)> OnSort { get; set; }


		/// <summary>
		/// Set Value to ColumnTitle and State to IsSelected To Select the Column in the Grid
		/// </summary>
		[Parameter]
		public EventCallback<(string columnNameOrTitle, Guid columnId, bool isSelected)> OnColumnSelected { get; set; }

		/// <summary>
		/// Value contains Column Name (Field Title), IsFiltered and list of filtered values, Triggered when user clicks on filter button and selects value from the filter list
		/// </summary>
		[Parameter]
		public EventCallback<(string columnNameOrTitle, Guid columnId, bool isFiltered, List<GridCellItem> selectedFilterCriterias)> OnFilterColumn { get; set; }

		/// <summary>
		/// Value contains Column Name (Field Title), IsFiltered (false), Selected list is returned empty, Triggered when user clicks on Clear All/Reset Filter button in the filter list
		/// </summary>
		[Parameter]
		public EventCallback<(string columnNameOrTitle, Guid columnId, bool isFiltered, List<GridCellItem> selectedFilterCriterias)> OnFilterColumnReset { get; set; }

		// Parameters

		/// <summary>
		/// Title of the column displayed in the header
		/// </summary>
		[Parameter]
		public string Title { get; set; }

		/// <summary>
		/// Field title of the column, passed to the callbacks instead of Title when specified
		/// </summary>
		[Parameter]
		public string FieldTitle { get; set; }

		/// <summary>
		/// Captures any unmatched attributes
		/// </summary>
		[Parameter(CaptureUnmatchedValues = true)]
		public Dictionary<string, object> OtherAttributes { get; set; }

		/// <summary>
		/// Minimum width of the Column
		/// </summary>
		[Parameter]
		public string MinWidth { get; set; }

		/// <summary>
		/// Preferred width of the Column
		/// </summary>
		[Parameter]
		public string Width { get; set; }

		/// <summary>
		/// Maximum width of the Column
		/// </summary>
		[Parameter]
		public string MaxWidth { get; set; }

		/// <summary>
		/// Sort order as an int so it can be stepped and wrapped. Only ToggleSortOrder changes it,
		/// and it writes each new value back to Column.SortOrder.
		/// </summary>
		private int CurrentSortOrder { get; set; }

		private bool IsSelected { get; set; } = false;
		
		private bool IsFiltered { get; set; } = false;

		/// <summary>
		/// Reference to the ColumnFilterList
		/// </summary>
		public SuperDataGridColumnFilterList<TRowData> ColumnFilterListRef { get; set; }

		/// <summary>
		/// Reference to the DropDown
		/// </summary>
		public SuperDropdownClick SuperDropdownRef { get; set; }

		// Additional Parameters Directly Responsible for appearance and behaviour

		/// <summary>
		/// Column Model for the Column Rendered
		/// </summary>
		[Parameter]
		public SuperDataGridColumn<TRowData> Column { get; set; }	
		
		/// <summary>
		/// Enables Column Selection
		/// </summary>
		[Parameter]
		public bool AllowColumnSelection { get; set; }

		/// <summary>
		/// Enables Sorting
		/// </summary>
		[Parameter]
		public bool AllowSorting { get; set; }

		/// <summary>
		/// Enables Filtering
		/// </summary>
		[Parameter]
		public bool AllowFiltering { get; set; }

		/// <summary>
		/// Determines if the Dropdown is Visible or not
		/// </summary>
		public bool DropDownVisible { get; private set; }

		protected override void OnInitialized()
		{
			// Column is read here without a null check, so it must be supplied before the
			// component initialises.
			CurrentSortOrder = (int)Column.SortOrder;
		}

		private async Task SortColumn()
		{
			if (!AllowSorting)
				return;

			// Column.SortOrder is updated before OnSort fires, so the callback receives the new
			// order, not the old one.
			ToggleSortOrder();

			if (!string.IsNullOrEmpty(FieldTitle))
			{
				await OnSort.InvokeAsync((FieldTitle, Column.SortOrder, Column.ColumnId));
			}
			else
			{
				await OnSort.InvokeAsync((Title, Column.SortOrder, Column.ColumnId));
			}
			// Re-render after the parent callback so the sort icon reflects Column.SortOrder.
			await InvokeAsync(StateHasChanged);
		}

		private async Task HandleFilterColumnReset()
		{
			IsFiltered = false;
			if (!string.IsNullOrEmpty(FieldTitle))
			{
				// ColumnPropertyName is set to the reported name before the callback, so the
				// parent sees the same name on both.
				Column.ColumnPropertyName = FieldTitle;
				Console.WriteLine($"Filter Reset For {FieldTitle} - {Column.ColumnId}");
				// A new empty list is passed, never null, so handlers can enumerate it without a
				// check.
				await OnFilterColumnReset.InvokeAsync((FieldTitle, Column.ColumnId, IsFiltered, new List<GridCellItem>()));
			}
			else
			{
				Column.ColumnPropertyName = Title;
				Console.WriteLine($"Filter Reset For {Title} - {Column.ColumnId}");
				await OnFilterColumnReset.InvokeAsync((Title, Column.ColumnId, IsFiltered, new List<GridCellItem>()));
			}
			// Closes the dropdown once the reset has been reported.
			HandleMenuCancelled();
		}

		private async Task FilterColumn(List<GridCellItem> selectedValues)
		{
			// Set before invoking so the callback receives true and the filter icon is tinted.
			IsFiltered = true;
			if (!string.IsNullOrEmpty(FieldTitle))
			{
				Column.ColumnPropertyName = FieldTitle;
				Console.WriteLine($"Filter For {FieldTitle} - {Column.ColumnId}");
				await OnFilterColumn.InvokeAsync((FieldTitle, Column.ColumnId, IsFiltered, selectedValues));
			}
			else
			{
				Column.ColumnPropertyName = Title;
				Console.WriteLine($"Filter For {Title} - {Column.ColumnId}");
				await OnFilterColumn.InvokeAsync((Title, Column.ColumnId, IsFiltered, selectedValues));
			}
		}

		private async Task SelectColumn()
		{
			// With sorting on and selection off, a click on the title sorts the column instead of
			// being ignored.
			if (AllowSorting && !AllowColumnSelection && AllowSorting)
			{
				await SortColumn();
				return;
			}

			if (!AllowColumnSelection)
				return;

			// Flips this component's own flag, which starts false, and reports that flag.
			IsSelected = !IsSelected;

			if (!string.IsNullOrEmpty(FieldTitle))
				await OnColumnSelected.InvokeAsync((FieldTitle, Column.ColumnId, IsSelected));
			else
				await OnColumnSelected.InvokeAsync((Title, Column.ColumnId, IsSelected));
		}

		/// <summary>
		/// Builds the inline style from the column's widths, for example Width "100px" and MinWidth
		/// "50px" give "width: 100px;min-width: 50px; ". Returns an empty string when Column is
		/// null.
		/// </summary>
		private string ApplyWidth()
		{
			if (Column != null)
			{
				var styleString = string.Empty;
				if (!string.IsNullOrEmpty(Column.Width))
				{
					styleString += $"width: {Column.Width};";
				}
				if (!string.IsNullOrEmpty(Column.MinWidth))
				{
					styleString += $"min-width: {Column.MinWidth}; ";
				}
				if (!string.IsNullOrEmpty(Column.MaxWidth))
				{
					styleString += $"max-width: {Column.MaxWidth}; ";
				}
				return styleString;
			}
			return string.Empty;
		}

		private void ToggleSortOrder()
		{
			if (!AllowSorting)
				return;

			// Steps 0, 1, 2 and then wraps back to 0, so the cast only ever yields 0, 1 or 2.
			CurrentSortOrder++;
			if (CurrentSortOrder > 2)
			{
				CurrentSortOrder = 0;
			}
			Column.SortOrder = (ESuperDataGridSortOrder)CurrentSortOrder;
		}

		public void HandleMenuToggled(bool toggleState)
		{
			// The filter list is only rendered while this is true.
			DropDownVisible = toggleState;

			if (toggleState)
			{
				// On the first open the list has not rendered yet, so the reference can still be
				// null.
				ColumnFilterListRef?.RefreshList();
			}
		}

		public void HandleMenuCancelled()
		{
			// The dropdown reference exists only when AllowFiltering is set.
			SuperDropdownRef?.HandleSelect();
		}
	}
}
