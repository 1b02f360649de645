/*
 * For every case where a DateTime case attribute is non-null, adds one event named after
 * NewActivity and timed at that attribute's value. Execute checks the column, sizes the event
 * table for the exact number of new rows, adds each row through AddNewEventRow, then shrinks
 * capacity and regenerates the case view. The settings methods carry the column name and the
 * activity through JSON.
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
    public class OperatorAddActivityFromCaseAttribute : IEnrichmentOperator
    {
        /// <summary>
        /// Gets or sets the name of the date attribute column from which the activities will be taken
        /// </summary>
        public string? DateAttributeColumnName { get; set; }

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
            // A missing column name throws ValdetorEngineException, while an absent or
            // non-DateTime column returns the log unchanged.
            if (this.DateAttributeColumnName == null)
            {
                throw new valdetor.Types.ValdetorEngineException("DateAttributeColumnName == null");
            }

            if (!log.HasColumn(this.DateAttributeColumnName))
                return log;
            var attributeColumn = log.GetColumn(this.DateAttributeColumnName);
            ArgumentNullException.ThrowIfNull(attributeColumn, nameof(attributeColumn));
            if (attributeColumn.DataType != valdetor.Engine.Model.TypeEnum.DateTime)
                return log;

            // The query is lazy, so Count and the foreach below each enumerate it and read the
            // case attribute again. The count equals the rows added; for example, 5 dated cases
            // out of 8 give 5 new events.
            var cases = log.CaseView.Rows
                .Select(c => new { c, value = c.GetValue(this.DateAttributeColumnName) })
                .Where(a => a.value != null)
                .Select(a => a.c);
            var totalRowsToAdd = cases.Count();
            if (totalRowsToAdd == 0)
                return log;
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + totalRowsToAdd);

            foreach (var row in cases)
            {
                this.AddNewEventRow(log, row);
            }
            log.EventTable.ShrinkRowCapacity();

            log.GenerateCaseView(false);
            return log;
        }

        private SuperEventRow AddNewEventRow(SuperLog log, SuperCaseRow caseRow)
        {
            // This check runs once per case, so a null NewActivity throws on the first dated case,
            // after capacity has already been expanded.
            if (this.NewActivity == null)
            {
                throw new valdetor.Types.ValdetorEngineException("NewActivity == null");
            }
            var firstCaseEvent = caseRow.Events.First();
            var caseValue = caseRow.GetValue(this.DateAttributeColumnName!)!;
            // The cast relies on Execute reaching this point only for a DateTime column and a
            // non-null value.
            var timestamp = (DateTime)caseValue;
            var newEvent = log.EventTable.AddActivity(caseRow, this.NewActivity.Name, timestamp);
            // Unlike the event-attribute operator, this skips a missing expected-order column
            // instead of throwing.
            if (log.EventTable.ExpectedOrderColumnName != null && log.HasColumn(log.EventTable.ExpectedOrderColumnName))
            {
                newEvent.SetValue(log.EventTable.ExpectedOrderColumnName, this.NewActivity.ExpectedOrder);
            }
            return newEvent;
        }

        /// <summary>
        /// Determines if the operator has already been applied; always false.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Unlike the event-attribute variant, this does not look for NewActivity's name in the
            // log.
            return false;
        }

        /// <summary>
        /// Preforms the load of the JSON settings text into the object.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorAddActivityFromCaseAttribute>(text);
            if (settings != null)
            {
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
