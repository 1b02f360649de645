/*
 * Removes every event whose activity is listed in RemoveActivities. For each case, the code hides
 * the matching events and rebuilds the case's event list from the rest, in their original order.
 * It then regenerates the case view and logs the total event count before and after. A null or
 * empty list returns the log unchanged, with no logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    public class OperatorRemoveActivities : IEnrichmentOperator
    {
        public string[] RemoveActivities {get; set;}

        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (RemoveActivities == null || RemoveActivities.Length == 0)
                return log;

            // The count is taken before any change, so comparing it with the final log line shows
            // how many events were removed.
            SuperLogging.Log.Information($"OperatorRemoveActivities - Start - Event Count: {log.CaseView.GetAllEvents().Length}");

            foreach (var caseRow in log.CaseView.Rows)
            {
                var keepEvents = new List<SuperEventRow>();
                foreach (var curEvent in caseRow.Events)
                {
                    // Matching uses the exact activity string; activities not in the list are
                    // kept.
                    if (RemoveActivities.Contains(curEvent.Activity))
                    {
                        // The removed event is hidden rather than deleted from the event table.
                        curEvent.HideThisEvent();
                    }
                    else
                    {
                        keepEvents.Add(curEvent);
                    }
                }
                // The case's event list is replaced wholesale, so only the kept events remain
                // attached to it.
                caseRow.ClearEvents();
                caseRow.AddEventRange(keepEvents.ToArray());

            }

            SuperLogging.Log.Information("OperatorRemoveActivities - Start : ReGenerateCaseView");
            // Regenerates the case view from the altered cases, so the closing count reflects only
            // events that were not hidden.
            log.ReGenerateCaseView();
            SuperLogging.Log.Information($"OperatorRemoveActivities - Done - Event Count: {log.CaseView.GetAllEvents().Length}");
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Returns every activity info in the given case view, from which activities to remove can
        /// be chosen.
        /// </summary>
        public static SuperActivityInfo[] GetValidActivities(SuperCaseView caseView)
        {
            return caseView.GetAllActivityInfos();
        }

        public void LoadSettingsFromText(string text)
        {
            var newSettings = JsonConvert.DeserializeObject<OperatorRemoveActivities>(text);
            if (newSettings != null)
            {
                // Only the activity list is taken over; a null deserialization result changes
                // nothing.
                this.RemoveActivities = newSettings.RemoveActivities;
            }
        }

        public string SaveSettingsToString()
        {
            return Helpers.ValdetorJson.SerializeObject(this);
        }
    }
}
