/*
 * Declares the accounts-payable activity catalogue as static ValdetorActivity fields, each with a
 * name, a display label and an ExpectedOrder. The orders run 1 to 10 in declaration order with no
 * gaps or repeats. Three activities are flagged IsMandatory: VendorInvoice, PostInvoice and
 * PayInvoice, the same three that StandardAccountsPayable checks for by name. The calculated
 * activities fill RequiredAttributes with the Name of a field in AccountsPayableStandardAttributes
 * rather than with a string literal, so renaming that attribute carries through to these
 * requirements.
 */
using valdetor.Engine.Types;

namespace valdetor.Engine.Standards.AccountsPayable
{
    public class AccountsPayableStandardActivities : StandardActivitiesBase
    {
		public override ValdetorActivity GetActivityByName(string activityName)
        {
            // Hands the runtime class to the base overload rather than a fixed type, so in a
            // derived class the lookup receives the derived type.
            return GetActivityByName(GetType(), activityName);
        }

        // Calculated activity

        public static readonly ValdetorActivity VendorInvoice = new ValdetorActivity
        {
            Name = "VendorInvoice",
            DisplayName = "Vendor Invoice",
            ExpectedOrder = 1,
            IsMandatory = true,
            IsCalculated = true,
            RequiredAttributes = new string[]
            {
                AccountsPayableStandardAttributes.InvoiceDocumentDate.Name
            }
        };

        /// <summary>
        /// EnterInvoice and UpdateInvoice sit between VendorInvoice (1) and PostInvoice (4) and are
        /// not mandatory, so a log without them still passes the mandatory-activity checks.
        /// </summary>
        public static readonly ValdetorActivity EnterInvoice = new ValdetorActivity
        {
            Name = "EnterInvoice",
            DisplayName = "Enter Invoice",
            ExpectedOrder = 2
        };

        public static readonly ValdetorActivity UpdateInvoice = new ValdetorActivity
		{
			Name = "UpdateInvoice",
			DisplayName = "Update Invoice",
			ExpectedOrder = 3
		};

		public static readonly ValdetorActivity PostInvoice = new ValdetorActivity
		{
			Name = "PostInvoice",
			DisplayName = "Post Invoice",
			ExpectedOrder = 4,
			IsMandatory = true
		};

        public static readonly ValdetorActivity EnterPaymentRecord = new ValdetorActivity
        {
            Name = "EnterPaymentRecord",
            DisplayName = "Enter Payment Record",
            ExpectedOrder = 5,
        };

        // Calculated activity

		public static readonly ValdetorActivity PaidEarly = new ValdetorActivity
		{
			Name = "PaidEarly",
			DisplayName = "Paid Early",
			ExpectedOrder = 6,
			IsCalculated = true,
			RequiredAttributes = new string[]
			{
				AccountsPayableStandardAttributes.DueDate.Name
			}
		};

		public static readonly ValdetorActivity PayInvoice = new ValdetorActivity
		{
			Name = "PayInvoice",
			DisplayName = "Pay Invoice",
			ExpectedOrder = 7,
			IsMandatory = true
		};


		// Calculated activity

		public static readonly ValdetorActivity DueDateMissed = new ValdetorActivity
		{
			Name = "DueDateMissed",
			DisplayName = "Due Date Missed",
			ExpectedOrder = 8,
			IsCalculated = true,
			RequiredAttributes = new string[]
			{
				AccountsPayableStandardAttributes.DueDate.Name
			}
		};

		/// <summary>
		/// CancelInvoice and DeleteInvoice take the last two orders, 9 and 10, after the calculated
		/// DueDateMissed at 8.
		/// </summary>
		public static readonly ValdetorActivity CancelInvoice = new ValdetorActivity
		{
			Name = "CancelInvoice",
			DisplayName = "Cancel Invoice",
			ExpectedOrder = 9
		};

		public static readonly ValdetorActivity DeleteInvoice = new ValdetorActivity
		{
			Name = "DeleteInvoice",
			DisplayName = "Delete Invoice",
			ExpectedOrder = 10
		};
	}
}
