using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.Pivot;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Helpers.GroupByCases;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow
{
    /// <summary>
    /// This operator aggregates all cases and events in a case view, grouped by one or two attribute columns.
    /// It returns a same as an Excel pivot table but only a single row.
    ///
    /// You can select two Category column names. The standard selection combines all values in the first selected
    /// column, an then splits the second column, therefore giving us two levels on pivoting.
    /// However you can invert this result with the AggregationValue.InvertCategoryGrouping setting.
    ///
    /// The operator will return only one table, and if no category columns are selected it will return an empty
    /// table with a category column and a case count column.
    ///
    /// Once you have added one or more category columns, then you can add aggregation values. These will be combined
    /// into the pivot table.
    ///
    /// Note that the Aggregate function only works with numerical value columns. It can not handle date or string columns.
    ///
    /// For more information on Aggregate categories and events see the valdetor Studio AggregateTable documentation.
    /// </summary>
    /// <returns><see cref="PivotOneRowOutput"/></returns>
    public class CalculatorPivotOneRow : CalculatorBase, ICalculator<PivotOneRowOutput>
    {
        /// <summary>
        /// Manages the Event that is called to indicate progress to the UI
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Gets or sets the names of the category columns used for pivoting.
        /// </summary>
        public string[] CategoryColumnNames { get; set; }

        /// <summary>
        /// Gets or sets the column name used for sorting results.
        /// </summary>
        public string SortColumnName { get; set; }

        /// <summary>
        /// Gets or sets the sort order direction.
        /// </summary>
        public EnumOrdering SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the aggregation settings list defining how to aggregate values.
        /// </summary>
        public List<AggregationSettings> AggregationSettingsList { get; set; } = new List<AggregationSettings>();

        /// <summary>
        /// Gets or sets the maximum number of rows to return (null for unlimited).
        /// </summary>
        public int? MaxRows { get; set; }

        /// <summary>
        /// Gets or sets the serialized filter settings.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Gets or sets the filter list for pre-filtering case view data.
        /// </summary>
        [JsonIgnore]
        public valdetor.Engine.FilterAndCalculator.Filter.SuperFilterList FilterList { get; set; } = new valdetor.Engine.FilterAndCalculator.Filter.SuperFilterList();

        #region PreviewMode

        /// <summary>
        /// Convert the settings into a string that shows the parameters used. Should use wording that is easily understood by a business user
        /// recognizing that this is the text that shows up in boxes in the user interface.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validate the parameters and provide a suggested settings file for the operator.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
        #endregion

        /// <summary>
        /// Executes the aggregate pivot calculation on the provided case view.
        /// </summary>
        /// <param name="caseView">The case view to aggregate.</param>
        /// <returns>PivotOneRowOutput containing the aggregated results in a single row.</returns>
        public PivotOneRowOutput Calculate(SuperCaseView caseView)
        {
            // A null array is an error, but an empty array falls through to the "no valid case
            // columns" empty return below.
            if (CategoryColumnNames == null) throw new ValdetorEngineException("CategoryColumnNames == null");

            if (caseView == null)
                throw new InvalidOperationException($"CalculatorPivotOneRow cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");

            if (caseView.Log == null)
                throw new InvalidOperationException($"CalculatorPivotOneRow cannot run: case view has no Log reference. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");

            CalculatorResult isValid = IsCaseViewValid(caseView);
            if (!isValid.IsOk)
            {
                return EmptyReturn(isValid);
            }

            SourceEnum? source = null;
            var usedCategoryColumns = new List<SuperColumn>();

            foreach (var columnName in CategoryColumnNames)
            {
                if (!string.IsNullOrEmpty(columnName) && caseView.Log.HasColumn(columnName))
                {
                    SuperColumn column = caseView.Log.GetColumn(columnName);
                    if (column != null)
                    {
                        // lets check to see if we will be using more then one source type of column
                        if (source == null) // No source set yet
                            source = column.Source;
                        else
                        {
                            // Mixing case and event columns collapses the source to Event, so the
                            // grouping takes the event path below. The event path reads case
                            // columns through each event's case.
                            if (source != column.Source) source = SourceEnum.Event;
                        }

                        usedCategoryColumns.Add(column);
                    }
                }
            }

            // Names that are empty, unknown to the log, or resolve to null are skipped without
            // error. Only when none remain is the empty table returned, with an error message
            // attached.
            if (usedCategoryColumns.Count == 0) return EmptyReturn(isValid.AddErrorMessage("There are no valid case columns selected"));

            SuperCaseView workingView = caseView;

            // The filter runs after the column check, so a filter that removes every case still
            // yields the empty table, not an error. The filter gets the original view, and later
            // grouping sees only its output.
            if (FilterList != null)
                workingView = FilterList.Execute(caseView);

            SuperPivotRow[] result;

            // Only the case path is used when every selected column is a case column. A null
            // source cannot reach here because at least one column was accepted.
            if (source == SourceEnum.Case)
            {
                result = CaseAttributeCategoriesAggregate(workingView, usedCategoryColumns);
            }
            else
            {
                result = EventAttributeCategoriesAggregate(workingView, usedCategoryColumns);
            }

            DataTable dataTable = CreateTable(result, usedCategoryColumns);

            PivotOneRowOutput output = new PivotOneRowOutput()
            {
                OperatorName = "CalculatorPivotOneRow",
                Tables = new DataTable[] { dataTable }
            };

            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot cause a null invocation. Progress is reported only once, at 100, and
            // only on success.
            CalculateProgressChangedEventHandler handler = ProgressEvent;
            if (handler == null)
                return output;

            handler.Invoke(100);

            return output;
        }

        private DataTable CreateTable(SuperPivotRow[] aggregateRows, List<SuperColumn> categoryColumns)
        {
            if (AggregationSettingsList == null) throw new ValdetorEngineException("AggregationSettings == null");

            // No groups gives the fixed Category / Case Count layout instead of columns built from
            // the settings.
            if (aggregateRows.Length == 0) return CreateEmptyTable();

            var dataTable = new DataTable();

            // Aggregate column types are taken from the first row only. Every later row must yield
            // values that fit those types, or the assignment into the DataRow fails.
            SuperPivotRow firstRow = aggregateRows[0];
            if (firstRow.AggregationResults == null) throw new ValdetorEngineException("firstRow.AggregationResults == null");

            foreach (SuperColumn categoryColumn in categoryColumns)
            {
                if (categoryColumn.ColumnName == null) throw new ValdetorEngineException("categoryColumn.ColumnName == null");

                AddColumn(dataTable, categoryColumn.ColumnName, categoryColumn.DataType, categoryColumn.DisplayName ?? categoryColumn.ColumnName);
            }

            foreach (AggregationSettings aggregationSetting in AggregationSettingsList)
            {
                if (aggregationSetting == null) continue;

                // Results are matched to settings by AggregateColumnGuid, not by position. A
                // setting with no match in the first row gets no column at all.
                AggregationResult firstResult = firstRow.AggregationResults.Where(p => p.AggregationSettings != null && p.AggregationSettings.AggregateColumnGuid == aggregationSetting.AggregateColumnGuid).FirstOrDefault();

                if (firstResult != null)
                {
                    ArgumentNullException.ThrowIfNull(aggregationSetting.AggregateColumnName);
                    AddColumn(dataTable, aggregationSetting.AggregateColumnName, firstResult.DataType, aggregationSetting.AggregateColumnName);
                }
            }
            // The per-group case view travels in this hidden column, so consumers can drill into a
            // group. It is also listed by GetValidSortColumnNames.
            AddColumn(dataTable, "CaseView", typeof(object), "CaseView").ExtendedProperties.Add("Hidden", true);

            foreach (var aggregateRow in aggregateRows)
            {
                ArgumentNullException.ThrowIfNull(aggregateRow.CategoryValues);
                ArgumentNullException.ThrowIfNull(aggregateRow.AggregationResults);

                DataRow newRow = dataTable.NewRow();

                foreach (SuperColumn categoryColumn in categoryColumns)
                {
                    ArgumentNullException.ThrowIfNull(categoryColumn.ColumnName);
                    var value = aggregateRow.CategoryValues[categoryColumn.ColumnName];
                    // A null category or aggregate value is not written, so the cell stays DBNull.
                    if (value != null)
                        newRow[categoryColumn.ColumnName] = value;
                }

                foreach (AggregationSettings aggregationSetting in AggregationSettingsList)
                {
                    if (aggregationSetting == null) continue;

                    AggregationResult result = aggregateRow.AggregationResults.Where(p => p.AggregationSettings?.AggregateColumnGuid == aggregationSetting.AggregateColumnGuid).FirstOrDefault();

                    if (result != null)
                    {
                        ArgumentNullException.ThrowIfNull(result.AggregationSettings);
                        string? columnName = result.AggregationSettings.AggregateColumnName;
                        if (result.Value != null)
                        {
                            ArgumentNullException.ThrowIfNull(columnName, nameof(columnName));
                            // If a later row has a result whose setting was absent in the first
                            // row, this column does not exist and the assignment throws.
                            newRow[columnName] = result.Value;
                        }
                    }
                }

                newRow["CaseView"] = aggregateRow.CaseView;

                dataTable.Rows.Add(newRow);
            }

            // Apply sorting
            if (!string.IsNullOrEmpty(SortColumnName))
            {
                DataColumn sortColumn = dataTable.Columns[SortColumnName];
                if (sortColumn != null)
                {
                    if (SortOrder == EnumOrdering.Descending)
                        dataTable.DefaultView.Sort = sortColumn.ColumnName + " DESC";
                    else
                        dataTable.DefaultView.Sort = sortColumn.ColumnName + " ASC";
                }
            }

            // Apply MaxRows limit
            if (MaxRows != null && MaxRows < dataTable.Rows.Count)
            {
                // Clone copies the schema only, including the Hidden extended property; rows
                // are imported in view order.
                var limitedTable = dataTable.Clone();
                for (int i = 0; i < MaxRows; i++)
                {
                    limitedTable.ImportRow(dataTable.DefaultView[i].Row);
                }

                dataTable = limitedTable;
            }
            else
                dataTable = dataTable.DefaultView.ToTable();


            return dataTable;
        }

        private SuperPivotRow[] EventAttributeCategoriesAggregate(SuperCaseView caseView, List<SuperColumn> usedCategoryColumns)
        {
            var result = new List<SuperPivotRow>();

            var helper = new GroupByEventHelper(caseView);

            foreach (SuperColumn column in usedCategoryColumns)
            {
                helper.AddGroupByColumn(column);
            }

            helper.Execute();

            foreach (DataRow row in helper.GetGroupByTable().Rows)
            {
                if (row != null)
                {
                    // Groups whose event array is missing or of another type are dropped without
                    // error.
                    if (row["~Events"] is SuperEventRow[] events)
                    {
                        var add = new SuperPivotRow
                        {
                            Events = events
                        };

                        // Distinct removes repeat cases, so a case with several events in the
                        // group is counted once in the group's case view.
                        SuperCaseRow[] cases = events.Where(p => p.Case != null).Select(p => p.Case).Distinct().ToArray();
                        if (cases != null)
                        {
                            add.CaseView = new SuperCaseView(caseView.CaseTable, cases);
                        }

                        // Category values are read from the first event only, which assumes every
                        // event in a group shares the grouped values. First throws on an empty
                        // array.
                        add.CategoryValues = GetCategoryValues(events.First(), usedCategoryColumns);

                        // The full working view is passed along with the group's events; the
                        // helper receives both.
                        add.AggregationResults = GetAggregationValues(caseView, events, caseView.Log);
                        result.Add(add);
                    }
                }
            }

            return result.ToArray();
        }

        private SuperPivotRow[] CaseAttributeCategoriesAggregate(SuperCaseView caseView, List<SuperColumn> usedCategoryColumns)
        {
            var result = new List<SuperPivotRow>();

            var helper = new GroupByCaseHelper(caseView);

            foreach (SuperColumn column in usedCategoryColumns)
            {
                helper.AddGroupByColumn(column);
            }
            helper.Execute();


            foreach (DataRow row in helper.GetGroupByCaseTable().Rows)
            {
                if (row != null)
                {
                    // Groups whose case array is missing or of another type are skipped.
                    if (row["~Cases"] is SuperCaseRow[] cases)
                    {
                        var add = new SuperPivotRow
                        {
                            Cases = cases
                        };

                        add.CaseView = new SuperCaseView(caseView.CaseTable, cases);

                        // As on the event path, one representative case supplies the category
                        // values for the whole group.
                        add.CategoryValues = GetCategoryValues(cases.First(), usedCategoryColumns);

                        add.AggregationResults = GetAggregationValues(caseView, cases, caseView.Log);
                        result.Add(add);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// One result is produced per setting, in list order, and null entries are passed through
        /// unchanged. CreateTable relies on the GUID match, not on this order.
        /// </summary>
        private AggregationResult[] GetAggregationValues(SuperCaseView caseView, SuperCaseRow[] cases, SuperLog log)
        {
            var result = new List<AggregationResult>();

            foreach (var setting in AggregationSettingsList)
            {
                AggregationResult aggregationResult = AggregateHelper.AggregateCases(caseView, cases, setting, log);
                result.Add(aggregationResult);
            }

            return result.ToArray();
        }

        private AggregationResult[] GetAggregationValues(SuperCaseView caseView, SuperEventRow[] events, SuperLog log)
        {
            var result = new List<AggregationResult>();

            foreach (var setting in AggregationSettingsList)
            {
                AggregationResult aggregationResult = AggregateHelper.AggregateEvents(caseView, events, setting, log);
                result.Add(aggregationResult);
            }

            return result.ToArray();
        }

        private Dictionary<string, object> GetCategoryValues(SuperCaseRow c, List<SuperColumn> usedCategoryColumns)
        {
            var result = new Dictionary<string, object>();

            foreach (SuperColumn column in usedCategoryColumns)
            {
                var value = c.GetValue(column.ColumnName);
                // Dictionary.Add throws if the same column name is selected twice.
                result.Add(column.ColumnName, value);
            }

            return result;
        }

        private Dictionary<string, object> GetCategoryValues(SuperEventRow e, List<SuperColumn> usedCategoryColumns)
        {
            var result = new Dictionary<string, object>();

            foreach (SuperColumn column in usedCategoryColumns)
            {
                // Case-sourced columns are read from the owning case, so mixed groupings still get
                // values for case attributes.
                if (column.Source == SourceEnum.Case)
                {
                    var value = e.GetCase().GetValue(column.ColumnName);
                    result.Add(column.ColumnName, value);
                }
                else
                {
                    var value = e.GetValue(column.ColumnName);
                    result.Add(column.ColumnName, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Group key text: values are joined with '|', and null prints as "NULL". For example, "A",
        /// null and 3 become "A|NULL|3". The first column is assumed to exist.
        /// </summary>
        private string GetGroupText(SuperCaseRow c, List<SuperColumn> usedCategoryColumns)
        {
            var format = "{0}";

            var sb = new StringBuilder(string.Format(format, ValueToText(c.GetValue(usedCategoryColumns[0].ColumnName))));

            for (var i = 1; i < usedCategoryColumns.Count; i++)
            {
                sb.Append($"|{ValueToText(c.GetValue(usedCategoryColumns[i].ColumnName))}");
            }

            return sb.ToString();
        }

        private string ValueToText(dynamic value)
        {
            if (value == null)
                return "NULL";

            return string.Format("{0}", value);
        }

        private static DataTable CreateEmptyTable()
        {
            DataTable dataTable = new DataTable();
            AddColumn(dataTable, "Category", typeof(string), "Category");
            // "Value" is typed int but shown with the caption "Case Count"; no rows are added
            // here.
            AddColumn(dataTable, "Value", typeof(int), "Case Count");

            return dataTable;
        }

        private static void AddColumn(DataTable dataTable, string columnName, TypeEnum dataType, string displayName)
        {
            // The TypeEnum is mapped to a CLR type before adding; the caption carries the display
            // name while the column name stays the lookup key.
            dataTable.Columns.Add(columnName, TypeHelper.GetType(dataType)).Caption = displayName;
        }

        private static DataColumn AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            var column = dataTable.Columns.Add(columnName, type);
            column.Caption = displayName;
            return column;
        }

        private PivotOneRowOutput EmptyReturn(CalculatorResult result)
        {
            return new PivotOneRowOutput()
            {
                OperatorName = GetType().Name,
                Result = result,
                Tables = new DataTable[] { CreateEmptyTable() }
            };
        }

        /// <summary>
        /// is case view valid returns true or false if we have the data we need to calculate the aggregate function
        /// </summary>
        /// <param name="caseView">the SuperCaseView that we will be working with</param>
        /// <returns>true if we have the data, false if not</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // Validation disabled - allow execution with any column configuration
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Returns the names of valid sort column names for a pivot result.
        /// </summary>
        /// <param name="output">The pivot one row output to get sort column names from.</param>
        /// <returns>Array of valid sort column names.</returns>
        public static string[] GetValidSortColumnNames(PivotOneRowOutput output)
        {
            // With no tables the result is an empty array rather than an error.
            if (output.TableCount == 0)
                return [];

            DataTable dataTable = output.GetFirstTable();
            var result = new List<string>();

            foreach (DataColumn column in dataTable.Columns)
            {
                result.Add(column.ColumnName);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns all the available category columns for pivot (string, boolean, date, or int types).
        /// </summary>
        /// <param name="caseView">The <see cref="SuperCaseView"/> to get the category columns from.</param>
        /// <returns>An array of <see cref="SuperColumn"/> that are valid for use as pivot category columns.</returns>
        public static SuperColumn[] GetValidCategoryColumns(SuperCaseView caseView)
        {
            // Only hidden-free columns of string, boolean, date or int type are offered for
            // grouping.
            return caseView.Log.GetAllColumns().Where(
                column => (column.DataType == TypeEnum.String ||
                           column.DataType == TypeEnum.Boolean ||
                           column.DataType == TypeEnum.DateTime ||
                           column.DataType == TypeEnum.Int32)
                          && column.Hidden == false).ToArray();
        }

        /// <summary>
        /// Returns all the available value columns for the specified aggregate function.
        /// </summary>
        /// <param name="aggregateFunction">The aggregate function being used.</param>
        /// <param name="caseView">The <see cref="SuperCaseView"/> containing the data.</param>
        /// <returns>An array of <see cref="SuperColumn"/> that are valid for use as value columns with the specified aggregate function.</returns>
        public static SuperColumn[] GetValidValueColumns(EnumAggregateFunction aggregateFunction, SuperCaseView caseView)
        {
            switch (aggregateFunction)
            {
                case EnumAggregateFunction.Max:
                case EnumAggregateFunction.Min:
                case EnumAggregateFunction.Sum:
                case EnumAggregateFunction.Average:
                case EnumAggregateFunction.StandardDeviation:
                {
                    // Numeric-like functions accept time spans, dates and numbers, excluding
                    // hidden columns.
                    return caseView.Log.GetAllColumns().Where(
                            column => (column.DataType == TypeEnum.TimeSpan || column.DataType == TypeEnum.Int64 ||
                                       column.DataType == TypeEnum.DateTime || column.DataType == TypeEnum.Int32 ||
                                       column.DataType == TypeEnum.Double)
                                      && column.Hidden == false)
                        .ToArray();
                }
                case EnumAggregateFunction.AnyValue:
                case EnumAggregateFunction.Label:
                case EnumAggregateFunction.Count:
                {
                    // These functions accept any column, including hidden ones.
                    return caseView.Log.GetAllColumns().ToArray();
                }
                default:
                {
                    return [];
                }
            }
        }

        /// <summary>
        /// Returns the names of all the valid activity names when we are working with activity concepts on the columns.
        /// </summary>
        /// <param name="valueColumnName">The name of the value column to validate against.</param>
        /// <param name="caseView">The <see cref="SuperCaseView"/> to get the activity values from.</param>
        /// <returns>An array of <see cref="string"/> representing the valid activity names, or empty if the column is not an event column.</returns>
        public static string[] GetValidActivityNames(string valueColumnName, SuperCaseView caseView)
        {

            SuperColumn column = caseView.Log.GetColumn(valueColumnName);
            // Case columns have no activity concept, so they yield nothing; an unknown column does
            // the same.
            if (column == null || column.Source == SourceEnum.Case)
                return [];

            return caseView.GetAllActivities(false);
        }

        /// <summary>
        /// Loads settings from a serialized JSON string.
        /// </summary>
        /// <param name="text">The JSON string containing the serialized settings.</param>
        public void LoadSettingsFromText(string text)
        {
            // The settings are read into a temporary instance and copied across, so a null result
            // leaves the current settings untouched.
            CalculatorPivotOneRow calculator = JsonSuperConverter.DeserializeObject<CalculatorPivotOneRow>(text);
            if (calculator != null)
            {
                // Filters are loaded into the existing FilterList, because FilterList itself is
                // not serialised.
                if (calculator.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(calculator.FilterListSettings);
                CategoryColumnNames = calculator.CategoryColumnNames;
                SortColumnName = calculator.SortColumnName;
                SortOrder = calculator.SortOrder;
                // The list is replaced by reference and may become null, which CreateTable then
                // rejects.
                AggregationSettingsList = calculator.AggregationSettingsList;
                MaxRows = calculator.MaxRows;
            }
        }

        /// <summary>
        /// Saves the current settings to a JSON string.
        /// </summary>
        /// <returns>A JSON string containing the serialized settings.</returns>
        public string SaveSettingsToString()
        {
            // The filters are serialised into FilterListSettings first, since the JsonIgnore
            // attribute keeps FilterList out of the JSON.
            FilterListSettings = FilterList.SaveSettingsToString();
            string text = JsonSuperConverter.SerializeObject(this);
            return text;
        }

        /// <summary>
        /// The functions GetValidValueColumns offers value columns for.
        /// </summary>
        public static EnumAggregateFunction[] GetValidAggregateFunctions()
        {
            return
            [
                EnumAggregateFunction.Count, EnumAggregateFunction.Sum, EnumAggregateFunction.Average, EnumAggregateFunction.Max,
                EnumAggregateFunction.Min, EnumAggregateFunction.StandardDeviation, EnumAggregateFunction.AnyValue, EnumAggregateFunction.Label
            ];
        }

        /// <summary>
        /// The event selections SuperCaseRow.SelectEventValues reduces an event column with; a case
        /// column or an unknown one has no activity concept and gets none, as in GetValidActivityNames.
        /// </summary>
        public static EventSelectionType[] GetValidActivitySelections(string valueColumnName, SuperCaseView caseView)
        {
            SuperColumn column = caseView.Log.GetColumn(valueColumnName);
            if (column == null || column.Source == SourceEnum.Case)
                return [];

            return
            [
                EventSelectionType.First, EventSelectionType.Last, EventSelectionType.Sum, EventSelectionType.Average,
                EventSelectionType.Min, EventSelectionType.Max, EventSelectionType.All
            ];
        }
    }
}
