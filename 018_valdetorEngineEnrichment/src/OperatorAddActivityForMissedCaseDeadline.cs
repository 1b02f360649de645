/*
 * Adds an event for each case whose deadline was missed. For every case, the code picks a
 * reference date: the time of the first or last ExecutionActivityName event, or, with no such
 * event and UseCurrentDate set, the log's current date. When that date is later than the case's
 * DeadlineAttribute value, it adds a NewActivity event stamped with the deadline itself. Row
 * capacity is reserved before the loop and trimmed after it, and then the case view is rebuilt.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Standards;
using Newtonsoft.Json;
using System.Linq;
using valdetor.Types;

namespace valdetor.Engine.Enrichment
{
    public class OperatorAddActivityForMissedCaseDeadline : IEnrichmentOperator
    {
        public string DeadlineAttribute { get; set;}

        public string ExecutionActivityName { get; set;}

        /// <summary>
        /// Chooses which occurrence of the execution activity counts when a case has several; it
        /// defaults to the last one.
        /// </summary>
        public FirstOrLastEnum ExecutionActivityFirstOrLast { get; set; } = FirstOrLastEnum.Last;

        public ValdetorActivity NewActivity { get; set; }

        /// <summary>
        /// Only applies to cases with no execution event. Without it, such cases get no event.
        /// </summary>
        public bool UseCurrentDate { get; set; } = false;

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var caseCount = log.CaseView.Rows.Count;
            if (caseCount == 0)
                return log;

            if (NewActivity == null)
                throw new ValdetorEngineException("NewActivity == null");

            // At most one event is added per case, so the case count bounds the extra rows.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + caseCount);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // This check sits inside the loop, so it only runs when the log has at least one
                // case.
                ArgumentNullException.ThrowIfNull(ExecutionActivityName, nameof(ExecutionActivityName));
                var executionEvent = GetEventRow(caseRow, ExecutionActivityName, ExecutionActivityFirstOrLast);
                var deadline = caseRow.GetValue(DeadlineAttribute);
                // Cases with no deadline value are skipped entirely.
                if (deadline != null)
                {
                    DateTime? bestDate = null;

                    if (executionEvent != null)
                        bestDate = executionEvent.Time;
                    else if (UseCurrentDate)
                    {
                        bestDate = log.GetCompanyCurrentDate();
                    }

                    // Example: a deadline of 10:00 with the execution event at 12:00 adds an event
                    // timed 10:00, the deadline and not the execution time. Execution at or before
                    // 10:00 adds nothing.
                    if (bestDate != null && bestDate > deadline)
                    {
                        ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
                        ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName, nameof(log.EventTable.ExpectedOrderColumnName));

                        var newEvent = log.EventTable.GetNextAvailableRow(caseRow);
                        // Takes the internal case id from the case's first event, so the case
                        // needs at least one event here.
                        newEvent.SetInternalCaseId(caseRow.Events.First().InternalCaseId);
                        newEvent.SetValue(log.EventTable.ActivityColumnName, NewActivity.Name);
                        newEvent.SetValue(log.EventTable.TimeColumnName, deadline);
                        // The expected order is written only when the event table has that column.
                        if (log.EventTable.HasColumn(log.EventTable.ExpectedOrderColumnName))
                            newEvent.SetValue(log.EventTable.ExpectedOrderColumnName, NewActivity.ExpectedOrder);
                    }
                }
            }

            log.EventTable.ShrinkRowCapacity();
            log.GenerateCaseView(false);

            return log;
        }

        /// <summary>
        /// Any value other than First selects the last matching event; returns whatever
        /// GetFirstOrLastEvent returns when the case lacks the activity.
        /// </summary>
        private static SuperEventRow GetEventRow(SuperCaseRow caseRow, string activityName, FirstOrLastEnum firstOrLast)
        {
            if (firstOrLast == FirstOrLastEnum.First)
                return caseRow.GetFirstOrLastEvent(activityName, EventSelectionType.First);
            else
                return caseRow.GetFirstOrLastEvent(activityName, EventSelectionType.Last);
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Never reports prior work, so the operator is evaluated again on every run.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var newSettings = JsonConvert.DeserializeObject<OperatorAddActivityForMissedCaseDeadline>(text);
            if (newSettings != null)
            {
                DeadlineAttribute = newSettings.DeadlineAttribute;
                ExecutionActivityFirstOrLast = newSettings.ExecutionActivityFirstOrLast;
                ExecutionActivityName = newSettings.ExecutionActivityName;
                NewActivity = newSettings.NewActivity;
                UseCurrentDate = newSettings.UseCurrentDate;
            }
        }

        public string SaveSettingsToString()
        {
            return Helpers.ValdetorJson.SerializeObject(this);
        }
    }
}
