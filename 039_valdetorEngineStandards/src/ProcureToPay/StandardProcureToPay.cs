/*
 * Checks whether a log follows the procure-to-pay standard. CheckForStandard reaches the log
 * through the case view's table and runs the column check, then adds an issue if date-only sorting
 * is off.
 */
using valdetor.Engine.Model.Super;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.Standards.ProcureToPay
{
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    internal class StandardProcureToPay : IStandardChecker
    {
        public StandardInfo CheckForStandard (SuperCaseView caseView)
        {
            // CaseTable must be a SuperTable; any other type makes the as-cast null, and .Log then
            // throws.
            var log = (caseView.CaseTable as SuperTable).Log;

            var result = CheckColumnNames (log);

            if (!log.UseDateOnlySorting)
            {
                result.AddIssue ("UseDateOnlySorting should be true");
            }

            return result;
        }

        public StandardInfo CheckColumnNames (SuperLog log)
        {
            var eventColumnNames = (log.EventTable as SuperTable).ColumnList.Select (p => p.ColumnName).ToArray ();
            var caseColumnNames = (log.CaseTable as SuperTable).ColumnList.Select (p => p.ColumnName).ToArray ();

            // Starts as passing. Each CheckColumnName call below tests one required name against
            // the case or event columns.
            var result = new StandardInfo () { StandardCheckOk = true };

            result.CheckColumnName (caseColumnNames, ProcureToPayStandardAttributes.PurchaseOrderLineId.Name);
            result.CheckColumnName (eventColumnNames, ProcureToPayStandardAttributes.ActivityName.Name);
            result.CheckColumnName (eventColumnNames, ProcureToPayStandardAttributes.ActivityTime.Name);
            result.CheckColumnName (eventColumnNames, ProcureToPayStandardAttributes.ExpectedOrder.Name);
            return result;
        }
    }
}
