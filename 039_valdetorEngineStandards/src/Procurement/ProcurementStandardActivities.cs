/*
 * Declares the procurement activity list as public static readonly ValdetorActivity fields that
 * set only Name and ExpectedOrder. ExpectedOrder runs from 1 to 18 without gaps, in declaration
 * order. DisplayName and the flags are not set here, so each keeps whatever initial value
 * ValdetorActivity gives it. StandardProcurement.CheckForStandard reads the Name of five of these
 * entries to test that those activities appear in a case view, and GetActivityByName resolves a
 * name through the shared base lookup.
 */
namespace valdetor.Engine.Standards.Procurement
{
    /// <summary>
    /// The class holds no instance state; its members are the static activity fields and the lookup
    /// override. The Name strings of CreatePurchaseOrderLine, VendorInvoiceLine,
    /// ReceivePurchaseOrderLine, UpdatePurchaseOrderLine and PostInvoiceLine feed
    /// StandardProcurement.CheckForStandard, so changing one of them changes which activity that
    /// check requires.
    /// </summary>
    public class ProcurementStandardActivities : StandardActivitiesBase
    {
        /// <summary>
        /// Standard name: CreatePurchaseOrderRequisitionLine
        /// </summary>
        public static readonly ValdetorActivity CreatePurchaseOrderRequisitionLine = new ValdetorActivity
        {
            Name = "CreatePurchaseOrderRequisitionLine",
            ExpectedOrder = 1,
        };

        /// <summary>
        /// Standard name: CreatePurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity CreatePurchaseOrderLine = new ValdetorActivity
        {
            Name = "CreatePurchaseOrderLine",
            ExpectedOrder = 2,
        };

        /// <summary>
        /// Standard name: RefusePurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity RefusePurchaseOrderLine = new ValdetorActivity
        {
            Name = "RefusePurchaseOrderLine",
            ExpectedOrder = 3,
        };

        /// <summary>
        /// Standard name: DeletePurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity DeletePurchaseOrderLine = new ValdetorActivity
        {
            Name = "DeletePurchaseOrderLine",
            ExpectedOrder = 4,
        };

        /// <summary>
        /// Standard name: ApprovePurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity ApprovePurchaseOrderLine = new ValdetorActivity
        {
            Name = "ApprovePurchaseOrderLine",
            ExpectedOrder = 5,
        };

        /// <summary>
        /// Standard name: CancelPurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity CancelPurchaseOrderLine = new ValdetorActivity
        {
            Name = "CancelPurchaseOrderLine",
            ExpectedOrder = 6,
        };

        /// <summary>
        /// Standard name: UpdatePurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity UpdatePurchaseOrderLine = new ValdetorActivity
        {
            Name = "UpdatePurchaseOrderLine",
            ExpectedOrder = 7,
        };

        /// <summary>
        /// Standard name: UpdatePrice
        /// </summary>
        public static readonly ValdetorActivity UpdatePrice = new ValdetorActivity
        {
            Name = "UpdatePrice",
            ExpectedOrder = 8,
        };

        /// <summary>
        /// Standard name: UpdateQuantity
        /// </summary>
        public static readonly ValdetorActivity UpdateQuantity = new ValdetorActivity
        {
            Name = "UpdateQuantity",
            ExpectedOrder = 9,
        };

        /// <summary>
        /// Standard name: UpdateItemName
        /// </summary>
        public static readonly ValdetorActivity UpdateItemName = new ValdetorActivity
        {
            Name = "UpdateItemName",
            ExpectedOrder = 10,
        };

        /// <summary>
        /// Standard name: UpdateCurrency
        /// </summary>
        public static readonly ValdetorActivity UpdateCurrency = new ValdetorActivity
        {
            Name = "UpdateCurrency",
            ExpectedOrder = 11,
        };

        /// <summary>
        /// Standard name: UpdateOther
        /// </summary>
        public static readonly ValdetorActivity UpdateOther = new ValdetorActivity
        {
            Name = "UpdateOther",
            ExpectedOrder = 12,
        };

        /// <summary>
        /// Standard name: ReceiveOrderConfirmation
        /// </summary>
        public static readonly ValdetorActivity ReceiveOrderConfirmation = new ValdetorActivity
        {
            Name = "ReceiveOrderConfirmation",
            ExpectedOrder = 13,
        };

        /// <summary>
        /// Standard name: VendorInvoiceLine
        /// </summary>
        public static readonly ValdetorActivity VendorInvoiceLine = new ValdetorActivity
        {
            Name = "VendorInvoiceLine",
            ExpectedOrder = 14,
        };

        /// <summary>
        /// Standard name: ReceivePurchaseOrderLine
        /// </summary>
        public static readonly ValdetorActivity ReceivePurchaseOrderLine = new ValdetorActivity
        {
            Name = "ReceivePurchaseOrderLine",
            ExpectedOrder = 15,
        };

        /// <summary>
        /// Standard name: MissedDeliveryDateLine
        /// </summary>
        public static readonly ValdetorActivity MissedDeliveryDateLine = new ValdetorActivity
        {
            Name = "MissedDeliveryDateLine",
            ExpectedOrder = 16,
        };

        /// <summary>
        /// Standard name: EnterInvoiceLine
        /// </summary>
        public static readonly ValdetorActivity EnterInvoiceLine = new ValdetorActivity
        {
            Name = "EnterInvoiceLine",
            ExpectedOrder = 17,
        };

        /// <summary>
        /// Standard name: PostInvoiceLine
        /// </summary>
        public static readonly ValdetorActivity PostInvoiceLine = new ValdetorActivity
        {
            Name = "PostInvoiceLine",
            ExpectedOrder = 18,
        };

        /// <summary>
        /// Lets code holding a StandardActivitiesBase reference resolve names against this
        /// procurement list. The matching rules, and the result for a name that is not listed here,
        /// come from the base overload that takes a Type.
        /// </summary>
        public override ValdetorActivity GetActivityByName(string activityName)
        {
            // GetType() is the runtime type, so a subclass would be searched instead of this
            // class. Each field here has the same name as its Name value, for example UpdatePrice,
            // so a lookup keyed on either one finds the same entry.
            return GetActivityByName(GetType(), activityName);
        }
    }
}
