/*
 * Adds to each case at most one new event, named by NewActivityName, when a chosen occurrence of
 * an execution activity happens strictly before a deadline read from an event attribute. Execute
 * first reserves one spare event row per case and then walks the case view. For each case whose
 * events carry a DateTime deadline, it compares that deadline with the execution activity's time
 * and, if the activity is earlier, fills a fresh row with the case id, the new activity name and
 * the execution time. Afterwards it trims the spare rows and rebuilds the case view. Settings are
 * read from JSON into these properties, and IsAlreadyCalculated looks for the new activity.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Activity
{
    public class OperatorAddBeforeDeadlineActivity : IEnrichmentOperator
    {
        /// <summary>
        /// Chooses whether the first or the last event whose deadline attribute holds a DateTime
        /// supplies a case's deadline.
        /// </summary>
        public FirstOrLastEnum DeadlineActivityFirstOrLast { get; set; }

        public string DeadlineActivityName { get; set; }

        /// <summary>
        /// Event attribute read as the deadline; values that are not DateTime become null through
        /// the cast and are skipped.
        /// </summary>
        public string DeadlineActivityAttributeName { get; set; }

        public string ExecutionActivityName { get; set; }
        /// <summary>
        /// Chooses the first or latest occurrence of the execution activity, for both its time and
        /// the row it is taken from.
        /// </summary>
        public FirstOrLastEnum ExecutionActivityFirstOrLast { get; set; }

        public string NewActivityName { get; set; }
        public string NewActivityDisplayName { get; set; }

        /// <summary>
        /// When null, Execute writes no expected order on the new events.
        /// </summary>
        public int? NewExpectedOrder { get; set; } = null;

        public string OperatorName => GetType().Name;

        public bool UseInVariantCalculation { get; set; }

        /// <summary>
        /// Execute December 17, 2020
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Each case gains at most one event, so one extra row per case is always enough.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + log.CaseView.Rows.Count);

            foreach (var caseRow in log.CaseView.Rows)
            {
                DateTime? deadlineDateTime;
                if (DeadlineActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    // Takes the deadline from the earliest event in the case's sequence whose
                    // attribute value is a DateTime.
                    deadlineDateTime = caseRow.Events.Select(e => new { e, deadlineValue = e.GetValue(DeadlineActivityAttributeName) as DateTime? }).Where(c => c.deadlineValue != null).Select(c => c.deadlineValue).FirstOrDefault();
                    if (deadlineDateTime == null)
                        deadlineDateTime = caseRow.Events.Select(e => new { e, deadlineValue = e.GetValue(DeadlineActivityAttributeName) as DateTime? }).Where(c => c.deadlineValue == null).Select(c => c.deadlineValue).FirstOrDefault();
                }
                else
                {
                    deadlineDateTime = caseRow.Events.Select(e => new { e, deadlineValue = e.GetValue(DeadlineActivityAttributeName) as DateTime? }).Where(c => c.deadlineValue != null).Select(c => c.deadlineValue).LastOrDefault();
                    if (deadlineDateTime == null)
                        deadlineDateTime = caseRow.Events.Select(e => new { e, deadlineValue = e.GetValue(DeadlineActivityAttributeName) as DateTime? }).Where(c => c.deadlineValue != null).Select(c => c.deadlineValue).LastOrDefault();
                }


                if (deadlineDateTime != null)
                {
                    // Only cases that have a deadline reach this check, so a log without any
                    // deadline values runs even if no execution activity is set.
                    ArgumentNullException.ThrowIfNull(ExecutionActivityName, nameof(ExecutionActivityName));


                        DateTime? executionTime;
                        if (ExecutionActivityFirstOrLast == FirstOrLastEnum.First)
                        {
                            executionTime = caseRow.GetFirstActivityTime(ExecutionActivityName);
                        }
                        else
                        {
                            executionTime = caseRow.GetLatestActivityTime(ExecutionActivityName);
                        }

                    // The comparison is strict. With a deadline of 10:00, an execution at 09:30
                    // adds an event stamped 09:30, while one at 10:00 adds nothing. A case without
                    // the activity has a null time and is skipped.
                    if (executionTime != null && executionTime < deadlineDateTime)
                        {
                            SuperEventRow executionRow;
                            if (ExecutionActivityFirstOrLast == FirstOrLastEnum.First)
                            {
                                executionRow = caseRow.Events.Where(e => e.Activity == ExecutionActivityName).FirstOrDefault();
                            }
                            else
                            {
                                executionRow = caseRow.Events.Where(e => e.Activity == ExecutionActivityName).LastOrDefault();
                            }




                            // Uses one of the rows reserved before the loop.
                            var newRow = log.EventTable.GetNextAvailableRow(caseRow);


                            ArgumentNullException.ThrowIfNull(executionRow, nameof(executionRow));
                            ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
                            ArgumentNullException.ThrowIfNull(log.EventTable.TimeColumnName, nameof(log.EventTable.TimeColumnName));
                            ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName, nameof(log.EventTable.ExpectedOrderColumnName));

                            // The new event joins the execution event's case and copies its time,
                            // so it sits at the same moment as that execution.
                            newRow.SetInternalCaseId(executionRow.InternalCaseId);
                            newRow.SetValue(log.EventTable.ActivityColumnName, NewActivityName);
                            newRow.SetValue(log.EventTable.TimeColumnName, executionTime);
                            if (NewExpectedOrder  != null)
                            {
                                newRow.SetValue(log.EventTable.ExpectedOrderColumnName, NewExpectedOrder.Value);
                            }


                        }

                }

            }


            // Gives back reserved rows that were not used. For example, 100 cases with 40 early
            // executions leave 60 rows to release.
            log.EventTable.ShrinkRowCapacity();

            // The case view is rebuilt so that the added events appear in each case's Events.
            log.GenerateCaseView(false);

            return log;
        }

        /// <summary>
        /// Determine if the log has been already calculated. Basically determine if the new activity is present
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // True as soon as any case holds an event named NewActivityName. An empty log gives
            // false.
            return log.CaseView.Rows.Where(c => c.Events.Where(p => p.Activity == NewActivityName).Any()).Any();
        }

        public void LoadSettingsFromText(string text)
        {
            // Properties missing from the JSON come back with their defaults and overwrite the
            // current values. A null result, such as the text "null", leaves every setting
            // unchanged.
            var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorAddBeforeDeadlineActivity>(text);

            if (settings != null)
            {
                DeadlineActivityAttributeName = settings.DeadlineActivityAttributeName;
                DeadlineActivityFirstOrLast = settings.DeadlineActivityFirstOrLast;
                ExecutionActivityFirstOrLast = settings.ExecutionActivityFirstOrLast;
                ExecutionActivityName = settings.ExecutionActivityName;
                NewActivityName = settings.NewActivityName;
                NewActivityDisplayName = settings.NewActivityDisplayName;
                NewExpectedOrder = settings.NewExpectedOrder;
                DeadlineActivityName = settings.DeadlineActivityName;
                UseInVariantCalculation = settings.UseInVariantCalculation;
            }
        }

        /// <summary>
        /// Serializes the whole operator instance, which is the same type that LoadSettingsFromText
        /// parses.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
