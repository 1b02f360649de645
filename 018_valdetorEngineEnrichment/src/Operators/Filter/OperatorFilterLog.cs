using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.Enrichment.Operators.Filter
{
    /// <summary>
    /// Replaces the log with one built from the cases that pass FilterList; an empty filter list
    /// returns the input log as it is.
    /// </summary>
    public class OperatorFilterLog : IEnrichmentOperator
    {
        /// <summary>
        /// The filter list which defines the filters used to create a new log filter.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// The settings which define the filter list.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Gets the name of this operator.
        /// </summary>
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Executes this operator against a log.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <param name="enrichmentBlockId">The id of the block that is being executed.</param>
        /// <param name="executionSettings">The execution settings for the enrichment.</param>
        /// <returns>The transformed event log.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (FilterList.List.Count == 0)
            {
                // no filters, return the log
                return log;
            }

            // The result is a new log built from the filtered case view with the source log passed
            // in, so later operators work on the new log.
            var newLog = SuperLog.CreateNewLogFromCaseView(FilterList.Execute(log.CaseView), log);
            if (newLog == null)
            {
                throw new Exception("Problem creating log using FilterListSettings");
            }

            return newLog;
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
            // Only FilterListSettings is read from the deserialized object; loading adds to the
            // current FilterList through its own loader.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorConformanceIssue>(text);
            if (operatorSettings != null)
            {
                if (operatorSettings.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(operatorSettings.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json
        /// </summary>
        /// <returns>A string with the Json parameterized settings for this enrichment.</returns>
        public string SaveSettingsToString()
        {
            // Must run before serializing, because FilterList itself is marked JsonIgnore and only
            // reaches the JSON through this string.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
