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
	/// Adds or subtracts hours from the event time of an activity
	/// </summary>
	public class OperatorShiftActivityTime : IEnrichmentOperator
    {
		/// <summary>
		/// The name of the activity whose event times are shifted. If null, nothing is changed
		/// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// How much time to shift by
        /// </summary>
        public int ShiftHours { get; set; }

        /// <summary>
        /// Do not shift if event time is midnight
        /// </summary>
        public bool DontShiftMidnight { get; set; } = true;


		/// <summary>
		/// The name of the enrichment operator. This is based upon the class name. Do not set this.
		/// </summary>
		[JsonIgnore]
        public string OperatorName => this.GetType().Name;

        /// <summary>
        /// Execute the enrichment calculation to shift the event time of the given activity by the configured number of hours.
        /// </summary>
        /// <param name="log">The log to be enriched. The log is modified during the enrichment settings.</param>
        /// <param name="enrichmentBlockId">Do not use. This is reserved for future use to allow reliability in the execution</param>
        /// <param name="executionSettings">Do no use. This will be the settings for the execution of the enrichment operator</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            
            // A null activity name returns the log unchanged.
            if (ActivityName == null)
                return log;

            // A zero shift would write every time back with the same value, so it is skipped.
            if (ShiftHours == 0)
                return log;


            // Any failure, including a missing time column, is logged rather than thrown. Events
            // shifted before the failure stay shifted, and the log is still returned.
            try
            {
                if (log.EventTable.TimeColumnName == null)
                    throw new ValdetorEngineException("log.EventTable.TimeColumnName == null");

                foreach (var caseRow in log.CaseView.Rows)
                {
                    // The activity name must match exactly. Every case in the log is visited, with
                    // no filtering.
                    foreach (var eventRow in caseRow.Events.Where(p => p.Activity == this.ActivityName))
                    {
                        // Events at exactly 00:00 are left as they are unless DontShiftMidnight is
                        // false. For example, a ShiftHours of -2 moves 09:30 to 07:30, while 00:00
                        // stays.
                        if ((eventRow.Time.TimeOfDay != TimeSpan.Zero) || (DontShiftMidnight == false))
                        {
                            eventRow.SetValue(log.EventTable.TimeColumnName, eventRow.Time.AddHours((double)ShiftHours));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error shifting hours for activity: " + this.ActivityName);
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
            var settings = JsonConvert.DeserializeObject<OperatorShiftActivityTime>(text);
            if (settings != null)
            {  
                this.ActivityName = settings.ActivityName;
                this.ShiftHours = settings.ShiftHours;
                this.DontShiftMidnight = settings.DontShiftMidnight;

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
