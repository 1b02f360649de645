/*
 * Removes one named activity from a log as an enrichment step, with its single setting loaded from
 * and saved to JSON.
 */
using Newtonsoft.Json;
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.DatasetOperators
{
    public class OperatorRemoveActivity : valdetor.Engine.EnrichmentAPI.IEnrichmentOperator
    {
        public string ActitivityName { get; set; }

        public string OperatorName => GetType().Name;
        

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The log passed in is returned after DeleteActivity is called on it.
            log.DeleteActivity(ActitivityName);
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Returns false for every log; unlike the column-adding operators, there is no result
            // column to check.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var attribute = JsonConvert.DeserializeObject<OperatorRemoveActivity>(text);
            ActitivityName = attribute.ActitivityName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
