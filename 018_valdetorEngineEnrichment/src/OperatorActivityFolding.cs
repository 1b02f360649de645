/*
 * Collapses repeated occurrences of ActivityName within each case into one visible event that
 * stores the repeat count in "~ActivityCount". With MustFollowDirectly, each run of consecutive
 * repeats is collapsed separately. Otherwise every occurrence in the case is folded into the
 * first. Extra events are hidden, and the row capacity and case view are rebuilt afterwards.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    public class OperatorActivityFolding : IEnrichmentOperator
    {
        private const string columnName = "~ActivityCount";
        private const string columnDisplayName = "Activity Count";

        public string ActivityName { get; set; }

        /// <summary>
        /// Defaults to true, so only consecutive repeats fold unless settings say otherwise.
        /// </summary>
        public bool MustFollowDirectly { get; set; } = true;

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (ActivityName == null)
                throw new System.ArgumentNullException(nameof(ActivityName));

            // The Int32 count column is created once; events that are never folded keep it unset.
            if (!log.HasColumn(columnName))
                log.EventTable.AddColumnLater(columnName, TypeEnum.Int32, false, SuperColumnType.Derived, new string[] { columnName }, new string[] { ActivityName }, columnDisplayName, Types.DisplayFormatEnum.Text);

            foreach (var caseRow in log.CaseView.Rows)
            {
                if (MustFollowDirectly)
                {
                    // The returned index skips past the run, and i++ then skips the non-matching
                    // event after it. With A,A,A,B,A,A, index 0 gets 3 with 1 and 2 hidden, and
                    // index 4 gets 2 with 5 hidden.
                    for (int i = 0; i < caseRow.Events.Length - 1; i++)
                    {
                        if (i < caseRow.Events.Length - 1 && caseRow.Events[i].Activity == ActivityName && caseRow.Events[i + 1].Activity == ActivityName)
                        {
                            // we found cases where the activity directly repeats
                            i = CollapseStutterRows(caseRow, i);
                        }
                    }
                }
                else
                {
                    // With A,B,A,C,A, the first A gets 3, the other two As are hidden, and B and C
                    // stay.
                    var activitiesToRemove = caseRow.Events.Where(e => e.Activity == ActivityName).ToArray();
                    // A single occurrence is left as it is, without a count.
                    if (activitiesToRemove.Length > 1)
                    {
                        activitiesToRemove[0].SetValue(columnName, activitiesToRemove.Length);
                        for (int i = 1; i < activitiesToRemove.Length; i++)
                        {
                            activitiesToRemove[i].HideThisEvent();
                        }
                    }
                }
            }
            // Both run once after all cases, so the case view is regenerated only after the loop
            // over its rows has finished.
            log.EventTable.ShrinkRowCapacity();
            log.GenerateCaseView();

            return log;
        }

        /// <summary>
        /// Hides each following consecutive ActivityName event and counts the run, including the
        /// start. The count is written on the start event, and the index of the first non-matching
        /// event, or Length, is returned.
        /// </summary>
        private int CollapseStutterRows(SuperCaseRow caseRow, int startIndex)
        {
            var nextIndex = startIndex + 1;
            var count = 1;
            while (nextIndex < caseRow.Events.Length && caseRow.Events[nextIndex].Activity == ActivityName)
            {
                caseRow.Events[nextIndex].HideThisEvent();
                nextIndex++;
                count++;
            }

            if (startIndex < caseRow.Events.Length)
            {
                caseRow.Events[startIndex].SetValue(columnName, count);
            }
            return nextIndex;
        }

        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            // Only ActivityName and MustFollowDirectly are taken over, and only from a non-null
            // result.
            var enrichmentOperator = JsonConvert.DeserializeObject<OperatorActivityStutterRemoval>(text);
            if (enrichmentOperator != null)
            {
                ActivityName = enrichmentOperator.ActivityName;
                MustFollowDirectly = enrichmentOperator.MustFollowDirectly;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
