/*
 * Writes an expected-order number onto every event, taken from a standard activity list for a
 * named business process. Execute maps ProcessName to one of five standard-activity sets and makes
 * sure the event table has an ExpectedOrder column marked as calculated. It points
 * ExpectedOrderColumnName at that column, fills the column for every event of every case, and
 * calls FinishTables. IsAlreadyCalculated returns false, so the values are rewritten on every run.
 * Only ProcessName is saved and loaded as JSON.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.Procurement;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorSetExpectedOrder : IEnrichmentOperator
    {

        public string ProcessName { get; set;	}

        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            StandardActivitiesBase standardActivities = null;

            // Names must match exactly and case-sensitively; "ProcureToPay" selects the
            // procure-to-pay set, while any other string or null falls to default and throws
            // below.
            switch (this.ProcessName)
            {
                case "AccountsPayable":
                    standardActivities = new AccountsPayableStandardActivities();
                    break;
                case "AccountsReceivable":
                    standardActivities = new AccountsReceivableStandardActivities();
                    break;
                case "Procurement":
                    standardActivities = new ProcurementStandardActivities();
                    break;
                case "ProcureToPay":
                    standardActivities = new ProcureToPayStandardActivities();
                    break;
                case "OrderToCash":
                    standardActivities = new OrderToCashStandardActivities();
                    break;
                default:
                    break;
            }

            if (standardActivities == null)
            {
                throw new ArgumentException("OperatorSetExpectedOrder - StandardActivities is null");
            }

            // An existing ExpectedOrder column is reused and re-marked as calculated; otherwise a
            // new Int32 column with number display is registered.
            if (log.EventTable.HasColumn("ExpectedOrder"))
            {
                var column = log.EventTable.GetColumn("ExpectedOrder");
                if (column != null)
                {
                    column.ColumnType = SuperColumnType.Calculated;
                }
            }
            else
            {
                log.EventTable.AddColumnLater("ExpectedOrder", TypeEnum.Int32, false, SuperColumnType.Calculated, null, null, "ExpectedOrder", DisplayFormatEnum.Number);
            }
            // The loop below writes through this name, so it must be set before any event value is
            // written.
            log.EventTable.ExpectedOrderColumnName = "ExpectedOrder";

            foreach (var caseRow in log.CaseView.Rows)
            {
                foreach (var eventRow in caseRow.Events)
                {
                    // The order depends only on the activity name, so events sharing an activity
                    // get the same number.
                    var expectedOrder = standardActivities.GetExpectedOrder(eventRow.Activity);
                    eventRow.SetValue(log.EventTable.ExpectedOrderColumnName, expectedOrder);
                }
            }

            // Runs once, after every event has its expected order.
            log.FinishTables(false);

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Never reports done, so this operator is not skipped as already calculated.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes a whole operator and keeps only its ProcessName.
            var @operator = JsonConvert.DeserializeObject<OperatorSetExpectedOrder>(text);
            this.ProcessName = @operator.ProcessName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
