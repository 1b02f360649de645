/*
 * Copies the first or last occurrence of an activity's date-time attribute into a new case
 * attribute, keeping only the calendar date. Execute throws unless the event attribute exists and
 * has type DateTime. It then registers the new case column with that column's type and format and
 * walks the cases containing the activity. A case gets no value when it lacks the activity or when
 * the picked value is not a DateTime. Settings round-trip as JSON, and IsAlreadyCalculated is true
 * once the new column exists.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorSelectSpecificActivityAttributeDate : IEnrichmentOperator
    {
        public string ActivityName { get; set; }

        public FirstOrLastEnum ActivityFirstOrLast { get; set; }

        public string ActivityAttributeName { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (!log.EventTable.HasColumn(this.ActivityAttributeName))
            {
                throw new ArgumentException("OperatorSelectSpecificActivityAttributeDate - !log.EventTable.HasColumn(ActivityAttributeName)");
            }

            var column = log.EventTable.GetColumn(this.ActivityAttributeName);

            // Only DateTime event columns are accepted; any other type throws before a column is
            // added.
            if (column.DataType != TypeEnum.DateTime)
            {
                throw new ArgumentException("OperatorSelectSpecificActivityAttributeDate - column.DataType !=Model.TypeEnum.DateTime");
            }

            if ( column == null)
            {
                throw new ArgumentException(this.ActivityAttributeName + " is no a valid Activity attribute");
            }

            // Deferred query: a case qualifies when at least one of its events has an Activity
            // exactly equal to ActivityName.
            var cases = log.CaseView.Rows.Where(c => (c.Events.Where(p => (p.Activity == this.ActivityName)).Any()));

            log.CaseTable.AddColumnLater(this.NewAttributeName, column.DataType, false, SuperColumnType.Calculated, new string[] { this.ActivityAttributeName }, new string[] { this.ActivityName }, this.NewAttributeName, column.DisplayFormat);

            foreach (var caseRow in cases)
            {
                DateTime? date;

                // Any value other than First selects the last matching event.
                if (this.ActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    // The as cast yields null for a value that is not a DateTime, so HasValue
                    // below skips such cases.
                    date = caseRow.GetEventValueAsCaseValue(this.ActivityAttributeName, this.ActivityName, EventSelectionType.First) as DateTime?;
                }
                else
                {
                    date = caseRow.GetEventValueAsCaseValue(this.ActivityAttributeName, this.ActivityName, EventSelectionType.Last) as DateTime ? ;
                }

                if (date.HasValue)
                {
                    // Date drops the time of day, so a value at 14:35 is stored as midnight of the
                    // same day while the column keeps the DateTime type.
                    caseRow.SetValue(this.NewAttributeName, date.Value.Date);
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(this.NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes through OperatorSelectSpecificActivityAttribute, which carries the same
            // four setting properties copied below.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSelectSpecificActivityAttribute>(text);

            this.ActivityAttributeName = operatorSettings.ActivityAttributeName;
            this.ActivityFirstOrLast = operatorSettings.ActivityFirstOrLast;
            this.ActivityName = operatorSettings.ActivityName;

            this.NewAttributeName = operatorSettings.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
