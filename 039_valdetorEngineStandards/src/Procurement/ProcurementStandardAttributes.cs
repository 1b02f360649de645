using valdetor.Engine.Model;
using valdetor.Engine.Types;

namespace valdetor.Engine.Standards.Procurement
{
    /// <summary>
    /// Mixes const and static string fields; the static ones are mutable and cannot be used where a
    /// constant is required, such as in switch labels or attribute arguments.
    /// </summary>
    public class ProcurementStandardAttributes
    {
        #region event attributes
        /// <summary>
        /// Also a case column in the procurement check, which accepts either this or
        /// PurchaseOrderId as the case id.
        /// </summary>
        public const string PurchaseOrderLineId = "PurchaseOrderLineId";
        public const string ActivityName = "ActivityName";
        public const string ActivityTime = "ActivityTime";
        public const string Resource = "Resource";
        public const string PurchaseOrderId = "PurchaseOrderId";
        public const string InvoiceId = "InvoiceId";
        /// <summary>
        /// Required as an event column; it is meant to hold the activity's ExpectedOrder number so
        /// events with the same date can still be ordered.
        /// </summary>
        public const string ExpectedOrder = "ExpectedOrder";

        /// <summary>
        /// Event attribute - Vendor (Vendor) - deprecated
        /// </summary>
        public const string Vendor = "Vendor";
        /// <summary>
        /// Event attribute - Vendor (Extended for Activity) - deprecated
        /// </summary>
        public const string Vendor_Activity = "Vendor_Activity";

        /// <summary>
        /// Event attribute - ItemName (ItemName) - deprecated
        /// </summary>
        public const string ItemName = "ItemName";
        /// <summary>
        /// Event attribute - ItemName (Extended for Activity) - deprecated
        /// </summary>
        public const string ItemName_Activity = "ItemName_Activity";

        /// <summary>
        /// Event attribute - Currency (Currency) - deprecated
        /// </summary>
        public const string Currency = "Currency";
        /// <summary>
        /// Event attribute - Currency (Extended for Activity ) - deprecated
        /// </summary>
        public const string Currency_Activity = "Currency_Activity";

        /// <summary>
        /// Event attribute - Quantity (Quantity) - deprecated
        /// </summary>
        public const string Quantity = "Quantity";
        /// <summary>
        /// Event attribute - Quantity (Extended for Activity) - deprecated
        /// </summary>
        public const string Quantity_Activity = "Quantity_Activity";

        /// <summary>
        /// Event attribute - TotalLineValue (TotalLineValue) - deprecated
        /// </summary>
        public const string TotalLineValue = "TotalLineValue";
        /// <summary>
        /// Event attribute - TotalLineValue (Extended for Activity) - deprecated
        /// </summary>
        public const string TotalLineValue_Activity = "TotalLineValue_Activity";

        /// <summary>
        /// Event attribute - IsDeleted (IsDeleted) - deprecated
        /// </summary>
        public const string IsDeleted = "IsDeleted";
        /// <summary>
        /// Event attribute - IsDeleted (Extended for Activity) - deprecated
        /// </summary>
        public const string IsDeleted_Activity = "IsDeleted_Activity";

        /// <summary>
        /// Event attribute - ItemCost (ItemCost) - deprecated
        /// </summary>
        public const string ItemCost = "ItemCost";
        /// <summary>
        /// Event attribute - ItemCost (Extended for Activity) - deprecated
        /// </summary>
        public const string ItemCost_Activity = "ItemCost_Activity";
        #endregion event attributes

        #region common case attributes


        /// <summary>
        /// These case attribute names are static, not const, so code can reassign them at run time.
        /// </summary>
        public static string ReceivedQuantity = "ReceivedQuantity";

        public static string ReceivedPercent = "ReceivedPercent";

        public static string FullyReceivedDate = "FullyReceivedDate";

        public static string InvoicePosted = "InvoicePosted";

        /// <summary>
        /// Total line value difference compared to the original
        /// </summary>
        public static string TotalLineValueDifference = "TotalLineValueDifference";

        //## Event Attribute: TotalLineValueBase
        public const string TotalLineValueBase = "TotalLineValueBase";
        //## Event Attribute: TotalLineValue_ActivityBase
        public const string TotalLineValue_ActivityBase = "TotalLineValue_ActivityBase";
        //## Event Attribute: ItemCostBase
        public const string ItemCostBase = "ItemCostBase";
        //## Event Attribute: ItemCost_ActivityBase
        public const string ItemCost_ActivityBase = "ItemCost_ActivityBase";

        #endregion 


        #region other event attribute
        /// <summary>
        /// Unlike the plain name constants, this carries type and display metadata as an event
        /// attribute shown to the user.
        /// </summary>
        public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute
        {
            Name = "ExtractionVersion",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = false,
            DisplayFormat = DisplayFormatEnum.Unknown,
        };
        #endregion


        #region wrong created / received /posted

        //## Case Attribute: WrongCreatedQuantity
        public const string WrongCreatedQuantity = "WrongCreatedQuantity";

        //## Case Attribute: WrongReceivedQuantity
        public const string WrongReceivedQuantity = "WrongReceivedQuantity";

        //## Case Attribute: WrongPostedQuantity
        public const string WrongPostedQuantity = "WrongPostedQuantity";
        //## Case Attribute: WrongQuantityAllDifferent
        public const string WrongQuantityAllDifferent = "WrongQuantityAllDifferent";
        //## Case Attribute: HasWrongQuantity
        public const string HasWrongQuantity = "HasWrongQuantity";

        //## Case Attribute: PriceChange
        public const string PriceChange = "PriceChange";
        //## Case Attribute: PriceChanges
        public const string PriceChanges = "PriceChanges";

        //## Case Attribute: QuantityChange
        public const string QuantityChange = "QuantityChange";
        //## Case Attribute: QuantityChanges
        public const string QuantityChanges = "QuantityChanges";

        //## Case Attribute: ItemChange
        public const string ItemChange = "ItemChange";
        //## Case Attribute: ItemChanges
        public const string ItemChanges = "ItemChanges";

        //## Case Attribute: Change
        public const string Change = "Change";
        //## Case Attribute: ChangeCategory
        public const string ChangeCategory = "ChangeCategory";
        //## Case Attribute: TotalChanges
        public const string TotalChanges = "TotalChanges";

        //## Case Attribute: CreateToReceive
        public const string CreateToReceive = "CreateToReceive";

        /// <summary>
        /// No marker comment here, but these belong with the case attributes in this region.
        /// </summary>
        public const string PriceDifference = "PriceDifference";

        public const string QuantityDifference = "QuantityDifference";


        //## Case Attribute: VendorInvoiceToPostInvoice
        public const string VendorInvoiceToPostInvoice = "VendorInvoiceToPostInvoice";

        //## Case Attribute: WrongCreatedPrice
        public const string WrongCreatedPrice = "WrongCreatedPrice";
        //## Case Attribute: WrongReceivedPrice
        public const string WrongReceivedPrice = "WrongReceivedPrice";

        //## Case Attribute: WrongPostedPrice
        public const string WrongPostedPrice = "WrongPostedPrice";
        //## Case Attribute: WrongPriceAllDifferent
        public const string WrongPriceAllDifferent = "WrongPriceAllDifferent";
        //## Case Attribute: HasWrongPrice
        public const string HasWrongPrice = "HasWrongPrice";
        //## Case Attribute: HasWrongPriceOrQuantity
        public const string HasWrongPriceOrQuantity = "HasWrongPriceOrQuantity";

        /// <summary>
        /// Case attributes naming the resource for each of the three key steps.
        /// </summary>
        public const string PurchaseOrderLineCreatedBy = "PurchaseOrderLineCreatedBy";
        public const string PurchaseOrderLineReceivedBy = "PurchaseOrderLineReceivedBy";
        public const string InvoicePostedBy = "InvoicePostedBy";
        #endregion


    }
}
