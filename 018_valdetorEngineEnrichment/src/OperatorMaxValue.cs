using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Calculates the max value of an event atribute and copies it to the case as an attribute.
    /// </summary>
    public class OperatorMaxValue : IEnrichmentOperator
    {
        /// <summary>
        /// The event column that needs to be counted as the new case attribute
        /// </summary>
        public string EventColumnName { get; set; }

        /// <summary>
        /// The name of the new calculated attribute.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Gets the name of the operator which is generating the name for the calculated attribute
        /// </summary>
        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        /// <summary>
        /// Executes the operator
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName == null");

            if (EventColumnName == null)
                throw new EnrichmentErrorException("EventColumnName == null");

            // A missing source column is reported as a warning, while missing settings raise an
            // error.
            if (!((SuperTable)log.EventTable).HasColumn(EventColumnName))
                throw new EnrichmentWarningException("Event column " + EventColumnName + " doesn't exists");

            //this is how the values should be counted ...

            var eventColumn = ((SuperTable)log.EventTable).GetColumn(EventColumnName);

            // The case attribute takes the data type and display format of the event column, so
            // the maximum keeps the source type. The column is requested on every run, with no
            // check for an existing one.
            log.CaseTable.AddColumnLater(NewAttributeName, eventColumn.DataType, false, SuperColumnType.Derived, new string[] { EventColumnName }, null, NewAttributeName, eventColumn.DisplayFormat);

            //loop through the cases and calculate the values.

            foreach (var superCaseRow in log.CaseView.Rows)
            {
                // Null event values are ignored, so a case with values 3, null and 7 gets 7.
                var values = superCaseRow.Events.Select(e => new { theEvent = e, value = e.GetValue(EventColumnName) }).Where(a => a.value != null).Select(a => a.value);
                if (values.Any())
                {
                    // Max compares the boxed values, so all non-null values of the column must be
                    // of one comparable type.
                    var max = values.Max(p => p);
                    superCaseRow.SetValue(NewAttributeName, max);
                }
                else
                    superCaseRow.SetValue(NewAttributeName, null);
            }
            return log;
        }

        /// <summary>
        /// Checks to see if the optor has already been calculated on the log
        /// </summary>
        /// <param name="log">The log we need to tetest for existing values</param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Unlike the other operators, this reports done as soon as the target column exists,
            // whatever values it holds.
            return (((SuperTable)log.CaseTable).HasColumn(NewAttributeName));
        }

        /// <summary>
        /// Load Settings the String Text passed to it 
        /// </summary>
        /// <param name="text">The joson string containing all information about the plugin</param>
        public void LoadSettingsFromText(string text)
        {
            var op = JsonConvert.DeserializeObject<OperatorMaxValue>(text);
            if (op != null)
            {
                this.EventColumnName = op.EventColumnName;
                this.NewAttributeName = op.NewAttributeName;
            }
        }

        /// <summary>
        /// Save the Settings to Text
        /// </summary>
        /// <returns>A string containing the settings from the function</returns>
        public string SaveSettingsToString()
        {
            // There is no filter list here, so all settings are plain properties.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
