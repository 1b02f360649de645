using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace valdetor.Super.Components.Grid
{
	[CascadingTypeParameter(nameof(TItem))]
	public class SuperDataGrid<TItem> : ComponentBase
	{
		/// <summary>
		/// Captures any additional HTML attributes passed to the grid.
		/// CaptureUnmatchedValues = true allows any HTML attributes to be passed in, such as 'class' for CSS classes.
		/// - Example: <SuperDataGrid Items="@Items" class="tw-w-full tw-h-full">
		/// </summary>
		[Parameter(CaptureUnmatchedValues = true)]
		public Dictionary<string, object> TableAttributes { get; set; }

		/// <summary>
		/// Items to be displayed in the data grid. This typically should be bound TwoWay to allow for changes to be reflected.
		/// - Example: <SuperDataGrid Items="@Items" />
		/// </summary>
		[Parameter]
		public ICollection<TItem> Items { get; set; }

		/// <summary>
		/// The displayed Items in the grid after sorting and filtering has been applied.
		/// </summary>
		public ICollection<TItem> CurrentItems { get; set; }

		/// <summary>
		/// The content of the data grid, which typically includes SuperDataGridColumn components.
		/// - Example: <SuperDataGrid Items="@Items">
		///				  <SuperDataGridColumn TH="Name">@context.Name</SuperDataGridColumn>
		///				 </SuperDataGrid>
		/// </summary>
		[Parameter]
		public RenderFragment ChildContent { get; set; }

		/// <summary>
		/// Function to determine the CSS class for each row based on its data and index.
		/// - Example: <SuperDataGrid Items="@Items" RowClass="@((item, index) => index % 2 == 0 ? "tw-bg-gray-100" : "tw-bg-white")" />
		/// </summary>
		[Parameter]
		public Func<TItem, int, string> RowClass { get; set; }

		/// <summary>
		/// Event callback triggered when a cell is clicked in the data grid.
		/// Must be bound two-way to be activated. This works in conjunction with the `GridSelectionMode` parameter and `AllowCellSelection`.
		/// - Example: <SuperDataGrid OnCellClicked="EventCallback">
		///				  <SuperDataGridColumn TH="Name">@context.Name</SuperDataGridColumn>
		///				 </SuperDataGrid>
		/// </summary>
		[Parameter]
		public EventCallback<CellSelectionResult<TItem>> OnCellClicked { get; set; }

		/// <summary>
		/// Event callback triggered when a row is clicked in the data grid.
		/// Must be bound two-way to be activated. This works in conjunction with the `GridSelectionMode` parameter and `AllowCellSelection`.
		/// - Example: <SuperDataGrid OnRowClicked="EventCallback">
		///				  <SuperDataGridColumn TH="Name">@context.Name</SuperDataGridColumn>
		///				 </SuperDataGrid>
		/// </summary>
		[Parameter]
		public EventCallback<RowSelectionResult<TItem>> OnRowClicked { get; set; }

		/// <summary>
		/// Event callback triggered when a column is clicked in the data grid.
		/// Output tuple is a string which represents the property or key name and a boolean indicating selected or deselected.
		/// Must be bound two-way to be activated. This works in conjunction with the `AllowColumnSelection`.
		/// Example: <SuperDataGrid OnColumnClicked="@((columnId,isSelected) => HandleColumnClick(columnId,isSelected))">
		/// </summary>
		[Parameter]
		public EventCallback<(string, bool)> OnColumnClicked { get; set; }

		/// <summary>
		/// Event callback triggered when a column is filtered in the data grid.
		/// Output tuple is a string which represents the property or key name and a boolean indicating if filtering is applied.
		/// Must be bound two-way to be activated. This works in conjunction with the `AllowFiltering`.
		/// Example: <SuperDataGrid OnColumnFiltered="@((columnId,isFiltered) => HandleColumnFiltered(columnId,isFiltered))">
		/// </summary>
		[Parameter]
		public EventCallback<(string, bool)> OnColumnFiltered { get; set; }

		/// <summary>
		/// Event callback triggered when a column is sorted in the data grid.
		/// Output tuple is a string which represents the property or key name and a ESuperDataGridSortOrder indicating the sorting order.
		/// OnSortColumnClicked is triggered regardless of column sorting is allowed. This is useful for server-side sorting.
		/// Must be bound two-way to be activated. This works in conjunction with the `AllowSorting`.
		/// Example: <SuperDataGrid OnSortColumnClicked="@((columnId,sortOrder) => HandleSortColumnClicked(columnId,sortOrder))">
		/// ColumnId is a Guid that uniquely identifies the column being sorted.
		/// </summary>
		[Parameter]
		public EventCallback<(string, ESuperDataGridSortOrder, Guid)> OnSortColumnClicked { get; set; }

		/// <summary>
		/// The data type of the grid, which can be Object or Table.
		/// Table is default. Use Object if the Items are not created by an SQL like query, such as LINQ queries on C# objects.
		/// </summary>
		[Parameter]
		public ESuperDataGridType GridDataType { get; set; }

		/// <summary>
		/// Whether to allow sorting in the grid. Default false.
		/// When enabled, clicking on the column title will sort the column in ascending or descending order.
		/// </summary>
		[Parameter]
		public bool AllowSorting { get; set; }
		/// <summary>
		/// Whether to allow cell selection in the grid. Default false.
		/// When enabled, users can click on individual cells to select them. Use this with `GridSelectionMode` to achieve the desired selection behavior.
		/// </summary>
		[Parameter]
		public bool AllowCellSelection { get; set; }
		/// <summary>
		/// Whether to allow column selection in the grid. Default false.
		/// When enabled, users can click on a column to select it. The selected column can be different than current cell or row selection.
		/// </summary>
		[Parameter]
		public bool AllowColumnSelection { get; set; }
		/// <summary>
		/// Whether to allow filtering in the grid. Default false.
		/// When enabled, users can filter the grid by clicking on the filter icon in the column header.
		/// </summary>
		[Parameter]
		public bool AllowFiltering { get; set; }

		/// <summary>
		/// Whether to show a footer row in the grid. Default false.
		/// The footer shows a total count of the rows in the grid.
		/// </summary>
		[Parameter]
		public bool EnableFooter { get; set; }

		/// <summary>
		/// Controls the layout strategy of the table.
		/// - true = "tw-table-fixed": Fixed layout where column widths are determined by the first row only.
		///   This prevents content from long rows (usually sub-rows) from affecting column widths in other header rows.
		/// - false = "tw-table-auto": Auto layout where column widths are calculated based on all content.
		/// One drawback to fixed layout is that it doesn't expand to fill the table if there isn't enough content.
		/// </summary>
		[Parameter]
		public bool TableFixed { get; set; }

		/// <summary>
		/// Whether to highlight the selected cell or row in the grid. Default is false.
		/// When enabled, the selected cell or row will have a visual highlight applied.
		/// This is useful for indicating the current selection in the grid.
		/// </summary>
		[Parameter]
		public bool HighlightSelected { get; set; }

		/// <summary>
		/// The selection mode for the grid, which can be Cell, Row, or Column.
		/// This determines how cell clicks are handled.
		/// If set to ESuperDataGridSelectionMode.Cell, When cell is clicked, OnCellClicked event is triggered.
		/// ESuperDataGridSelectionMode.Column is no longer supported. With None, cell clicks trigger no event and highlighting is disabled.
		/// If it is ESuperDataGridSelectionMode.Row, clicking on a cell triggers OnRowClicked event.
		/// </summary>
		[Parameter]
		public ESuperDataGridSelectionMode GridSelectionMode { get; set; }

		/// <summary>
		/// Font size class for text size in header sub and data rows. Default is 'tw-text-xs', use Tailwind CSS classes to change.
		/// - Example: <SuperDataGrid FontTextSizeClass="tw-text-sm">
		/// </summary>
		[Parameter]
		public string FontTextSizeClass { get; set; } = "tw-text-xs";

		private SuperDataGridCellTemplate<TItem> CurrentCell { get; set; }
		private List<SuperDataGridColumn<TItem>> Columns { get; set; }
		private ICollection<TItem> shownItems;

		protected override void OnInitialized()
		{
			Columns = new List<SuperDataGridColumn<TItem>>();
			// CurrentItems starts as the same collection as Items. Filtering always rebuilds it
			// from Items, while sorting works on whatever CurrentItems holds at that moment.
			CurrentItems = Items;

			if (GridSelectionMode == ESuperDataGridSelectionMode.None)
			{
				// With no selection mode, highlighting is turned off no matter what value the
				// parent passed in.
				HighlightSelected = false;
			}
		}

		protected override void OnParametersSet()
		{
			// A new Items collection from the parent, such as items loaded after the first render,
			// replaces the shown rows. The same collection passed again keeps the current filter
			// and sort.
			if (!ReferenceEquals(shownItems, Items))
			{
				shownItems = Items;
				CurrentItems = Items;
			}
		}

		/// <summary>
		/// Adds a column to the grid's column collection.
		/// This is typically called by nested column components.
		/// </summary>
		/// <param name="column">The column to add to the grid</param>
		internal void AddColumn(SuperDataGridColumn<TItem> column)
		{
			// Columns register themselves here while ChildContent renders, so on the first render
			// the list is still empty when the header and body are built.
			Columns.Add(column);
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				// Re-render once after the first render. By then the columns have registered
				// through AddColumn, so the table at the check below can be drawn.
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Handles the click event on a cell and triggers the appropriate callback based on the selection mode.
		/// </summary>
		/// <param name="cellSelectionResult">Contains the selected cell's data and information</param>
		/// <returns>A task representing the asynchronous operation</returns>
		public async Task HandleCellClicked(CellSelectionResult<TItem> cellSelectionResult)
		{
			// The two mode checks are independent. In Column or None mode, neither callback fires.
			if (GridSelectionMode == ESuperDataGridSelectionMode.Cell)
			{
				await OnCellClicked.InvokeAsync(cellSelectionResult);
			}

			if (GridSelectionMode == ESuperDataGridSelectionMode.Row)
			{
				// A row click carries only the row data, taken from the clicked cell.
				await OnRowClicked.InvokeAsync(new RowSelectionResult<TItem> { RowData = cellSelectionResult.RowData });
			}
		}

		/// <summary>
		/// Handles selecting a cell and deselecting the previously selected cell.
		/// Manages the visual state of cell selection within the data grid.
		/// </summary>
		/// <param name="selectedCell">The newly selected cell template</param>
		/// <returns>A task representing the asynchronous operation</returns>
		public async Task HandleOnSelectCell(SuperDataGridCellTemplate<TItem> selectedCell)
		{
			if (CurrentCell != null)
			{
				// Only one cell stays selected. The previous cell is deselected before the new one
				// is stored, and on the first click there is nothing to deselect.
				await CurrentCell.Deselect();
			}
			CurrentCell = selectedCell;
		}

		/// <summary>
		/// Handles sorting a column when a column header is clicked.
		/// Resets the sort order of all other columns and applies a new sort to the specified column.
		/// </summary>
		/// <param name="args">A tuple containing the column property name, requested sort order, and column ID</param>
		/// <returns>A task representing the asynchronous operation</returns>
		private async Task HandleSortColumn((string, ESuperDataGridSortOrder, Guid) args)
		{
			// Only one column keeps a sort order. The clicked column takes the requested order and
			// every other column goes back to Default, so their header indicators clear.
			foreach (var col in Columns)
			{
				if (col.ColumnId == args.Item3)
				{
					col.SortOrder = args.Item2;
				}
				else
				{
					col.SortOrder = ESuperDataGridSortOrder.Default;
				}
			}
			// This sorts the already filtered set. A later filter starts again from Items, so it
			// does not keep this order.
			CurrentItems = ReflectionSort(CurrentItems, args.Item1, args.Item2, GridDataType).ToList();
			// The grid re-renders before the parent callback runs, so the parent sees the sorted
			// state. The callback fires even when the order is Default and no sort was applied.
			await InvokeAsync(StateHasChanged);
			await OnSortColumnClicked.InvokeAsync(args);
		}

		/// <summary>
		/// Handles selecting or deselecting a column in the grid.
		/// Updates the column's selection state based on the event arguments.
		/// </summary>
		/// <param name="args">A tuple containing the column property name, column ID, and the new selection state (selected or not)</param>
		/// <returns>A task representing the asynchronous operation</returns>
		private async Task HandleSelectColumn((string, Guid, bool) args)
		{
			// An unknown column id still re-renders and raises OnColumnClicked; only the flag
			// update is skipped.
			var col = Columns.FirstOrDefault(x => x.ColumnId == args.Item2);
			if (col != null)
			{
				col.IsSelected = args.Item3;
			}
			await InvokeAsync(StateHasChanged);
			await OnColumnClicked.InvokeAsync((args.Item1, args.Item3));
		}

		/// <summary>
		/// Handles filtering a specific column based on selected values.
		/// Updates the column's filter state and reapplies global filters.
		/// </summary>
		/// <param name="args">A tuple containing the column property name, column ID, filter state, and selected filter values</param>
		/// <returns>A task representing the asynchronous operation</returns>
		private async Task HandleFilterColumn((string, Guid, bool, List<GridCellItem>) args)
		{
			// An unknown column id does nothing at all. No filter is applied and no event is
			// raised.
			var col = Columns.FirstOrDefault(x => x.ColumnId == args.Item2);
			if (col != null)
			{
				col.IsFiltered = args.Item3;
				col.SelectedValues = args.Item4;
				await HandleFilterGrid(args);
			}
		}

		/// <summary>
		/// Resets the filter for a specific column and updates the grid display.
		/// </summary>
		/// <param name="args">A tuple containing the column property name, column ID, filter state, and filter values</param>
		/// <returns>A task representing the asynchronous operation</returns>
		private async Task HandleResetFilterColumn((string, Guid, bool, List<GridCellItem>) args)
		{
			var col = Columns.FirstOrDefault(x => x.ColumnId == args.Item2);
			if (col != null)
			{
				col.IsFiltered = false;
				// SelectedValues may be null for a column that was never filtered.
				col.SelectedValues?.Clear();
				await HandleFilterGrid(args);
			}
		}

		/// <summary>
		/// Applies all active column filters to the grid and updates the displayed items.
		/// Iterates through all filtered columns and applies their filter conditions sequentially.
		/// </summary>
		/// <param name="args">A tuple containing the column property name, filter state, and a collection of filter values</param>
		/// <returns>A task representing the asynchronous operation</returns>
		private async Task HandleFilterGrid((string, Guid, bool, List<GridCellItem>) args)
		{
			// Filters combine with AND. Each filtered column narrows the result of the previous
			// one, in column registration order. For example, if one column allows {A} and another
			// allows {1, 2}, a row must match A and also 1 or 2.
			var filteredCols = Columns?.Where(x => x.IsFiltered);
			// A new list is built from Items so that filtering never changes the parent's
			// collection. It also lets removed filters bring rows back.
			var tempList = new List<TItem>(Items);
			foreach (var item in filteredCols)
			{
				tempList = ReflectionFilter(tempList, item.ColumnPropertyName, item.SelectedValues, GridDataType).ToList();
			}
			CurrentItems = tempList;
			await InvokeAsync(StateHasChanged);
			// The event reports the column and state from the triggering action, not a summary of
			// all active filters.
			await OnColumnFiltered.InvokeAsync((args.Item1, args.Item3));
		}

		/// <summary>
		/// Filters a collection of items based on a property name and a list of allowed values using reflection.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection</typeparam>
		/// <param name="collection">The collection of items to filter</param>
		/// <param name="property">The name of the property to filter by</param>
		/// <param name="values">The list of allowed values for the property</param>
		/// <param name="dataGridType">The type of data grid (Table or Object)</param>
		/// <returns>A filtered collection containing only items that match the filter criteria</returns>
		public static IEnumerable<T> ReflectionFilter<T>(IEnumerable<T> collection, string property, List<GridCellItem> values, ESuperDataGridType dataGridType)
		{
			// An empty input returns a new empty list. This also guards the First() call below.
			if (!collection.Any())
			{
				return new List<T>();
			}

			switch (dataGridType)
			{
				case ESuperDataGridType.Table:
					// Table mode treats every item as a DataRow, so the cast throws if TItem is
					// anything else. A row is kept when its field value equals any selected value
					// under object.Equals. For example, with values {1, 2}, only rows whose field
					// is 1 or 2 remain.
					return collection.Cast<System.Data.DataRow>().Where(row => values.Any(v => Equals(row.Field<Object>(property), v.Value))).Cast<T>().ToList();
				case ESuperDataGridType.Object:
					// The property is looked up on the runtime type of the first item and then
					// used for every item. This assumes all items share that type.
					var pInfo = collection.First().GetType().GetProperty(property);
					if (pInfo == null)
					{
						// If the property name is not found, the input is returned unfiltered
						// rather than emptied.
						return collection;
					}
					// Values are compared as boxed objects, so a selected value must have the same
					// type as the property to match.
					return collection.Where(c => values.Any(v => Equals(pInfo.GetValue(c), v.Value))).ToList();
				default:
					return collection;
			}
		}

		/// <summary>
		/// Determines the CSS class to use for the table based on whether fixed layout is enabled.
		/// Used to apply the correct table layout algorithm in Tailwind CSS.
		/// </summary>
		/// <returns>"tw-table-fixed" if TableFixed is true, otherwise "tw-table-auto"</returns>
		public string IsTableFixed()
		{
			if (TableFixed)
			{
				return "tw-table-fixed";
			}

			return "tw-table-auto";
		}


		/// <summary>
		/// Sorts a collection of items based on a property name and a sort order using reflection.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection</typeparam>
		/// <param name="collection">The collection of items to sort</param>
		/// <param name="property">The name of the property to sort by</param>
		/// <param name="gridSortOrder">The order to sort by (Ascending or Descending)</param>
		/// <param name="dataGridType">The type of data grid (Table or Object)</param>
		/// <returns>A sorted collection</returns>
		public static IEnumerable<T> ReflectionSort<T>(IEnumerable<T> collection, string property, ESuperDataGridSortOrder gridSortOrder, ESuperDataGridType dataGridType)
		{
			// An empty input returns a new empty list. This also guards the First() call in the
			// Object branch.
			if (!collection.Any())
			{
				return new List<T>();
			}

			switch (dataGridType)
			{
				case ESuperDataGridType.Table:
					switch (gridSortOrder)
					{
						case ESuperDataGridSortOrder.Ascending:
							// Rows are ordered by the boxed field value using the default
							// comparer, so values in a column must be mutually comparable.
							return collection.Cast<System.Data.DataRow>().OrderBy(row => row.Field<object>(property)).Cast<T>().ToList();
						case ESuperDataGridSortOrder.Descending:
							return collection.Cast<System.Data.DataRow>().OrderByDescending(row => row.Field<object>(property)).Cast<T>().ToList();
						// Default, or any other order, leaves the input in its current sequence.
						default:
							return collection;
					}
				case ESuperDataGridType.Object:
					// The property is resolved from the first item's runtime type. An unknown name
					// leaves the order unchanged.
					var pInfo = collection.First().GetType().GetProperty(property);
					if (pInfo == null)
					{
						return collection;
					}
					switch (gridSortOrder)
					{
						case ESuperDataGridSortOrder.Ascending:
							return collection.OrderBy(c => pInfo.GetValue(c)).ToList();
						case ESuperDataGridSortOrder.Descending:
							return collection.OrderByDescending(c => pInfo.GetValue(c)).ToList();
						default:
							return collection;
					}
				default:
					return collection;
			}
		}

		/// <summary>
		/// Renders the grid: the cascading grid instance, the header row, the virtualized body and the optional footer.
		/// </summary>
		/// <param name="builder">The render tree builder</param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// IsFixed tells child components that the grid instance never changes, so they are not
			// re-notified on every render.
			builder.OpenComponent<CascadingValue<SuperDataGrid<TItem>>>(0);
			builder.AddComponentParameter(1, "IsFixed", true);
			builder.AddComponentParameter(2, "Value", this);
			builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
			{
				// ChildContent renders first, inside the cascading value, so each column can find
				// this grid and call AddColumn.
				content.AddContent(4, ChildContent);
				content.AddMarkupContent(5, "\r\n    ");
				content.OpenElement(6, "div");
				content.AddAttribute(7, "class", "tw-flex tw-bg-background tw-border  tw-flex-col tw-h-full tw-min-w-full tw-rounded-lg tw-flex-1 tw-flex-shrink-0 tw-h-full tw-overflow-hidden " + FontTextSizeClass);
				content.OpenElement(8, "div");
				content.AddAttribute(9, "class", "tw-flex-grow tw-overflow-auto tw-scrollbar-thin tw-scrollbar-thumb-gray-300 tw-scrollbar-track-transparent tw-scrollbar-thumb-rounded-full");
				// The table is skipped until at least one column has registered. On the first
				// render this is always the case, because ChildContent renders before any column
				// is added.
				if (Columns != null && Columns.Any())
				{
					content.OpenElement(10, "table");
					content.AddAttribute(11, "class", "tw-relative tw-w-full tw-border  " + IsTableFixed() + " tw-border-collapse");
					content.OpenElement(12, "thead");
					content.OpenElement(13, "tr");
					content.AddAttribute(14, "class", "tw-bg-background tw-sticky tw-top-0 tw-font-Poppins tw-text-headertext tw-font-medium");
					content.AddAttribute(15, "style", "box-shadow: inset 0px 0px #000, 0 1px #dbdff1; ");
					foreach (var col in Columns)
					{
						content.OpenComponent<SuperDataGridHeaderTemplate<TItem>>(16);
						content.AddComponentParameter(17, "Title", col.GetHeaderTitle());
						content.AddComponentParameter(18, "FieldTitle", col.GetHeaderFieldTitle());
						// The callbacks are bound to this grid, so sort, select and filter actions
						// from the header re-render the grid.
						content.AddComponentParameter(19, "OnSort", EventCallback.Factory.Create<(string, ESuperDataGridSortOrder, Guid)>(this, HandleSortColumn));
						content.AddComponentParameter(20, "OnColumnSelected", EventCallback.Factory.Create<(string, Guid, bool)>(this, HandleSelectColumn));
						content.AddComponentParameter(21, "OnFilterColumn", EventCallback.Factory.Create<(string, Guid, bool, List<GridCellItem>)>(this, HandleFilterColumn));
						content.AddComponentParameter(22, "OnFilterColumnReset", EventCallback.Factory.Create<(string, Guid, bool, List<GridCellItem>)>(this, HandleResetFilterColumn));
						content.AddComponentParameter(23, "Column", col);
						content.AddComponentParameter(24, "AllowColumnSelection", AllowColumnSelection);
						content.AddComponentParameter(25, "AllowSorting", AllowSorting);
						content.AddComponentParameter(26, "AllowFiltering", AllowFiltering);
						content.CloseComponent();
					}
					content.CloseElement();
					content.CloseElement();
					content.AddMarkupContent(27, "\r\n                    ");
					content.OpenElement(28, "tbody");
					content.AddAttribute(29, "class", "tw-divide-y");
					// Without items, the body stays an empty tbody while the header still shows.
					if (CurrentItems != null)
					{
						content.OpenComponent<Virtualize<TItem>>(30);
						content.AddComponentParameter(31, "Items", CurrentItems);
						// Virtualize renders only the rows in view plus 3 rows on each side, which
						// is how rows load as they scroll into view.
						content.AddComponentParameter(32, "OverscanCount", 3);
						content.AddComponentParameter(33, "ChildContent", (RenderFragment<TItem>)(item => row =>
						{
							row.OpenElement(34, "tr");
							row.AddAttribute(35, "class", "tw-group");
							// Rows are keyed by the item's hash code. This lets the diff keep each
							// row's cell components with their data when the list is sorted or
							// filtered.
							row.SetKey(item.GetHashCode());
							foreach (var col in Columns)
							{
								row.OpenComponent<SuperDataGridCellTemplate<TItem>>(36);
								// Each cell gets the grid's current settings on every render, so
								// changing the parameters on the grid reaches cells that are
								// already shown.
								row.AddComponentParameter(37, "GridSelectionMode", GridSelectionMode);
								row.AddComponentParameter(38, "CompiledExpression", col.compiledExpression);
								row.AddComponentParameter(39, "CompiledValueExpression", col.compiledValueExpression);
								row.AddComponentParameter(40, "ChildContent", col.ChildContent);
								row.AddComponentParameter(41, "RowData", item);
								row.AddComponentParameter(42, "Column", col);
								row.AddComponentParameter(43, "DisplayFormatter", col.DisplayFormatter);
								row.AddComponentParameter(44, "AllowCellSelection", AllowCellSelection);
								row.AddComponentParameter(45, "HighlightSelected", HighlightSelected);
								row.CloseComponent();
							}
							row.CloseElement();
						}));
						content.CloseComponent();
					}
					content.CloseElement();
					content.CloseElement();
				}
				content.CloseElement();
				if (EnableFooter)
				{
					content.OpenElement(46, "div");
					content.AddAttribute(47, "class", "tw-flex tw-items-center tw-justify-end tw-min-w-full tw-sticky tw-bottom-0 tw-left-0 tw-flex-shrink-0 tw-font-Poppins tw-font-medium tw-p-2  tw-border-t  tw-w-full tw-bg-background");
					// The count reflects CurrentItems after filtering, and it is hidden when there
					// are no rows.
					if (CurrentItems != null && CurrentItems.Any())
					{
						content.AddContent(48, $"Total Rows: {CurrentItems.Count}");
					}
					content.CloseElement();
				}
				content.CloseElement();
			}));
			builder.CloseComponent();
		}
	}
}
