/*
 * Adds a new activity event to a case for each event of a chosen source activity that has a value
 * in a DateTime event attribute, and times the new event at that value. Execute checks the column,
 * grows the event table's row capacity, adds the rows through AddNewEventRow, then shrinks
 * capacity and regenerates the case view. IsAlreadyCalculated looks for the new activity's name
 * among the case view's events. The settings methods move the three configuration properties
 * through JSON.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment.Operators.Activity
{
    public class OperatorAddActivitiesFromEventAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// Gets or sets the name of the date attribute column from which the activities will be taken
        /// </summary>
        public string? DateAttributeColumnName { get; set; }

        /// <summary>
        /// Gets or sets the name of the activity to create
        /// </summary>
        public string? AttributeActivityName { get; set; }

        /// <summary>
        /// Gets or sets the new activity information
        /// </summary>
        public ValdetorActivity? NewActivity { get; set; }

        /// <summary>
        /// Gets the operator name
        /// </summary>
        public string OperatorName { get { return this.GetType().Name; } }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A null column name throws ArgumentNullException, but a column that is absent or not
            // of DateTime type returns the log untouched.
            ArgumentNullException.ThrowIfNull(DateAttributeColumnName, nameof(DateAttributeColumnName));

            if (!log.HasColumn(DateAttributeColumnName))
                return log;
            var attributeColumn = log.GetColumn(DateAttributeColumnName);
            ArgumentNullException.ThrowIfNull(attributeColumn, nameof(attributeColumn));
            if (attributeColumn.DataType != valdetor.Engine.Model.TypeEnum.DateTime)
                return log;

            // Capacity grows by every event of the source activity in the log, including events
            // whose date attribute is null and so get no new row; for example, three source events
            // of which two are dated expand capacity by three and add two rows.
            var totalRowsToAdd = log.CaseView.GetAllEvents().Where(x => x.Activity == this.AttributeActivityName).Count();

            if (totalRowsToAdd == 0)
                return log;
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + totalRowsToAdd);

            foreach (var row in log.CaseView.Rows)
            {
                // For each case, keeps only source-activity events whose date attribute is
                // non-null, in the case's event order.
                var postEvents = row.Events.Select(e => new { e, activityDateValue = e.GetValue(this.DateAttributeColumnName) })
                    .Where(a => a.e.Activity == this.AttributeActivityName && a.activityDateValue != null)
                    .Select(a => a.e).ToArray();

                if (postEvents.Any())
                {
                    // Each kept event yields exactly one new row: the first is added here and the
                    // rest in the loop.
                    this.AddNewEventRow(log, row, postEvents[0]);
                    for(int x=1; x<postEvents.Length; x++)
                    {
                        var postEvent = postEvents[x];
                        this.AddNewEventRow(log, row, postEvent);
                    }
                }
            }
            log.EventTable.ShrinkRowCapacity();

            // Regenerates the case view from the changed event table.
            log.GenerateCaseView(false);
            return log;
        }

        private SuperEventRow AddNewEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow postEvent)
        {
            // The new row goes to the same case as the source event, is timed at the source
            // event's date attribute value and takes its expected order from NewActivity. A null
            // NewActivity, activity column name or expected-order column name throws
            // ArgumentNullException.
            var newEvent = log.EventTable.GetNextAvailableRow(caseRow);
            newEvent.SetInternalCaseId(postEvent.InternalCaseId);
            ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName);
            ArgumentNullException.ThrowIfNull(this.NewActivity, nameof(this.NewActivity));
            newEvent.SetValue(log.EventTable.ActivityColumnName, this.NewActivity.Name);
            newEvent.SetValue(log.EventTable.TimeColumnName, postEvent.GetValue(this.DateAttributeColumnName));

            ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName);
            newEvent.SetValue(log.EventTable.ExpectedOrderColumnName, this.NewActivity.ExpectedOrder);

            return newEvent;
        }

        /// <summary>
        /// Determines if the new activity has already been added to the log.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            ArgumentNullException.ThrowIfNull(this.NewActivity, nameof(NewActivity));

            // Matches by name only, so it is true if any case already holds an event with
            // NewActivity's name, whichever step added it.
            return log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == this.NewActivity.Name)).Any();
        }

        /// <summary>
        /// Preforms the load of the JSON settings text into the object.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            // A null result leaves the current settings unchanged; otherwise all three properties
            // are overwritten.
            var settings = JsonConvert.DeserializeObject<OperatorAddActivitiesFromEventAttribute>(text);
            if (settings != null)
            {
                this.AttributeActivityName = settings.AttributeActivityName;
                this.DateAttributeColumnName = settings.DateAttributeColumnName;
                this.NewActivity = settings.NewActivity;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
