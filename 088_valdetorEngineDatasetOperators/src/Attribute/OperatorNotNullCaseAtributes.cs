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
    /// Enrichment operator that flags each case true only when every listed case attribute has a
    /// value.
    /// </summary>
    public class OperatorNotNullCaseAtributes: IEnrichmentOperator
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
            // The listed attributes are recorded as source columns of the new boolean case column.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Data, AttributeNames, null, NewAttributeName, DisplayFormatEnum.TrueFalse);

            foreach (var c in log.CaseView.Rows)
            {
                // Starts true, so an empty AttributeNames list marks every case true.
                var found = true;
                foreach (var attr in AttributeNames)
                {
                    // Any single null attribute makes the flag false; checking does not stop
                    // early, so later attributes are still read.
                    if (c.GetValue(attr) == null)
                    {
                        found = false;
                    }
                }
                // Every case receives a value, either true or false, so the new column is never
                // left null.
                c.SetValue(NewAttributeName, found);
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
            var operatorObject = JsonConvert.DeserializeObject<OperatorNotNullCaseAtributes>(text);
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
