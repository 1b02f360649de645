using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Only sets a flag on the log. The sort itself is done by whatever code reads
    /// SortLogOnStartTime, not here.
    /// </summary>
    public class OperatorSortOnActivityStartTime : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Execute the specific calculation on a given (hydrated) log. We return the updated Log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            log.SortLogOnStartTime = true;

            return log;
        }

        /// <summary>
        /// If this Enrichment Operator is able to be cached then IsAlreadyCalculated should not just return false as in this default implementation
        /// In that case (when you implement this function) you need to determine if the operation has been calculated and return true if it is not needed to re-calculate
        /// In your code you can then return the log as it is or you can reload the required parts of the log from the cached data in either super storage of the 
        ///     data in case and event storage.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// This operator has no settings, so loading ignores the text and saving returns an empty
        /// string.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
