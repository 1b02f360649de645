/*
 * Adds a copy of every event whose activity equals ActivityName and whose numeric AttributeName
 * value passes the configured comparison, renaming each copy to NewActivityName and optionally
 * setting its expected order. Execute checks the attribute column, reserves event-table rows,
 * appends the copies case by case, then shrinks capacity and rebuilds the case view. Settings
 * travel as JSON through LoadSettingsFromText and SaveSettingsToString.
 */
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator;
using Filter = valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Activity
{
    public class OperatorAddActivityWhenActivityAttributeMatch: IEnrichmentOperator
    {

        /// <summary>
        /// Base on the activity that the new activity gets added to 
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Base on the attribute value of the activity to figure out where to add the new activity
        /// </summary>
        public string AttributeName { get; set; }

        public Filter.CompareMethodEnum CompareMethod { get; set; }
        public double CompareValue { get; set; }

        public string NewActivityName { get; set; }

        public string NewActivityDisplayName { get; set; }
        public int? NewExpectedOrder { get; set; }
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A null AttributeName throws, but a missing or non-numeric column leaves the log
            // untouched.
            ArgumentNullException.ThrowIfNull(AttributeName);

            if (!log.HasColumn(AttributeName))
            {
                return log;
            }

            var attributeColumn = log.GetColumn(AttributeName);
            ArgumentNullException.ThrowIfNull(attributeColumn);
            if (!attributeColumn.IsNumeric())
            {
                return log;
            }

            // Counts every ActivityName event, matching or not, so this is an upper bound on the
            // rows that will be added.
            var newActivityCount = log.CaseView.GetAllEvents().Where(e => e.Activity == ActivityName).Count();

            if (newActivityCount == 0)
            {
                return log;
            }

            
            // Reserves one row per candidate. For example, 5 candidates on a capacity of 100 gives
            // 105, even if only 2 pass the comparison.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + newActivityCount);

            // Iterates the case view built before any rows are added, so new events are never
            // themselves re-examined.
            foreach (var caseRow in log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == ActivityName)))
            {
                // Events with a null attribute value are skipped rather than compared.
                foreach (var activityRow in caseRow.Events.Select(e => new { e, value = e.GetValue(AttributeName) })
                             .Where(c => c.e.Activity == ActivityName && c.value != null && Compare(c.value, CompareMethod, CompareValue)).Select(c => c.e))
                {
                    var newEventRow = log.EventTable.GetNextAvailableRow(caseRow);
                    
                    // Copies only stored columns from the source event; calculated columns are not
                    // copied.
                    foreach (var column in log.EventTable.ColumnList)
                    {
                        if (!column.IsCalculated)
                        {                                                        
                            newEventRow.SetValue(column.ColumnName, activityRow.GetValue(column.ColumnName));
                        }
                    }

                    ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName);
                    // Overwrites the copied activity so the duplicate carries the new name.
                    newEventRow.SetValue(log.EventTable.ActivityColumnName, NewActivityName);

                    // When no order is configured, the copy keeps the expected order copied from
                    // its source.
                    if (NewExpectedOrder != null)
                    {
                        ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName);
                        newEventRow.SetValue(log.EventTable.ExpectedOrderColumnName, NewExpectedOrder);
                    }

                }
            }

            // Called once after all copies are written, trimming the reserve made before the loop.
            log.EventTable.ShrinkRowCapacity();

            // Rebuilt so the case view includes the appended events.
            log.GenerateCaseView();
            return log;
        }

        /// <summary>
        /// Any compare method outside these five returns false, so nothing matches. For example,
        /// GreaterThan with 10 accepts 12 and rejects 10.
        /// </summary>
        private static bool Compare(double columnValue, Filter.CompareMethodEnum compareMethod, double compareValue)
        {
            switch (compareMethod)
            {
                case Filter.CompareMethodEnum.Equal:
                    return columnValue == compareValue;
                case Filter.CompareMethodEnum.GreaterThan:
                    return columnValue > compareValue;
                case Filter.CompareMethodEnum.GreaterThanOrEqual:
                    return columnValue >= compareValue;
                case Filter.CompareMethodEnum.LessThan:
                    return columnValue < compareValue;
                case Filter.CompareMethodEnum.LessThanOrEqual:
                    return columnValue <= compareValue;
            }

            return false;
        }

        /// <summary>
        /// Reports true when any case already holds an event named NewActivityName, however it got
        /// there.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == NewActivityName)).Any();
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes into a temporary instance and copies its fields; a null result keeps
            // the current settings.
            var settings = JsonConvert.DeserializeObject<OperatorAddActivityWhenActivityAttributeMatch>(text);
            if (settings != null)
            {
                ActivityName = settings.ActivityName;
                AttributeName = settings.AttributeName;
                CompareMethod = settings.CompareMethod;
                CompareValue = settings.CompareValue;
                NewActivityDisplayName = settings.NewActivityDisplayName;
                NewActivityName = settings.NewActivityName;
                NewExpectedOrder = settings.NewExpectedOrder;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
