/*
 * Finds groups of cases in a case view that share identical values in the chosen columns, and
 * reports them as three data tables. Calculate resolves ColumnNames against the log and needs at
 * least two resolved columns. It then groups rows by a text key built from those columns, keeps
 * only groups with more than one case, orders them largest first and caps their number at MaxRows.
 * Each kept group carries its shared values and a sub case view, which feed a summary table, a
 * counts table and an expanded per-case table. Settings round-trip as JSON, and ValidateAndSuggest
 * uses that round-trip to build a corrected copy.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

// ReSharper disable LocalizableElement

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
	{
	public class CalculatorDuplicateCases : CalculatorBase, ICalculator<OutputDuplicateCases>
		{
		public event CalculateProgressChangedEventHandler? ProgressEvent;

		/// <summary>
		/// Columns whose combined values define a duplicate; saved and loaded with the settings.
		/// </summary>
		public string[]? ColumnNames { get; set; }

		/// <summary>
		/// Caps the number of duplicate groups returned, not rows; zero or a negative value means
		/// no cap, as worked out in GroupBySeveralColumnsUsingString.
		/// </summary>
		public int MaxRows { get; set; } = 1000;

		/// <summary>
		/// Name of the column in the summary and expanded tables that holds each group's sub case
		/// view; it is flagged through the "Hidden" extended property.
		/// </summary>
		private const string CaseViewColumnName = "CaseView";

		/// <summary>
		/// Checks only that ColumnNames is set and does not examine the case view. On null it
		/// returns the result carrying the error message; otherwise it returns a fresh success
		/// result.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
			{
			var retVal = new CalculatorResult(BlockResultTypeEnum.Success);
			if (ColumnNames == null)
				return retVal.AddErrorMessage("ColumnNames is null");

			return new CalculatorResult(true);
			}

		/// <summary>
		/// Returns null when ColumnNames is unset; otherwise "show cases with identical values of "
		/// followed by the helper's rendering of the resolved columns.
		/// </summary>
		public string? ToEnglish( SuperCaseView caseView )
			{
			if ( this.ColumnNames == null )
				return null;

			const string englishValue = "show";
			var attributeString = ModelToEnglishHelper.ShowAttributeNames(this.ColumnNames.Select(c => caseView.Log.GetColumn(c)).ToArray());
			return englishValue + " cases with identical values of " + attributeString;
			}

		/// <summary>
		/// Copies the current settings into a new operator through a save and load, so MaxRows
		/// carries over and only ColumnNames can be replaced. The suggested settings are returned
		/// even when validation fails, in which case they equal the current ones.
		/// </summary>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
			{
			var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
			var suggestedOperator = new CalculatorDuplicateCases();
			suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

			SuggestColumnNames(caseView, suggestedOperator, retVal);

			retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

			return retVal;
			}

		private void SuggestColumnNames(SuperCaseView caseView, CalculatorDuplicateCases suggestedOperator, ValidationAndSuggestionReturn retVal )
			{
			// Null or empty ColumnNames marks the settings invalid and leaves the suggested copy
			// unchanged.
			if (this.ColumnNames == null || this.ColumnNames.Any() == false)
				{
				retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, "[ColumnNames] can't be null or empty");
				return;
				}

			// Candidates are limited to visible, non case-id columns of the supported types.
			var  columnNames = GetValidSuperColumns( caseView );

			var suggestedResult = NameSuggestionHelper.SuggestColumn(this.ColumnNames, columnNames, nameof(this.ColumnNames));
			if ( suggestedResult.HasError == false )
				{
				if ( suggestedResult.ValueWasChanged )
					{
					foreach ( var item in suggestedResult.SuggestionText )
						retVal.AddChangedText(item);
					}

				// On success the suggested names are replaced by the matched column names, even if
				// none were changed.
				suggestedOperator.ColumnNames = suggestedResult.SuggestedItem.Select(a => a.ColumnName).ToArray();
				}
			else
				retVal.ChangeResult(suggestedResult.Result, suggestedResult.ErrorMessage);
			}

		public OutputDuplicateCases Calculate(SuperCaseView caseView)
			{
			var isCaseViewValidResult = IsCaseViewValid( caseView );
			if (!isCaseViewValidResult.IsOk)
				{
				return new OutputDuplicateCases("CalculatorDuplicateCases")
					{
					Result = isCaseViewValidResult,
					Tables = Array.Empty<DataTable>()
					};
				}

			// Names missing from the log, or resolving to null, are dropped silently, so this list
			// may be shorter than ColumnNames.
			var columns = new List<SuperColumn>();

			if (ColumnNames != null)
				{
				foreach (var c in ColumnNames)
					{
					if (caseView.Log.HasColumn(c))
						{
						var col = caseView.Log.GetColumn(c);
						if (col != null)
							columns.Add(col);
						}
					}
				}

			// With fewer than two resolved columns no grouping runs. The summary and expanded
			// tables come back with no columns, and the counts table reports 0 potential
			// duplicates.
			if (columns.Count < 2)
				{
				var empty = Array.Empty<FilteredRows>();
				return new OutputDuplicateCases("CalculatorDuplicateCases")
					{
					FilteredRows = empty,
					Tables = new[]
						{
						CreateTable(empty, caseView),
						CreateInfoTable(empty),
						CreateExpandedTable(empty, caseView)
						}
					};
				}

			// A null column name becomes an empty string in the key list.
			var stringColumns = columns.Select(c => c.ColumnName ?? string.Empty).ToArray();
			var filteredRows = GroupBySeveralColumnsUsingString(caseView, stringColumns);
			var table = CreateTable(filteredRows, caseView);
			// Completion is reported before the counts and expanded tables are built.
			UpdatePercent( 100 );
			return new OutputDuplicateCases("CalculatorDuplicateCases")
				{
				FilteredRows = filteredRows,
				Tables = new[] { table, CreateInfoTable(filteredRows), CreateExpandedTable(filteredRows, caseView) }
				};
			}

		/// <summary>
		/// Counts table with one Name/Value row holding the number of groups after the MaxRows cap,
		/// not the number of cases.
		/// </summary>
		private static DataTable CreateInfoTable(FilteredRows[] filteredRows)
			{
			var retVal = new DataTable("Counts");
			retVal.Columns.Add(new DataColumn { ColumnName = "Name", DataType = typeof(string), Caption = "Name" });
			retVal.Columns.Add(new DataColumn { ColumnName = "Value", DataType = typeof(object), Caption = "Value" });
			AddRow(retVal, "Potential Duplicates", filteredRows.Length);
			return retVal;
			}

		/// <summary>
		/// One row per case in every group. Columns are the case id, the DuplicateGroup label, the
		/// grouped columns taken from the first group, the other visible case-table columns, and
		/// the CaseView column. A column-less table is returned when there are no groups or the
		/// case-id column cannot be resolved.
		/// </summary>
		private static DataTable CreateExpandedTable(FilteredRows[] filteredRows, SuperCaseView caseView)
			{
			var retVal = new DataTable("Expanded");
			if (filteredRows == null || filteredRows.Length == 0)
				return retVal;

			var firstGroup = filteredRows.FirstOrDefault();
			if (firstGroup == null)
				return retVal;

			var caseIdColumn = caseView.Log.GetColumn(caseView.Log.CaseTable.CaseIdColumnName);
			if (caseIdColumn == null || caseIdColumn.ColumnName == null)
				return retVal;

			retVal.Columns.Add(new DataColumn
				{
				ColumnName = caseIdColumn.ColumnName,
				DataType = TypeHelper.GetType(caseIdColumn.DataType),
				Caption = caseIdColumn.DisplayName
				});

			retVal.Columns.Add(new DataColumn { ColumnName = "DuplicateGroup", DataType = typeof(string), Caption = "Duplicate Group" });

			foreach (var namedValue in firstGroup.NamedValues)
				{
				if (namedValue.ColumnName != null)
					{
					var defaultName = caseView.Log.GetColumn(namedValue.ColumnName)?.DisplayName ?? namedValue.ColumnName;
					retVal.Columns.Add(new DataColumn
						{
						ColumnName = namedValue.ColumnName,
						DataType = TypeHelper.GetType(namedValue.DataType),
						Caption = defaultName
						});
					}
				}

			// Skipping the case id and the grouped columns matters because
			// DataColumnCollection.Add throws DuplicateNameException for a name already in the
			// table.
			var attributes = new List<string>();
			foreach (var column in caseView.Log.CaseTable.ColumnList)
				{
				if (column.Hidden)
					continue;
				if (column.ColumnName == null)
					continue;
				if (column.ColumnName == caseView.Log.CaseTable.CaseIdColumnName)
					continue;
				if (firstGroup.NamedValues.Any(p => p.ColumnName == column.ColumnName))
					continue;

				attributes.Add(column.ColumnName);
				retVal.Columns.Add(new DataColumn
					{
					ColumnName = column.ColumnName,
					DataType = TypeHelper.GetType(column.DataType),
					Caption = column.DisplayName
					});
				}

			var viewColumn = new DataColumn
				{
				ColumnName = CaseViewColumnName,
				DataType = typeof(object),
				Caption = CaseViewColumnName
				};
			viewColumn.ExtendedProperties.Add("Hidden", true);
			retVal.Columns.Add(viewColumn);

			// Labels count from 1 in the largest-first order and are padded to four digits; for
			// example, the third group becomes Group_0003. A group with a null CaseView is skipped
			// before the increment, so it uses up no number.
			var groupNumber = 1;
			foreach (var groupResult in filteredRows)
				{
				if (groupResult.CaseView == null)
					continue;

				foreach (var caseRow in groupResult.CaseView.Rows)
					{
					var newRow = retVal.NewRow();

					for (var i = 0; i < groupResult.NamedValues.Count; i++)
						{
						var namedValue = groupResult.NamedValues[i];
						if (namedValue.Value != null && namedValue.ColumnName != null && retVal.Columns.Contains(namedValue.ColumnName))
							newRow[namedValue.ColumnName] = namedValue.Value;
						}

					// The case id is read from each case row, so rows within one group differ here
					// while the grouped values repeat.
					if (caseView.Log.CaseTable.CaseIdColumnName != null)
						{
						var caseId = caseRow.GetValue(caseView.Log.CaseTable.CaseIdColumnName);
						if (caseId != null)
							newRow[caseView.Log.CaseTable.CaseIdColumnName] = caseId;
						}

					foreach (var attribute in attributes)
						{
						var attributeValue = caseRow.GetValue(attribute);
						if (attributeValue != null)
							newRow[attribute] = attributeValue;
						}

					newRow["DuplicateGroup"] = $"Group_{groupNumber:0000}";
					// All rows of a group reference the same sub case view object.
					newRow[CaseViewColumnName] = groupResult.CaseView;
					retVal.Rows.Add(newRow);
					}

				groupNumber += 1;
				}

			return retVal;
			}

		/// <summary>
		/// A null value leaves the Value cell as DBNull.
		/// </summary>
		private static void AddRow(DataTable table, string name, object value)
			{
			var row = table.NewRow();
			row["Name"] = name;
			if (value != null)
				row["Value"] = value;
			table.Rows.Add(row);
			}

		/// <summary>
		/// One row per group holding its shared values, CaseCount and CaseView. The columns come
		/// from the first group's NamedValues, which matches every group because each group is
		/// built from the same columnNames.
		/// </summary>
		private static DataTable CreateTable(FilteredRows[] filteredRows, SuperCaseView caseView)
			{
			var retVal = new DataTable("DuplicateCases");
			if (filteredRows == null || filteredRows.Length == 0)
				return retVal;

			var firstGroup = filteredRows.FirstOrDefault();
			if (firstGroup != null)
				{
				foreach (var namedValue in firstGroup.NamedValues)
					{
					if (namedValue.ColumnName != null)
						{
						var defaultName = caseView.Log.GetColumn(namedValue.ColumnName)?.DisplayName ?? namedValue.ColumnName;
						retVal.Columns.Add(new DataColumn
							{
							ColumnName = namedValue.ColumnName,
							DataType = TypeHelper.GetType(namedValue.DataType),
							Caption = defaultName
							});
						}
					}
				}

			retVal.Columns.Add(new DataColumn { ColumnName = "CaseCount", DataType = typeof(int), Caption = "Case Count" });

			var viewColumn = new DataColumn
				{
				ColumnName = CaseViewColumnName,
				DataType = typeof(object),
				Caption = CaseViewColumnName
				};
			viewColumn.ExtendedProperties.Add("Hidden", true);
			retVal.Columns.Add(viewColumn);

			foreach (var filteredRow in filteredRows)
				{
				if (filteredRow.CaseView == null)
					continue;

				var row = retVal.NewRow();
				for (var i = 0; i < filteredRow.NamedValues.Count; i++)
					{
					var namedValue = filteredRow.NamedValues[i];
					if (namedValue.Value != null && namedValue.ColumnName != null && retVal.Columns.Contains(namedValue.ColumnName))
						row[namedValue.ColumnName] = namedValue.Value;
					}

				// The count is taken from the sub view's rows, not from FilteredRows.CaseCount.
				row["CaseCount"] = filteredRow.CaseView.Rows.Count;
				row[CaseViewColumnName] = filteredRow.CaseView;
				retVal.Rows.Add(row);
				}

			return retVal;
			}

		/// <summary>
		/// Groups rows by the ColumnsToString key and keeps keys with more than one row. It sorts
		/// the groups by size, descending, takes at most max of them, and records for each group
		/// its size, a sub case view and the first case's values.
		/// </summary>
		private FilteredRows[] GroupBySeveralColumnsUsingString(SuperCaseView caseView, string[] columnNames)
			{
			var retVal = new List<FilteredRows>();

			var grouped = from c in caseView.Rows
						  group c by ColumnsToString(c, columnNames) into grp
						  where grp.Count() > 1
						  select new {
							  grp.Key,
							  GroupCount = grp.Count(),
							  grp
						  };

			// The query is deferred, so this 5% is reported before the grouping actually runs,
			// which happens during the ToArray on the next line.
			UpdatePercent( 5 );
			var groups = grouped.OrderByDescending(p => p.GroupCount).ToArray();
			var i = 0;
			// For example, MaxRows 1000 with 40 groups gives 40, MaxRows 10 gives 10, and MaxRows
			// 0 gives all 40.
			var max = this.MaxRows > 0 && this.MaxRows < groups.Length ? this.MaxRows : groups.Length;

			foreach (var g in groups.Take(max).ToArray())
				{
				// The group's values are read from its first case; every case in the group
				// produces the same key text.
				var firstCase = g.grp.FirstOrDefault();
				if (firstCase != null)
					{
					var retValGroup = new FilteredRows
						{
						CaseCount = g.GroupCount,
						CaseView = new SuperCaseView(caseView.Log.CaseTable, g.grp)
						};

					foreach (var columnName in columnNames)
						{
						var value = firstCase.GetValue(columnName);
						retValGroup.NamedValues.Add(CreateNamedClass(columnName, value, caseView));
						}

					retVal.Add(retValGroup);
					}

				i++;
				// For example, with max 4 the first pass gives 5 + (int)(0.5 + 23.75) = 29, and
				// the fourth gives 100. With zero groups the loop never runs, so there is no
				// division by zero.
				var percent = 5 + (int)(0.5 + (95.0 * i / max));
				UpdatePercent( percent );
				}

			return retVal.ToArray();
			}

		/// <summary>
		/// Builds the grouping key by appending each value in column order as length-prefixed text,
		/// with a marker for null values.
		/// </summary>
		private static string ColumnsToString(SuperCaseRow c, string[] columnNames)
			{
			// The length prefix keeps keys distinct: "ab","c" gives V2:abV1:c, while "a","bc"
			// gives V1:aV2:bc. A null gives N, unlike an empty string, which gives V0:. Values are
			// compared by their default string formatting, so values of different types that print
			// alike fall into one group.
			var retVal = new StringBuilder();
			foreach (var name in columnNames)
				{
				var value = c.GetValue(name);
				if (value == null)
					retVal.Append('N');
				else
					{
					var text = $"{value}";
					retVal.Append('V').Append(text.Length).Append(':').Append(text);
					}
				}
			return retVal.ToString();
			}

		/// <summary>
		/// Exceptions from progress handlers are logged and swallowed, so a failing listener does
		/// not abort the calculation.
		/// </summary>
		private void UpdatePercent(int percent)
			{
			try
				{
				this.ProgressEvent?.Invoke(percent);
				}
			catch (Exception e)
				{
				valdetor.SuperLogging.Log.Error(e, e.Message ?? "");
				}
			}

		/// <summary>
		/// Falls back to TypeEnum.Unknown when the log has no such column.
		/// </summary>
		private static NamedValue CreateNamedClass(string columnName, object key, SuperCaseView caseView)
			{
			var type = TypeEnum.Unknown;
			if (caseView.Log.HasColumn(columnName))
				{
				var column = caseView.Log.GetColumn(columnName);
				if (column != null)
					type = column.DataType;
				}

			return new NamedValue
				{
				ColumnName = columnName,
				Value = key,
				DataType = type
				};
			}

		/// <summary>
		/// Copies only ColumnNames and MaxRows; if the text deserializes to null, the current
		/// settings stay as they are.
		/// </summary>
		public void LoadSettingsFromText(string text)
			{
			var calculatorSettingsLoaded = JsonConvert.DeserializeObject<CalculatorDuplicateCases>(text);
			if (calculatorSettingsLoaded != null)
				{
				this.ColumnNames = calculatorSettingsLoaded.ColumnNames;
				this.MaxRows = calculatorSettingsLoaded.MaxRows;
				}
			}

		public string SaveSettingsToString()
			{
			return ValdetorJson.SerializeObject(this);
			}

		public static string[] GetValidColumns(SuperCaseView caseView)
			{
			return GetValidSuperColumns( caseView ).Select( p => p.ColumnName ).ToArray();
			}

		/// <summary>
		/// Keeps visible columns of type String, DateTime, Double, TimeSpan or Int32, except the
		/// case-id column; it reads caseView.CaseTable directly rather than through Log.
		/// </summary>
		public static SuperColumn[] GetValidSuperColumns(SuperCaseView caseView)
			{
			return caseView.CaseTable.ColumnList.Where( column => ( ( column.DataType == TypeEnum.String ||
			column.DataType == TypeEnum.DateTime ||
			column.DataType == TypeEnum.Double ||
			column.DataType == TypeEnum.TimeSpan ||
			column.DataType == TypeEnum.Int32 ||
			column.DataType == TypeEnum.Double ||
			column.DataType == TypeEnum.DateTime ) &&
			column.Hidden == false &&
			column.ColumnName != caseView.CaseTable.CaseIdColumnName ) ).ToArray();
			}
		}
	}
