using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Serilog;
using System;

namespace valdetor.Engine.Enrichment.Operators.CleanUp
{
    /// <summary>
    /// Forward-fills EventAttributeName within each case in event order; blanks before a case's
    /// first value stay null.
    /// </summary>
    public class OperatorFillBlanksActivityAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// The name of the activity attribute that will be updated.
        /// </summary>
        public string EventAttributeName { get; set; }

        /// <summary>
        /// Gets the name of this operator.
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Excecutes this operator against a log.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <param name="enrichmentBlockId">The id of the block that is being executed.</param>
        /// <param name="executionSettings">The execution settings for the enrichment.</param>
        /// <returns>The transformed event log.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            foreach (var caseRow in log.CaseView.Rows)
            {
                // Reset for each case, so values never carry over from one case into the next.
                dynamic previousValue = null;
                foreach (var eventRow in caseRow.Events)
                {
                    var value = eventRow.GetValue(EventAttributeName);

                    // Only null counts as blank; an empty string is kept and becomes the new fill
                    // value. Example: null, "x", null, "y", null becomes null, "x", "x", "y", "y".
                    if (value == null)
                    {                                            

                        if (previousValue != null)
                        {
                            eventRow.SetValue(EventAttributeName, previousValue);
                        }
                    }
                    else
                    {
                        previousValue = value;
                    }
                }
            }
            return log;
        }

        /// <summary>
        /// Provides the ability to check if an operator is already calculated and
        /// has the resulting data stored in the SuperLog.
        /// This is the default which tells the enrichment to always run this operator.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <returns>True if the operator is already calculated and the resulting data is already part of the log.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Loads the enrichment settings
        /// </summary>
        /// <param name="text">The Json text as a string with the settings for this enrichment.</param>
        public void LoadSettingsFromText(string text)
        {
            var operatorSettings = JsonConvert.DeserializeObject<OperatorFillBlanksActivityAttribute>(text);
            if (operatorSettings != null)
            {
                EventAttributeName = operatorSettings.EventAttributeName;
            }
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json
        /// </summary>
        /// <returns>A string with the Json parameterized settings for this enrichment.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
