/*
 * Adds a calculated case attribute holding, per case, the absolute difference between the first
 * and last non-null values of a numeric event attribute, across all of the case's events
 * regardless of activity. An unsupported column type is logged as an error and the log is returned
 * unchanged instead of throwing. Otherwise Execute registers the case column with the source
 * column's type and display format. It then computes each case's difference as a double and casts
 * it back to that type.
 */
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseValueDifferenceFirstLastAttribute : IEnrichmentOperator
    {
        public string ValueAttributeName { get; set; }

        public string NewAttributeName { get; set; }

        public string NewAttributeDescription { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Validate and get the data type of the value attribute
            var valueColumn = log.EventTable.GetColumn(ValueAttributeName);
            var dataType = valueColumn.DataType;
            // Bailing out here happens before the column is added, so IsAlreadyCalculated stays
            // false for this log after a type error.
            if (dataType != TypeEnum.Int32 && dataType != TypeEnum.Single && dataType != TypeEnum.Int64 && dataType != TypeEnum.Double)
            {
                Log.Error($"OperatorCaseValueDifferenceAttribute - Not a valid data type: {valueColumn.DataType}");
                return log;
            }

            // Add new column to the CaseTable
            var newColumn = log.CaseTable
                .AddColumnLater(NewAttributeName, valueColumn.DataType, false, SuperColumnType.Calculated, new[] { ValueAttributeName }, null, NewAttributeName, valueColumn.DisplayFormat);
            newColumn.Description = NewAttributeDescription;

            // Iterate through CaseView rows
            foreach (var caseRow in log.CaseView.Rows)
            {
                var result = CalculateFirstLastDifference(caseRow);
                caseRow.SetValue(NewAttributeName, CastToType(result, valueColumn.DataType));
            }

            return log;
        }

        private static dynamic CastToType(double value, TypeEnum dataType)
        {
            return dataType switch
            {
                TypeEnum.Int32 => (int)value,
                TypeEnum.Single => (float)value,
                TypeEnum.Int64 => (long)value,
                TypeEnum.Double => value,
                _ => null
            };
        }

        private double CalculateFirstLastDifference(SuperCaseRow caseRow)
        {
            // Retrieve the values of the relevant events
            var relevantEvents = caseRow.Events
                .Where(e => e.GetValue(ValueAttributeName) != null)
                .Select(e => Convert.ToDouble(e.GetValue(ValueAttributeName)));

            // Check if there are any relevant events
            if (relevantEvents.Any())
            {
                var firstValue = relevantEvents.FirstOrDefault();
                var lastValue = relevantEvents.LastOrDefault();
                // Example: values 7, 2 and 12 give |12 − 7| = 5; a single value gives 0 because
                // first and last are the same element.
                return Math.Abs(lastValue - firstValue);
            }
            return 0; // Default to zero if no events
        }

        public void LoadSettingsFromText(string text)
        {
            var operatorData = JsonConvert.DeserializeObject<OperatorCaseValueDifferenceFirstLastAttribute>(text);
            ValueAttributeName = operatorData.ValueAttributeName;
            NewAttributeName = operatorData.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }
    }
}
