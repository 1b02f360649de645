/*
 * Adds a calculated case attribute holding, per case, the absolute difference between the first
 * and last non-null values of a numeric event attribute. Only events whose activity is in
 * Activities are counted. Execute checks that the value column is Int32, Single, Int64 or Double,
 * and registers the new case column with the same type and display format. It then walks every
 * case, computing the difference as a double and casting it back to the column type.
 * IsAlreadyCalculated lets the caller skip the operator once the case column exists.
 */
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseValueDifferenceAttribute : IEnrichmentOperator
    {
        public string[]? Activities { get; set; }

        public string? ValueAttributeName { get; set; }

        public string? NewAttributeName { get; set; }

        public string? NewAttributeDescription { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Validate and get the data type of the value attribute
            var valueColumn = log.EventTable.GetColumn(ValueAttributeName);
            var dataType = valueColumn.DataType;
            // Only these four numeric types pass; anything else, such as a string column, stops
            // the operator with an exception before any column is added.
            if (dataType != TypeEnum.Int32 && dataType != TypeEnum.Single && dataType != TypeEnum.Int64 && dataType != TypeEnum.Double)
            {
                throw new ArgumentException($"OperatorCaseValueDifferenceAttribute - Not a valid data type: {valueColumn.DataType}");
            }

            // Add new column to the CaseTable
            var newColumn = log.CaseTable
                .AddColumnLater(NewAttributeName, valueColumn.DataType, false, SuperColumnType.Calculated, new[] { ValueAttributeName }, Activities, NewAttributeName, valueColumn.DisplayFormat);
            newColumn.Description = NewAttributeDescription;

            // Iterate through CaseView rows
            foreach (var caseRow in log.CaseView.Rows)
            {
                // Example: matching events with values 10, 15 and 4 give first 10 and last 4, so
                // the result is |4 − 10| = 6.
                var result = CalculateFirstLastDifference(caseRow, Activities!);
                caseRow.SetValue(NewAttributeName, CastToType(result, valueColumn.DataType));
            }

            return log;
        }

        /// <summary>
        /// Integer targets truncate toward zero, so 6.9 stored in an Int32 column becomes 6; the
        /// null arm is not reached from Execute, which rejects other types first.
        /// </summary>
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

        private double CalculateFirstLastDifference(SuperCaseRow caseRow, string[] activityNames)
        {
            // Retrieve the values of the relevant events
            var relevantEvents = caseRow.Events
                .Where(e => activityNames.Contains(e.Activity) && e.GetValue(ValueAttributeName) != null)
                .Select(e => (double)e.GetValue(ValueAttributeName));

            // Check if there are any relevant events
            if (relevantEvents.Any())
            {
                var firstValue = relevantEvents.FirstOrDefault();
                var lastValue = relevantEvents.LastOrDefault();
                return Math.Abs(lastValue - firstValue);
            }

            // A case with no matching non-null values gets 0 rather than no value, so every case
            // row receives a number.
            return 0; // Default to zero if no events
        }

        public void LoadSettingsFromText(string text)
        {
            var operatorData = JsonConvert.DeserializeObject<OperatorCaseValueDifferenceAttribute>(text);
            Activities = operatorData!.Activities;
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
