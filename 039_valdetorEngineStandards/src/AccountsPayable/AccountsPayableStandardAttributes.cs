/*
 * Declares the accounts-payable attribute catalogue as static ValdetorAttribute fields and answers
 * two queries over it. Both GetMandatoryAttributes and GetColumnDisplayName hand GetType() to
 * StandardAttributesHelper, so the helper is given the runtime class. Each field sets a column
 * name, a label, a data type, whether it belongs to cases, events or both, and a display format,
 * with flags for mandatory, hidden and derived entries. StandardAccountsPayable compares these
 * Name strings against log column names. The activities catalogue uses DueDate and
 * InvoiceDocumentDate as RequiredAttributes.
 */
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Types;

namespace valdetor.Engine.Standards.AccountsPayable
{

    /// <summary>
    /// Every field is static readonly, so one set of attribute objects is shared by all instances;
    /// the two overrides are the only instance members.
    /// </summary>
    public class AccountsPayableStandardAttributes : StandardAttributesBase
    {

        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            // Keeps only IsMandatory entries from what the helper returns for this type. Among the
            // fields declared here seven are mandatory: InvoiceId, ActivityName, ActivityTime,
            // Vendor, DueDate, TotalAmountValue and InvoiceDocumentDate. ToArray builds a new
            // array on each call.
            return StandardAttributesHelper.GetAllAttributes(GetType()).Where(p => p.IsMandatory).ToArray();
        }

        /// <summary>
        /// Looks up a column header in two passes: first by attribute name, returning DisplayName,
        /// and only if that finds nothing, by event name, returning EventDisplayName. A column that
        /// matches in the first pass never reaches the second, so the order decides which label
        /// wins.
        /// </summary>
        public override string GetColumnDisplayName(string columnName)
        {
            var caseAttribute = StandardAttributesHelper.GetAttributeByName(GetType(), columnName);
            if (caseAttribute != null)
            {
                return caseAttribute.DisplayName;
            }

                
            // Reached only when the name lookup returned null; a match here is labelled from
            // EventDisplayName instead of DisplayName.
            var eventAttribute = StandardAttributesHelper.GetAttributeByEventName(GetType(), columnName);
            if (eventAttribute != null)
            {
                return eventAttribute.EventDisplayName;
            }

            // Neither lookup matched: the caller gets null, not the raw column name, and must
            // choose its own fallback.
            return null;
        }

        /// <summary>
        /// The only mandatory CaseAttribute. It is also the only name StandardAccountsPayable looks
        /// for among case-table columns; every other name that checker tests is sought among event
        /// columns.
        /// </summary>
        public static readonly ValdetorAttribute InvoiceId = new ValdetorAttribute
        {
            Name = "InvoiceId",
            DisplayName = "Invoice Id",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text
		};

		/// <summary>
		/// ActivityName and ActivityTime are mandatory EventAttributes, and the checker requires
		/// both as event columns.
		/// </summary>
		public static readonly ValdetorAttribute ActivityName = new ValdetorAttribute
		{
			Name = "ActivityName",
			DisplayName = "Activity Name",
            DataType = TypeEnum.String,
			Type = AttributeType.EventAttribute,
			IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text
		};

        /// <summary>
        /// Shown with date and time, while every other DateTime field in this class uses ShortDate.
        /// </summary>
        public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute
		{
			Name = "ActivityTime",
			DisplayName = "Activity Time",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
			IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.DateAndTime
		};

        /// <summary>
        /// Vendor, DueDate and TotalAmountValue are mandatory with Type Both, yet the checker looks
        /// for them only in the event-table column list.
        /// </summary>
        public static readonly ValdetorAttribute Vendor = new ValdetorAttribute
		{
			Name = "Vendor",
            DisplayName = "Vendor",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text
		};

        /// <summary>
        /// Named in RequiredAttributes of both the PaidEarly and DueDateMissed calculated
        /// activities, so changing this Name changes what both require.
        /// </summary>
        public static readonly ValdetorAttribute DueDate = new ValdetorAttribute
        {
			Name = "DueDate",
			DisplayName = "Due Date",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.ShortDate
        };

        /// <summary>
        /// TotalAmountValueBase further down has the same Both type, Double data type and Currency
        /// format, but it is flagged IsDerived and is not mandatory.
        /// </summary>
        public static readonly ValdetorAttribute TotalAmountValue = new ValdetorAttribute
		{
			Name = "TotalAmountValue",
			DisplayName = "Total Value",
            DataType = TypeEnum.Double,
            Type = AttributeType.Both,
			IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Currency
		};
		   
		/// <summary>
		/// Mandatory, and the attribute the calculated VendorInvoice activity names in its
		/// RequiredAttributes, so it feeds both GetMandatoryAttributes and that activity.
		/// </summary>
		public static readonly ValdetorAttribute InvoiceDocumentDate = new ValdetorAttribute
		{
			Name = "InvoiceDocumentDate",
			DisplayName = "Invoice Document Date",             
			DataType = TypeEnum.DateTime,
			Type = AttributeType.Both,
			IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.ShortDate
        };


        /// <summary>
        /// SystemNameVersion, ExtractionVersion and ProcessName set no DisplayName, so
        /// GetColumnDisplayName returns whatever DisplayName holds when left unset. Two of them are
        /// IsHidden; ExtractionVersion sets IsHidden to false explicitly.
        /// </summary>
        public static readonly ValdetorAttribute SystemNameVersion = new ValdetorAttribute
        {
            Name = "SystemNameVersion",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute
        {
            Name = "ExtractionVersion",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = false,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute ProcessName = new ValdetorAttribute
        {
            Name = "ProcessName",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        /// <summary>
        /// Resource and PaymentId are optional EventAttributes. They are neither mandatory nor
        /// among the columns the checker looks for.
        /// </summary>
        public static readonly ValdetorAttribute Resource = new ValdetorAttribute
        {
            Name = "Resource",
            DisplayName = "Resource",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text
        };


        public static readonly ValdetorAttribute PaymentId = new ValdetorAttribute
        {
            Name = "PaymentId",
            DisplayName = "Payment Id",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            DisplayFormat = DisplayFormatEnum.Text
        };
        
        /// <summary>
        /// Currency, PaymentTerms, DiscountRate, CashDiscountAmount and DiscountDate are not
        /// IsMandatory, but CheckColumnNames still passes each of them to CheckColumnName. Leaving
        /// the mandatory flag off therefore does not exempt them from the column check.
        /// </summary>
        public static readonly ValdetorAttribute Currency = new ValdetorAttribute
        {
            Name = "Currency",
            DisplayName = "Currency",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Text
        };
        
        public static readonly ValdetorAttribute PaymentTerms = new ValdetorAttribute
        {
            Name = "PaymentTerms",
            DisplayName = "Payment Terms",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Text
        };
        
        /// <summary>
        /// The only field here with the Percentage format. PaidPercent further down is also a
        /// Double but uses Number.
        /// </summary>
        public static readonly ValdetorAttribute DiscountRate = new ValdetorAttribute
        {
            Name = "DiscountRate",
            DisplayName = "Discount Rate",
            Type = AttributeType.Both,
            DataType = TypeEnum.Double,
            DisplayFormat = DisplayFormatEnum.Percentage
        };
        
        public static readonly ValdetorAttribute CashDiscountAmount = new ValdetorAttribute
        {
            Name = "CashDiscountAmount",
            DisplayName = "Cash Discount Amount",
            Type = AttributeType.Both,
            DataType = TypeEnum.Double,
            DisplayFormat = DisplayFormatEnum.Currency
        };
        
        public static readonly ValdetorAttribute DiscountDate = new ValdetorAttribute
        {
            Name = "DiscountDate",
            DisplayName = "Discount Date",
            Type = AttributeType.Both,
            DataType = TypeEnum.DateTime,
            DisplayFormat = DisplayFormatEnum.ShortDate
        };
        
		/// <summary>
		/// PurchaseOrderId through InvoiceNumber are optional Both attributes that neither the
		/// mandatory filter nor the column check names. Removing one changes only what the helper
		/// can find and label.
		/// </summary>
		public static readonly ValdetorAttribute PurchaseOrderId = new ValdetorAttribute
		{
			Name = "PurchaseOrderId",
			DisplayName = "Purchase Order Id",
			Type = AttributeType.Both,
            DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};
        
		/// <summary>
		/// A line count kept as Int64 and shown with Number format.
		/// </summary>
		public static readonly ValdetorAttribute NumberOfLines = new ValdetorAttribute
		{
			Name =  "NumberOfLines",
			DisplayName = "Number of Lines",
			Type = AttributeType.Both,
            DataType = TypeEnum.Int64,
            DisplayFormat = DisplayFormatEnum.Number
		};
		
		public static readonly ValdetorAttribute VendorCategory = new ValdetorAttribute
		{
			Name = "VendorCategory",
			DisplayName = "Vendor Category",
			Type = AttributeType.Both,
            DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};
		
		public static readonly ValdetorAttribute Department = new ValdetorAttribute
		{
			Name = "Department",
			DisplayName = "Department",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};
        
		public static readonly ValdetorAttribute NumberOfDepartments = new ValdetorAttribute
		{
			Name = "NumberOfDepartments",
			DisplayName = "Number Of Departments",
			Type = AttributeType.Both,
			DataType = TypeEnum.Int64,
			DisplayFormat = DisplayFormatEnum.Text
		};
        
		public static readonly ValdetorAttribute Departments = new ValdetorAttribute
		{
			Name = "Departments",
			DisplayName = "Departments",
			Type = AttributeType.Both,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Text
		};
        
		public static readonly ValdetorAttribute InvoiceNumber = new ValdetorAttribute
		{
			Name = "InvoiceNumber",
			DisplayName = "Invoice Number",
			Type = AttributeType.Both,
			DataType = TypeEnum.String,
			DisplayFormat = DisplayFormatEnum.Text
		};

        
		/// <summary>
		/// An event attribute flagged IsDerived. Each activity in the activities catalogue carries
		/// its own ExpectedOrder from 1 to 10. CheckColumnNames requires a column with this name in
		/// the event table even though IsMandatory is not set.
		/// </summary>
		public static readonly ValdetorAttribute ExpectedOrder = new ValdetorAttribute
		{
			Name = "ExpectedOrder",
			DisplayName = "Expected Order",
			Type = AttributeType.EventAttribute,
			IsHidden = false,
			IsDerived = true,
            DataType = TypeEnum.Int64,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// InvoiceEnteredBy, InvoicePostedBy and InvoicePaidBy are derived String case attributes.
        /// Their labels drop the Invoice prefix, so headers read Entered By, Posted By and Paid By.
        /// </summary>
        public static readonly ValdetorAttribute InvoiceEnteredBy = new ValdetorAttribute
        {
            Name = "InvoiceEnteredBy",
            DisplayName = "Entered By",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.String,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute InvoicePostedBy = new ValdetorAttribute
        {
            Name = "InvoicePostedBy",
            DisplayName = "Posted By",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.String,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute InvoicePaidBy = new ValdetorAttribute
        {
            Name = "InvoicePaidBy",
            DisplayName = "Paid By",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.String,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        /// <summary>
        /// InvoicePaidDate and InvoicePostedDate are derived case-level DateTimes shown as
        /// ShortDate, so no time of day is displayed.
        /// </summary>
        public static readonly ValdetorAttribute InvoicePaidDate = new ValdetorAttribute
        {
            Name = "InvoicePaidDate",
            DisplayName = "Invoice Payment Date",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.DateTime,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.ShortDate
        };

		public static readonly ValdetorAttribute InvoicePostedDate = new ValdetorAttribute
		{
			Name = "InvoicePostedDate",
			DisplayName = "Invoice Posted Date",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.DateTime,
			IsDerived = true,
            DisplayFormat = DisplayFormatEnum.ShortDate
        };

        /// <summary>
        /// A derived String case attribute; OverdueCategory at the end of the class uses the same
        /// settings apart from its name and label.
        /// </summary>
        public static readonly ValdetorAttribute PaymentCategory = new ValdetorAttribute
        {
            Name = "PaymentCategory",
            DisplayName = "Payment Category",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.String,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        /// <summary>
        /// Derived as an Int64 with Number format rather than as a TimeSpan or a Boolean.
        /// </summary>
        public static readonly ValdetorAttribute PaymentTimeliness = new ValdetorAttribute
        {
            Name = "PaymentTimeliness",
            DisplayName = "Payment Timeliness",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int64,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// Type Both, unlike most derived fields here, which are case attributes only;
        /// ExpectedOrder is the derived event attribute.
        /// </summary>
        public static readonly ValdetorAttribute TotalAmountValueBase = new ValdetorAttribute
        {
            Name = "TotalAmountValueBase",
            DisplayName = "Total Value in Base Currency",
            Type = AttributeType.Both,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

		/// <summary>
		/// Every Boolean field in this class uses the YesNo format: this one, TouchlessInvoice,
		/// IsCancelled, IsDeleted, FullyPaid and KilledInvoice.
		/// </summary>
		public static readonly ValdetorAttribute IsDiscountMissed = new ValdetorAttribute
		{
			Name = "IsDiscountMissed",
			DisplayName = "Discount is Missed", 
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.Boolean,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.YesNo
		};
		
        /// <summary>
        /// A Double shown as Currency, the same pairing as the other derived money fields such as
        /// WorkingCapitalImpact and TotalPaidAmount.
        /// </summary>
        public static readonly ValdetorAttribute LostDiscountValue = new ValdetorAttribute
		{
			Name = "LostDiscountValue",
			DisplayName = "Lost Discount Value",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.Double,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.Currency
		};
        	
        /// <summary>
        /// The five Duration fields are derived TimeSpan case attributes named after pairs of
        /// activity names, each running from a lower to a higher ExpectedOrder. For example,
        /// VendorInvoice (1) to EnterInvoice (2) here, and PostInvoice (4) to PayInvoice (7) below.
        /// </summary>
        public static readonly ValdetorAttribute VendorInvoiceToEnterInvoice = new ValdetorAttribute
		{
			Name = "VendorInvoiceToEnterInvoice",
			DisplayName = "Duration: Invoiced to Entered",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.TimeSpan,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};

        
        public static readonly ValdetorAttribute EnterInvoiceToPostInvoice = new ValdetorAttribute
		{
			Name = "EnterInvoiceToPostInvoice",
			DisplayName = "Duration: Entered to Posted",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.TimeSpan,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};
        
        public static readonly ValdetorAttribute PostInvoiceToPayInvoice = new ValdetorAttribute
		{
			Name = "PostInvoiceToPayInvoice",
			DisplayName = "Duration: Posted to Paid",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.TimeSpan,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};
        
        public static readonly ValdetorAttribute VendorInvoiceToPostInvoice = new ValdetorAttribute
		{
			Name = "VendorInvoiceToPostInvoice",
			DisplayName = "Duration: Invoiced to Posted",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.TimeSpan,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};

		public static readonly ValdetorAttribute VendorInvoiceToPayInvoice = new ValdetorAttribute
		{
			Name = "VendorInvoiceToPayInvoice",
			DisplayName = "Duration: Invoiced to Paid",
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.TimeSpan,
			IsDerived = true,
			DisplayFormat = DisplayFormatEnum.TimeSpan
		};

		/// <summary>
		/// A derived Int64 case attribute shown with Number format.
		/// </summary>
		public static readonly ValdetorAttribute InvoiceAge = new ValdetorAttribute
		{
			Name = "InvoiceAge",
			DisplayName = "",           
			Type = AttributeType.CaseAttribute,
			DataType = TypeEnum.Int64,
			IsDerived = true, 
			DisplayFormat = DisplayFormatEnum.Number
		};

        
        /// <summary>
        /// DaysTillDueDate, DaysSincePosting, VendorInvoiceToDueDate and PostedToDueDate are Int64
        /// values with Number format, unlike the TimeSpan Duration fields above.
        /// </summary>
        public static readonly ValdetorAttribute DaysTillDueDate = new ValdetorAttribute
        {
            Name = "DaysTillDueDate",
            DisplayName = "Days Till Due Date",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int64,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute WorkingCapitalImpact = new ValdetorAttribute
        {
            Name = "WorkingCapitalImpact",
            DisplayName = "Impact on Working Capital",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        public static readonly ValdetorAttribute DaysSincePosting = new ValdetorAttribute
        {
            Name = "DaysSincePosting",
            DisplayName = "Days Since Posting",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int64,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };
        
        public static readonly ValdetorAttribute VendorInvoiceToDueDate = new ValdetorAttribute
        {
            Name = "VendorInvoiceToDueDate",
            DisplayName = "Days from Vendor Invoice Date to Due Date",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int64,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// TotalPaidAmount and DifferencePostToPaid each have a Base twin with the same type, data
        /// type and format, differing only in name and label.
        /// </summary>
        public static readonly ValdetorAttribute TotalPaidAmount = new ValdetorAttribute
        {
            Name = "TotalPaidAmount",
            DisplayName = "Total Amount Paid",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        public static readonly ValdetorAttribute TotalPaidAmountBase = new ValdetorAttribute
        {
            Name = "TotalPaidAmountBase",
            DisplayName = "Total Amount Paid in Base Currency",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        public static readonly ValdetorAttribute DifferencePostToPaid = new ValdetorAttribute
        {
            Name = "DifferencePostToPaid",
            DisplayName = "Difference between Paid and Posted Amount",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        public static readonly ValdetorAttribute DifferencePostToPaidBase = new ValdetorAttribute
        {
            Name = "DifferencePostToPaidBase",
            DisplayName = "Difference between Paid and Posted Amount in Base Currency",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Currency
        };

        public static readonly ValdetorAttribute TouchlessInvoice = new ValdetorAttribute
        {
            Name = "TouchlessInvoice",
            DisplayName = "Touchless Invoice",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Boolean,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        public static readonly ValdetorAttribute NumberOfChanges = new ValdetorAttribute
        {
            Name = "NumberOfChanges",
            DisplayName = "Number of Changes",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int64,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute IsCancelled = new ValdetorAttribute
        {
            Name = "IsCancelled",
            DisplayName = "Cancelled Invoice",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Boolean,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        
        public static readonly ValdetorAttribute IsDeleted = new ValdetorAttribute
        {
            Name = "IsDeleted",
            DisplayName = "Deleted Invoice",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Boolean,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        public static readonly ValdetorAttribute FullyPaid = new ValdetorAttribute
        {
            Name = "FullyPaid",
            DisplayName = "Fully Paid",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Boolean,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        public static readonly ValdetorAttribute FullyPaidDate = new ValdetorAttribute
        {
            Name = "FullyPaidDate",
            DisplayName = "Fully Paid Date",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.DateTime,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.ShortDate
        };

        public static readonly ValdetorAttribute PostedToDueDate = new ValdetorAttribute
        {
            Name = "PostedToDueDate",
            DisplayName = "Posted To Due Date",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int64,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// PaidPercent and PaidDifference are derived Doubles shown with Number format rather than
        /// Percentage or Currency.
        /// </summary>
        public static readonly ValdetorAttribute PaidPercent = new ValdetorAttribute
        {
            Name = "PaidPercent",
            DisplayName = "Percent Paid",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute PaidDifference = new ValdetorAttribute
        {
            Name = "PaidDifference",
            DisplayName = "Paid Difference",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// Sets IsDerived before DataType; initializer order has no effect on the resulting object.
        /// </summary>
        public static readonly ValdetorAttribute KilledInvoice = new ValdetorAttribute
        {
            Name = "KilledInvoice",
            DisplayName = "Killed Invoice",
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DataType = TypeEnum.Boolean,
            DisplayFormat = DisplayFormatEnum.YesNo
        };

        /// <summary>
        /// The last field. It is a derived String case attribute with the same settings as
        /// PaymentCategory apart from its name and label.
        /// </summary>
        public static readonly ValdetorAttribute OverdueCategory = new ValdetorAttribute
        {
            Name = "OverdueCategory",
            DisplayName = "Overdue Category",
            Type = AttributeType.CaseAttribute,
            IsDerived = true,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Text
        };
    }		
}
