/*
 * Defines the accounts receivable column schema as static ValdetorAttribute fields. Each field
 * gives a column name, a data type, a display format and whether it belongs to cases, events or
 * both. Every mandatory flag in this class is set in the first region; later regions add optional
 * source columns, system and process columns, and columns marked IsDerived. GetMandatoryAttributes
 * and GetColumnDisplayName both hand GetType() to StandardAttributesHelper, so they work over the
 * attributes of the runtime class. The activity definitions and StandardAccountsReceivable read
 * Name values from here, so each Name is a lookup key shared across files.
 */
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using System.Linq;

namespace valdetor.Engine.Standards.AccountsReceivable
{
	/// <summary>
	/// Accounts Receivable Standard attributes
	/// </summary>
	public class AccountsReceivableStandardAttributes: StandardAttributesBase 
	{
		#region Event and Case attributes

		/// <summary>
		/// Name matches the field name for every attribute in this class. CheckColumnNames looks
		/// for this one among case-table columns, and it is the only mandatory attribute typed
		/// purely as CaseAttribute.
		/// </summary>
		public static readonly ValdetorAttribute InvoiceId = new ValdetorAttribute()
		{
			Name = "InvoiceId",
			DisplayName = "Invoice Id",
			DataType = TypeEnum.String,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.Text,
			Type = AttributeType.CaseAttribute
		};

		/// <summary>
		/// Event-level and mandatory. CheckColumnNames looks for this Name among event-table
		/// columns, and with ActivityTime it forms the two mandatory event-only columns.
		/// </summary>
		public static readonly ValdetorAttribute ActivityName = new ValdetorAttribute()
		{
			Name = "ActivityName",
			DisplayName = "Activity Name",
			DataType = TypeEnum.String,
			Type = AttributeType.EventAttribute,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// The only attribute here shown as DateAndTime; the other dates use ShortDate, except
		/// InvoicePaidDate, which sets no format.
		/// </summary>
		public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute()
		{
			Name = "ActivityTime",
			DisplayName = "Activity Time",
			DataType = TypeEnum.DateTime,
			Type = AttributeType.EventAttribute,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.DateAndTime
		};

		/// <summary>
		/// Customer, DueDate, TotalAmountValue, InvoiceNumber and InvoiceDocumentDate are mandatory
		/// and typed Both. Each of them passes the IsMandatory filter in GetMandatoryAttributes
		/// alongside the case-only InvoiceId and the event-only ActivityName and ActivityTime.
		/// </summary>
		public static readonly ValdetorAttribute Customer = new ValdetorAttribute()
		{
			Name = "Customer",
			DisplayName = "Customer",
			DataType = TypeEnum.String,
			Type = AttributeType.Both,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// The DueDateMissed activity lists this Name in its RequiredAttributes, so renaming it
		/// changes what that calculated activity depends on.
		/// </summary>
		public static readonly ValdetorAttribute DueDate = new ValdetorAttribute()
		{
			Name = "DueDate",
			DisplayName = "Due Date",
			DataType = TypeEnum.DateTime,
			Type = AttributeType.Both,
			DisplayFormat = DisplayFormatEnum.ShortDate,
			IsMandatory = true
		};

		/// <summary>
		/// Shown as a plain Number; its base-currency counterpart TotalAmountValueBase uses the
		/// Currency format.
		/// </summary>
		public static readonly ValdetorAttribute TotalAmountValue = new ValdetorAttribute
		{
			Name = "TotalAmountValue",
			DisplayName = "Total Amount Value",
			DataType = TypeEnum.Double,
			Type = AttributeType.Both,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute InvoiceNumber = new ValdetorAttribute()
		{
			Name = "InvoiceNumber",
			DisplayName = "Invoice Number",
			DataType = TypeEnum.String,
			Type = AttributeType.Both,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// The calculated InvoiceDate activity lists this Name as required, so the two must keep
		/// matching.
		/// </summary>
		public static readonly ValdetorAttribute InvoiceDocumentDate = new ValdetorAttribute()
		{
			Name = "InvoiceDocumentDate",
			DisplayName = "Invoice Document Date",
			DataType = TypeEnum.DateTime,
			Type = AttributeType.Both,
			IsMandatory = true,
			DisplayFormat = DisplayFormatEnum.ShortDate
		};
        #endregion

        #region attributes not relatedto process goals
		/// <summary>
		/// SystemNameVersion and ProcessName are set hidden, while ExtractionVersion is explicitly
		/// visible. None of the three assigns a DisplayName or a mandatory flag, so
		/// GetColumnDisplayName returns whatever their unassigned DisplayName holds.
		/// </summary>
		public static readonly ValdetorAttribute SystemNameVersion = new ValdetorAttribute()
		{
			Name = "SystemNameVersion",
			Type = AttributeType.EventAttribute,
			DataType = TypeEnum.String,
			IsHidden = true,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute()
		{
			Name = "ExtractionVersion",
			Type = AttributeType.EventAttribute,
			DataType = TypeEnum.String,
			IsHidden = false,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute ProcessName = new ValdetorAttribute()
		{
			Name = "ProcessName",
			Type = AttributeType.EventAttribute,
			DataType = TypeEnum.String,
			IsHidden = true,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// The last of four event-only columns in this region; every attribute from PaymentTerms to
		/// IsDeleted is typed Both.
		/// </summary>
		public static readonly ValdetorAttribute Resource = new ValdetorAttribute()
		{
			Name = "Resource",
			DisplayName = "Resource",
			DataType = TypeEnum.String,
			Type = AttributeType.EventAttribute,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute PaymentTerms = new ValdetorAttribute()
		{
			Name = "PaymentTerms",
			DisplayName = "Payment Terms",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// A plain text column. The Base-suffixed derived amounts further down use the Currency
		/// display format, while the raw amounts here use Number.
		/// </summary>
		public static readonly ValdetorAttribute Currency = new ValdetorAttribute()
		{
			Name = "Currency",
			DisplayName = "Currency",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// DiscountRate and the derived PaymentPercent are the only Double attributes shown as
		/// Percentage; the rest use Number or Currency.
		/// </summary>
		public static readonly ValdetorAttribute DiscountRate = new ValdetorAttribute()
		{
			Name = "DiscountRate",
			DisplayName = "Early Payment Discount Rate",
			Type = AttributeType.Both,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Percentage
		};

		/// <summary>
		/// Name and display name diverge for the discount columns. Lookups use CashDiscountAmount
		/// while users see Early Payment Discount Amount, and GetColumnDisplayName maps the first
		/// to the second.
		/// </summary>
		public static readonly ValdetorAttribute CashDiscountAmount = new ValdetorAttribute()
		{
			Name = "CashDiscountAmount",
			DisplayName = "Early Payment Discount Amount",
			Type = AttributeType.Both,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute DiscountDate = new ValdetorAttribute()
		{
			Name = "DiscountDate",
			DisplayName = "Early Payment Discount Date",
			Type = AttributeType.Both,
			DataType = TypeEnum.DateTime,
			DisplayFormat = DisplayFormatEnum.ShortDate
		};

		public static readonly ValdetorAttribute Department = new ValdetorAttribute()
		{
			Name = "Department",
			DisplayName = "Department",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// Customer location is split into four independent text columns (region, country, state,
		/// city), and company location into two. No hierarchy between them is enforced here.
		/// </summary>
		public static readonly ValdetorAttribute CustomerRegion = new ValdetorAttribute()
		{
			Name = "CustomerRegion",
			DisplayName = "Customer Region",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute CustomerCountry = new ValdetorAttribute()
		{
			Name = "CustomerCountry",
			DisplayName = "Customer Country",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute CustomerState = new ValdetorAttribute()
		{
			Name = "CustomerState",
			DisplayName = "Customer State",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute CustomerCity = new ValdetorAttribute()
		{
			Name = "CustomerCity",
			DisplayName = "Customer City",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute CompanyRegion = new ValdetorAttribute()
		{
			Name = "CompanyRegion",
			DisplayName = "Company Region",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute CompanyCountry = new ValdetorAttribute()
		{
			Name = "CompanyCountry",
			DisplayName = "Company Country",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute Company = new ValdetorAttribute()
		{
			Name = "Company",
			DisplayName = "Company",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// Tax and Freight are optional Doubles in Number format; nothing in this class ties them
		/// to TotalAmountValue.
		/// </summary>
		public static readonly ValdetorAttribute Tax = new ValdetorAttribute()
		{
			Name = "Tax",
			DisplayName = "Tax",
			Type = AttributeType.Both,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute Freight = new ValdetorAttribute()
		{
			Name = "Freight",
			DisplayName = "Freight",
			Type = AttributeType.Both,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		/// <summary>
		/// FullyPaid, Refund, IsCancelled and IsDeleted are source booleans in TrueFalse format and
		/// are not IsDerived. The derived flags IsDiscountUsed, IsDiscountOffered, TouchlessInvoice
		/// and KilledInvoice are the opposite on that point.
		/// </summary>
		public static readonly ValdetorAttribute FullyPaid = new ValdetorAttribute()
		{
			Name = "FullyPaid",
			DisplayName = "Fully Paid",
			Type = AttributeType.Both,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		public static readonly ValdetorAttribute Refund = new ValdetorAttribute()
		{
			Name = "Refund",
			DisplayName = "Refund",
			Type = AttributeType.Both,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		/// <summary>
		/// The display name drops the Is prefix: column IsCancelled shows as Cancelled, and
		/// IsDeleted as Deleted.
		/// </summary>
		public static readonly ValdetorAttribute IsCancelled = new ValdetorAttribute()
		{
			Name = "IsCancelled",
			DisplayName = "Cancelled",
			Type = AttributeType.Both,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		public static readonly ValdetorAttribute IsDeleted = new ValdetorAttribute()
		{
			Name = "IsDeleted",
			DisplayName = "Deleted",
			Type = AttributeType.Both,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		#endregion

		#region attributes related to process goals
		/// <summary>
		/// A derived event-level Int32 that shares its name with the ExpectedOrder property
		/// numbering the accounts receivable activities 1 to 9. It is the only attribute in this
		/// class that assigns RequiredAttributes or RequiredActivities, and both are set to empty
		/// arrays rather than left unassigned.
		/// </summary>
		public static readonly ValdetorAttribute ExpectedOrder = new ValdetorAttribute()
		{
			Name = "ExpectedOrder",
			DisplayName = "Expected Order",
			Type = AttributeType.EventAttribute,
			IsHidden = false,
			IsDerived = true,
			DataType = TypeEnum.Int32,
			DisplayFormat = DisplayFormatEnum.Number,
			RequiredAttributes = new  string[] { },
			RequiredActivities = new string[]{ }
		};
		#endregion

		#region Event and Case calculated attributes

		/// <summary>
		/// First of the calculated attributes. Every entry in this region is IsDerived and most are
		/// CaseAttribute; the exceptions are TotalAmountValueBase (Both) and ChangeTimeCategory
		/// (EventAttribute).
		/// </summary>
		public static readonly ValdetorAttribute PaymentTimeliness = new ValdetorAttribute()
		{
			Name = "PaymentTimeliness",
			DisplayName = "Payment Timeliness",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Int32,
			DisplayFormat = DisplayFormatEnum.Number
		};

		/// <summary>
		/// The only derived attribute typed Both. Like the other Base-suffixed amounts it uses the
		/// Currency format, while its source TotalAmountValue stays Number.
		/// </summary>
		public static readonly ValdetorAttribute TotalAmountValueBase = new ValdetorAttribute()
		{
			Name = "TotalAmountValueBase",
			DisplayName = "Total Value in Base Currency",
			Type = AttributeType.Both,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		public static readonly ValdetorAttribute CashDiscountAmountBase = new ValdetorAttribute()
		{
			Name = "CashDiscountAmountBase",
			DisplayName = "Early Payment Discount Amount Base",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		public static readonly ValdetorAttribute InvoiceCreateDate = new ValdetorAttribute()
		{
			Name = "InvoiceCreateDate",
			DisplayName = "Invoice Creation Date",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.DateTime,
			DisplayFormat = DisplayFormatEnum.ShortDate
		};

		/// <summary>
		/// Assigns no DisplayFormat, unlike InvoiceCreateDate and the other date attributes, so it
		/// keeps whatever format ValdetorAttribute has when none is set.
		/// </summary>
		public static readonly ValdetorAttribute InvoicePaidDate = new ValdetorAttribute()
		{
			Name = "InvoicePaidDate",
			DisplayName = "Invoice Paid Date",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.DateTime
		};

		/// <summary>
		/// IsDiscountUsed and IsDiscountOffered are separate derived flags. UsedDiscountValue and
		/// its Base variant hold the amounts, and only the Base variant is Currency-formatted.
		/// </summary>
		public static readonly ValdetorAttribute IsDiscountUsed = new ValdetorAttribute()
		{
			Name = "IsDiscountUsed",
			DisplayName = "Is Discount Used",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		public static readonly ValdetorAttribute UsedDiscountValue = new ValdetorAttribute()
		{
			Name = "UsedDiscountValue",
			DisplayName = "Used Discount Value",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute UsedDiscountValueBase = new ValdetorAttribute()
		{
			Name = "UsedDiscountValueBase",
			DisplayName = "Used Discount Value Base",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		public static readonly ValdetorAttribute IsDiscountOffered = new ValdetorAttribute()
		{
			Name = "IsDiscountOffered",
			DisplayName = "Is Discount Offered",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		/// <summary>
		/// The four duration attributes use TimeSpan for both DataType and DisplayFormat. By
		/// contrast, InvoiceAge, DaysTillDueDate and InvoiceDateToDueDate are Int32 numbers.
		/// </summary>
		public static readonly ValdetorAttribute CreateInvoiceToInvoicePaid = new ValdetorAttribute()
		{
			Name = "CreateInvoiceToInvoicePaid",
			DisplayName = "Duration: Created to Paid",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.TimeSpan,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};
		public static readonly ValdetorAttribute CreateInvoiceToSendInvoice = new ValdetorAttribute()
		{
			Name = "CreateInvoiceToSendInvoice",
			DisplayName = "Duration: Created to Sent",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.TimeSpan,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};

		public static readonly ValdetorAttribute SendInvoiceToInvoicePaid = new ValdetorAttribute()
		{
			Name = "SendInvoiceToInvoicePaid",
			DisplayName = "Duration: Send Invoice to Paid",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.TimeSpan,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};

		public static readonly ValdetorAttribute InvoiceDateToInvoicePaid = new ValdetorAttribute()
		{
			Name = "InvoiceDateToInvoicePaid",
			DisplayName = "Duration: Invoice Date To Paid",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.TimeSpan,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};

		/// <summary>
		/// PaymentCategory, OverdueCategory and ChangeTimeCategory are derived String columns in
		/// Text format; the category labels are not listed in this class.
		/// </summary>
		public static readonly ValdetorAttribute PaymentCategory = new ValdetorAttribute()
		{
			Name = "PaymentCategory",
			DisplayName = "Payment Category",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute PaymentPercent = new ValdetorAttribute()
		{
			Name = "PaymentPercent",
			DisplayName = "Payment Percent",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Percentage
		};

		/// <summary>
		/// PaymentDifference and DifferenceInvoiceToPaid are distinct derived attributes, each with
		/// its own Base variant; this class does not define how either is computed.
		/// </summary>
		public static readonly ValdetorAttribute PaymentDifference = new ValdetorAttribute()
		{
			Name = "PaymentDifference",
			DisplayName = "Payment Difference",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute PaymentDifferenceBase = new ValdetorAttribute()
		{
			Name = "PaymentDifferenceBase",
			DisplayName = "Payment Difference Base",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		/// <summary>
		/// Currency-formatted, and it has no non-Base counterpart, unlike the paired amount
		/// attributes around it.
		/// </summary>
		public static readonly ValdetorAttribute WorkingCapitalImpact = new ValdetorAttribute()
		{
			Name = "WorkingCapitalImpact",
			DisplayName = "Impact on Working Capital",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		/// <summary>
		/// InvoiceCreatedBy and InvoiceSentBy are derived case-level text, separate from the
		/// event-level Resource column.
		/// </summary>
		public static readonly ValdetorAttribute InvoiceCreatedBy = new ValdetorAttribute()
		{
			Name = "InvoiceCreatedBy",
			DisplayName = "Invoice Created By",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute InvoiceSentBy = new ValdetorAttribute()
		{
			Name = "InvoiceSentBy",
			DisplayName = "Invoice Sent By",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		public static readonly ValdetorAttribute InvoiceAge = new ValdetorAttribute()
		{
			Name = "InvoiceAge",
			DisplayName = "Invoice Age",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Int32,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute DaysTillDueDate = new ValdetorAttribute()
		{
			Name = "DaysTillDueDate",
			DisplayName = "Days Till Due Date",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Int32,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute NumberOfChanges = new ValdetorAttribute()
		{
			Name = "NumberOfChanges",
			DisplayName = "Number of Changes",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Int32,
			DisplayFormat = DisplayFormatEnum.Number
		};

		/// <summary>
		/// Stores a whole number of days and is shown as a number.
		/// </summary>
		public static readonly ValdetorAttribute InvoiceDateToDueDate = new ValdetorAttribute()
		{
			Name = "InvoiceDateToDueDate",
			DisplayName = "Days from Invoice Date to Due Date",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Int32,
			DisplayFormat = DisplayFormatEnum.Number
		};

		/// <summary>
		/// Follows the same pairing as the other amounts: Number for the plain value, Currency for
		/// the Base variant.
		/// </summary>
		public static readonly ValdetorAttribute TotalPaidAmount = new ValdetorAttribute()
		{
			Name = "TotalPaidAmount",
			DisplayName = "Total Amount Paid",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute TotalPaidAmountBase = new ValdetorAttribute()
		{
			Name = "TotalPaidAmountBase",
			DisplayName = "Total Amount Paid in Base Currency",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		public static readonly ValdetorAttribute DifferenceInvoiceToPaid = new ValdetorAttribute()
		{
			Name = "DifferenceInvoiceToPaid",
			DisplayName = "Difference between Paid and Invoice Amount",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Number
		};

		public static readonly ValdetorAttribute DifferenceInvoiceToPaidBase = new ValdetorAttribute()
		{
			Name = "DifferenceInvoiceToPaidBase",
			DisplayName = "Difference between Paid and Invoice Amount in Base Currency",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Double,
			DisplayFormat = DisplayFormatEnum.Currency
		};

		public static readonly ValdetorAttribute TouchlessInvoice = new ValdetorAttribute()
		{
			Name = "TouchlessInvoice",
			DisplayName = "Touchless Invoice",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		public static readonly ValdetorAttribute KilledInvoice = new ValdetorAttribute()
		{
			Name = "KilledInvoice",
			DisplayName = "Killed Invoice",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.Boolean,
			DisplayFormat = DisplayFormatEnum.TrueFalse
		};

		public static readonly ValdetorAttribute OverdueCategory = new ValdetorAttribute()
		{

			Name = "OverdueCategory",
			DisplayName = "Overdue Category",
			Type = AttributeType.CaseAttribute,
			IsDerived = true,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// The only derived attribute here typed EventAttribute, so it is per event rather than per
		/// case like the other category columns.
		/// </summary>
		public static readonly ValdetorAttribute ChangeTimeCategory = new ValdetorAttribute()
		{

			Name = "ChangeTimeCategory",
			DisplayName = "Change Time Category",
			Type = AttributeType.EventAttribute,
			IsDerived = true,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};
		#endregion
		/// <summary>
		/// Filters the helper's attribute list for the runtime type down to IsMandatory entries,
		/// keeping the helper's order. ToArray builds a new array on each call. In this class only
		/// the eight first-region attributes, InvoiceId through InvoiceDocumentDate, set
		/// IsMandatory.
		/// </summary>
		public override ValdetorAttribute[] GetMandatoryAttributes()
		{
			return StandardAttributesHelper.GetAllAttributes(GetType()).Where(p=> p.IsMandatory).ToArray();
		}

		/// <summary>
		/// Resolves a column name in two passes. An attribute Name match returns DisplayName, so
		/// DiscountRate yields Early Payment Discount Rate. Only if that fails does it try the
		/// helper's event-name lookup and return EventDisplayName. Because the Name pass runs
		/// first, a name found by both lookups gets the DisplayName, and a name found by neither
		/// returns null, which callers must handle.
		/// </summary>
		public override string GetColumnDisplayName(string columnName)
		{
			var attribute = StandardAttributesHelper.GetAttributeByName(GetType(), columnName);
			if (attribute != null)
				return attribute.DisplayName;
			
			attribute = StandardAttributesHelper.GetAttributeByEventName(GetType(), columnName);
			if (attribute != null)
				return attribute.EventDisplayName;

			return null;
		}
	}
}
