/*
 * Adds events of a new activity to each case, timing each one from a date column on events of a
 * chosen source activity. In each case, the first source event with a date always yields a new
 * event. Each later one yields a new event only if one of ChangeAttributes differs from the source
 * event just before it, or always when ChangeAttributes is null. Row capacity is enlarged before
 * the loop and shrunk afterwards, and then the case view is rebuilt so the new events show up.
 * Settings round-trip as JSON.
 */
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Helpers;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Activity
{
    /// <summary>
    /// Operator that adds activities to cases based on date attributes of an activity in the case.
    /// </summary>
    public class OperatorAddActivitiesFromActivityAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// The name of the date column whose value gives the time of each new activity
        /// </summary>
        public string DateAttributeColumnName { get; set; }

        /// <summary>
        /// The name of the activity that we will take the attributes from
        /// </summary>
        public string AttributeActivityName { get; set; }

        /// <summary>
        /// The list of attribute names to take from the attribute activity for the new activity
        /// </summary>
        public string[] ChangeAttributes { get; set; }

        /// <summary>
        /// The new activity, with its name and expected order
        /// </summary>
        public ValdetorActivity NewActivity { get; set; }

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            ArgumentNullException.ThrowIfNull(DateAttributeColumnName, nameof(DateAttributeColumnName));

            // A log without the date column is returned unchanged rather than treated as an error.
            if (!log.HasColumn(DateAttributeColumnName))
            {
                return log;
            }

            var attributeColumn = log.GetColumn(DateAttributeColumnName);
            ArgumentNullException.ThrowIfNull(attributeColumn, nameof(attributeColumn));

            // we only operate on date type columns
            if (attributeColumn.DataType != Model.TypeEnum.DateTime)
            {
                return log;
            }

            // This is an upper bound: it counts source events even when their date is null, and
            // each source event produces at most one new event.
            var eventsToCreate = log.CaseView.GetAllEvents().Where(e => e.Activity == AttributeActivityName).Count();
            if (eventsToCreate == 0)
            {
                return log;
            }

            // Reserves enough rows for the largest number of events the loop below can add.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + eventsToCreate);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Source events with a null date are dropped here, so they neither create events
                // nor take part in the change comparison. The order follows the case's event
                // order.
                var attributeActivityEvents = caseRow.Events.Select(e => new { e, activityDateValue = e.GetValue(DateAttributeColumnName) })
                    .Where( c => c.e.Activity == AttributeActivityName && c.activityDateValue != null)
                    .Select( c => c.e ).ToArray();

                if (attributeActivityEvents.Any())
                {
                    AddNewEventRow(log, caseRow, attributeActivityEvents[0]);
                    var currentEvent = attributeActivityEvents[0];
                    // Example: with ChangeAttributes ["Status"] and source events whose Status is
                    // A, A, B, new events come from the first and third only.
                    for (int i = 1; i < attributeActivityEvents.Length; i++)
                    {
                        var postEvent = attributeActivityEvents[i];

                        // we want to see if any of the ChangeAttributes has a different value that the last event
                        bool different = false;
                        if (ChangeAttributes == null)
                        {
                            different = true;
                        }
                        else
                        {
                            foreach (var attribute in ChangeAttributes)
                            {
                                // object.Equals counts two nulls as equal, so an attribute missing
                                // on both events is not a change.
                                if (!object.Equals(postEvent.GetValue(attribute), currentEvent.GetValue(attribute)))
                                {
                                    different = true;
                                    break;
                                }
                            }
                        }

                        if (different)
                        {
                            AddNewEventRow(log, caseRow, postEvent);
                        }
                        // Each event is compared with the source event right before it, not with
                        // the last one that produced a new event.
                        currentEvent = postEvent;
                    }
                }
            }

            // Releases the reserved rows that the loop did not use.
            log.EventTable.ShrinkRowCapacity();
            // The case view is regenerated so that its cases list the events added to the event
            // table.
            log.GenerateCaseView(false);
            return log;
        }

        /// <summary>
        /// Fills a free row for the case with the new activity's name and expected order, the
        /// source event's date as the time, and the source event's internal case id.
        /// </summary>
        private SuperEventRow AddNewEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow postEvent)
        {
            var eventRow = log.EventTable.GetNextAvailableRow(caseRow);
            ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
            ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName, nameof(log.EventTable.ExpectedOrderColumnName));
            ArgumentNullException.ThrowIfNull(NewActivity, nameof(NewActivity));

            eventRow.SetValue(log.EventTable.ActivityColumnName, NewActivity.Name);
            eventRow.SetValue(log.EventTable.TimeColumnName, postEvent.GetValue(DateAttributeColumnName));
            eventRow.SetValue(log.EventTable.ExpectedOrderColumnName, NewActivity.ExpectedOrder);
            eventRow.SetInternalCaseId(postEvent.InternalCaseId);
            return eventRow;
        } // AddNewEventRow()

        /// <summary>
        /// Returns true as soon as any case already holds an event named like NewActivity, whatever
        /// its source.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            ArgumentNullException.ThrowIfNull(NewActivity, nameof(NewActivity));
            return log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == NewActivity.Name)).Any();
        } // IsAlreadyCalculated()

        /// <summary>
        /// If deserialization yields null, the current settings are kept. Otherwise only these four
        /// properties are copied.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var deserializedOperator = JsonConvert.DeserializeObject<OperatorAddActivitiesFromActivityAttribute>(text);
            if (deserializedOperator != null)
            {
                AttributeActivityName = deserializedOperator.AttributeActivityName;
                DateAttributeColumnName = deserializedOperator.DateAttributeColumnName;
                NewActivity = deserializedOperator.NewActivity;
                ChangeAttributes = deserializedOperator.ChangeAttributes;
            }
        }

        /// <summary>
        /// The output is meant to be fed back through LoadSettingsFromText.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
