/*
 * Validates that a log meets the procurement standard and reports its findings through one
 * StandardInfo that each check adds to. CheckForStandard gathers the case and event column names
 * and passes them to CheckColumnNames. It then adds an issue when date-only sorting is off, and
 * finally checks five activity names against the case view. CheckColumnNames is public and static,
 * so it can also be called directly with plain arrays of names.
 */
using valdetor.Engine.Model.Super;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.Standards.Procurement
{
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    public class StandardProcurement
    {
        /// <summary>
        /// Check whether this log passes the standard
        /// </summary>
        /// <returns></returns>
        public static StandardInfo CheckForStandard (SuperCaseView caseView)
        {
            // CaseTable and EventTable must both be SuperTable instances; otherwise an as-cast
            // gives null and the member access that follows throws NullReferenceException.
            var log = (caseView.CaseTable as SuperTable).Log;

            var eventColumns = (log.EventTable as SuperTable).ColumnList.Select (p => p.ColumnName).ToArray ();

            var result = CheckColumnNames ((log.CaseTable as SuperTable).ColumnList.Select (p => p.ColumnName).ToArray (), eventColumns);

            if (!log.UseDateOnlySorting)
            {
                result.AddIssue ("UseDateOnlySorting should be true");
            }

            // The activity checks run after the column and sorting checks, so their findings come
            // after those in the result.
            result.CheckActivityName (caseView, ProcurementStandardActivities.CreatePurchaseOrderLine.Name);
            result.CheckActivityName (caseView, ProcurementStandardActivities.VendorInvoiceLine.Name);
            result.CheckActivityName (caseView, ProcurementStandardActivities.ReceivePurchaseOrderLine.Name);
            result.CheckActivityName (caseView, ProcurementStandardActivities.UpdatePurchaseOrderLine.Name);
            result.CheckActivityName (caseView, ProcurementStandardActivities.PostInvoiceLine.Name);
            return result;
        }

        /// <summary>
        /// Names are matched with Enumerable.Contains on string arrays, so the comparison is exact
        /// and case-sensitive.
        /// </summary>
        public static StandardInfo CheckColumnNames (string[] caseColumnNames, string[] eventColumnNames)
        {
            var result = new StandardInfo () { StandardCheckOk = true };

            if (!caseColumnNames.Contains (ProcurementStandardAttributes.PurchaseOrderId) &&
                !caseColumnNames.Contains (ProcurementStandardAttributes.PurchaseOrderLineId))
            {
                result.AddIssue ("Doesn't contain PurchaseOrderId or PurchaseOrderLineId");
            }

            // PurchaseOrderId takes priority when both ids are case columns. Case columns
            // {PurchaseOrderId, PurchaseOrderLineId} require PurchaseOrderLineId among the events,
            // {PurchaseOrderLineId} alone requires PurchaseOrderId, and with neither id only the
            // issue above is recorded.
            if (caseColumnNames.Contains (ProcurementStandardAttributes.PurchaseOrderId))
            {
                result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.PurchaseOrderLineId);
            }
            else if (caseColumnNames.Contains (ProcurementStandardAttributes.PurchaseOrderLineId))
            {
                result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.PurchaseOrderId);
            }

            // The remaining eleven event columns are checked in this order, whichever id branch
            // ran.
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.ActivityName);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.ActivityTime);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.ExpectedOrder);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.Resource);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.Vendor);

            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.ItemName);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.Currency);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.Quantity);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.ItemCost);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.TotalLineValue);
            result.CheckColumnName (eventColumnNames, ProcurementStandardAttributes.IsDeleted);

            return result;
        }
    }
}
