/*
 * Defines the procure-to-pay standard's catalogue of activities as public static ValdetorActivity
 * fields. Each field pairs the event name used for matching with a display label and an
 * ExpectedOrder from 1 to 24. StandardActivitiesBase finds these fields by reflection over public
 * fields, so adding a public static ValdetorActivity field here is enough for it to be listed and
 * matched, while non-public fields or fields of other types are ignored. Activities marked
 * IsCalculated list in RequiredAttributes the columns they depend on, taken from
 * ProcureToPayStandardAttributes.
 */
namespace valdetor.Engine.Standards.ProcureToPay
{
    public class ProcureToPayStandardActivities : StandardActivitiesBase
    {
        /// <summary>
        /// Name is the key GetActivityByName compares with ==, so the incoming activity text must
        /// match it exactly, including case. ExpectedOrder 1 puts this first, and each later field
        /// here takes the next integer up to 24.
        /// </summary>
        public static readonly ValdetorActivity CreatePurchaseOrderRequisitionLine =
            new ValdetorActivity
            {
                Name = "CreatePurchaseOrderRequisitionLine",
                ExpectedOrder = 1,
                DisplayName = "Request PO Line"
            };

        public static readonly ValdetorActivity CreatePurchaseOrderLine =
            new ValdetorActivity
            {
                Name = "CreatePurchaseOrderLine",
                ExpectedOrder = 2,
                DisplayName = "Create PO Item"
            };

        public static readonly ValdetorActivity RefusePurchaseOrderLine =
           new ValdetorActivity
           {
               Name = "RefusePurchaseOrderLine",
               ExpectedOrder = 3,
               DisplayName = "Refuse PO Item"
           };

        public static readonly ValdetorActivity ApprovePurchaseOrderLine =
           new ValdetorActivity
           {
               Name = "ApprovePurchaseOrderLine",
               ExpectedOrder = 4,
               DisplayName = "Approve PO Item"
           };

        public static readonly ValdetorActivity CancelPurchaseOrderLine =
           new ValdetorActivity
           {
               Name = "CancelPurchaseOrderLine",
               ExpectedOrder = 5,
               DisplayName = "Cancel PO Item"
           };

        public static readonly ValdetorActivity ConfirmPurchaseOrderLine =
           new ValdetorActivity
           {
               Name = "ConfirmPurchaseOrderLine",
               ExpectedOrder = 6,
               DisplayName = "Confirm Purchase Order Line"
           };

        /// <summary>
        /// The header and line updates share the label "Update PO" and are both Hidden. Lookups go
        /// by Name, so the shared DisplayName does not make them collide.
        /// </summary>
        public static readonly ValdetorActivity UpdatePurchaseOrderHeader =
           new ValdetorActivity
           {
               Name = "UpdatePurchaseOrderHeader",
               ExpectedOrder = 7,
               DisplayName = "Update PO",
               Hidden = true
           };

        public static readonly ValdetorActivity UpdatePurchaseOrderLine =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderLine",
                ExpectedOrder = 8,
                DisplayName = "Update PO",
                Hidden = true
            };

        /// <summary>
        /// Calculated activity: RequiredAttributes holds ItemCost's EventName, which
        /// ValdetorAttribute builds as that attribute's Name plus "_Activity". The entry therefore
        /// names an event column, not the attribute column itself.
        /// </summary>
        public static readonly ValdetorActivity UpdatePurchaseOrderPrice =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderPrice",
                ExpectedOrder = 9,
                DisplayName = "Update PO Price",
                IsCalculated = true,
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.ItemCost.EventName }
            };

        /// <summary>
        /// Same pattern as the price update, keyed on the Quantity event column; the next four
        /// fields repeat it for item name, currency, vendor and expected delivery.
        /// </summary>
        public static readonly ValdetorActivity UpdatePurchaseOrderQuantity =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderQuantity",
                ExpectedOrder = 10,
                IsCalculated = true,
                DisplayName = "Update PO Quantity",
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.Quantity.EventName }
            };

        public static readonly ValdetorActivity UpdatePurchaseOrderItemName =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderItemName",
                ExpectedOrder = 11,
                DisplayName = "Update PO Item Name",
                IsCalculated = true,
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.ItemName.EventName }
            };

        public static readonly ValdetorActivity UpdatePurchaseOrderCurrency =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderCurrency",
                DisplayName = "Update PO Currency",
                ExpectedOrder = 12,
                IsCalculated = true,
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.Currency.EventName }
            };

        /// <summary>
        /// Its required attribute is the Vendor event column.
        /// </summary>
        public static readonly ValdetorActivity UpdatePurchaseOrderVendor =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderVendor",
                DisplayName = "Update PO Vendor",
                ExpectedOrder = 13,
                IsCalculated = true,
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.Vendor.EventName }
            };

        public static readonly ValdetorActivity UpdatePurchaseOrderExpectedDelivery =
            new ValdetorActivity
            {
                Name = "UpdatePurchaseOrderExpectedDelivery",
                DisplayName = "Update PO Expected Delivery",
                ExpectedOrder = 14,
                IsCalculated = true,
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName }
            };

        public static readonly ValdetorActivity ReceiveOrderConfirmation =
           new ValdetorActivity
           {
               Name = "ReceiveOrderConfirmation",
               ExpectedOrder = 15,
               DisplayName = "Update PO Other"
           };

        /// <summary>
        /// Calculated from the invoice document date attribute; order 16 places it between the
        /// order confirmation (15) and the receipt (17).
        /// </summary>
        public static readonly ValdetorActivity VendorInvoiceLine =
            new ValdetorActivity
            {
                Name = "VendorInvoiceLine",
                ExpectedOrder = 16,
                DisplayName = "Vendor Created Invoice",
                IsCalculated = true,
                RequiredAttributes = new string[] { ProcureToPayStandardAttributes.InvoiceDocumentDate.Name }
            };

        public static readonly ValdetorActivity ReceivePurchaseOrderLine =
           new ValdetorActivity
           {
               Name = "ReceivePurchaseOrderLine",
               ExpectedOrder = 17,
               DisplayName = "Receive PO Item"
           };

        public static readonly ValdetorActivity ReturnPurchaseOrderLine =
          new ValdetorActivity
          {
              Name = "ReturnPurchaseOrderLine",
              ExpectedOrder = 18,
              DisplayName = "Return PO Item"
          };

        public static readonly ValdetorActivity CancelReceipt =
            new ValdetorActivity
            {
                Name = "CancelReceipt",
                ExpectedOrder = 19,
                DisplayName = "Cancel Receipt"
            };

        /// <summary>
        /// Calculated from the expected delivery date attribute; order 20 places it after receipt,
        /// return and receipt cancellation and before invoice entry.
        /// </summary>
        public static readonly ValdetorActivity MissedDeliveryDateLine =
           new ValdetorActivity
           {
               Name = "MissedDeliveryDateLine",
               ExpectedOrder = 20,
               DisplayName = "Delivery Date Missed",
               IsCalculated = true,
               RequiredAttributes = new string[] { ProcureToPayStandardAttributes.ExpectedDeliveryDate.Name }
           };

        public static readonly ValdetorActivity EnterInvoiceLine =
           new ValdetorActivity
           {
               Name = "EnterInvoiceLine",
               ExpectedOrder = 21,
               DisplayName = "Enter Item Invoice"
           };

        public static readonly ValdetorActivity PostInvoiceLine =
           new ValdetorActivity
           {
               Name = "PostInvoiceLine",
               ExpectedOrder = 22,
               DisplayName = "Post Item Invoice"
           };

        /// <summary>
        /// This is the only activity in this class with IsMandatory set; the other 23 leave it at
        /// the default false.
        /// </summary>
        public static readonly ValdetorActivity ClearInvoice =
           new ValdetorActivity
           {
               Name = "ClearInvoice",
               ExpectedOrder = 23,
               DisplayName = "Clear Invoice",
               IsMandatory = true
           };

        /// <summary>
        /// Deletion carries the highest ExpectedOrder here, 24.
        /// </summary>
        public static readonly ValdetorActivity DeletePurchaseOrderLine =
            new ValdetorActivity
            {
                Name = "DeletePurchaseOrderLine",
                ExpectedOrder = 24,
                DisplayName = "Delete Purchase Order Item"
            };

        /// <summary>
        /// Delegates to the base lookup with this object's type. An unknown name never yields null:
        /// for example, "PayInvoice" gets a new ValdetorActivity with that Name and ExpectedOrder
        /// 0, so GetExpectedOrder returns 0 for it.
        /// </summary>
        public override ValdetorActivity GetActivityByName(string activityName)
        {
            return GetActivityByName(GetType(), activityName);
        }
    }
}
