/*
 * Writes estimated cost and time onto the log's per-activity information and creates an entry for
 * any activity name not yet listed. Event rows are not touched, and the same log instance is
 * returned.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment.Operators.Activity
{
    public class OperatorSetActivityCosts : IEnrichmentOperator
    {
        /// <summary>
        /// Gets or sets the cost entries to set on activities
        /// </summary>
        public List<ActivityCostEntry> Entries { get; set; } = new List<ActivityCostEntry>();

        /// <summary>
        /// Gets the operator name
        /// </summary>
        public string OperatorName { get { return this.GetType().Name; } }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            foreach (var entry in this.Entries)
            {
                // Entries without an activity name are skipped; when names repeat, the later entry
                // wins.
                if (string.IsNullOrEmpty(entry.ActivityName))
                    continue;

                var activityInfo = log.ActivityInfoList.FindInfo(entry.ActivityName);
                if (activityInfo == null)
                {
                    activityInfo = new SuperActivityInfo(entry.ActivityName);
                    log.ActivityInfoList.AddInfo(activityInfo);
                }

                // Both values are overwritten every time, so an entry without ticks sets
                // EstimatedTime to null; 36,000,000,000 ticks gives one hour.
                activityInfo.EstimatedCost = entry.EstimatedCost;
                activityInfo.EstimatedTime = entry.EstimatedTimeTicks.HasValue
                    ? TimeSpan.FromTicks(entry.EstimatedTimeTicks.Value)
                    : null;
            }

            return log;
        }

        /// <summary>
        /// Determines if the operator has already been applied; always false.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Saving goes through JsonSuperConverter, while loading calls Newtonsoft's JsonConvert
        /// directly.
        /// </summary>
        public string SaveSettingsToString()
        {
            return JsonSuperConverter.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result keeps the current list; otherwise the whole entry list is replaced.
            var settings = JsonConvert.DeserializeObject<OperatorSetActivityCosts>(text);
            if (settings != null)
            {
                this.Entries = settings.Entries;
            }
        }
    }
}
