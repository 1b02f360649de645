using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Enrichment operator that writes, for each event, the logical OR of several boolean event
    /// attributes.
    /// </summary>
    public class OperatorOrEventAtributes: IEnrichmentOperator
    {
        public string[] AttributeNames { get; set; }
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
            var type = TypeEnum.Boolean;
            // Every listed attribute is checked before anything is written, so the log is either
            // left unchanged or fully processed.
            foreach (var attribute in AttributeNames)
            {
                // A missing attribute returns the log unchanged without adding the new column.
                if (!log.EventTable.HasColumn(attribute))
                {
                    return log;
                }
                var column = log.EventTable.GetColumn(attribute);
                // A column that exists but is not boolean is treated as a configuration error and
                // throws instead of being skipped.
                if (column.DataType != TypeEnum.Boolean)
                {
                    throw new ArgumentException("Column: " + attribute + " is not a boolean data type");
                }
            }
            // The new column is added to the event table, which is also the table
            // IsAlreadyCalculated checks.
            log.EventTable.AddColumnLater(NewAttributeName, type, false, SuperColumnType.Data, AttributeNames, null, NewAttributeName, DisplayFormatEnum.TrueFalse);

            foreach (var trace in log.CaseView.Rows)
            {
                foreach(var c in trace.Events)
                {
                    // "none" stays true only when all listed attributes are null on this event;
                    // "same" turns true as soon as one of them is true.
                    var none = true;
                    var same = false;
                    foreach (var attr in AttributeNames)
                    {
                        if (c.GetValue(attr) != null)
                        {
                            none = false;
                            if ((bool) c.GetValue(attr))
                            {
                                same = true;
                            }
                        }
                    }

                    // Events where every input is null get no value, which keeps "unknown" apart
                    // from false. For example, null and false gives false, while null and null
                    // leaves the value empty.
                    if (!none)
                    {
                        c.SetValue(NewAttributeName, same);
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
            return log.EventTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the operators settings from the json text block passed into the operator
        /// </summary>
        /// <param name="text">The text that was created by SaveSettingsToString()</param>
        public void LoadSettingsFromText(string text)
        {
            var operatorObject = JsonConvert.DeserializeObject<OperatorOrEventAtributes>(text);
            AttributeNames = operatorObject.AttributeNames;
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
