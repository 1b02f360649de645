/*
 * Declares the nine accounts receivable activities as static ValdetorActivity fields, numbered 1
 * to 9 by ExpectedOrder. CreateInvoice, InvoiceDate and InvoicePaid are flagged mandatory. The two
 * calculated activities name their inputs through attribute Name values taken from the attributes
 * class. GetActivityByName passes the runtime type to the base lookup.
 */
namespace valdetor.Engine.Standards.AccountsReceivable
{
	/// <summary>
	/// AccountsReceivableStandardActivities Standard activity definitions
	/// </summary>
	public class AccountsReceivableStandardActivities : StandardActivitiesBase 
	{

		public static readonly ValdetorActivity CreateInvoice = new ValdetorActivity()
		{
			ExpectedOrder = 1,
			Name = "CreateInvoice",
			DisplayName = "Create Invoice",
			IsMandatory = true
		};

		/// <summary>
		/// Calculated and mandatory, and it depends only on the InvoiceDocumentDate attribute. Its
		/// DisplayName, Document Invoice, differs from its Name, so lookups must use InvoiceDate.
		/// </summary>
		public static readonly ValdetorActivity InvoiceDate = new ValdetorActivity()
		{
			ExpectedOrder = 2,
			Name = "InvoiceDate",
			DisplayName = "Document Invoice",
			IsMandatory = true,
			IsCalculated = true,
			RequiredAttributes = new string[]
			{
				AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name
			}
		};

		public static readonly ValdetorActivity SendInvoice = new ValdetorActivity()
		{
			ExpectedOrder = 3,
			Name = "SendInvoice",
			DisplayName = "Send Invoice"
		};

		public static readonly ValdetorActivity UpdateInvoice = new ValdetorActivity()
		{
			ExpectedOrder = 4,
			Name = "UpdateInvoice",
			DisplayName = "Update Invoice"
		};

		public static readonly ValdetorActivity CancelInvoice = new ValdetorActivity()
		{
			ExpectedOrder = 5,
			Name = "CancelInvoice",
			DisplayName = "Cancel Invoice"
		};

		/// <summary>
		/// Calculated but optional, and it depends only on DueDate. The Name is read from the
		/// attribute field, so the two stay in step if that attribute is renamed.
		/// </summary>
		public static readonly ValdetorActivity DueDateMissed = new ValdetorActivity()
		{
			ExpectedOrder = 6,
			Name = "DueDateMissed",
			DisplayName = "Due Date Missed",
			IsCalculated = true,
			RequiredAttributes = new string[]
			{
				AccountsReceivableStandardAttributes.DueDate.Name
			}
		};

		public static readonly ValdetorActivity InvoicePaid = new ValdetorActivity()
		{
			ExpectedOrder = 7,
			Name = "InvoicePaid",
			DisplayName = "Invoice Paid",
			IsMandatory = true
		};

		public static readonly ValdetorActivity CancelPayment = new ValdetorActivity()
		{
			ExpectedOrder = 8,
			Name = "CancelPayment",
			DisplayName = "Cancel Payment",
			IsMandatory = false
		};

		public static readonly ValdetorActivity DeleteInvoice = new ValdetorActivity()
        {
            ExpectedOrder = 9,
            Name = "DeleteInvoice",
            DisplayName = "Delete Invoice",
            IsMandatory = false
        };

		/// <summary>
		/// Hands GetType() rather than a fixed type to the static base overload, so a subclass
		/// calling this searches its own runtime type.
		/// </summary>
		public override ValdetorActivity GetActivityByName(string activityName)
		{
			return GetActivityByName(GetType(), activityName);
        }

	}
}
