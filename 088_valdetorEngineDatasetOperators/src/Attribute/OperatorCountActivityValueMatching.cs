/*
 * Counts, for each case, the events of one activity whose numeric column value passes a comparison
 * against a fixed threshold, and stores that count in a new derived integer case column. The
 * column, activity, comparison and threshold are read from JSON text and written back through the
 * engine's serializer. IsAlreadyCalculated reports whether the target column already exists.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using Filter = valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCountActivityValueMatching : IEnrichmentOperator
    {
        public string ColumnName { get; set; }

        public string ActivityName { get; set; }

        public Filter.CompareMethodEnum CompareMethod { get; set; }

        public object CompareValue { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Both guards return the log before the new column is added, so IsAlreadyCalculated
            // stays false when the source column is missing or not numeric.
            if (!log.CaseView.HasColumn(ColumnName)) return log;
            if (!log.GetColumn(ColumnName).IsNumeric()) return log;

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived,
                new[] {ColumnName}, new[] {ActivityName}, NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var c in log.CaseView.Rows)
            {
                // Keeps events whose activity matches, whose value is not null and whose value
                // passes Compare; for example, with GreaterThan and CompareValue 5, matching
                // events with values 3, 7, null and 9 give a count of 2.
                var count = c.Events.Select(e => new {e, columnValue = e.GetValue(ColumnName)})
                    .Where(c => c.e.Activity == ActivityName && c.columnValue != null &&
                                Compare(c.columnValue, CompareMethod, Convert.ToDouble(CompareValue))).Select(c => c.columnValue);
                // A case with no qualifying events gets an explicit 0, so every case row gets a
                // value in the new column.
                if (count.Any())
                {
                    c.SetValue(NewAttributeName, count.Count());
                }
                else
                {
                    c.SetValue(NewAttributeName, 0);
                }
            }

            return log;
        }

        /// <summary>
        /// Compares the event value (left) to the threshold (right); any compare method not handled
        /// below counts as no match, so such a setting yields 0 for every case.
        /// </summary>
        private static bool Compare(double columnValue, Filter.CompareMethodEnum compareMethod, double compareValue)
        {
            bool returnValue;
            switch (compareMethod)
            {
                case Filter.CompareMethodEnum.Equal:
                    returnValue = columnValue == compareValue;
                    break;
                case Filter.CompareMethodEnum.GreaterThan:
                    returnValue = columnValue > compareValue;
                    break;
                case Filter.CompareMethodEnum.GreaterThanOrEqual:
                    returnValue = columnValue >= compareValue;
                    break;
                case Filter.CompareMethodEnum.LessThan:
                    returnValue = columnValue < compareValue;
                    break;
                case Filter.CompareMethodEnum.LessThanOrEqual:
                    returnValue = columnValue <= compareValue;
                    break;
                default:
                    returnValue = false;
                    break;
            }

            return returnValue;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Copies each setting from a freshly deserialized instance, so fields missing from the
        /// JSON overwrite the current values with their defaults.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            OperatorCountActivityValueMatching deserialized = JsonConvert.DeserializeObject<OperatorCountActivityValueMatching>(text);
            ColumnName = deserialized.ColumnName;
            ActivityName = deserialized.ActivityName;
            CompareMethod = deserialized.CompareMethod;
            CompareValue = deserialized.CompareValue;
            NewAttributeName = deserialized.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
