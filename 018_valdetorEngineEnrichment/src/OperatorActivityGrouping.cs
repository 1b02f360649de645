/*
 * For each case that contains MasterActivity, every other event whose activity is in Activities is
 * hidden. The first master event is then relabelled ActivityGroupName, merging the group into one
 * event. Cases without the master event stay unchanged. Row capacity and the case view are rebuilt
 * at the end.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    public class OperatorActivityGrouping : IEnrichmentOperator
    {
        public string[] Activities { get; set; }

        public string MasterActivity { get; set; }

        public string ActivityGroupName { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (Activities == null)
                throw new System.ArgumentNullException(nameof(Activities));
            if (log.EventTable.ActivityColumnName == null)
                throw new System.ArgumentNullException("log.EventTable.ActivityColumnName == null");
            if (MasterActivity == null)
                throw new System.ArgumentNullException($"{nameof(MasterActivity)} == null");
            if (ActivityGroupName == null)
                throw new System.ArgumentNullException($"{nameof(ActivityGroupName)} == null");

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Only the first master event is kept and relabelled. Later master events are
                // hidden if MasterActivity is listed in Activities, and otherwise keep their name.
                // With Activities [Check, Verify, Approve], master Approve, and the case Check,
                // Approve, Verify, only the renamed Approve stays visible.
                var masterEvent = caseRow.Events.Where(e => e.Activity == MasterActivity).FirstOrDefault();
                if (masterEvent != null)
                {
                    foreach (var eventRow in caseRow.Events)
                    {
                        // A reference comparison keeps the chosen master event visible while
                        // matching copies are hidden.
                        if (eventRow != masterEvent && Activities.Contains(eventRow.Activity))
                        {
                            eventRow.HideThisEvent();
                        }
                    }
                    // Writes to the activity column by name; this is why a null ActivityColumnName
                    // is rejected above.
                    masterEvent.SetValue(log.EventTable.ActivityColumnName, ActivityGroupName);
                }
            }

            log.EventTable.ShrinkRowCapacity();
            log.GenerateCaseView();

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            var enrichmentOperator = JsonConvert.DeserializeObject<OperatorActivityGrouping>(text);
            if (enrichmentOperator != null)
            {
                Activities = enrichmentOperator.Activities;
                MasterActivity = enrichmentOperator.MasterActivity;
                ActivityGroupName = enrichmentOperator.ActivityGroupName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
