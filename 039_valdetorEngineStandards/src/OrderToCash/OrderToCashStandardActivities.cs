/*
 * Declares the order-to-cash activity list as public static readonly ValdetorActivity fields, each
 * giving a Name, a DisplayName and an ExpectedOrder, plus optional IsMandatory, Hidden,
 * IsCalculated or RequiredAttributes settings. The fields are set up in declaration order by the
 * type's static initialisation. Their ExpectedOrder values run 1 to 15 for the sales order entries
 * and 17 to 25 for the invoice entries, so 16 is not used here. IsMandatory is set true on
 * CreateSalesOrderLine, ShipSalesOrderLine, CreateInvoiceLine and ClearInvoice, and Hidden on
 * UpdateSalesOrderLine and UpdateInvoiceLine. Name lookup goes through GetActivityByName, which
 * hands the work to the base class together with this class's runtime type.
 */
namespace valdetor.Engine.Standards.OrderToCash
{
    /// <summary>
    /// Some flags are set only on some activities; where a flag is not set, its default from
    /// ValdetorActivity applies.
    /// </summary>
    public class OrderToCashStandardActivities : StandardActivitiesBase
    {
        /// <summary>
        /// Standard name: CreateSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity CreateSalesOrderLine = new ValdetorActivity
        {
            Name = "CreateSalesOrderLine",
            DisplayName = "Create Sales Order Line",
            ExpectedOrder = 1,
            IsMandatory = true,
        };

        /// <summary>
        /// Standard name: UpdateSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity UpdateSalesOrderLine = new ValdetorActivity
        {
            Name = "UpdateSalesOrderLine",
            DisplayName = "Update Sales Order Line",
            ExpectedOrder = 2,
            IsMandatory = false,
            Hidden = true,
        };

        /// <summary>
        /// Standard name: UpdateSalesOrderItem
        /// </summary>
        public static readonly ValdetorActivity UpdateSalesOrderItem = new ValdetorActivity
        {
            Name = "UpdateSalesOrderItem",
            DisplayName = "Update Sales Order Item",
            ExpectedOrder = 3,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateSalesOrderQuantity
        /// </summary>
        public static readonly ValdetorActivity UpdateSalesOrderQuantity = new ValdetorActivity
        {
            Name = "UpdateSalesOrderQuantity",
            DisplayName = "Update Sales Order Quantity",
            ExpectedOrder = 4,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateSalesOrderValue
        /// </summary>
        public static readonly ValdetorActivity UpdateSalesOrderValue = new ValdetorActivity
        {
            Name = "UpdateSalesOrderValue",
            DisplayName = "Update Sales Order Value",
            ExpectedOrder = 5,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateSalesOrderCurrency
        /// </summary>
        public static readonly ValdetorActivity UpdateSalesOrderCurrency = new ValdetorActivity
        {
            Name = "UpdateSalesOrderCurrency",
            DisplayName = "Update Sales Order Currency",
            ExpectedOrder = 6,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateRequestedDeliveryDate
        /// </summary>
        public static readonly ValdetorActivity UpdateRequestedDeliveryDate = new ValdetorActivity
        {
            Name = "UpdateRequestedDeliveryDate",
            DisplayName = "Update Requested Delivery Date",
            ExpectedOrder = 7,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateEstimatedShippingDate
        /// </summary>
        public static readonly ValdetorActivity UpdateEstimatedShippingDate = new ValdetorActivity
        {
            Name = "UpdateEstimatedShippingDate",
            DisplayName = "Update Estimated Shipping Date",
            ExpectedOrder = 8,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateEstimatedDeliveryDate
        /// </summary>
        public static readonly ValdetorActivity UpdateEstimatedDeliveryDate = new ValdetorActivity
        {
            Name = "UpdateEstimatedDeliveryDate",
            DisplayName = "Update Estimated Delivery Date",
            ExpectedOrder = 9,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: DeleteSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity DeleteSalesOrderLine = new ValdetorActivity
        {
            Name = "DeleteSalesOrderLine",
            DisplayName = "Delete Sales Order Line",
            ExpectedOrder = 10,
        };

        /// <summary>
        /// Standard name: ConfirmSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity ConfirmSalesOrderLine = new ValdetorActivity
        {
            Name = "ConfirmSalesOrderLine",
            DisplayName = "Confirm Sales Order Line",
            ExpectedOrder = 11,
        };

        /// <summary>
        /// Standard name: RejectSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity RejectSalesOrderLine = new ValdetorActivity
        {
            Name = "RejectSalesOrderLine",
            DisplayName = "Reject Sales Order Line",
            ExpectedOrder = 12,
        };

        /// <summary>
        /// Standard name: CancelSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity CancelSalesOrderLine = new ValdetorActivity
        {
            Name = "CancelSalesOrderLine",
            DisplayName = "Cancel Sales OrderLine",
            ExpectedOrder = 13,
            IsCalculated = true,
            RequiredAttributes = [],
        };

        /// <summary>
        /// Standard name: ShipSalesOrderLine
        /// </summary>
        public static readonly ValdetorActivity ShipSalesOrderLine = new ValdetorActivity
        {
            Name = "ShipSalesOrderLine",
            DisplayName = "Ship Sales Order Line",
            ExpectedOrder = 14,
            IsMandatory = true,
        };

        /// <summary>
        /// Standard name: MissedShippingDate
        /// </summary>
        public static readonly ValdetorActivity MissedShippingDate = new ValdetorActivity
        {
            Name = "MissedShippingDate",
            DisplayName = "Missed Shipping Date",
            ExpectedOrder = 15,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: CreateInvoiceLine
        /// </summary>
        public static readonly ValdetorActivity CreateInvoiceLine = new ValdetorActivity
        {
            Name = "CreateInvoiceLine",
            DisplayName = "Create Invoice Line",
            ExpectedOrder = 17,
            IsMandatory = true,
        };

        /// <summary>
        /// Standard name: SendInvoiceLine
        /// </summary>
        public static readonly ValdetorActivity SendInvoiceLine = new ValdetorActivity
        {
            Name = "SendInvoiceLine",
            DisplayName = "Send Invoice Line",
            ExpectedOrder = 18,
        };

        /// <summary>
        /// Standard name: UpdateInvoiceLine
        /// </summary>
        public static readonly ValdetorActivity UpdateInvoiceLine = new ValdetorActivity
        {
            Name = "UpdateInvoiceLine",
            DisplayName = "Update Invoice Line",
            ExpectedOrder = 19,
            Hidden = true,
        };

        /// <summary>
        /// Standard name: UpdateInvoiceItem
        /// </summary>
        public static readonly ValdetorActivity UpdateInvoiceItem = new ValdetorActivity
        {
            Name = "UpdateInvoiceItem",
            DisplayName = "Update Invoice Item",
            ExpectedOrder = 20,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateInvoiceQuantity
        /// </summary>
        public static readonly ValdetorActivity UpdateInvoiceQuantity = new ValdetorActivity
        {
            Name = "UpdateInvoiceQuantity",
            DisplayName = "Update Invoice Quantity",
            ExpectedOrder = 21,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateInvoiceValue
        /// </summary>
        public static readonly ValdetorActivity UpdateInvoiceValue = new ValdetorActivity
        {
            Name = "UpdateInvoiceValue",
            DisplayName = "Update Invoice Value",
            ExpectedOrder = 22,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: UpdateInvoiceCurrency
        /// </summary>
        public static readonly ValdetorActivity UpdateInvoiceCurrency = new ValdetorActivity
        {
            Name = "UpdateInvoiceCurrency",
            DisplayName = "Update Invoice Currency",
            ExpectedOrder = 23,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: InvoiceDueDateMissed
        /// </summary>
        public static readonly ValdetorActivity InvoiceDueDateMissed = new ValdetorActivity
        {
            Name = "InvoiceDueDateMissed",
            DisplayName = "Invoice DueDate Missed",
            ExpectedOrder = 24,
            IsCalculated = true,
        };

        /// <summary>
        /// Standard name: ClearInvoice
        /// </summary>
        public static readonly ValdetorActivity ClearInvoice = new ValdetorActivity
        {
            Name = "ClearInvoice",
            DisplayName = "Clear Invoice",
            ExpectedOrder = 25,
            IsMandatory = true,
        };

        /// <summary>
        /// Lets code holding a StandardActivitiesBase reference resolve names against this
        /// order-to-cash list. The matching rules, and the result for a name that is not listed
        /// here, come from the base overload that takes a Type.
        /// </summary>
        public override ValdetorActivity GetActivityByName(string activityName)
        {
            // GetType() returns the runtime type, so if a class derives from this one, that
            // derived type is searched instead of OrderToCashStandardActivities. Each field here
            // has the same name as its Name value, so a lookup keyed on either one finds the same
            // entry, for example "ShipSalesOrderLine".
            return GetActivityByName(GetType(), activityName);
        }
    }
}
