/*
 * Shows a calculator block's output tables as a grid and keeps the grid in step with the block's
 * executions. SetData runs on first render and again whenever the block raises its executed event.
 * It takes the first output table as the current grid, keeps every table for the table selector,
 * and derives link columns, table names, sort order and column formatters. Picking another table
 * swaps the current grid and recomputes link columns, leaving sort order and formatters as they
 * were. Clicking a link either shows a case row locally or publishes a dialog event for a case
 * view, depending on which column the grid has. The event subscription made in OnInitialized is
 * removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid.SuperDataTable;
using System.Data;
using System.Text.Json;

namespace valdetor.CalculatorViews.Generic
{
	public partial class CalculatorGenericDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
	{
		[Inject]
		public ILogger<CalculatorGenericDisplay> Log { get; set; }

		/// <summary>
		/// Starts as the block's first output table and changes when the user selects another table
		/// name.
		/// </summary>
		private DataTable? CurrentGrid { get; set; }

		/// <summary>
		/// All output tables of the block, rebuilt on each SetData.
		/// </summary>
		private List<DataTable>? AvailableGrids { get; set; }

		private List<SuperDataTableLinkColumnStyle>? ValidLinkColumns { get; set; }
		private List<string>? ValidTableNames { get; set; }

		private CalculatorGenericDisplaySettings? DisplaySettings { get; set; }

		private bool ShowCaseRow { get; set; }
		private SuperCaseRow? SelectedCaseRow { get; set; }
		private SuperCaseView? SelectedCaseView { get; set; }

		private bool IsExportEnabled { get; set; }

		/// <summary>
		/// Needed for the Sort Options to fix the Sort order
		/// </summary>
		public GridSortResult? SortOrder { get; private set; }

		/// <summary>
		/// Set once the first SetData call after the first render has finished.
		/// </summary>
		public bool InitalRender { get; set; }
		public bool Refresh { get; private set; }

		/// <summary>
		/// Replaced on every SetData; it becomes an empty list when the block has no display
		/// settings JSON.
		/// </summary>
		public List<SuperDataTableColumnFormatter> ColumnFormatters { get; private set; }

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				try
				{
					SetData();
					InitalRender = true;

					// The short delay yields before the component asks to render again with the
					// data it just loaded.
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
				catch (Exception ex)
				{
					this.RaiseException(ex);
				}
			}
		}

		protected override void OnInitialized()
		{
			ValidTableNames = new List<string>();
			DisplaySettings = new CalculatorGenericDisplaySettings();
			IsExportEnabled = true;

			if (ExistingBlock != null)
			{
				// After this subscription, every execution of the block re-runs SetData.
				ExistingBlock.ExecutedEvent += OnBlockExecuted;
			}
		}

		private void OnBlockExecuted(BaseBlock block)
		{
			SetData();
		}

		public void Dispose()
		{
			if (ExistingBlock != null)
			{
				ExistingBlock.ExecutedEvent -= OnBlockExecuted;
			}
		}
		/// <summary>
		/// SetCurrentGrid must run before SetLinkColumns and SetSortOrder, because both read
		/// CurrentGrid. Null output raises an error and skips all table work, and output with zero
		/// tables raises a different error.
		/// </summary>
		private void SetData()
		{
			try
			{
				var block = ExistingBlock as CalculatorBlock;
				if (ExistingBlock != null)
				{
					if (block!.OutputData == null)
					{
						this.RaiseError("OutputData cannot be null");
					}

					if (block.OutputData != null)
					{
						if (block.OutputData.TableCount > 0)
						{
							SetCurrentGrid(block);
							AvailableGrids = block.OutputData.Tables.ToList();
							SetLinkColumns(block);
							SetValidTableNames();
							SetSortOrder();
							SetColumnFormattters();
						}

						if (block.OutputData.TableCount == 0)
						{
							this.RaiseError($"{block.GetOperatorTypeName()} OutputData doesn't have a table");
						}
					}

					InvokeAsync(StateHasChanged);
				}
			}
			catch (Exception ex)
			{
				this.RaiseException(ex);
			}
		}

		private void SetColumnFormattters()
		{
			ColumnFormatters = new List<SuperDataTableColumnFormatter>();

			if (!string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
			{
				var settings = JsonSerializer.Deserialize<DataColumnDisplaySettings>(ExistingBlock.DisplaySettings);

				if (settings != null)
				{
					ColumnFormatters = settings.DataColumnSettings;
				}
			}
		}

		/// <summary>
		/// Reads the SortBy entry from the operator settings JSON. For example,
		/// {"SortBy":{"ColumnName":"Total","SortOrder":1}} gives an ascending sort on Total when
		/// the grid has a Total column. A SortOrder other than 1 gives a descending sort. An
		/// unknown column leaves SortOrder unchanged.
		/// </summary>
		private void SetSortOrder()
		{
			var settingsString = ExistingBlock.SaveOperatorSettingsToString();
			if (!string.IsNullOrEmpty(settingsString))
			{
				var settings = JsonSerializer.Deserialize<Dictionary<string, object>>(settingsString);
				if (settings != null && settings.TryGetValue("SortBy", out var sortValue) && sortValue != null)
				{
					// Values in a Dictionary<string, object> come back as JsonElement, so ToString
					// returns the raw JSON, which is then deserialized a second time.
					var sortBy = JsonSerializer.Deserialize<CalculatorGenericSortSettings>(sortValue.ToString());
					GridSortOrder gridSortOrder = sortBy.SortOrder == 1 ? GridSortOrder.Ascending : GridSortOrder.Descending;

					if (CurrentGrid.Columns.Contains(sortBy.ColumnName))
					{
						DataColumn column = CurrentGrid.Columns[sortBy.ColumnName];
						SortOrder = new GridSortResult
						{
							Column = column,
							SortOrder = gridSortOrder
						};
					}
				}
			}
		}

		private void SetCurrentGrid(CalculatorBlock block)
		{
			CurrentGrid = block.OutputData.GetFirstTable();
		}

		/// <summary>
		/// The list is replaced only when tables exist; otherwise it keeps its earlier contents,
		/// which start as an empty list.
		/// </summary>
		private void SetValidTableNames()
		{
			if (AvailableGrids != null && AvailableGrids.Any())
			{
				ValidTableNames = AvailableGrids.Select(dt => dt.TableName).ToList();
			}
		}

		/// <summary>
		/// The first column of the grid becomes the link column. Linking is skipped when row 0 has
		/// a null CaseRow, or, if there is no CaseRow column, a null CaseView. For example, columns
		/// Name and CaseRow with a non-null CaseRow in row 0 make Name clickable.
		/// </summary>
		private void SetLinkColumns(CalculatorBlock? block = null)
		{
			if (CurrentGrid != null && CurrentGrid.Columns.Count > 0 && CurrentGrid.Rows.Count > 0)
			{
				if (CurrentGrid.Columns.Contains("CaseRow"))
				{
					if (CurrentGrid.Rows[0].IsNull("CaseRow"))
					{
						return;
					}
				}
				else if (CurrentGrid.Columns.Contains("CaseView") && CurrentGrid.Rows[0].IsNull("CaseView"))
				{
					return;
				}
				ValidLinkColumns = new List<SuperDataTableLinkColumnStyle>
				{
					new SuperDataTableLinkColumnStyle {
						ColumnName = CurrentGrid?.Columns?.Cast<DataColumn>()?.FirstOrDefault()?.ColumnName,
						StlyeCSS = "tw-underline tw-cursor-pointer"
					}
				};
			}
		}

		/// <summary>
		/// The selected value must exactly match a TableName; when none matches, First throws and
		/// the exception goes to RaiseException.
		/// </summary>
		private void HandleOnTableNameChanged(ChangeEventArgs args)
		{
			try
			{
				if (args != null && args.Value != null)
				{
					DisplaySettings!.SelectedTable = args.Value.ToString();

					if (AvailableGrids != null)
					{
						CurrentGrid = AvailableGrids.First(g => g.TableName.Equals(DisplaySettings!.SelectedTable));
						SetLinkColumns();
					}
				}
			}
			catch (Exception ex)
			{
				this.RaiseException(ex);
			}
		}

		/// <summary>
		/// A CaseRow column takes precedence over CaseView. A CaseRow is shown in place through
		/// ShowCaseRow, while a CaseView is published on the session bus with the grid's table name
		/// as the dialog title.
		/// </summary>
		private void HandleOnLinkClicked(GridSelectionResult selectionResult)
		{
			try
			{
				if (selectionResult.Row != null && selectionResult.Column != null)
				{
					if (CurrentGrid.Columns.Contains("CaseRow"))
					{
						SelectedCaseRow = selectionResult.Row.Field<SuperCaseRow>("CaseRow");
						ShowCaseRow = SelectedCaseRow != null;
					}
					else if (CurrentGrid.Columns.Contains("CaseView"))
					{
						SelectedCaseView = selectionResult.Row.Field<SuperCaseView>("CaseView");

						SessionBus.Publish(new ShowDataDialogEvent()
						{
							CaseView = SelectedCaseView,
							InvestigationId = InvestigationId,
							Title = CurrentGrid.TableName
						});
					}
				}
			}
			catch (Exception ex)
			{
				this.RaiseException(ex);
			}
		}

		/// <summary>
		/// All three panel members return empty values, so this panel exposes no display types or
		/// settings.
		/// </summary>
		public List<string> GetDashboardPanelDisplayTypes()
		{
			return new List<string>();
		}

		public string GetCurrentDisplayType()
		{
			return string.Empty;
		}
		public string GetCurrentDisplaySettings()
		{
			return string.Empty;
		}
	}
}
