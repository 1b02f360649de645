using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Engine.Enrichment.Operators.CleanUp
{
    /// <summary>
    /// Takes no settings: loading ignores its text and saving returns an empty string. The log is
    /// changed in place.
    /// </summary>
    public class OperatorConvertPossibleEventColumnsToCaseColumns : IEnrichmentOperator
    {
        public string OperatorName
        {
            get
            {
                // A fixed literal that matches the class name, unlike the other operators, which
                // use GetType().Name.
                return "OperatorConvertPossibleEventColumnsToCaseColumns";
            }
        }

        /// <summary>
        /// Excecutes this operator against a log.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <returns>The transformed event log.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Which event columns qualify to become case columns is decided inside SuperLog, not
            // here.
            log.ConvertEventColumnsToCaseColumnsWherePossible();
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
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json
        /// </summary>
        /// <returns>A string with the Json parameterized settings for this enrichment.</returns>
        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
