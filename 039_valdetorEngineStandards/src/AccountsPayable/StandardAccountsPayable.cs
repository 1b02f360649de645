/*
 * Checks whether a case view follows the accounts-payable standard and returns a StandardInfo that
 * collects the findings. CheckForStandard first gets that object from CheckColumnNames, then adds
 * an issue when date-only sorting is off, then asks for each of the three mandatory activities.
 * Each later step adds to the same object, so the column check has to run first because it creates
 * it.
 */
using valdetor.Engine.Model.Super;
using System.Linq;


namespace valdetor.Engine.Standards.AccountsPayable
{
    public class StandardAccountsPayable : IStandardChecker
	{
        public StandardInfo CheckForStandard(SuperCaseView caseView)
        {
            var log = caseView.CaseTable.Log;
            var standard = CheckColumnNames(log);

            // Tests the log's sort setting, not its data; when it is false this issue text is
            // added alongside any column findings.
            if (!log.UseDateOnlySorting)
            {
                standard.AddIssue("UseDateOnlySorting should be true");
            }

            // Checks only VendorInvoice, PostInvoice and PayInvoice, the three activities flagged
            // IsMandatory. Their names come from the catalogue fields, so a rename there is
            // followed here.
            standard.CheckForMandatoryActivity(AccountsPayableStandardActivities.VendorInvoice.Name, caseView);
            standard.CheckForMandatoryActivity(AccountsPayableStandardActivities.PostInvoice.Name, caseView);
            standard.CheckForMandatoryActivity(AccountsPayableStandardActivities.PayInvoice.Name, caseView);

            return standard;
        }

		public StandardInfo CheckColumnNames(SuperLog log)
		{
			// Only the column names are kept, so CheckColumnName works on plain string arrays for
			// each table.
			var eventColumns = log.EventTable.ColumnList.Select(p => p.ColumnName).ToArray();
			var caseColumns = log.CaseTable.ColumnList.Select(p => p.ColumnName).ToArray();
			// StandardCheckOk starts true; the CheckColumnName calls below are the only calls in
			// this method that receive the object.
			var standard = new StandardInfo {StandardCheckOk = true};

			//case
			standard.CheckColumnName(caseColumns, AccountsPayableStandardAttributes.InvoiceId.Name);
			//event
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.ActivityName.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.ActivityTime.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.ExpectedOrder.Name);
			//both
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.Vendor.Name);
			// Attributes typed Both, like Vendor above, are looked up only among event columns,
			// not case columns.
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.DueDate.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.TotalAmountValue.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.Currency.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.PaymentTerms.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.DiscountRate.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.CashDiscountAmount.Name);
			standard.CheckColumnName(eventColumns, AccountsPayableStandardAttributes.DiscountDate.Name);
			return standard;
		}
	}
}
