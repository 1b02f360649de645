/*
 * Applies a list of per-activity settings (display, conformance, cost, time, expected order and
 * derived flag) to the log's activity information, creating entries for names not yet listed. Each
 * field is copied only when the entry supplies it, so a partial entry patches an activity instead
 * of replacing it. The settings go to and from JSON as the entry list.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment.Operators.Activity
{
    public class OperatorSetActivityInformation : IEnrichmentOperator
    {
        /// <summary>
        /// Gets or sets the entries variable
        /// </summary>
        public List<ActivityInfoEntry> Entries { get; set; } = new List<ActivityInfoEntry>();

        /// <summary>
        /// Gets the operator name
        /// </summary>
        public string OperatorName { get { return this.GetType().Name; } }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            foreach (var entry in this.Entries)
            {
                // Blank names are skipped. Several entries for one activity are applied in list
                // order, each overriding only the fields it sets.
                if (string.IsNullOrEmpty(entry.ActivityName))
                    continue;

                var activityInfo = log.ActivityInfoList.FindInfo(entry.ActivityName);
                if (activityInfo == null)
                {
                    activityInfo = new SuperActivityInfo(entry.ActivityName);
                    log.ActivityInfoList.AddInfo(activityInfo);
                }

                // A null field means "leave as is", so these setters cannot clear an existing
                // value back to null.
                if (entry.Color != null)
                    activityInfo.Color = entry.Color;
                if (entry.DisplayName != null)
                    activityInfo.DisplayName = entry.DisplayName;
                if (entry.Description != null)
                    activityInfo.Description = entry.Description;

                // The stored values are cast to SeverityEnum and ConformanceIssueSourceEnum.
                if (entry.ConformanceIssueSeverity.HasValue)
                    activityInfo.ConformanceIssueSeverity = (SeverityEnum)entry.ConformanceIssueSeverity.Value;
                if (entry.ConformanceSource.HasValue)
                    activityInfo.ConformanceSource = (ConformanceIssueSourceEnum)entry.ConformanceSource.Value;
                if (entry.ConformanceNotes != null)
                    activityInfo.ConformanceNotes = entry.ConformanceNotes;

                if (entry.EstimatedCost.HasValue)
                    activityInfo.EstimatedCost = entry.EstimatedCost.Value;
                // Ticks are 100-nanosecond units, so 6,000,000,000 ticks gives ten minutes.
                if (entry.EstimatedTimeTicks.HasValue)
                    activityInfo.EstimatedTime = TimeSpan.FromTicks(entry.EstimatedTimeTicks.Value);

                if (entry.ExpectedOrder.HasValue)
                    activityInfo.ExpectedOrder = entry.ExpectedOrder.Value;

                if (entry.IsDerived.HasValue)
                    activityInfo.IsDerived = entry.IsDerived.Value;
            }

            // Only activity information changes; event rows and the case view are left alone, and
            // the same log is returned.
            return log;
        }

        /// <summary>
        /// Determines if the operator has already been applied; always false.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public string SaveSettingsToString()
        {
            return JsonSuperConverter.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result keeps the current list; otherwise the entry list is replaced as a
            // whole, not merged.
            var settings = JsonConvert.DeserializeObject<OperatorSetActivityInformation>(text);
            if (settings != null)
            {
                this.Entries = settings.Entries;
            }
        }
    }
}
