/*
 * Inserts an extra event after an event whose attribute value has changed. For each case, the code
 * walks the events whose activity is in ChangeActivities, in order. When an UpdateActivity event's
 * EventAttribute value differs from that of the previous event in the walk, it adds a copy of that
 * event under NewActivityName. Execute reserves event-table rows before the walk, fills them
 * through AddNewEventRow, then releases the unused rows and rebuilds the case view. The settings
 * round-trip through JSON via LoadSettingsFromText and SaveSettingsToString.
 */
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    public class OperatorActivityUpdate : IEnrichmentOperator
    {
        public string EventAttribute { get; set; }

        public string UpdateActivity { get; set; }

        public string[] ChangeActivities {get; set;}

        /// <summary>
        /// When true, events with a null attribute value stay in the walk and take part in the
        /// comparison; when false they are dropped before it.
        /// </summary>
        public bool UseNullAsValue { get; set; } = true;

        public string NewActivityName {get; set;}

        /// <summary>
        /// Derived from the runtime type, so it is kept out of the saved settings JSON.
        /// </summary>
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

            if (EventAttribute == null)
                throw new EnrichmentErrorException("EventAttribute == null");

            if (!log.EventTable.HasColumn(this.EventAttribute))
                throw new EnrichmentWarningException("!log.EventTable.HasColumn(" + this.EventAttribute + ")");

            if (ChangeActivities == null)
                throw new EnrichmentErrorException("ChangeActivities == null");

            ArgumentNullException.ThrowIfNull(NewActivityName, nameof(NewActivityName));

            // Each UpdateActivity event adds at most one row, so this count is an upper bound on
            // the rows needed; a count of zero returns the log untouched.
            var eventCount = log.CaseView.GetAllEvents().Where(e => e.Activity == UpdateActivity).Count();
            if (eventCount == 0)
                return log;

            // Reserves the rows up front, because AddNewEventRow takes them through
            // GetNextAvailableRow.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + eventCount);

            foreach(var caseRow in log.CaseView.Rows)
            {
                SuperEventRow previousEvent = null;
                // Only ChangeActivities events are compared, so "previous" means the nearest
                // earlier event from that list. If UpdateActivity is not in the list, no event
                // matches and nothing is added.
                var workingCase = caseRow.Events.Where(p => ChangeActivities.Contains(p.Activity)).ToList();

                if (UseNullAsValue==false)
                {
                    workingCase = workingCase.Where(p => p.GetValue(EventAttribute) != null).ToList();
                }

                foreach (var eventObject in workingCase)
                {
                    // The first event in a case's filtered list has no predecessor, so it never
                    // triggers a new event.
                    if (previousEvent != null)
                    {

                        if (eventObject.Activity == UpdateActivity)
                        {
                            // Compares with the != operator on the values GetValue returns.
                            if (eventObject.GetValue(EventAttribute) != previousEvent.GetValue(EventAttribute))
                            {
                                AddNewEventRow(log, caseRow, eventObject, this.NewActivityName);
                            }
                        }
                    }
                    previousEvent = eventObject;
                }
            }

            // Releases the reserved rows that went unused, then rebuilds the case view so the
            // inserted rows appear in their cases.
            log.EventTable.ShrinkRowCapacity();
            log.GenerateCaseView(false);

            return log;
        }

        /// <summary>
        /// Copies every non-calculated column from the triggering event, so the new row keeps that
        /// event's time and attributes. It then overwrites only the activity name.
        /// </summary>
        private static SuperEventRow AddNewEventRow(SuperLog log, SuperCaseRow caseRow, SuperEventRow curEventRow, string newActivityName)
        {
            var newEventRow = log.EventTable.GetNextAvailableRow(caseRow);
            foreach (var column in log.EventTable.ColumnList)
            {
                if (!column.IsCalculated)
                {
                    newEventRow.SetValue(column.ColumnName, curEventRow.GetValue(column.ColumnName));
                }
            }

            ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName, nameof(log.EventTable.ActivityColumnName));
            newEventRow.SetValue(log.EventTable.ActivityColumnName, newActivityName);

            return newEventRow;
        }


        public bool IsAlreadyCalculated(SuperLog log)
        {
            ArgumentNullException.ThrowIfNull(NewActivityName, nameof(NewActivityName));
            // Returns true once any event with the new activity name exists, which marks the
            // operator's output as present.
            return log.CaseView.DoesActivityExist(NewActivityName);
        }

        public void LoadSettingsFromText(string text)
        {
            var newSettings = JsonConvert.DeserializeObject<OperatorActivityUpdate>(text);
            // If deserialization yields null, the current settings stay unchanged.
            if (newSettings != null)
            {
                EventAttribute = newSettings.EventAttribute;
                UpdateActivity = newSettings.UpdateActivity;
                ChangeActivities = newSettings.ChangeActivities;
                UseNullAsValue = newSettings.UseNullAsValue;
                NewActivityName = newSettings.NewActivityName;
            }
        }

        public string SaveSettingsToString()
        {
            return Helpers.ValdetorJson.SerializeObject(this);
        }
    }
}
