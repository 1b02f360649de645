/*
 * Copies the maximum value of an event attribute within each case into a new case attribute.
 * Execute checks that the event column exists, creates a case column with the same data type and
 * display format, and asks each row of the case view for its maximum.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorMaxEventAtributeValue : IEnrichmentOperator
    {
        public String ActivityAttributeName { get; set; }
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
            var activityColumn = log.EventTable.GetColumn(ActivityAttributeName);
            // A missing column throws, so the error reaches the caller instead of the log coming
            // back unchanged.
            if (activityColumn == null)
            {
                throw new ArgumentException(ActivityAttributeName + " is no a valid Activity attribute");
            }

            // Inheriting the type and format keeps the new column comparable with its source; for
            // example, a DateTime event column yields a DateTime case column.
            log.CaseTable.AddColumnLater(NewAttributeName,
                                    activityColumn.DataType,
                                    false,
                                    SuperColumnType.Data,
                                    new string[] { ActivityAttributeName },
                                    null,
                                    NewAttributeName,
                                    activityColumn.DisplayFormat);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // The aggregation happens inside GetMaxActivityValue, and its result is stored as
                // returned; dynamic only passes it through.
                dynamic minValue = caseRow.GetMaxActivityValue(ActivityAttributeName);
                caseRow.SetValue(NewAttributeName, minValue);
            }
            return log;
        }

        public Boolean IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var operators = JsonConvert.DeserializeObject<OperatorMaxEventAtributeValue>(text);
            ActivityAttributeName = operators.ActivityAttributeName;
            NewAttributeName = operators.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
