/*
 * Defines the columns of an order-to-cash dataset as public static readonly ValdetorAttribute
 * fields. Each field gives a column's name, display name, data type, display format and flags, and
 * says whether the column belongs to the case, the event or both. The two overrides read these
 * definitions through StandardAttributesHelper, passing the runtime type of the instance.
 * GetColumnDisplayName resolves a column name first by attribute name and then by event name.
 * GetMandatoryAttributes keeps the attributes whose IsMandatory is true. The class holds no
 * instance state, since every field is static and readonly.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System;
using System.Linq;

namespace valdetor.Engine.Standards.OrderToCash
{
    /// <summary>
    /// Order-to-cash column set built on StandardAttributesBase. Both of its methods pass
    /// this.GetType(), so a subclass is looked up under its own runtime type rather than under this
    /// class.
    /// </summary>
    public class OrderToCashStandardAttributes : StandardAttributesBase
    {
        /// <summary>
        /// Resolves a display label for a column name in two steps and returns null when neither
        /// step matches, so a caller has to handle a null label. For example, if the first lookup
        /// matches "ActivityName", the result is "Activity Name".
        /// </summary>
        public override string GetColumnDisplayName(string columnName)
        {
            // The name lookup runs first. If a column name matches both an attribute name and an
            // event name, the DisplayName is returned rather than the EventDisplayName.
            ValdetorAttribute attribute = StandardAttributesHelper.GetAttributeByName(this.GetType(), columnName);
            // A null here means no attribute matched by name, and only then is the event-name
            // lookup tried.
            if (attribute != null)
            {
                return attribute.DisplayName;
            }

            // Falls back to matching by event name and returns EventDisplayName on a match. None
            // of the field initializers in this class set EventDisplayName.
            attribute = StandardAttributesHelper.GetAttributeByEventName(this.GetType(), columnName);
            if (attribute != null)
            {
                return attribute.EventDisplayName;
            }

            // Reached only when both lookups return null. The null tells the caller that the name
            // is unknown to either lookup.
            return null;
        }

        /// <summary>
        /// Returns an array of ValdetorAttribute elements that are mandatory for the standard dataset
        /// </summary>
        /// <returns>
        /// An array of ValdetorAttribute elements
        /// </returns>
        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            // Where filters lazily and ToArray materializes the result, so each call builds a new
            // array, and an empty sequence from the helper gives an empty array rather than null.
            // Eleven fields in this class set IsMandatory = true, from SalesOrderLineId through
            // InvoiceDocumentDate.
            return StandardAttributesHelper.GetAllAttributes(this.GetType()).Where(p => p.IsMandatory).ToArray();
        }

        /// <summary>
        /// SalesOrderLineId is the only CaseAttribute among the eleven fields that set IsMandatory
        /// = true. The other ten are event attributes or use Both.
        /// </summary>
        public readonly static ValdetorAttribute SalesOrderLineId = new ValdetorAttribute()
        {
            Name = "SalesOrderLineId",
            DisplayName = "Sales Order Line Id",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// Mandatory event-level text column. Name and DisplayName differ only by a space, so a
        /// match in the first lookup of GetColumnDisplayName returns "Activity Name".
        /// </summary>
        public readonly static ValdetorAttribute ActivityName = new ValdetorAttribute()
        {
            Name = "ActivityName",
            DisplayName = "Activity Name",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// ActivityTime uses DisplayFormatEnum.DateAndTime, unlike the other date fields here, which
        /// use DateOnly, so the time of day is shown only for this field.
        /// </summary>
        public readonly static ValdetorAttribute ActivityTime = new ValdetorAttribute()
        {
            Name = "ActivityTime",
            DisplayName = "Activity Time",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.DateAndTime,
        };

        /// <summary>
        /// SalesOrderId is the first field typed AttributeType.Both, so it is marked neither purely
        /// case-level like SalesOrderLineId nor purely event-level like ActivityName.
        /// </summary>
        public readonly static ValdetorAttribute SalesOrderId = new ValdetorAttribute()
        {
            Name = "SalesOrderId",
            DisplayName = "Sales Order Id",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// ItemName is of type Both, uses Text format and is mandatory, so it passes the
        /// IsMandatory predicate in GetMandatoryAttributes.
        /// </summary>
        public readonly static ValdetorAttribute ItemName = new ValdetorAttribute()
        {
            Name = "ItemName",
            DisplayName = "Item Name",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// ItemCost stores a Double and is shown with Currency format. ItemCostBase further down is
        /// a derived case-level Double with the same Currency format.
        /// </summary>
        public readonly static ValdetorAttribute ItemCost = new ValdetorAttribute()
        {
            Name = "ItemCost",
            DisplayName = "Item Cost",
            DataType = TypeEnum.Double,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Currency,
        };

        /// <summary>
        /// TotalLineValue is a Double of type Both with Currency format and is mandatory.
        /// TotalLineValueBase further down has a matching name and the same format, but it is a
        /// derived CaseAttribute.
        /// </summary>
        public readonly static ValdetorAttribute TotalLineValue = new ValdetorAttribute()
        {
            Name = "TotalLineValue",
            DisplayName = "Total Line Value",
            DataType = TypeEnum.Double,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Currency,
        };

        /// <summary>
        /// Quantity is a Double rather than an integer type, so fractional quantities fit. It uses
        /// Number format, not Currency like the money fields around it.
        /// </summary>
        public readonly static ValdetorAttribute Quantity = new ValdetorAttribute()
        {
            Name = "Quantity",
            DisplayName = "Quantity",
            DataType = TypeEnum.Double,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// DueDate is a mandatory event-level DateTime shown with ShortDate, while ActivityTime
        /// uses DateAndTime.
        /// </summary>
        public readonly static ValdetorAttribute DueDate = new ValdetorAttribute()
        {
            Name = "DueDate",
            DisplayName = "Due Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.ShortDate,
        };

        /// <summary>
        /// Customer is of type Both, uses Text format and is mandatory. CustomerLocation further
        /// down shares the Both type but sets IsMandatory = false.
        /// </summary>
        public readonly static ValdetorAttribute Customer = new ValdetorAttribute()
        {
            Name = "Customer",
            DisplayName = "Customer",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// InvoiceDocumentDate is the last field with IsMandatory = true. Every field after it
        /// either sets IsMandatory = false or leaves it unset.
        /// </summary>
        public readonly static ValdetorAttribute InvoiceDocumentDate = new ValdetorAttribute()
        {
            Name = "InvoiceDocumentDate",
            DisplayName = "Invoice Document Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.ShortDate,
        };

        /// <summary>
        /// Name and DisplayName differ here, so a match in the first lookup of GetColumnDisplayName
        /// returns "System" rather than a spaced form of the name. From here through BlockedOrder,
        /// each field sets IsMandatory = false and leaves IsDerived unset.
        /// </summary>
        public readonly static ValdetorAttribute SystemNameVersion = new ValdetorAttribute()
        {
            Name = "SystemNameVersion",
            DisplayName = "System",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// ExtractionVersion is an optional event-level text column. Because IsMandatory is false,
        /// the predicate in GetMandatoryAttributes rejects it.
        /// </summary>
        public readonly static ValdetorAttribute ExtractionVersion = new ValdetorAttribute()
        {
            Name = "ExtractionVersion",
            DisplayName = "Extraction Version",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// ProcessName is event-level and optional. Like most optional fields here, its label is
        /// the name with spaces added, "Process Name".
        /// </summary>
        public readonly static ValdetorAttribute ProcessName = new ValdetorAttribute()
        {
            Name = "ProcessName",
            DisplayName = "Process Name",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// Name and DisplayName are the same single word, so a match in the first lookup returns
        /// the input string unchanged.
        /// </summary>
        public readonly static ValdetorAttribute Resource = new ValdetorAttribute()
        {
            Name = "Resource",
            DisplayName = "Resource",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// IsCanceled is a Boolean with YesNo format and type Both. IsDeleted, declared next, has
        /// the same type, format and flags.
        /// </summary>
        public readonly static ValdetorAttribute IsCanceled = new ValdetorAttribute()
        {
            Name = "IsCanceled",
            DisplayName = "Is Canceled",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.YesNo,
            IsMandatory = false,
        };

        /// <summary>
        /// IsDeleted matches IsCanceled in data type, format, attribute type and mandatory flag,
        /// and differs only in its names.
        /// </summary>
        public readonly static ValdetorAttribute IsDeleted = new ValdetorAttribute()
        {
            Name = "IsDeleted",
            DisplayName = "Is Deleted",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.YesNo,
            IsMandatory = false,
        };

        /// <summary>
        /// PaymentTerms is typed Both, while PaymentMethod further down is event-level only,
        /// although both are optional text columns.
        /// </summary>
        public readonly static ValdetorAttribute PaymentTerms = new ValdetorAttribute()
        {
            Name = "PaymentTerms",
            DisplayName = "Payment Terms",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// This field is a String displayed as Text. It is not shown with
        /// DisplayFormatEnum.Currency, which the money fields such as ItemCost and Tax use.
        /// </summary>
        public readonly static ValdetorAttribute Currency = new ValdetorAttribute()
        {
            Name = "Currency",
            DisplayName = "Currency",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// PackingSlipId is an optional event-level String identifier displayed as Text.
        /// </summary>
        public readonly static ValdetorAttribute PackingSlipId = new ValdetorAttribute()
        {
            Name = "PackingSlipId",
            DisplayName = "Packing Slip Id",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// PaymentMethod is an optional event-level text column with a spaced DisplayName, "Payment
        /// Method".
        /// </summary>
        public readonly static ValdetorAttribute PaymentMethod = new ValdetorAttribute()
        {
            Name = "PaymentMethod",
            DisplayName = "Payment Method",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };
        /// <summary>
        /// InvoiceId is an optional event-level String. InvoiceNumber further down is a separate
        /// event-level String with its own name.
        /// </summary>
        public readonly static ValdetorAttribute InvoiceId = new ValdetorAttribute()
        {
            Name = "InvoiceId",
            DisplayName = "Invoice Id",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// PaymentId is an optional event-level text column, the same as InvoiceId in every setting
        /// except its names.
        /// </summary>
        public readonly static ValdetorAttribute PaymentId = new ValdetorAttribute()
        {
            Name = "PaymentId",
            DisplayName = "Payment Id",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };
        /// <summary>
        /// Refund is a Boolean with YesNo format. Unlike IsCanceled and IsDeleted, it is
        /// event-level only rather than Both.
        /// </summary>
        public readonly static ValdetorAttribute Refund = new ValdetorAttribute()
        {
            Name = "Refund",
            DisplayName = "Refund",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.YesNo,
            IsMandatory = false,
        };

        /// <summary>
        /// OrderLineDiscount stores a Double but uses Text display format, while Double money
        /// fields such as ItemCost use Currency.
        /// </summary>
        public readonly static ValdetorAttribute OrderLineDiscount = new ValdetorAttribute()
        {
            Name = "OrderLineDiscount",
            DisplayName = "Order Line Discount",
            DataType = TypeEnum.Double,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// Company is an optional text column of type Both.
        /// </summary>
        public readonly static ValdetorAttribute Company = new ValdetorAttribute()
        {
            Name = "Company",
            DisplayName = "Company",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// Department has the same type, format and flags as Company.
        /// </summary>
        public readonly static ValdetorAttribute Department = new ValdetorAttribute()
        {
            Name = "Department",
            DisplayName = "Department",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// CustomerLocation is optional and of type Both. It is paired by name with the mandatory
        /// Customer column.
        /// </summary>
        public readonly static ValdetorAttribute CustomerLocation = new ValdetorAttribute()
        {
            Name = "CustomerLocation",
            DisplayName = "Customer Location",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// Warehouse and LocationInWarehouse, declared next, share the Both type, Text format and
        /// optional flag.
        /// </summary>
        public readonly static ValdetorAttribute Warehouse = new ValdetorAttribute()
        {
            Name = "Warehouse",
            DisplayName = "Warehouse",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// A match in the first lookup returns "Location In Warehouse", with a capital "In".
        /// </summary>
        public readonly static ValdetorAttribute LocationInWarehouse = new ValdetorAttribute()
        {
            Name = "LocationInWarehouse",
            DisplayName = "Location In Warehouse",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// ItemType is an optional text column of type Both, declared alongside the mandatory
        /// ItemName.
        /// </summary>
        public readonly static ValdetorAttribute ItemType = new ValdetorAttribute()
        {
            Name = "ItemType",
            DisplayName = "Item Type",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// InvoiceNumber is an optional event-level String, kept separate from InvoiceId.
        /// </summary>
        public readonly static ValdetorAttribute InvoiceNumber = new ValdetorAttribute()
        {
            Name = "InvoiceNumber",
            DisplayName = "Invoice Number",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// Tax is an optional event-level Double with Currency format. Freight, declared next, has
        /// the same settings.
        /// </summary>
        public readonly static ValdetorAttribute Tax = new ValdetorAttribute()
        {
            Name = "Tax",
            DisplayName = "Tax",
            DataType = TypeEnum.Double,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Currency,
            IsMandatory = false,
        };

        /// <summary>
        /// Freight has the same data type, format, attribute type and flag as Tax.
        /// </summary>
        public readonly static ValdetorAttribute Freight = new ValdetorAttribute()
        {
            Name = "Freight",
            DisplayName = "Freight",
            DataType = TypeEnum.Double,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Currency,
            IsMandatory = false,
        };

        /// <summary>
        /// DisplayName equals Name here, with no space, so a match in the first lookup returns
        /// "InvoiceType" unchanged.
        /// </summary>
        public readonly static ValdetorAttribute InvoiceType = new ValdetorAttribute()
        {
            Name = "InvoiceType",
            DisplayName = "InvoiceType",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// DisplayName is identical to Name here as well, so a match in the first lookup returns
        /// "DeliveryCity".
        /// </summary>
        public readonly static ValdetorAttribute DeliveryCity = new ValdetorAttribute()
        {
            Name = "DeliveryCity",
            DisplayName = "DeliveryCity",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// RequestedDeliveryDate is a DateTime of type Both with ShortDate format.
        /// RequestedDeliveryDateChanges further down is a derived Int64 field with a matching name
        /// prefix.
        /// </summary>
        public readonly static ValdetorAttribute RequestedDeliveryDate = new ValdetorAttribute()
        {
            Name = "RequestedDeliveryDate",
            DisplayName = "Requested Delivery Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.ShortDate,
            IsMandatory = false,
        };

        /// <summary>
        /// EstimatedShippingDate has the same DateTime, ShortDate and Both settings. It is paired
        /// by name with EstimatedShippingDateChanges further down.
        /// </summary>
        public readonly static ValdetorAttribute EstimatedShippingDate = new ValdetorAttribute()
        {
            Name = "EstimatedShippingDate",
            DisplayName = "Estimated Shipping Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.ShortDate,
            IsMandatory = false,
        };

        /// <summary>
        /// EstimatedDeliveryDate has the same settings as the date fields around it. It is paired
        /// by name with EstimatedDeliveryDateChanges.
        /// </summary>
        public readonly static ValdetorAttribute EstimatedDeliveryDate = new ValdetorAttribute()
        {
            Name = "EstimatedDeliveryDate",
            DisplayName = "Estimated Delivery Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.ShortDate,
            IsMandatory = false,
        };

        /// <summary>
        /// ExpectedDeliveryDate has the same settings as the date fields around it. It is paired by
        /// name with ExpectedDeliveryDateChanges.
        /// </summary>
        public readonly static ValdetorAttribute ExpectedDeliveryDate = new ValdetorAttribute()
        {
            Name = "ExpectedDeliveryDate",
            DisplayName = "Expected Delivery Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.Both,
            DisplayFormat = DisplayFormatEnum.ShortDate,
            IsMandatory = false,
        };

        /// <summary>
        /// DeliveryProvider is an optional event-level text column.
        /// </summary>
        public readonly static ValdetorAttribute DeliveryProvider = new ValdetorAttribute()
        {
            Name = "DeliveryProvider",
            DisplayName = "Delivery Provider",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text,
            IsMandatory = false,
        };

        /// <summary>
        /// BlockedOrder is an event-level Boolean with YesNo format. It is the last field that sets
        /// IsMandatory = false explicitly.
        /// </summary>
        public readonly static ValdetorAttribute BlockedOrder = new ValdetorAttribute()
        {
            Name = "BlockedOrder",
            DisplayName = "Blocked Order",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.YesNo,
            IsMandatory = false,
        };

        /// <summary>
        /// No IsMandatory is set here, so it takes the default of ValdetorAttribute. IsDerived =
        /// false marks it as a source column, unlike SalesOrderLineCreatedBy, which is derived.
        /// </summary>
        public readonly static ValdetorAttribute SalesOrderCreatedBy = new ValdetorAttribute()
        {
            Name = "SalesOrderCreatedBy",
            DisplayName = "Sales Order CreatedBy",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsDerived = false,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// From here on, each field sets IsDerived = true and leaves IsMandatory unset, so whether
        /// GetMandatoryAttributes returns them depends on the default in ValdetorAttribute.
        /// ExpectedOrder is an event-level Int64 shown as Number.
        /// </summary>
        public readonly static ValdetorAttribute ExpectedOrder = new ValdetorAttribute()
        {
            Name = "ExpectedOrder",
            DisplayName = "Expected Order",
            DataType = TypeEnum.Int64,
            Type = AttributeType.EventAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// ItemCostBase is a derived CaseAttribute Double with Currency format. It is a case-level
        /// value, while ItemCost is typed Both.
        /// </summary>
        public readonly static ValdetorAttribute ItemCostBase = new ValdetorAttribute()
        {
            Name = "ItemCostBase",
            DisplayName = "Item Cost Base",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency,
        };

        /// <summary>
        /// TotalLineValueBase has the same shape as ItemCostBase and pairs by name with
        /// TotalLineValue.
        /// </summary>
        public readonly static ValdetorAttribute TotalLineValueBase = new ValdetorAttribute()
        {
            Name = "TotalLineValueBase",
            DisplayName = "Total Line Value Base",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency,
        };

        /// <summary>
        /// ShipmentCategory is a derived case-level String displayed as Text.
        /// </summary>
        public readonly static ValdetorAttribute ShipmentCategory = new ValdetorAttribute()
        {
            Name = "ShipmentCategory",
            DisplayName = "Shipment Category",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// ExpectedDeliveryDateChanges is a derived case-level Int64 shown as Number. Every Changes
        /// field from here through TotalChanges has these same settings.
        /// </summary>
        public readonly static ValdetorAttribute ExpectedDeliveryDateChanges = new ValdetorAttribute()
        {
            Name = "ExpectedDeliveryDateChanges",
            DisplayName = "Expected Delivery Date Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        public readonly static ValdetorAttribute EstimatedDeliveryDateChanges = new ValdetorAttribute()
        {
            Name = "EstimatedDeliveryDateChanges",
            DisplayName = "Estimated Delivery Date Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        public readonly static ValdetorAttribute EstimatedShippingDateChanges = new ValdetorAttribute()
        {
            Name = "EstimatedShippingDateChanges",
            DisplayName = "Estimated Shipping Date Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// RequestedDeliveryDateChanges pairs by name with RequestedDeliveryDate, which is a
        /// DateTime, while this field is an Int64.
        /// </summary>
        public readonly static ValdetorAttribute RequestedDeliveryDateChanges = new ValdetorAttribute()
        {
            Name = "RequestedDeliveryDateChanges",
            DisplayName = "Requested Delivery Date Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// PriceChanges is a derived case-level Int64, with no source column named Price among the
        /// fields here.
        /// </summary>
        public readonly static ValdetorAttribute PriceChanges = new ValdetorAttribute()
        {
            Name = "PriceChanges",
            DisplayName = "Price Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        public readonly static ValdetorAttribute QuantityChanges = new ValdetorAttribute()
        {
            Name = "QuantityChanges",
            DisplayName = "Quantity Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        public readonly static ValdetorAttribute ItemChanges = new ValdetorAttribute()
        {
            Name = "ItemChanges",
            DisplayName = "Item Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        public readonly static ValdetorAttribute CurrencyChanges = new ValdetorAttribute()
        {
            Name = "CurrencyChanges",
            DisplayName = "Currency Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// TotalChanges has the same Int64 and Number settings as the other Changes fields. This
        /// class only declares it and computes nothing.
        /// </summary>
        public readonly static ValdetorAttribute TotalChanges = new ValdetorAttribute()
        {
            Name = "TotalChanges",
            DisplayName = "Total Changes",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// TouchlessSOLine is a derived case-level Boolean with YesNo format. Its DisplayName keeps
        /// the abbreviation "SO".
        /// </summary>
        public readonly static ValdetorAttribute TouchlessSOLine = new ValdetorAttribute()
        {
            Name = "TouchlessSOLine",
            DisplayName = "Touchless SO Line",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo,
        };

        /// <summary>
        /// PriceDifference is a Double with Number format, while QuantityDifference, declared next,
        /// uses Text for the same data type.
        /// </summary>
        public readonly static ValdetorAttribute PriceDifference = new ValdetorAttribute()
        {
            Name = "PriceDifference",
            DisplayName = "Price Difference",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        public readonly static ValdetorAttribute QuantityDifference = new ValdetorAttribute()
        {
            Name = "QuantityDifference",
            DisplayName = "Quantity Difference",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// IsRejectedSOLine spells out "Sales Order Line" in its DisplayName, although the Name
        /// abbreviates it.
        /// </summary>
        public readonly static ValdetorAttribute IsRejectedSOLine = new ValdetorAttribute()
        {
            Name = "IsRejectedSOLine",
            DisplayName = "Is Rejected Sales Order Line",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo,
        };

        public readonly static ValdetorAttribute SalesOrderLineCreatedBy = new ValdetorAttribute()
        {
            Name = "SalesOrderLineCreatedBy",
            DisplayName = "Sales Order Line Created By",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text,
        };

        /// <summary>
        /// FullyShippedDate is a derived case-level DateTime with ShortDate format.
        /// FullyInvoicedDate and FullyClearedDate follow with the same settings.
        /// </summary>
        public readonly static ValdetorAttribute FullyShippedDate = new ValdetorAttribute()
        {
            Name = "FullyShippedDate",
            DisplayName = "Fully Shipped Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.ShortDate,
        };

        public readonly static ValdetorAttribute FullyInvoicedDate = new ValdetorAttribute()
        {
            Name = "FullyInvoicedDate",
            DisplayName = "Fully Invoiced Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.ShortDate,
        };

        public readonly static ValdetorAttribute FullyClearedDate = new ValdetorAttribute()
        {
            Name = "FullyClearedDate",
            DisplayName = "Fully Cleared Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.ShortDate,
        };

        /// <summary>
        /// A match in the first lookup returns the DisplayName exactly as written, "IsFully
        /// Cleared".
        /// </summary>
        public readonly static ValdetorAttribute IsFullyCleared = new ValdetorAttribute()
        {
            Name = "IsFullyCleared",
            DisplayName = "IsFully Cleared",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo,
        };

        /// <summary>
        /// ShipmentTimeliness stores an Int64 but uses TimeSpan display format, while the duration
        /// fields that follow also use TimeSpan as their DataType.
        /// </summary>
        public readonly static ValdetorAttribute ShipmentTimeliness = new ValdetorAttribute()
        {
            Name = "ShipmentTimeliness",
            DisplayName = "Shipment Timeliness",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan,
        };

        /// <summary>
        /// CreatedToFullyInvoiced uses TimeSpan for both its data type and its format. Its
        /// DisplayName has no "Duration:" prefix, unlike the next three fields and
        /// CreatedToFullyCleared.
        /// </summary>
        public readonly static ValdetorAttribute CreatedToFullyInvoiced = new ValdetorAttribute()
        {
            Name = "CreatedToFullyInvoiced",
            DisplayName = "Created To Fully Invoiced",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan,
        };

        /// <summary>
        /// A match in the first lookup returns the full label, including the "Duration:" prefix.
        /// </summary>
        public readonly static ValdetorAttribute CreatedToFullyShipped = new ValdetorAttribute()
        {
            Name = "CreatedToFullyShipped",
            DisplayName = "Duration: Created to Fully Shipped",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan,
        };

        public readonly static ValdetorAttribute FullyShippedToFullyInvoiced = new ValdetorAttribute()
        {
            Name = "FullyShippedToFullyInvoiced",
            DisplayName = "Duration: Fully Shipped to Fully Invoiced",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan,
        };

        public readonly static ValdetorAttribute FullyInvoicedToFullyCleared = new ValdetorAttribute()
        {
            Name = "FullyInvoicedToFullyCleared",
            DisplayName = "Duration: Fully Invoiced to Fully Cleared",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan,
        };


        /// <summary>
        /// CreatedToFullyCleared has the same TimeSpan settings and "Duration:" label style as the
        /// three duration fields before it.
        /// </summary>
        public readonly static ValdetorAttribute CreatedToFullyCleared = new ValdetorAttribute()
        {
            Name = "CreatedToFullyCleared",
            DisplayName = "Duration: Created to Fully Cleared",
            DataType = TypeEnum.TimeSpan,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan,
        };

        /// <summary>
        /// NumberOfInvoices is a derived case-level Int64 shown as Number.
        /// </summary>
        public readonly static ValdetorAttribute NumberOfInvoices = new ValdetorAttribute()
        {
            Name = "NumberOfInvoices",
            DisplayName = "Number Of Invoices",
            DataType = TypeEnum.Int64,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// ShippedPercent is the only field in this class that uses Percentage format.
        /// ShippedQuantity, declared next, is also a Double but uses Number.
        /// </summary>
        public readonly static ValdetorAttribute ShippedPercent = new ValdetorAttribute()
        {
            Name = "ShippedPercent",
            DisplayName = "Shipped Percent",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Percentage,
        };

        public readonly static ValdetorAttribute ShippedQuantity = new ValdetorAttribute()
        {
            Name = "ShippedQuantity",
            DisplayName = "Shipped Quantity",
            DataType = TypeEnum.Double,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };

        /// <summary>
        /// SalesOrderInvoiced is a derived case-level Boolean with YesNo format.
        /// </summary>
        public readonly static ValdetorAttribute SalesOrderInvoiced = new ValdetorAttribute()
        {
            Name = "SalesOrderInvoiced",
            DisplayName = "Sales Order Invoiced",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo,
        };

        /// <summary>
        /// KilledSOLine has the same Boolean, YesNo and derived case-level settings as
        /// SalesOrderInvoiced.
        /// </summary>
        public readonly static ValdetorAttribute KilledSOLine = new ValdetorAttribute()
        {
            Name = "KilledSOLine",
            DisplayName = "Killed SO Line",
            DataType = TypeEnum.Boolean,
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo,
        };

        /// <summary>
        /// PaymentTimeliness is one of the two derived fields that are EventAttribute rather than
        /// CaseAttribute, the other being ExpectedOrder. It stores a Double shown as Number, while
        /// ShipmentTimeliness is an Int64 with TimeSpan format.
        /// </summary>
        public readonly static ValdetorAttribute PaymentTimeliness = new ValdetorAttribute()
        {
            Name = "PaymentTimeliness",
            DisplayName = "Payment Timeliness",
            DataType = TypeEnum.Double,
            Type = AttributeType.EventAttribute,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number,
        };
    }
}
