using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.Enrichment
{
	/// <summary>
	/// Removes an attribute from the log
	/// </summary>
	public class HideAttribute : IEnrichmentOperator
    {
		/// <summary>
		/// The name of the attribute to be removed. Internal and key attributes are never removed
		/// </summary>
        public string AttributeName { get; set; } = string.Empty;

		/// <summary>
		/// The name of the enrichment operator. This is based upon the class name. Do not set this.
		/// </summary>
		[JsonIgnore]
        public string OperatorName => this.GetType().Name;

        /// <summary>
        /// Execute the enrichment calculation to remove the given attribute from the log.
        /// </summary>
        /// <param name="log">The log to be enriched. The log is modified during the enrichment settings.</param>
        /// <param name="enrichmentBlockId">Do not use. This is reserved for future use to allow reliability in the execution</param>
        /// <param name="executionSettings">Do no use. This will be the settings for the execution of the enrichment operator</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The two internal columns and the case id, activity and time columns are never
            // removed. A matching name returns the log unchanged without raising an error. The
            // names must match exactly.
            if (AttributeName == "InternalCaseId")
                return log;
            if (AttributeName == "InternalEventIndex")
                return log;
            // The key column names are read from this log at run time, so the protected set
            // follows whichever columns the log uses as keys.
            if (AttributeName == log.CaseTable.CaseIdColumnName)
                return log;
            if (AttributeName == log.EventTable.ActivityColumnName)
                return log;
            if (AttributeName == log.EventTable.TimeColumnName)
                return log;

            // A name that is not in the log is ignored, so the step can run again after the column
            // is gone.
            if (log.HasColumn(AttributeName))
            {
                log.RemoveColumn(AttributeName);
            }

            return log;
        }

        /// <summary>
        /// Check to see if the enrichment has already been executed on the given log object
        /// </summary>
        /// <param name="log">The log to be checked to see if the enrichment has already been executed</param>
        /// <returns>True if the enrichment has already been executed on the log, False is not</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Load the operator settings in this object from the provided text.  Used in conjunction with the SaveSettingsToString function
        /// </summary>
        /// <param name="text">Serialized string from a previous SaveSettingsToString</param>
        public void LoadSettingsFromText(string text)
        {
            // Only AttributeName is read. If the text deserializes to null, the current name is
            // kept.
            var settings = JsonConvert.DeserializeObject<HideAttribute>(text);
            if (settings != null)
            {
                this.AttributeName = settings.AttributeName;

            }
        }

        /// <summary>
        /// Save the settings from this object to a string.  Used for serialization of this operator
        /// </summary>
        /// <returns>A string that represents the settings within this object. Used for serialization.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
