using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Renames one activity: every event whose activity is ActivityName gets NewActivityName.
    /// </summary>
    public class OperatorRenameActivity : IEnrichmentOperator
    {
        public string ActivityName { get; set; }

        public string NewActivityName { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrEmpty(ActivityName))
                throw new EnrichmentErrorException($"{nameof(ActivityName)} is empty");
            if (string.IsNullOrEmpty(NewActivityName))
                throw new EnrichmentErrorException($"{nameof(NewActivityName)} is empty");
            if (log.EventTable.ActivityColumnName == null)
                throw new EnrichmentErrorException("log.EventTable.ActivityColumnName == null");

            var events = log.CaseView.GetAllEvents().Where(e => e.Activity == ActivityName).ToList();
            // An activity the log does not hold leaves the log unchanged.
            if (events.Count == 0)
                return log;

            foreach (var eventRow in events)
            {
                eventRow.SetValue(log.EventTable.ActivityColumnName, NewActivityName);
            }

            // Activity names and variants are cached on the view, so it is built again.
            log.GenerateCaseView();

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            var newSettings = JsonConvert.DeserializeObject<OperatorRenameActivity>(text);
            if (newSettings != null)
            {
                ActivityName = newSettings.ActivityName;
                NewActivityName = newSettings.NewActivityName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
