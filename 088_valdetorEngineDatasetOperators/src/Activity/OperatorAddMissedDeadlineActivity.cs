using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Activity
{
    /// <summary>
    /// Adds one event named NewActivityName per case whose execution date, or the current date when
    /// allowed, falls on a later day than the deadline read from DeadlineActivityAttributeName. The
    /// new event is stamped with the deadline itself.
    /// </summary>
    public class OperatorAddMissedDeadlineActivity : IEnrichmentOperator
    {
        /// <summary>
        /// If the attribute has (for some reason) multiple values, then which one will we use? Will take the first or the last one from the attributes
        /// </summary>
        public FirstOrLastEnum DeadlineActivityFirstOrLast { get; set; }

        /// <summary>
        /// Which attribute is used to provide the deadline for the desired activity if the activity reached
        /// </summary>
        public string DeadlineActivityAttributeName { get; set; }

        /// <summary>
        /// If set, then the deadline value will be taken from the given activity attribute value, else it will be taken from the last activity with this attribute defined
        /// </summary>
        public string DesiredDeadlineActivityName { get; set; }

        /// <summary>
        /// The name of the activity when the user clicks on the final button of the process, or whatever he intents to do with the prepared offer.
        /// If no such activity, then the date will be taken as current date.
        /// </summary>
        public string ExecutionActivityName { get; set; }

        /// <summary>
        /// If there are multiple executions of a button, then user can chose whether to use the first, or the last  one
        /// </summary>
        public FirstOrLastEnum ExecutionActivityFirstOrLast { get; set; }

        /// <summary>
        /// The name of the activity we will create when the target event has passed without our step being completed
        /// </summary>
        public string NewActivityName { get; set; }

        /// <summary>
        /// A friendly display name for the new activity we will create when the target event has passed without our step being completed
        /// </summary>
        public string NewActivityDisplayName { get; set; }

        /// <summary>
        /// The expected order of the created target activity
        /// </summary>
        public int? NewExpectedOrder { get; set; }

        /// <summary>
        /// If there is no execution event for the selected execution activity, maybe we use the current date, when checking for the missed deadline
        /// </summary>
        public bool UseCurrentDate { get; set; }

        /// <summary>
        /// The name of the operator that is to be supplied to the valdetor API.
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Whether this operator should be used in variant calculation
        /// </summary>
        public bool UseInVariantCalculation { get; set; } = false;

        /// <summary>
        /// This method will Execute this enrichment operator against the event log.
        /// It will return an updated EventLog.
        ///	</summary>
        ///	<param name="log">The EventLog that is to be used in the execution of this Enrichment</param>
        ///	<param name="enrichmentBlockId">The id if the Enrichment Block that called this method.</param>
        ///	<param name="executionSettings">The user security settings that will be applied to this execution</param>
        ///	<returns>It will return the updated event log.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            //the number of new events we will at the most will be equal to the number of cases
            var maxRowsToAdd = log.CaseView.Rows.Count;
            // An empty log is returned untouched, without resizing the event table or regenerating
            // the case view.
            if (maxRowsToAdd == 0)
                return log;

            // At most one event is added per case, so the table grows by the case count up front.
            // Rows left unused are released again by ShrinkRowCapacity after the loop.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + maxRowsToAdd);
            foreach (var caseRow in log.CaseView.Rows)
            {
                //get execution event
                ArgumentNullException.ThrowIfNull(ExecutionActivityName, nameof(ExecutionActivityName));
                // This check sits inside the loop, so a missing ExecutionActivityName throws only
                // when the log has at least one case.
                var executionEventRow = GetEventRow(caseRow, ExecutionActivityName, ExecutionActivityFirstOrLast);

                //get deadline event
                var deadlineEventRow = GetDeadlineRow(caseRow);
                // When no event on the case carries the attribute, this stays null and the case is
                // skipped.
                dynamic deadlineValue = deadlineEventRow?.GetValue(DeadlineActivityAttributeName);

                //without a deadline value there is nothing to check for this case
                if (deadlineValue != null)
                {
                    //let's try to figure out what is the date of this execution
                    DateTime? executionDate = null;
                    // The current date is used only when the case has no execution event at all.
                    // An existing execution event always wins, even when UseCurrentDate is set.
                    if (executionEventRow != null)
                        executionDate = executionEventRow.Time;
                    else
                    {
                        //so there's no execution event for this case, what if we use the current date?
                        if (UseCurrentDate)
                            executionDate = log.GetCompanyCurrentDate();
                    }

                    // Only the date parts are compared, so an execution later on the same day as
                    // the deadline is not late. For example, a deadline at 09:00 and an execution
                    // at 17:00 that day add nothing. deadlineValue is dynamic, so .Date is
                    // resolved at runtime and the attribute value must expose a Date property.
                    if (executionDate != null && (executionDate.Value.Date > deadlineValue.Date))
                    {
                        //ok, this case is a 'late' one
                        //let's create the new activity event as the last activity at the deadline date
                        var sourceRow = deadlineEventRow;

                        //we will use the known event table trick, when we create the next unique from the last available row
                        var targetRow = log.EventTable.GetNextAvailableRow(caseRow);

                        // deadlineValue was read from deadlineEventRow, so reaching this point
                        // means that row was found.
                        ArgumentNullException.ThrowIfNull(sourceRow, nameof(sourceRow));
                        ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName);

                        //we have to copy caseId from the source
                        targetRow.SetInternalCaseId(sourceRow.InternalCaseId);

                        //we will set the activity name on the new event
                        targetRow.SetValue(log.EventTable.ActivityColumnName, NewActivityName);

                        //we will set the deadline as the time of the new event
                        targetRow.SetValue(log.EventTable.TimeColumnName, deadlineValue);

                        //we will set the expected order on the new event
                        if (NewExpectedOrder != null)
                        {
                            // The expected order column is required only when NewExpectedOrder is
                            // configured.
                            ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName);
                            targetRow.SetValue(log.EventTable.ExpectedOrderColumnName, NewExpectedOrder.Value);
                        }
                    }
                }
            }
            // This must run after all new rows are placed, so that the row capacity matches the
            // rows actually used.
            log.EventTable.ShrinkRowCapacity();

            //let's update the caseView so other future operators know about this
            log.GenerateCaseView(false);

            //adding events does not change the derived attributes, so no need to update the derived table!
            return log;
        }

        /// <summary>
        /// Picks the first or last event whose deadline attribute is not null, optionally
        /// restricted to DesiredDeadlineActivityName. Throws when DeadlineActivityAttributeName is
        /// not configured.
        /// </summary>
        private SuperEventRow GetDeadlineRow(SuperCaseRow caseRow)
        {
            ArgumentNullException.ThrowIfNull(DeadlineActivityAttributeName, nameof(DeadlineActivityAttributeName));

            if (DeadlineActivityFirstOrLast == FirstOrLastEnum.First)
            {
                //deadline date will be taken from the first event on this case, which has this attribute set
                return caseRow.GetFirstOrLastActivityNotNull(DeadlineActivityAttributeName,
                    EventSelectionType.First, DesiredDeadlineActivityName);
            }
            else
            {
                return caseRow.GetFirstOrLastActivityNotNull(DeadlineActivityAttributeName,
                    EventSelectionType.Last, DesiredDeadlineActivityName);
            }
        }

        /// <summary>
        /// Returns the first or last event of the given activity on the case. Any value other than
        /// First selects the last event.
        /// </summary>
        private static SuperEventRow GetEventRow(SuperCaseRow caseRow, string activityName, FirstOrLastEnum firstOrLast)
        {
            if (firstOrLast == FirstOrLastEnum.First)
                return caseRow.GetFirstOrLastEvent(activityName, EventSelectionType.First);
            else
                return caseRow.GetFirstOrLastEvent(activityName, EventSelectionType.Last);
        }

        /// <summary>
        /// The method will check if we have already executed this operator on the log.
        /// </summary>
        /// <param name="log">The log to be tested.</param>
        /// <returns>Will return True if we have already processed this log.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // True as soon as any case holds an event named NewActivityName, whichever operator
            // created it.
            return log.CaseView.Rows.Where(c => c.Events.Where(p => p.Activity == NewActivityName).Any()).Any();
        }

        public void LoadSettingsFromText(string text)
        {
            // Only these eight settings are copied from the text. NewActivityDisplayName and
            // UseInVariantCalculation keep their current values.
            var settings = JsonConvert.DeserializeObject<OperatorAddMissedDeadlineActivity>(text);
            if (settings != null)
            {
                DeadlineActivityAttributeName = settings.DeadlineActivityAttributeName;
                DeadlineActivityFirstOrLast = settings.DeadlineActivityFirstOrLast;
                ExecutionActivityFirstOrLast = settings.ExecutionActivityFirstOrLast;
                ExecutionActivityName = settings.ExecutionActivityName;
                NewActivityName = settings.NewActivityName;
                UseCurrentDate = settings.UseCurrentDate;
                DesiredDeadlineActivityName = settings.DesiredDeadlineActivityName;
                NewExpectedOrder = settings.NewExpectedOrder;
            }
        }

        public string SaveSettingsToString()
        {
            // The whole operator is serialized, so every public property appears in the saved
            // text.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
