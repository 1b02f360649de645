/*
 * Adds a DateTime case attribute holding the time of the last event of a chosen activity. It is
 * filled only for cases whose chosen Boolean case attribute is true. Execute validates the flag
 * column, registers the new column, then scans each case's events.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorLastActivityTimeIfAttributeTrue : IEnrichmentOperator
    {
        public String AttributeName { get; set; }
        public String ActivityName { get; set; }
        public String NewAttributeName { get; set; }

        #region IEnrichmentOperator

        public String OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(Model.Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var attributeColumn = log.CaseTable.GetColumn(AttributeName);
            // Only a stored, non-view Boolean case column is accepted; otherwise the log is
            // returned with no new column.
            if (attributeColumn.Source == SourceEnum.View || attributeColumn.DataType != TypeEnum.Boolean)
            {
                return log;
            }

            log.CaseTable.AddColumnLater(NewAttributeName,
                                    TypeEnum.DateTime,
                                    false,
                                    SuperColumnType.Data,
                                    new string[] { AttributeName },
                                    null,
                                    NewAttributeName,
                                    DisplayFormatEnum.DateAndTime);

            foreach (var caseRow in log.CaseView.Rows)
            {
                DateTime? dateTime = null;
                // The as-cast gives null for a missing value, so null and false are treated alike.
                bool? isTrue = caseRow.GetValue(AttributeName) as bool?;
                if (isTrue != null && isTrue.Value)
                {
                    // Where plus LastOrDefault picks the final matching event in the order of
                    // caseRow.Events, or null when the activity never occurs.
                    SuperEventRow eventRow = caseRow.Events.Where(p => p.Activity == ActivityName).LastOrDefault();
                    if (eventRow != null)
                    {
                        dateTime = eventRow.Time;
                    }
                    // Cases with a true flag but no matching event get null; cases whose flag is
                    // false or null are not written at all.
                    caseRow.SetValue(NewAttributeName, dateTime);
                }
            }
            return log;
        }

        public Boolean IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var operators = JsonConvert.DeserializeObject<OperatorLastActivityTimeIfAttributeTrue>(text);
            AttributeName = operators.AttributeName;
            ActivityName = operators.ActivityName;
            NewAttributeName = operators.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
