using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Enrichment operator that copies the latest event date of a case into a new case attribute,
    /// only for cases whose boolean case attribute is true.
    /// </summary>
    public class OperatorMaxValueIfTrue : IEnrichmentOperator
    {
        public string BooleanCaseAttribute { get; set; }

        public string EventColumnName { get; set; }

        public string NewAttributeName { get; set; }

        /// <summary>
        /// This operator needs to match the operator name that is in the enrichment engine dot net assembly
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Execute the log file with the current Operator
        /// </summary>
        /// <param name="log">The log file to process.</param>
        /// <param name="enrichmentBlockId">The id of the current enrichment block being executed.</param>
        /// <returns>The updated log file with the new column and calculations.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {

            // A missing event column leaves the log unchanged rather than failing, so a pipeline
            // can still run over logs that lack it.
            if (!log.EventTable.HasColumn(EventColumnName))
            {
                return log;
            }

            var column = log.EventTable.GetColumn(EventColumnName);
            // Only columns sourced from events are read; any other source leaves the log untouched
            // and no new column is added.
            if (column.Source != SourceEnum.Event)
            {
                return log;
            }

            // The new case column takes the data type and display format of the event column, so
            // the copied maximum keeps its original formatting.
            log.CaseTable.AddColumnLater(NewAttributeName, column.DataType, false, SuperColumnType.Data, new[] { EventColumnName }, null, NewAttributeName, column.DisplayFormat);

            foreach (var trace in log.CaseView.Rows)
            {
                // Values that are not DateTime become null through the "as" cast and are dropped,
                // so non-date event values never count towards the maximum.
                var times = trace.Events.Select(e => new
                {
                    row = e,
                    value = e.GetValue(EventColumnName) as DateTime?
                }).Where(c => c.value != null).Select(c => c.value);

                // Cases with no dated events get no value and the new attribute stays empty for
                // them.
                if (times.Any())
                {
                    var booleanCasteValue = trace.GetValue(BooleanCaseAttribute);
                    // A null flag counts as false, so such cases are skipped just like cases with
                    // a false flag.
                    if (booleanCasteValue != null && booleanCasteValue)
                    {
                        var maxTime = times.Max(p => p);
                        if (maxTime != null)
                        {
                            trace.SetValue(NewAttributeName, maxTime);
                        }
                    }
                }
            }
            return log;
        }

        /// <summary>
        /// Checks if the current log already has been updated with this enrichment block.  No need to repeat.
        /// </summary>
        /// <param name="log">The log to check for modification</param>
        /// <returns>True if the log contains the case attribute already.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the operators settings from the json text block passed into the operator
        /// </summary>
        /// <param name="text">The text that was created by SaveSettingsToString()</param>
        public void LoadSettingsFromText(string text)
        {
            var operatorObject = JsonConvert.DeserializeObject<OperatorMaxValueIfTrue>(text);
            BooleanCaseAttribute = operatorObject.BooleanCaseAttribute;
            EventColumnName = operatorObject.EventColumnName;
            NewAttributeName = operatorObject.NewAttributeName;
        }

        /// <summary>
        /// Save the settings of this block into a string that can be place into the data table and plugged back in with 
        /// </summary>
        /// <returns>
        /// A string that can be passed to LoadSettingsFromText()
        /// </returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
