/*
 * Code-behind for a grid cell context menu. On initialization it finds the column for the selected
 * attribute, and it exposes GoToUrl when that column is URL-formatted and the selected row holds
 * an absolute http or https link. HandleShowData filters the case view to rows whose attribute
 * equals the selected value and publishes the result for a data dialog. HandleAddRootCause
 * publishes a filter block and a decision-tree calculator block to open an ad hoc notebook. Both
 * handlers turn a null or DBNull selection into a null compare value, while display text shows
 * "Blank".
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.Studio.DashboardComponents.ValdetorOverviewGrid
{
	public partial class ValdetorOverviewGridContextMenu
	{
		[Parameter]
		public SuperCaseView CaseView { get; set; }

		[Parameter]
		public GridSelectionResult SelectionResult { get; set; }

		[Parameter]
		public string AttributeName { get; set; }

		[Parameter]
		public ValdetorNotebook Notebook { get; set; }

		[Inject]
		public ISessionBus SessionBus { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		public SuperColumn AttributeColumn { get; private set; }

		public SuperColumn UrlColumn { get; private set; }

		public string GoToUrl { get; private set; }

		/// <summary>
		/// AttributeColumn is set whenever AttributeName is non-blank, even for columns that are
		/// not URLs. UrlColumn is looked up by the fixed name "Url", not taken from the attribute.
		/// </summary>
		protected override void OnInitialized()
		{
			if (!string.IsNullOrWhiteSpace(AttributeName))
			{
				AttributeColumn = CaseView?.Log.GetColumn(AttributeName);

				if (AttributeColumn != null && AttributeColumn.DisplayFormat == DisplayFormatEnum.Url)
				{
					var currentValue = SelectionResult?.Row?.Field<string>(AttributeColumn.ColumnName);

					if (!string.IsNullOrWhiteSpace(currentValue) && IsWebLink(currentValue))
					{
						UrlColumn = CaseView?.Log.GetColumn("Url");
						GoToUrl = currentValue;
					}
				}
			}
		}

		private static bool IsWebLink(string value)
		{
			return Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		void HandleShowData()
		{
			try
			{
				object valueToUse = SelectionResult?.Value;

				// A DBNull from a DataRow becomes null, so the filter gets null rather than the
				// DBNull object.
				if (SelectionResult?.Value == null || SelectionResult?.Value is DBNull)
				{
					valueToUse = null;
				}

				if (AttributeColumn?.ColumnName != null)
				{
					var column = CaseView?.Log.GetColumn(AttributeColumn?.ColumnName);

					if (column != null)
					{
						// Only string values go through conversion, so the compare value takes the
						// column's type: "42" in an Int32 column becomes the int 42. Values that
						// are not strings pass through unchanged.
						if (valueToUse is string stringValue)
						{
							valueToUse = ConvertTextToValue($"{valueToUse}", column.DataType);
						}

						var filter = new FilterAttribute
						{
							ColumnName = AttributeColumn?.ColumnName,
							CompareMethod = CompareMethodEnum.Equal,
							CompareValue = valueToUse
						};

						var filteredCaseView = filter.Filter(CaseView);

						SessionBus?.Publish(new ShowDataDialogEvent
						{
							CaseView = filteredCaseView
						});
					}
				}
			}
			catch (Exception e)
			{
				MessageService.ShowError("Unable to show data.", e);
			}

		}

		/// <summary>
		/// Returns null for empty text, for text that fails to parse, and for unsupported types
		/// (after showing an error). In HandleShowData a null result then becomes the compare
		/// value, the same as a blank selection.
		/// </summary>
		object ConvertTextToValue(string currentValue, TypeEnum columnType)
		{
			try
			{
				if (string.IsNullOrEmpty(currentValue))
				{
					return null;
				}

				switch (columnType)
				{
					case TypeEnum.String:
						return currentValue;

					case TypeEnum.Int32:
						return int.TryParse(currentValue, out var intValue)
							? intValue
							: null;

					case TypeEnum.DateTime:
						return DateTime.TryParse(currentValue, out var dateTimeValue)
							? dateTimeValue
							: null;

					case TypeEnum.Boolean:
						return bool.TryParse(currentValue, out var boolValue)
							? boolValue
							: null;

					case TypeEnum.Single:
						return float.TryParse(currentValue, out var floatValue)
							? floatValue
							: null;

					case TypeEnum.Int64:
						return long.TryParse(currentValue, out var longValue)
							? longValue
							: null;

					case TypeEnum.Double:
						return double.TryParse(currentValue, out var doubleValue)
							? doubleValue
							: null;

					case TypeEnum.Guid:
						return Guid.TryParse(currentValue, out var guidValue)
							? guidValue
							: null;

					// Text for a TimeSpan column is read as a number of days in the current
					// culture, so "1.5" becomes 1 day 12 hours.
					case TypeEnum.TimeSpan:
						var doubleValDays = double.TryParse(currentValue, out var doubleValueTimespan)
							? doubleValueTimespan
							: (double?)null;

						return doubleValDays != null ? TimeSpan.FromDays(doubleValDays.Value) : null;

					default:
						MessageService.ShowError("SelectedColumnType is not supported", null);
						return null;
				}
			}
			catch (Exception e)
			{
				MessageService.ShowError("Unable to convert text to value", e);

			}

			return null;
		}


		private string GetTitle()
		{
			if (!string.IsNullOrWhiteSpace(AttributeColumn?.DisplayName))
			{
				return AttributeColumn.DisplayName;
			}
			else if (!string.IsNullOrWhiteSpace(AttributeColumn?.ColumnName))
			{
				return AttributeColumn.ColumnName;
			}

			return null;
		}

		/// <summary>
		/// Gives the value shown in the menu, with null and DBNull shown as "Blank".
		/// </summary>
		private object GetValue()
		{
			var value = SelectionResult?.Value;

			if (SelectionResult?.Value == null || SelectionResult?.Value is DBNull)
			{
				value = "Blank";
			}

			return value;
		}

		/// <summary>
		/// Returns without publishing anything when no attribute column was resolved.
		/// </summary>
		void HandleAddRootCause()
		{
			var blocks = new List<BaseBlock>();

			if (AttributeColumn == null)
			{
				return;
			}

			object valueToUse = SelectionResult?.Value;
			var valueForName = SelectionResult?.Value;

			if (SelectionResult?.Value == null || SelectionResult?.Value is DBNull)
			{
				valueToUse = null;
				valueForName = "Blank";
			}

			// GetTitle prefers the display name over the column name. For example, a display name
			// of Country with the value DE gives "Root Cause Analysis for cases where 'Country' is
			// 'DE'".
			var notebookTitle = $"Root Cause Analysis for cases where '{GetTitle()}' is '{valueForName}'";
			var outcomeName = $"'{GetTitle()}' is '{valueForName}'";

			var cases = new FilterBlock()
			{
				Title = "Cases with Attributes",
				Filter = new FilterAttribute()
				{
					ColumnName = AttributeColumn.ColumnName,
					CompareMethod = CompareMethodEnum.Equal,
					CompareValue = valueToUse
				}
			};

			blocks.Add(cases);

			// The outcome name repeats the filter block's condition, so the decision tree is
			// labelled with the case group it explains.
			var calculator = new CalculatorBlock()
			{
				Title = "Root Cause Analysis",
				Calculator = new CalculatorDecisionTree()
				{
					NumberOfFilters = 1,
					OutcomeName = outcomeName,
					AutoInput = true
				}
			};

			blocks.Add(calculator);

			// Notebook may be null and is passed on unchanged as the target.
			SessionBus?.Publish(new OpenAdhocNotebookEvent
			{
				Blocks = blocks,
				TargetNotebook = Notebook,
				NotebookTitle = notebookTitle
			});
		}
	}
}
