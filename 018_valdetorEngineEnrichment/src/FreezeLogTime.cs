using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Fixes the log's "current time" (SuperLog.FreezeCurrentDateTime), so calculations against
    /// now (time since the last activity, open-case ages) use FreezeTime instead of the clock.
    /// </summary>
    public class FreezeLogTime : IEnrichmentOperator
    {
        public DateTime FreezeTime { get; set; } = DateTime.Today;

        [JsonIgnore]
        public string OperatorName { get { return GetType().Name; } }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            log.FreezeCurrentDateTime = FreezeTime;
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.FreezeCurrentDateTime == FreezeTime;
        }

        public void LoadSettingsFromText(string text)
        {
            var loadedSettings = JsonConvert.DeserializeObject<FreezeLogTime>(text);
            if (loadedSettings != null)
            {
                FreezeTime = loadedSettings.FreezeTime;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
