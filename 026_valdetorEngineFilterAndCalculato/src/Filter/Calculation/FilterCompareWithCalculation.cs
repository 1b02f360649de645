using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Calculation
{
    /// <summary>
    /// Filter a log by comparing calculated result
    /// based on two values defined in two columns.
    /// This filter supports differents
    /// calculator variant, which includes plus/minus/divide/multiple.
    /// </summary>
    /// <revisionHistory>
    /// <revision date="2021-04-26">New version to filter based on comparing calculated result based on two values defined in two columns</revision>
    /// </revisionHistory>
    public class FilterCompareWithCalculation : IFilter
    {
        /// <summary>
        /// Gets or sets name of the first operator column
        /// </summary>
        public string Operator1ColumnName { get; set; }

        /// <summary>
        /// Gets or sets name of the second operator column
        /// </summary>
        public string Operator2ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the operator type defined in this calculation
        /// </summary>
        public OperatorationTypeEnum OperatorationType { get; set; }

        /// <summary>
        /// Gets or sets name of the result column
        /// </summary>
        public string ResultColumnName { get; set; }

        /// <summary>
        /// Raised when some progress is made while processing a log
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            // No English description is produced, so callers get null.
            return null;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Validation always reports that it is not implemented.
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Do the comparison
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // This returns before the columns are looked up, so an empty view never throws, even
            // when the column names are unset or unknown.
            if (caseView.Rows.Count == 0)
                return caseView;

            var log = caseView.Log;
            var operator1Column = log.GetColumn(Operator1ColumnName);
            var operator2Column = log.GetColumn(Operator2ColumnName);
            var resultColumn = log.GetColumn(ResultColumnName);

            if (operator1Column is null) throw new ArgumentNullException(nameof(operator1Column));
            if (operator2Column is null) throw new ArgumentNullException(nameof(operator2Column));
            if (resultColumn is null) throw new ArgumentNullException(nameof(resultColumn));
            // The three columns must all be case columns or all be event columns. A mix cannot be
            // compared row by row, so the view is returned unfiltered.
            if (operator1Column.Source != operator2Column.Source || operator1Column.Source != resultColumn.Source)
                return caseView;

            SuperCaseView returnValue;
            // Because all sources match, the result column alone decides whether rows are compared
            // per case or per event.
            if (resultColumn.Source == SourceEnum.Case)
                returnValue = CaseOperation(caseView, operator1Column, operator2Column, resultColumn);
            else
                returnValue = EventOperation(caseView, operator1Column, operator2Column, resultColumn);

            // Hit the progress event
            try
            {
                ProgressEvent?.Invoke(this, 100);
            }
            catch (Exception ex)
            {
                // A failing progress handler is only logged, so the filtered view is still
                // returned.
                Log.Error(ex, ex.Message ?? "");
            }

            return returnValue;
        }

        /// <summary>
        /// Filters whole cases using the values stored on each case row, and the result shares the
        /// original case table.
        /// </summary>
        private SuperCaseView CaseOperation(SuperCaseView caseView,
            SuperColumn operator1Column,
            SuperColumn operator2Column,
            SuperColumn resultColumn)
        {
            IEnumerable<SuperCaseRow> rows = null;
            switch (KeepRecords)
            {
                case KeepRecordsEnum.Null:
                    // Date and duration columns become a number of days, so all three columns must
                    // use that unit. For example, a span of 2.5 days minus 0.5 days is compared
                    // with a result of 2.
                    rows = caseView.Rows.Select(c => new
                    {
                        c = c,
                        diff = CalculateDifference(c.ForceToDouble(operator1Column, TimeSpanDurationTypeEnum.Days),
                            c.ForceToDouble(operator2Column, TimeSpanDurationTypeEnum.Days),
                            c.ForceToDouble(resultColumn, TimeSpanDurationTypeEnum.Days))
                    }).Where(a => a.diff == null).Select(a => a.c);
                    break;

                case KeepRecordsEnum.Same:
                    rows = caseView.Rows.Select(c => new
                    {
                        c = c,
                        diff = CalculateDifference(c.ForceToDouble(operator1Column, TimeSpanDurationTypeEnum.Days),
                            c.ForceToDouble(operator2Column, TimeSpanDurationTypeEnum.Days),
                            c.ForceToDouble(resultColumn, TimeSpanDurationTypeEnum.Days))
                    }).Where(a => a.diff == 0).Select(a => a.c);
                    // null == 0 is false, so rows with no computable difference are dropped.
                    break;

                case KeepRecordsEnum.Different:
                    rows = caseView.Rows.Select(c => new
                    {
                        c = c,
                        diff = CalculateDifference(c.ForceToDouble(operator1Column, TimeSpanDurationTypeEnum.Days),
                            c.ForceToDouble(operator2Column, TimeSpanDurationTypeEnum.Days),
                            c.ForceToDouble(resultColumn, TimeSpanDurationTypeEnum.Days))
                    }).Where(a => a.diff != 0).Select(a => a.c);
                    // With a nullable double, null != 0 is true, so rows whose difference cannot
                    // be computed are kept here as well.
                    break;
            }

            // This is reached only when KeepRecords has a value not handled above, and then the
            // view passes through unchanged.
            if (rows == null)
                return caseView;

            return new SuperCaseView(caseView.CaseTable, rows);
        }

        /// <summary>
        /// Filters cases using values on their events, but returns whole cases rather than single
        /// events.
        /// </summary>
        private SuperCaseView EventOperation(SuperCaseView caseView,
            SuperColumn operator1Column,
            SuperColumn operator2Column,
            SuperColumn resultColumn)
        {
            IEnumerable<SuperCaseRow> rows = null;
            switch (KeepRecords)
            {
                case KeepRecordsEnum.Null:
                    // A case is kept as soon as any one of its events meets the condition, and not
                    // only when all of them do.
                    rows = caseView.Rows.Where(c => c.Events.Where(e =>
                        CalculateDifference(e.ForceToDouble(operator1Column, TimeSpanDurationTypeEnum.Days),
                            e.ForceToDouble(operator2Column, TimeSpanDurationTypeEnum.Days),
                            e.ForceToDouble(resultColumn, TimeSpanDurationTypeEnum.Days)) == null).Any());
                    break;

                case KeepRecordsEnum.Same:
                    rows = caseView.Rows.Where(c => c.Events.Where(e =>
                        CalculateDifference(e.ForceToDouble(operator1Column, TimeSpanDurationTypeEnum.Days),
                            e.ForceToDouble(operator2Column, TimeSpanDurationTypeEnum.Days),
                            e.ForceToDouble(resultColumn, TimeSpanDurationTypeEnum.Days)) == 0).Any());
                    break;

                case KeepRecordsEnum.Different:
                    // As with the case-level filter, events with a null difference also count as
                    // different.
                    rows = caseView.Rows.Where(c => c.Events.Where(e =>
                        CalculateDifference(e.ForceToDouble(operator1Column, TimeSpanDurationTypeEnum.Days),
                            e.ForceToDouble(operator2Column, TimeSpanDurationTypeEnum.Days),
                            e.ForceToDouble(resultColumn, TimeSpanDurationTypeEnum.Days)) != 0).Any());
                    break;
            }

            if (rows == null)
                return caseView;

            return new SuperCaseView(caseView.CaseTable, rows);
        }

        /// <summary>
        /// Returns the computed value minus the result column. Zero means they match, and null
        /// means no value could be computed.
        /// </summary>
        private double? CalculateDifference(double? operator1Value,
                    double? operator2Value,
                    double? resultValue)
        {
            // Stays null when any input is null or when dividing by zero, so such rows are found
            // only by KeepRecordsEnum.Null.
            double? difference = null;
            if (operator1Value != null && operator2Value != null && resultValue != null)
            {
                switch (OperatorationType)
                {
                    case OperatorationTypeEnum.Add:
                        difference = operator1Value.Value + operator2Value.Value - resultValue.Value;
                        break;
                    case OperatorationTypeEnum.Subtract:
                        difference = operator1Value.Value - operator2Value.Value - resultValue.Value;
                        break;
                    case OperatorationTypeEnum.Multiply:
                        difference = operator1Value.Value * operator2Value.Value - resultValue.Value;
                        break;
                    case OperatorationTypeEnum.Divide:
                        // The difference stays null here rather than becoming infinity or NaN.
                        if (operator2Value.Value != 0) // mathematically impossible to deal with divided by zero
                            difference = operator1Value.Value / operator2Value.Value - resultValue.Value;
                        break;
                }
            }

            // A threshold of zero or below turns rounding off, so only an exact zero counts as
            // equal. With the default 0.01, 10 + 5 against a result of 15.004 gives -0.004, which
            // is then treated as 0.
            if (difference != null && SetToZeroThreshold > 0 && Math.Abs(difference.Value) < SetToZeroThreshold)
                difference = 0;

            return difference;
        }

        /// <summary>
        /// Gets or sets to decide what records to keep
        /// </summary>
        public KeepRecordsEnum KeepRecords { get; set; } = KeepRecordsEnum.Different;

        /// <summary>
        /// Gets or sets the threshold for floating point numbers
        /// If the difference between calculation result and result column value
        /// is less than the threshold, zero is assumed as the result
        ///
        /// Value should be specified as double and add up to the log filter precision. ie, 0.01 as default.
        /// </summary>
        public double SetToZeroThreshold { get; set; } = 0.01;

        /// <summary>
        /// Gets case columns which can be used in comparison
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidCaseColumns(SuperCaseView caseView)
        {
            // Only date and numeric columns can be converted to a double, and hidden columns are
            // left out of the choices.
            return caseView.CaseTable.ColumnList.Where(column =>
            (
                    column.DataType == TypeEnum.DateTime ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Int64)
                && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Gets event columns which can be used in comparison
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidEventColumns(SuperCaseView caseView)
        {
            // This uses the same type rules as the case columns, applied to the event table.
            return caseView.Log.EventTable.ColumnList.Where(column =>
            (
                    column.DataType == TypeEnum.DateTime ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Int64)
                && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Load settings from text
        /// </summary>
        /// <param name="text">settings text</param>
        /// <exception cref="FilterErrorException">thrown if there is an error while setting up the filter with text</exception>
        public void LoadSettingsFromText(string text)
        {
            // Settings are copied onto this instance field by field, so subscribers to
            // ProgressEvent are kept. Any new setting must be added to this list as well.
            var result = JsonConvert.DeserializeObject<FilterCompareWithCalculation>(text);

            // Text holding only the JSON null literal deserializes to null and is reported as a
            // filter error.
            if (result == null)
                throw new FilterErrorException("Failed to deserialize FilterCompareWithCalculation settings");

            this.Operator1ColumnName = result.Operator1ColumnName;
            this.Operator2ColumnName = result.Operator2ColumnName;
            this.OperatorationType = result.OperatorationType;
            this.ResultColumnName = result.ResultColumnName;
            this.KeepRecords = result.KeepRecords;
            this.SetToZeroThreshold = result.SetToZeroThreshold;
        }

        /// <summary>
        /// Save settings as text
        /// </summary>
        /// <returns>settings text</returns>
        public string SaveSettingsToString()
        {
            // The same property names are read back by LoadSettingsFromText.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
