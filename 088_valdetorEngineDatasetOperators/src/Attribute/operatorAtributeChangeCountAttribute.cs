using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using valdetor.Engine.EnrichmentAPI;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Standards;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
	/// <summary>
	/// Counts, per case, how often an attribute's value differs from its value at the previous
	/// matching event, and flags each compared event.
	/// </summary>
	public class OperatorAtributeChangeCountAttribute : IEnrichmentOperator
    {

        public string Activity { get; set; }

        /// <summary>
        /// Sometimes we also need to include one more activity for change count calculation, usually when a new attribute
        /// is being created by the value change in some specific activity and is later being used in the Activity Decoration
        /// where cases can end up looking at multiple activities otherwise wouldn't show the value in some of un-enriched events.
        /// </summary>
        public string Activity_Optional { get; set; }

        /// <summary>
        /// This is the name of the attribute which needs to change in the activity we are looking at to be included in the
        /// count. We would want to only count ones where the change happened so the initial value gets excluded.
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// This is the target event attribute name that flags whether the value changed at that event.
        /// </summary>
        public string NewEventAttributeName { get; set; }


        /// <summary>
        /// This the target attribute name where we will count the changes uncovered.
        /// </summary>
        public string NewCaseAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            ArgumentNullException.ThrowIfNull(NewEventAttributeName, nameof(NewEventAttributeName));
            ArgumentNullException.ThrowIfNull(NewCaseAttributeName, nameof(NewCaseAttributeName));
            ArgumentNullException.ThrowIfNull(AttributeName, nameof(AttributeName));
            ArgumentNullException.ThrowIfNull(Activity, nameof(Activity));

            // The event flag column is created as well as the case count column, and both list the
            // attribute and activity as their source.
            log.EventTable.AddColumnLater(NewEventAttributeName, TypeEnum.Boolean, false, SuperColumnType.Derived, new string[] { AttributeName },
                new string[] { Activity }, NewEventAttributeName, DisplayFormatEnum.YesNo);

            log.CaseTable.AddColumnLater(NewCaseAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived, new string[] { AttributeName },
                new string[] { Activity }, NewCaseAttributeName, DisplayFormatEnum.Number);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Every case gets a count, so a case with zero or one matching event gets 0 rather
                // than null.
                var count = CountValueChanges(caseRow, Activity, Activity_Optional);

                caseRow.SetValue(NewCaseAttributeName, count);
            }

            return log;
        }

        private int CountValueChanges(SuperCaseRow caseRow, string activityName, string optionalActivityName)
        {
            IEnumerable<SuperEventRow> events;
            // A null or empty optional activity means only the main activity's events are
            // considered.
            if (!string.IsNullOrEmpty(optionalActivityName))
            {
                // Events whose attribute value is null are skipped, so a null between two equal
                // values does not count as a change.
                events = caseRow.Events.Where(e =>
                    (e.Activity == activityName || e.Activity == optionalActivityName) && e.GetValue(AttributeName) != null);
            }
            else
            {
                events = caseRow.Events.Where(e => e.Activity == activityName && e.GetValue(AttributeName) != null);
            }


            ArgumentNullException.ThrowIfNull(NewEventAttributeName, nameof(NewEventAttributeName));

            var numberOfChanges = 0;
            // With fewer than two events there is nothing to compare, so no event flag is written
            // for that case.
            if (events.Count() > 1)
            {
                var eventArray = events.ToArray();
                // The first kept event is never flagged, so the initial value is not counted as a
                // change; e.g. values A, A, B, A give flags false, true, true and a count of 2.
                var priorEvent = eventArray[0];
                for (int i = 1; i < eventArray.Length; i++)
                {
                    var currentEvent = eventArray[i];
                    // This is an inequality test on the values returned by GetValue, so whether
                    // two equal values compare as unchanged depends on what type GetValue returns.
                    if (currentEvent.GetValue(AttributeName) != priorEvent.GetValue(AttributeName))
                    {
                        currentEvent.SetValue(NewEventAttributeName, true);
                        numberOfChanges++;
                    }
                    else
                    {
                        currentEvent.SetValue(NewEventAttributeName, false);
                    }
                    priorEvent = currentEvent;
                }
                return numberOfChanges;
            }
            return 0;
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorAtributeChangeCountAttribute>(text);

            if (settings != null)
            {
                Activity = settings.Activity;
                Activity_Optional = settings.Activity_Optional;
                AttributeName = settings.AttributeName;
                NewCaseAttributeName = settings.NewCaseAttributeName;
                NewEventAttributeName = settings.NewEventAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // A result already present in either the case or the event table counts as done.
            if (log.CaseTable.HasColumn(NewCaseAttributeName))
            {
                return true;
            }

            ArgumentNullException.ThrowIfNull(NewEventAttributeName, nameof(NewEventAttributeName));

            if (log.EventTable.HasColumn(NewEventAttributeName))
            {
                return true;
            }

            return false;
        }
    }
}
