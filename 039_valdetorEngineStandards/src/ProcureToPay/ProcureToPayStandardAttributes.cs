/*
 * Declares the procure-to-pay attribute catalogue as static ValdetorAttribute fields and answers
 * two queries over it. Each field carries a column key in Name, a label in DisplayName, a data
 * type, a case or event tag, flags and a display format. GetMandatoryAttributes asks
 * StandardAttributesHelper for the attributes of the runtime type and keeps those whose
 * IsMandatory is true. GetColumnDisplayName asks the same helper for a match by name first, then
 * by event name, and returns null when neither matches. Each field object is created once, during
 * static initialization of the class, and is shared by every caller; both queries pass
 * this.GetType(), so an instance of a subclass is looked up through its own type.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System;
using System.Linq;

namespace valdetor.Engine.Standards.ProcureToPay
{
    /// <summary>
    /// Catalogue of purchase-to-payment attributes. Each field is a static ValdetorAttribute found
    /// by the helper through the class type, so adding a field here is enough to make it visible to
    /// the mandatory list and the display-name lookup. The Name values are the column keys and
    /// should stay unique across the class, since lookups go by name.
    /// </summary>
    public class ProcureToPayStandardAttributes : StandardAttributesBase
    {
        #region Mandatory

        /// <summary>
        /// PO_Line_ID is a compile-time constant, so its text is copied into every assembly that
        /// reads it. Changing the key therefore means rebuilding those callers as well as editing
        /// this line, which also feeds the Name of the field below.
        /// </summary>
        public const string PO_Line_ID = "PurchaseOrderLineId";
        /// <summary>
        /// Mandatory key attribute tagged CaseAttribute, unlike the Both-tagged purchase order
        /// fields that follow. It sets no IsCaseRepresentative, so that property keeps the
        /// ValdetorAttribute default. When the helper's name lookup returns this field,
        /// GetColumnDisplayName("PurchaseOrderLineId") yields "Purchase Order Line ID".
        /// </summary>
        public static readonly ValdetorAttribute PurchaseOrderLineId = new ValdetorAttribute()
        {
            Name = PO_Line_ID,
            DisplayName = "Purchase Order Line ID",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.String,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// The const and the field share one key. Code that compares against ActivityName_Name and
        /// code that reads ActivityName.Name cannot drift apart, because Name is assigned from this
        /// constant rather than from a second literal.
        /// </summary>
        public const string ActivityName_Name = "ActivityName";
        /// <summary>
        /// Mandatory string event attribute paired with DisplayFormatEnum.Unknown. Every
        /// String-typed attribute in this class uses that same format, so a new string field that
        /// follows the pattern should use it too.
        /// </summary>
        public static readonly ValdetorAttribute ActivityName = new ValdetorAttribute()
        {
            Name = ActivityName_Name,
            DisplayName = "Activity Name",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Constant key for the activity timestamp column. Being const, it can be used in switch
        /// cases and attribute arguments, which the static readonly field below cannot.
        /// </summary>
        public const string ActivityTime_Name = "ActivityTime";
        /// <summary>
        /// Mandatory DateTime event attribute and the only field in the class shown with
        /// DateAndTime. The other dates here, such as InvoiceDocumentDate and the Fully*Date
        /// fields, use LongDate instead.
        /// </summary>
        public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute()
        {
            Name = ActivityTime_Name,
            DisplayName = "Activity Time",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.DateTime,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.DateAndTime
        };

        /// <summary>
        /// Constant key for the purchase order identifier. Its const name uses an _ID suffix rather
        /// than the _Name suffix most other constants here use, so callers must look it up under
        /// PurchaseOrder_ID.
        /// </summary>
        public const string PurchaseOrder_ID = "PurchaseOrderId";
        /// <summary>
        /// Mandatory, case-representative and tagged Both. The same three settings recur on
        /// ItemName, ItemCost, TotalLineValue, Quantity, Vendor and PurchaseOrderCreatedBy.
        /// InvoiceDocumentDate pairs mandatory and case-representative with EventAttribute instead.
        /// </summary>
        public static readonly ValdetorAttribute PurchaseOrderId = new ValdetorAttribute()
        {
            Name = PurchaseOrder_ID,
            DisplayName = "Purchase Order ID",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Item_Name and the field ItemName differ only by an underscore. The const holds the bare
        /// key text, while the field holds the whole attribute whose Name is that text.
        /// </summary>
        public const string Item_Name = "ItemName";
        /// <summary>
        /// Name is the lookup key for both queries. Two fields sharing "ItemName" would make
        /// GetColumnDisplayName depend on which one the helper returns, so the uniqueness rule in
        /// the class summary covers every Name here, including those written as literals.
        /// </summary>
        public static readonly ValdetorAttribute ItemName = new ValdetorAttribute()
        {
            Name = Item_Name,
            DisplayName = "Item Name",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        
        /// <summary>
        /// Constant key for the item cost column, reused as Name below.
        /// </summary>
        public const string Item_Cost = "ItemCost";
        /// <summary>
        /// Double shown with Currency. ItemCostBase further down has the same data type and format
        /// but is derived and not mandatory, so only this one is counted by GetMandatoryAttributes.
        /// </summary>
        public static readonly ValdetorAttribute ItemCost = new ValdetorAttribute()
        {
            Name = Item_Cost,
            DisplayName = "Item Cost",
            Type = AttributeType.Both,
            DataType = TypeEnum.Double,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Constant key for the total line value column.
        /// </summary>
        public const string TotalLineValue_Name = "TotalLineValue";
        /// <summary>
        /// The only mandatory field that sets IsDerived explicitly, and it sets it to false; the
        /// other mandatory fields leave it at the default. TotalLineValueBase is a separate derived
        /// Double with Currency format, tagged CaseAttribute rather than Both.
        /// </summary>
        public static readonly ValdetorAttribute TotalLineValue = new ValdetorAttribute()
        {
            Name = TotalLineValue_Name,
            DisplayName = "Total Line Value",
            Type = AttributeType.Both,
            DataType = TypeEnum.Double,
            IsDerived = false,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Constant key "Quantity"; the label differs from the key, see below.
        /// </summary>
        public const string Quantity_Name = "Quantity";
        /// <summary>
        /// DisplayName "Item Quantity" differs from the key, so a name match on "Quantity" makes
        /// GetColumnDisplayName return "Item Quantity". Stored as Double, so a value such as 2.5
        /// fits; it is shown with Number2.
        /// </summary>
        public static readonly ValdetorAttribute Quantity = new ValdetorAttribute()
        {
            Name = Quantity_Name,
            DisplayName = "Item Quantity",
            Type = AttributeType.Both,
            DataType = TypeEnum.Double,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Constant key for the vendor column.
        /// </summary>
        public const string Vendor_Name = "Vendor";
        /// <summary>
        /// Name and DisplayName are both "Vendor", so a display lookup for this column returns the
        /// key text unchanged. VendorRegion is a separate, non-mandatory key.
        /// </summary>
        public static readonly ValdetorAttribute Vendor = new ValdetorAttribute()
        {
            Name = Vendor_Name,
            DisplayName = "Vendor",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Constant key for the invoice document date column.
        /// </summary>
        public const string InvoiceDocumentDate_Name = "InvoiceDocumentDate";
        /// <summary>
        /// The only EventAttribute in the class with IsCaseRepresentative true; every other event
        /// attribute sets it false or leaves it unset. It is mandatory and shown with LongDate.
        /// </summary>
        public static readonly ValdetorAttribute InvoiceDocumentDate = new ValdetorAttribute()
        {
            Name = InvoiceDocumentDate_Name,
            DisplayName = "Invoice Document Date",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.DateTime,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        /// <summary>
        /// Constant key for the purchase order creator column.
        /// </summary>
        public const string PurchaseOrderCreatedBy_Name = "PurchaseOrderCreatedBy";
        /// <summary>
        /// Mandatory Both-tagged string. PurchaseOrderLineCreatedBy below is a distinct, derived
        /// CaseAttribute with its own key, so the two are matched independently by the lookups.
        /// </summary>
        public static readonly ValdetorAttribute PurchaseOrderCreatedBy = new ValdetorAttribute()
        {
            Name = PurchaseOrderCreatedBy_Name,
            DisplayName = "Purchase Order Created By",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Has no companion const, so other code reaches the key only through
        /// SystemNameVersion.Name. It sits in the Mandatory region but sets IsMandatory false; the
        /// region markers have no effect, and the IsMandatory filter leaves this field out.
        /// </summary>
        public static readonly ValdetorAttribute SystemNameVersion = new ValdetorAttribute()
        {
            Name = "SystemNameVersion",
            DisplayName = "System Name Version",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Sets IsHidden false explicitly, while SystemNameVersion and ProcessName set it true.
        /// This differs from its neighbour despite both being version strings. It is also not
        /// mandatory although placed in the Mandatory region.
        /// </summary>
        public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute()
        {
            Name = "ExtractionVersion",
            DisplayName = "Extraction Version",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsHidden = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Constant key for the process name column.
        /// </summary>
        public const string Process_Name = "ProcessName";
        /// <summary>
        /// Hidden and not mandatory. The IsMandatory filter skips it even though it appears in the
        /// Mandatory region.
        /// </summary>
        public static readonly ValdetorAttribute ProcessName = new ValdetorAttribute()
        {
            Name = Process_Name,
            DisplayName = "Process Name",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Constant key for the resource column.
        /// </summary>
        public const string Resource_Name = "Resource";
        /// <summary>
        /// Not mandatory and sets no IsHidden, so its visibility comes from the ValdetorAttribute
        /// default rather than from this initializer.
        /// </summary>
        public static readonly ValdetorAttribute Resource = new ValdetorAttribute()
        {
            Name = Resource_Name,
            DisplayName = "Resource",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        #endregion

        #region UserDefined

        /// <summary>
        /// First entry of the UserDefined region. Every field in this region sets IsMandatory
        /// false, so none is returned by GetMandatoryAttributes; making one required means flipping
        /// its flag, because moving it into another region changes nothing.
        /// </summary>
        public const string PaymentTerms_Name = "PaymentTerms";
        /// <summary>
        /// Both-tagged, case-representative string, the pattern most UserDefined descriptive fields
        /// share.
        /// </summary>
        public static readonly ValdetorAttribute PaymentTerms = new ValdetorAttribute()
        {
            Name = PaymentTerms_Name,
            DisplayName = "Payment Terms",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Constant key "Currency". It matches the spelling of DisplayFormatEnum.Currency only by
        /// coincidence of text: this attribute is a string column, while the enum value is a
        /// display format used by the amount fields.
        /// </summary>
        public const string Currency_Name = "Currency";
        /// <summary>
        /// Case-representative string. CurrencyChanges further down is a separate derived Int32
        /// key, not a view of this field.
        /// </summary>
        public static readonly ValdetorAttribute Currency = new ValdetorAttribute()
        {
            Name = Currency_Name,
            DisplayName = "Currency",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Event-level string with IsCaseRepresentative set false explicitly. The key exists only
        /// as a literal here.
        /// </summary>
        public static readonly ValdetorAttribute PackingSlipId = new ValdetorAttribute()
        {
            Name = "PackingSlipId",
            DisplayName = "Packing Slip Id",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Constant key for the expected delivery date column.
        /// </summary>
        public const string ExpectedDeliveryDate_Name = "ExpectedDeliveryDate";
        /// <summary>
        /// DateTime shown with LongDate and tagged Both. ExpectedDeliveryDateFirst,
        /// ExpectedDeliveryDateLast, ExpectedDeliveryDateDifference and ExpectedDeliveryDateChanges
        /// are independent entries with their own keys, each needing its own field.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedDeliveryDate = new ValdetorAttribute()
        {
            Name = ExpectedDeliveryDate_Name,
            DisplayName = "Expected Delivery Date",
            Type = AttributeType.Both,
            DataType = TypeEnum.DateTime,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        /// <summary>
        /// Event-level string with no const; the key "InvoiceId" lives only in this initializer.
        /// </summary>
        public static readonly ValdetorAttribute InvoiceId = new ValdetorAttribute()
        {
            Name = "InvoiceId",
            DisplayName = "Invoice Id",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };


        /// <summary>
        /// Boolean shown with YesNo and tagged Both. IsCancelled in the derived region is a
        /// separate Boolean key, tagged CaseAttribute.
        /// </summary>
        public static readonly ValdetorAttribute IsDeleted = new ValdetorAttribute()
        {
            Name = "IsDeleted",
            DisplayName = "Is Deleted",
            Type = AttributeType.Both,
            DataType = TypeEnum.Boolean,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Event-level status string whose key exists only as a literal. DocumentStatus below has a
        /// const, while this one does not.
        /// </summary>
        public static readonly ValdetorAttribute PurchaseOrderStatus = new ValdetorAttribute()
        {
            Name = "PurchaseOrderStatus",
            DisplayName = "Purchase Order Status",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// The const is named Document_Status, not DocumentStatus_Name, so callers looking for the
        /// key under the usual suffix will not find it.
        /// </summary>
        public const string Document_Status = "DocumentStatus";
        /// <summary>
        /// Event-level string, not case-representative, sharing its settings with
        /// PurchaseOrderStatus.
        /// </summary>
        public static readonly ValdetorAttribute DocumentStatus = new ValdetorAttribute()
        {
            Name = Document_Status,
            DisplayName = "Document Status",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Both-tagged, case-representative string, keyed by the literal "Department".
        /// </summary>
        public static readonly ValdetorAttribute Department = new ValdetorAttribute()
        {
            Name = "Department",
            DisplayName = "Department",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// VendorRegion and Region below are two separate keys. A column named "Region" never
        /// resolves to this field by name.
        /// </summary>
        public static readonly ValdetorAttribute VendorRegion = new ValdetorAttribute()
        {
            Name = "VendorRegion",
            DisplayName = "Vendor Region",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Generic region key, independent of VendorRegion.
        /// </summary>
        public static readonly ValdetorAttribute Region = new ValdetorAttribute()
        {
            Name = "Region",
            DisplayName = "Region",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Both-tagged, case-representative string keyed "ItemType".
        /// </summary>
        public static readonly ValdetorAttribute ItemType = new ValdetorAttribute()
        {
            Name = "ItemType",
            DisplayName = "Item Type",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Both-tagged, case-representative string keyed "Company".
        /// </summary>
        public static readonly ValdetorAttribute Company = new ValdetorAttribute()
        {
            Name = "Company",
            DisplayName = "Company",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Tax, Freight and MiscCharges share every setting except Name and DisplayName: Double,
        /// EventAttribute, not case-representative, shown as Currency.
        /// </summary>
        public static readonly ValdetorAttribute Tax = new ValdetorAttribute()
        {
            Name = "Tax",
            DisplayName = "Tax",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.Double,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Same settings as Tax, with its own key.
        /// </summary>
        public static readonly ValdetorAttribute Freight = new ValdetorAttribute()
        {
            Name = "Freight",
            DisplayName = "Freight",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.Double,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Key "MiscCharges" maps to the label "Misc Charges", so the display lookup adds a space
        /// that the key lacks.
        /// </summary>
        public static readonly ValdetorAttribute MiscCharges = new ValdetorAttribute()
        {
            Name = "MiscCharges",
            DisplayName = "Misc Charges",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.Double,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Event-level string keyed "ReceiptId", last of the UserDefined entries.
        /// </summary>
        public static readonly ValdetorAttribute ReceiptId = new ValdetorAttribute()
        {
            Name = "ReceiptId",
            DisplayName = "Receipt Id",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        #endregion

        #region Derived Event Attributes

        /// <summary>
        /// First derived event attribute: Int32 shown with Number2, with IsHidden set false
        /// explicitly. Like the rest of the derived regions it sets IsDerived true, which separates
        /// it from the raw columns above.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedOrder = new ValdetorAttribute()
        {
            Name = "ExpectedOrder",
            DisplayName= "Expected Order",
            DataType = TypeEnum.Int32,
            Type = AttributeType.EventAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsHidden =  false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Double tagged Both, the base-currency counterpart in name to ItemCost. It is not
        /// mandatory, so it never appears in GetMandatoryAttributes' result.
        /// </summary>
        public static readonly ValdetorAttribute ItemCostBase = new ValdetorAttribute()
        {
            Name = "ItemCostBase",
            DisplayName = "Item Cost in Base Currency",
            DataType = TypeEnum.Double,
            Type = AttributeType.Both,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        #endregion

        #region Derived Case Attributes

        /// <summary>
        /// First of six Int32 "Changes" counters: PriceChanges, QuantityChanges, ItemChanges,
        /// CurrencyChanges, ExpectedDeliveryDateChanges and TotalChanges. All are CaseAttribute,
        /// derived and shown with Number2.
        /// </summary>
        public static readonly ValdetorAttribute PriceChanges = new ValdetorAttribute()
        {
            Name = "PriceChanges",
            DisplayName = "Price Changes",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Int32 counter keyed "QuantityChanges", same settings as PriceChanges.
        /// </summary>
        public static readonly ValdetorAttribute QuantityChanges = new ValdetorAttribute()
        {
            Name = "QuantityChanges",
            DisplayName = "Quantity Changes",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Key "ItemChanges" is labelled "Item Name Changes", so the label names a column the key
        /// abbreviates.
        /// </summary>
        public static readonly ValdetorAttribute ItemChanges = new ValdetorAttribute()
        {
            Name = "ItemChanges",
            DisplayName = "Item Name Changes",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Int32 counter keyed "CurrencyChanges"; not tied to the Currency field by any
        /// shown code.
        /// </summary>
        public static readonly ValdetorAttribute CurrencyChanges = new ValdetorAttribute()
        {
            Name = "CurrencyChanges",
            DisplayName = "Currency Changes",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Int32 counter keyed "ExpectedDeliveryDateChanges", separate from the
        /// DaysToExpectedDeliveryChange durations further down.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedDeliveryDateChanges = new ValdetorAttribute()
        {
            Name = "ExpectedDeliveryDateChanges",
            DisplayName = "Expected Delivery Date Changes",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Int32 counter keyed "TotalChanges", with the same flags and format as the other
        /// counters.
        /// </summary>
        public static readonly ValdetorAttribute TotalChanges= new ValdetorAttribute()
        {
            Name = "TotalChanges",
            DisplayName = "Total Changes",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Boolean shown with YesNo. It is case-level, unlike IsDeleted, which is tagged
        /// Both.
        /// </summary>
        public static readonly ValdetorAttribute IsCancelled = new ValdetorAttribute()
        {
            Name = "IsCancelled",
            DisplayName = "Is Cancelled",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived case string with the abbreviated label "PO Line Created By". It is distinct from
        /// the mandatory PurchaseOrderCreatedBy key.
        /// </summary>
        public static readonly ValdetorAttribute PurchaseOrderLineCreatedBy = new ValdetorAttribute()
        {
            Name = "PurchaseOrderLineCreatedBy",
            DisplayName = "PO Line Created By",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// First of the IsFully* Booleans: IsFullyReceived, IsFullyEntered, IsFullyPosted,
        /// IsFullyInvoiced and, further down, IsFullyCleared. Each has a matching *Date field keyed
        /// separately.
        /// </summary>
        public static readonly ValdetorAttribute IsFullyReceived = new ValdetorAttribute()
        {
            Name = "IsFullyReceived",
            DisplayName = "Is Fully Received",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived case Boolean; its date partner is FullyEnteredDate.
        /// </summary>
        public static readonly ValdetorAttribute IsFullyEntered = new ValdetorAttribute()
        {
            Name = "IsFullyEntered",
            DisplayName = "Is Fully Entered",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived case Boolean; its date partner is FullyPostedDate.
        /// </summary>
        public static readonly ValdetorAttribute IsFullyPosted = new ValdetorAttribute()
        {
            Name = "IsFullyPosted",
            DisplayName = "Is Fully Posted",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived case Boolean; its date partner is FullyInvoicedDate.
        /// </summary>
        public static readonly ValdetorAttribute IsFullyInvoiced = new ValdetorAttribute()
        {
            Name = "IsFullyInvoiced",
            DisplayName = "Is Fully Invoiced",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };


        /// <summary>
        /// Label "Date Fully Received" puts "Date" first. FullyClearedDate further down uses "Fully
        /// Cleared Date" instead, so labels do not share one pattern.
        /// </summary>
        public static readonly ValdetorAttribute FullyReceivedDate = new ValdetorAttribute()
        {
            Name = "FullyReceivedDate",
            DisplayName = "Date Fully Received",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        /// <summary>
        /// Derived case DateTime shown with LongDate.
        /// </summary>
        public static readonly ValdetorAttribute FullyEnteredDate = new ValdetorAttribute()
        {
            Name = "FullyEnteredDate",
            DisplayName = "Date Fully Entered",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        /// <summary>
        /// Derived case DateTime shown with LongDate.
        /// </summary>
        public static readonly ValdetorAttribute FullyPostedDate = new ValdetorAttribute()
        {
            Name = "FullyPostedDate",
            DisplayName = "Date Fully Posted",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        /// <summary>
        /// Derived case DateTime shown with LongDate.
        /// </summary>
        public static readonly ValdetorAttribute FullyInvoicedDate = new ValdetorAttribute()
        {
            Name = "FullyInvoicedDate",
            DisplayName = "Date Fully Invoiced",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        /// <summary>
        /// DeliveryTimeliness is Int32, while DeliveryTimelinessFirst and DeliveryTimelinessLast
        /// further down are TimeSpan. Code that reads these by key must not assume the three share
        /// a type.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimeliness = new ValdetorAttribute()
        {
            Name = "DeliveryTimeliness",
            DisplayName = "Delivery Timeliness",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// The key "3WayMatchTypePrice" starts with a digit, which a C# identifier cannot, so the
        /// field is ThreeWayMatchTypePrice. Lookups must pass the digit form, and searching the
        /// code for the field name will not find the key.
        /// </summary>
        public static readonly ValdetorAttribute ThreeWayMatchTypePrice = new ValdetorAttribute()
        {
            Name = "3WayMatchTypePrice",
            DisplayName = "3-Way Match Category - Price",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Same digit-first key rule as the price category. A column named
        /// "ThreeWayMatchTypeQuantity" would not match this field by name.
        /// </summary>
        public static readonly ValdetorAttribute ThreeWayMatchTypeQuantity = new ValdetorAttribute()
        {
            Name = "3WayMatchTypeQuantity",
            DisplayName = "3-Way Match Category - Quantity",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// The label contains an en dash, a non-ASCII character, while the category labels above
        /// use a plain hyphen. Text comparisons or encodings that handle labels must cope with
        /// both.
        /// </summary>
        public static readonly ValdetorAttribute ThreeWayMatchPriceDifference = new ValdetorAttribute()
        {
            Name = "3WayMatchPriceDifference",
            DisplayName = "3-Way Match – Price Difference",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Derived Double keyed "3WayMatchQuantityDifference"; its label uses the same en dash as
        /// the price difference.
        /// </summary>
        public static readonly ValdetorAttribute ThreeWayMatchQuantityDifference = new ValdetorAttribute()
        {
            Name = "3WayMatchQuantityDifference",
            DisplayName = "3-Way Match – Quantity Difference",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// First of seven TimeSpan durations between milestones, all CaseAttribute, derived and
        /// shown with the TimeSpan format. Each has its own key, so adding a new interval means
        /// adding a new field.
        /// </summary>
        public static readonly ValdetorAttribute CreatedToFullyInvoiced = new ValdetorAttribute()
        {
            Name = "CreatedToFullyInvoiced",
            DisplayName = "Duration: Created to Fully Invoiced",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "CreatedToFullyCleared"; the matching milestone fields are IsFullyCleared
        /// and FullyClearedDate further down.
        /// </summary>
        public static readonly ValdetorAttribute CreatedToFullyCleared = new ValdetorAttribute()
        {
            Name = "CreatedToFullyCleared",
            DisplayName = "Duration: Created to Fully Cleared",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "CreatedToFullyReceived", same settings as its neighbours.
        /// </summary>
        public static readonly ValdetorAttribute CreatedToFullyReceived = new ValdetorAttribute()
        {
            Name = "CreatedToFullyReceived",
            DisplayName = "Duration: Created to Fully Received",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "FullyInvoicedToFullyReceived"; the key names invoicing before receipt,
        /// the reverse of the order used by FullyReceivedToFullyPosted.
        /// </summary>
        public static readonly ValdetorAttribute FullyInvoicedToFullyReceived = new ValdetorAttribute()
        {
            Name = "FullyInvoicedToFullyReceived",
            DisplayName = "Duration: Fully Invoiced to Fully Received",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "FullyInvoicedToFullyPosted".
        /// </summary>
        public static readonly ValdetorAttribute FullyInvoicedToFullyPosted = new ValdetorAttribute()
        {
            Name = "FullyInvoicedToFullyPosted",
            DisplayName = "Duration: Fully Invoiced to Fully Posted",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "FullyReceivedToFullyPosted".
        /// </summary>
        public static readonly ValdetorAttribute FullyReceivedToFullyPosted = new ValdetorAttribute()
        {
            Name = "FullyReceivedToFullyPosted",
            DisplayName = "Duration: Fully Received to Fully Posted",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "FullyPostedToFullyCleared".
        /// </summary>
        public static readonly ValdetorAttribute FullyPostedToFullyCleared = new ValdetorAttribute()
        {
            Name = "FullyPostedToFullyCleared",
            DisplayName = "Duration: Fully Posted to Fully Cleared",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Duration keyed "FullyReceivedToFullyCleared", the last of the seven intervals.
        /// </summary>
        public static readonly ValdetorAttribute FullyReceivedToFullyCleared = new ValdetorAttribute()
        {
            Name = "FullyReceivedToFullyCleared",
            DisplayName = "Duration: Fully Received to Fully Cleared",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Derived Int32 count shown with Number2. It is not linked to the InvoiceId field by any
        /// shown code.
        /// </summary>
        public static readonly ValdetorAttribute NumberOfInvoices = new ValdetorAttribute()
        {
            Name = "NumberOfInvoices",
            DisplayName = "Number Of Invoices",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived case string shown with Unknown, the format every string attribute here uses.
        /// </summary>
        public static readonly ValdetorAttribute MaverickBuyingCategory = new ValdetorAttribute()
        {
            Name = "MaverickBuyingCategory",
            DisplayName = "Maverick Buying Category",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Derived Double shown with the Percentage format, one of the fields using it.
        /// </summary>
        public static readonly ValdetorAttribute ReceivedPercent = new ValdetorAttribute()
        {
            Name = "ReceivedPercent",
            DisplayName = "Percent Received",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        /// <summary>
        /// Derived Double quantity shown with Number2, the same format as the mandatory Quantity
        /// field.
        /// </summary>
        public static readonly ValdetorAttribute ReceivedQuantity = new ValdetorAttribute()
        {
            Name = "ReceivedQuantity",
            DisplayName = "Quantity Received",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived case Boolean keyed "InvoicePosted"; separate from IsFullyPosted.
        /// </summary>
        public static readonly ValdetorAttribute InvoicePosted = new ValdetorAttribute()
        {
            Name = "InvoicePosted",
            DisplayName = "Invoice Posted",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived Double shown as Currency and tagged CaseAttribute; the mandatory TotalLineValue
        /// is tagged Both.
        /// </summary>
        public static readonly ValdetorAttribute TotalLineValueBase = new ValdetorAttribute()
        {
            Name = "TotalLineValueBase",
            DisplayName = "Total Line Value Base",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Derived Boolean keyed "TouchlessPOLine", shown with YesNo.
        /// </summary>
        public static readonly ValdetorAttribute TouchlessPOLine = new ValdetorAttribute()
        {
            Name = "TouchlessPOLine",
            DisplayName = "Touchless PO Line",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Fifth of the IsFully* Booleans, placed apart from the other four; its date partner
        /// follows directly.
        /// </summary>
        public static readonly ValdetorAttribute IsFullyCleared = new ValdetorAttribute()
        {
            Name = "IsFullyCleared",
            DisplayName = "Is Fully Cleared",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived DateTime shown with LongDate; see the note on FullyReceivedDate about label
        /// wording.
        /// </summary>
        public static readonly ValdetorAttribute FullyClearedDate = new ValdetorAttribute()
        {
            Name = "FullyClearedDate",
            DisplayName = "Fully Cleared Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.LongDate
        };

        #endregion

        #region Variant Derived Attributes

        /// <summary>
        /// Derived event-level Boolean. The next field's key "ChangeCategory" is labelled "Change
        /// Time Category", so the label carries a word the key lacks.
        /// </summary>
        public static readonly ValdetorAttribute Change = new ValdetorAttribute()
        {
            Name = "Change",
            DisplayName = "Change",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.EventAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived event string; the key and label differ, so a display lookup for "ChangeCategory"
        /// returns "Change Time Category".
        /// </summary>
        public static readonly ValdetorAttribute ChangeCategory = new ValdetorAttribute()
        {
            Name = "ChangeCategory",
            DisplayName = "Change Time Category",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// From here on, several fields set only IsDerived and leave IsMandatory and
        /// IsCaseRepresentative at the ValdetorAttribute defaults. Only the fields that set
        /// IsMandatory true explicitly are guaranteed candidates for the mandatory filter.
        /// </summary>
        public static readonly ValdetorAttribute RequestedToConfirmed = new ValdetorAttribute()
        {
            Name = "RequestedToConfirmed",
            DisplayName = "Duration: Requested to Confirmed",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Derived TimeSpan keyed "CreatedToConfirmedFirst"; paired with the "Last" variant below.
        /// </summary>
        public static readonly ValdetorAttribute CreatedToConfirmedFirst = new ValdetorAttribute()
        {
            Name = "CreatedToConfirmedFirst",
            DisplayName = "Duration: Created to First Confirmation",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Derived TimeSpan keyed "CreatedToConfirmedLast".
        /// </summary>
        public static readonly ValdetorAttribute CreatedToConfirmedLast = new ValdetorAttribute()
        {
            Name = "CreatedToConfirmedLast",
            DisplayName = "Duration: Created to Last Confirmation",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Derived case Boolean shown with YesNo; sets no IsMandatory.
        /// </summary>
        public static readonly ValdetorAttribute IsRefused = new ValdetorAttribute()
        {
            Name = "IsRefused",
            DisplayName = "Is Refused",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived case Boolean keyed "IsReceiptCancelled"; separate from IsCancelled.
        /// </summary>
        public static readonly ValdetorAttribute IsReceiptCancelled = new ValdetorAttribute()
        {
            Name = "IsReceiptCancelled",
            DisplayName = "Is Receipt Cancelled",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// Derived Double tagged EventAttribute, unlike most of this region, which is case-level.
        /// </summary>
        public static readonly ValdetorAttribute TotalLineValueDifference = new ValdetorAttribute()
        {
            Name = "TotalLineValueDifference",
            DisplayName = "Total Line Value Difference",
            DataType = TypeEnum.Double,
            Type = AttributeType.EventAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Derived TimeSpan; the First and Last variants below carry their own keys.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedLeadTime= new ValdetorAttribute()
        {
            Name = "ExpectedLeadTime",
            DisplayName = "Expected Lead Time",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// The label equals the key "ExpectedLeadTimeFirst", so GetColumnDisplayName returns the
        /// key text itself.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedLeadTimeFirst = new ValdetorAttribute()
        {
            Name = "ExpectedLeadTimeFirst",
            DisplayName = "ExpectedLeadTimeFirst",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Label equals the key, as for the First variant.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedLeadTimeLast= new ValdetorAttribute()
        {
            Name = "ExpectedLeadTimeLast",
            DisplayName = "ExpectedLeadTimeLast",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Although the key says "Days", the data type is TimeSpan, so any day count must be taken
        /// from the TimeSpan, for example 36 hours gives 1.5 total days.
        /// </summary>
        public static readonly ValdetorAttribute DaysToExpectedDeliveryChange = new ValdetorAttribute()
        {
            Name = "DaysToExpectedDeliveryChange",
            DisplayName = "Days To Expected Delivery Change",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.EventAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Double shown with the Number format. The case-level First and Last variants further down
        /// use Percentage instead.
        /// </summary>
        public static readonly ValdetorAttribute PercentDaysToExpectedDeliveryChange = new ValdetorAttribute()
        {
            Name = "PercentDaysToExpectedDeliveryChange",
            DisplayName = "Percent Days To Expected Delivery Change",
            DataType = TypeEnum.Double,
            Type = AttributeType.EventAttribute,
            IsMandatory = false,
            IsCaseRepresentative = false,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// Derived case DateTime whose label equals its key.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedDeliveryDateFirst = new ValdetorAttribute()
        {
            Name = "ExpectedDeliveryDateFirst",
            DisplayName = "ExpectedDeliveryDateFirst",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Derived case DateTime whose label equals its key.
        /// </summary>
        public static readonly ValdetorAttribute ExpectedDeliveryDateLast = new ValdetorAttribute()
        {
            Name = "ExpectedDeliveryDateLast",
            DisplayName = "ExpectedDeliveryDateLast",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Derived case TimeSpan whose label equals its key "ExpectedDeliveryDateDifference".
        /// </summary>
        public static readonly ValdetorAttribute ExpectedDeliveryDateDifference= new ValdetorAttribute()
        {
            Name = "ExpectedDeliveryDateDifference",
            DisplayName = "ExpectedDeliveryDateDifference",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// TimeSpan, unlike the Int32 DeliveryTimeliness; the label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimelinessFirst= new ValdetorAttribute()
        {
            Name = "DeliveryTimelinessFirst",
            DisplayName = "DeliveryTimelinessFirst",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// TimeSpan, paired with the First variant; the label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimelinessLast= new ValdetorAttribute()
        {
            Name = "DeliveryTimelinessLast",
            DisplayName = "DeliveryTimelinessLast",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Case-level TimeSpan counterpart of the event-level DaysToExpectedDeliveryChange; the
        /// label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DaysToExpectedDeliveryChangeFirst= new ValdetorAttribute()
        {
            Name = "DaysToExpectedDeliveryChangeFirst",
            DisplayName = "DaysToExpectedDeliveryChangeFirst",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Case-level TimeSpan; the label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DaysToExpectedDeliveryChangeLast= new ValdetorAttribute()
        {
            Name = "DaysToExpectedDeliveryChangeLast",
            DisplayName = "DaysToExpectedDeliveryChangeLast",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Ratios displayed as percentages, like the DeliveryTimelinessPercent fields.
        /// </summary>
        public static readonly ValdetorAttribute PercentDaysToExpectedDeliveryChangeFirst= new ValdetorAttribute()
        {
            Name = "PercentDaysToExpectedDeliveryChangeFirst",
            DisplayName = "ExpectedDeliveryChange First %",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        /// <summary>
        /// Double shown as Percentage, with the label "ExpectedDeliveryChange Last %" rather than
        /// the key.
        /// </summary>
        public static readonly ValdetorAttribute PercentDaysToExpectedDeliveryChangeLast= new ValdetorAttribute()
        {
            Name = "PercentDaysToExpectedDeliveryChangeLast",
            DisplayName = "ExpectedDeliveryChange Last %",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        /// <summary>
        /// First of four DeliveryTimelinessPercent* Doubles shown as Percentage. The labels of all
        /// four repeat their keys.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimelinessPercentOfActualFirst= new ValdetorAttribute()
        {
            Name = "DeliveryTimelinessPercentOfActualFirst",
            DisplayName = "DeliveryTimelinessPercentOfActualFirst",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        /// <summary>
        /// Percentage Double; the label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimelinessPercentOfActualLast= new ValdetorAttribute()
        {
            Name = "DeliveryTimelinessPercentOfActualLast",
            DisplayName = "DeliveryTimelinessPercentOfActualLast",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        /// <summary>
        /// Percentage Double; the label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimelinessPercentOfExpectedFirst= new ValdetorAttribute()
        {
            Name = "DeliveryTimelinessPercentOfExpectedFirst",
            DisplayName = "DeliveryTimelinessPercentOfExpectedFirst",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        /// <summary>
        /// Percentage Double; the label equals the key.
        /// </summary>
        public static readonly ValdetorAttribute DeliveryTimelinessPercentOfExpectedLast= new ValdetorAttribute()
        {
            Name = "DeliveryTimelinessPercentOfExpectedLast",
            DisplayName = "DeliveryTimelinessPercentOfExpectedLast",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage
        };

        #endregion


        #region Case Attributes

        /// <summary>
        /// The only field that sets RequiredActivities. Its initializer reads
        /// ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name during this class's static
        /// initialization, so that other class is initialized first. If that field were null, the
        /// access would throw and surface as a TypeInitializationException the first time this
        /// class is used.
        /// </summary>
        public static readonly ValdetorAttribute POLineCreatedDate = new ValdetorAttribute()
        {
            Name = "POLineCreatedDate",
            DisplayName = "PO Line Created Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.LongDate,
            RequiredActivities = new string[] { ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name }
        };

        /// <summary>
        /// Derived case Double shown as Currency; the key mixes an underscore into its name,
        /// "ValueDiffPO_EnterInvoice", and lookups must match it exactly.
        /// </summary>
        public static readonly ValdetorAttribute ValueDiffPO_EnterInvoice = new ValdetorAttribute()
        {
            Name = "ValueDiffPO_EnterInvoice",
            DisplayName = "Value Difference PO to EnterInvoice",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Derived case Double keyed "ValueDiffPO_PostInvoice".
        /// </summary>
        public static readonly ValdetorAttribute ValueDiffPO_PostInvoice = new ValdetorAttribute()
        {
            Name = "ValueDiffPO_PostInvoice",
            DisplayName = "Value Difference PO to PostInvoice",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        /// <summary>
        /// Derived case Double shown with Number2, the quantity counterpart of
        /// ValueDiffPO_EnterInvoice.
        /// </summary>
        public static readonly ValdetorAttribute QuantityDiffPO_EnterInvoice = new ValdetorAttribute()
        {
            Name = "QuantityDiffPO_EnterInvoice",
            DisplayName = "Quantity Difference PO to EnterInvoice",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived case Double keyed "QuantityDiffPO_PostInvoice".
        /// </summary>
        public static readonly ValdetorAttribute QuantityDiffPO_PostInvoice = new ValdetorAttribute()
        {
            Name = "QuantityDiffPO_PostInvoice",
            DisplayName = "Quantity Difference PO to PostInvoice",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };

        /// <summary>
        /// Derived Int32 shown with Number2; the label spells out "Purchase Order" where the key
        /// abbreviates it to PO.
        /// </summary>
        public static readonly ValdetorAttribute NumberOfLinesInPO = new ValdetorAttribute()
        {
            Name = "NumberOfLinesInPO",
            DisplayName = "Number Of Lines in Purchase Order",
            DataType = TypeEnum.Int32,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number2
        };


        #endregion

        #region " Functions"

        /// <summary>
        /// Returns all standard Procure to Pay attributes that are marked as mandatory.
        /// </summary>
        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            // The helper receives the runtime type, and Where keeps entries with IsMandatory true.
            // Among the fields here, eleven set that flag, from PurchaseOrderLineId to
            // PurchaseOrderCreatedBy. ToArray builds a new array on every call, so a caller may
            // reorder or clear it without affecting later calls; the elements are still the shared
            // static instances.
            return StandardAttributesHelper.GetAllAttributes(this.GetType()).Where(p => p.IsMandatory).ToArray();
        }

        /// <summary>
        /// Maps a column key to a label in two stages, name match then event-name match, returning
        /// null when both fail. For "Quantity", a name match gives "Item Quantity".
        /// </summary>
        public override string GetColumnDisplayName(string columnName)
        {
            // The name lookup runs first. A key that would also match by event name therefore gets
            // its DisplayName, never its EventDisplayName.
            var attribute = StandardAttributesHelper.GetAttributeByName(this.GetType(), columnName);
            if (attribute != null)
            {
                return attribute.DisplayName;
            }

            // Reached only when no attribute matched by name. It returns EventDisplayName, a
            // different property from DisplayName, so the label for an event-name match comes from
            // that property.
            var eventAttribute = StandardAttributesHelper.GetAttributeByEventName(this.GetType(), columnName);
            if (eventAttribute != null)
            {
                return eventAttribute.EventDisplayName;
            }

            // An unknown column such as "Foo" yields null here, so callers must handle a null
            // label.
            return null;
        }

        #endregion

    }
}
