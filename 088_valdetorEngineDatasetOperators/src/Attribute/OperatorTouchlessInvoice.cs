/*
 * Marks each case with a boolean derived attribute that is true when none of its events has the
 * configured activity name. Execute registers the column on the case table and then fills every
 * case row. IsAlreadyCalculated looks for that column, and the two settings properties round-trip
 * through JSON.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorTouchlessInvoice : IEnrichmentOperator
    {
        public string OperatorName { get { return GetType().Name; } }
        
        public string ActivityName { get; set; }

        public string NewAttributeName { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The column is registered before any row is written, and it lists the activity name
            // as its dependency.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Derived, null, new string[] { ActivityName }, NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var row in log.CaseView.Rows)
            {
                // A case with no events gets true, because Any over an empty sequence is false.
                row.SetValue(NewAttributeName, !row.Events.Any(p => p.Activity == ActivityName));
            }

            return log;
        }

        /// <summary>
        /// Checks the case table, where Execute adds the column.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Only the two settings are copied onto this instance; the deserialized object itself
            // is discarded.
            var operatorTouchlessInvoice = JsonConvert.DeserializeObject<OperatorTouchlessInvoice>(text);

            ActivityName = operatorTouchlessInvoice.ActivityName;
            NewAttributeName = operatorTouchlessInvoice.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
