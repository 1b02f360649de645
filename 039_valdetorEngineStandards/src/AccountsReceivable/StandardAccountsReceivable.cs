/*
 * Checks whether a case view follows the accounts receivable standard. The column checks on the
 * log produce a StandardInfo, the further checks add to that same object, and it is returned.
 * CheckColumnNames can also be called alone with just a log.
 */
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Standards.AccountsReceivable
{
	/// <summary>
	/// Accounts Receivable Standard Information mining model
	/// </summary>
	public class StandardAccountsReceivable : IStandardChecker
	{

        public StandardInfo CheckForStandard(SuperCaseView caseView  )
		{
			var log = caseView.CaseTable.Log;

			var resultDescription = CheckColumnNames(log: log);

            // A log with UseDateOnlySorting off gets an issue recorded, and the remaining checks
            // still run.
            if (!log.UseDateOnlySorting)
            {
                resultDescription.AddIssue(issue: $"UseDateOnlySorting should be true");
            }

            // Requires CreateInvoice, SendInvoice and InvoicePaid by their Name values; the other
            // activities are not checked here.
            resultDescription.CheckForMandatoryActivity(activity: AccountsReceivableStandardActivities.CreateInvoice.Name, caseView: caseView);
	        resultDescription.CheckForMandatoryActivity(activity: AccountsReceivableStandardActivities.SendInvoice.Name, caseView: caseView);
	        resultDescription.CheckForMandatoryActivity(activity: AccountsReceivableStandardActivities.InvoicePaid.Name, caseView: caseView);

            return resultDescription;
		}

		/// <summary>
		/// check column names
		/// </summary>
		public StandardInfo CheckColumnNames(SuperLog log)
		{
			var eventTable = log.EventTable.ColumnList.Select(p => p.ColumnName).ToArray();
			var caseTable = log.CaseTable.ColumnList.Select(p => p.ColumnName).ToArray();


			// Starts marked OK. Only InvoiceId in the case table and ActivityName in the event
			// table are checked.
			var result = new StandardInfo()
			{
				StandardCheckOk = true
			};

			result.CheckColumnName(caseTable, AccountsReceivableStandardAttributes.InvoiceId.Name);
			result.CheckColumnName(eventTable, AccountsReceivableStandardAttributes.ActivityName.Name);


			return result;
		}
	}
}
