/*
 * Checks a case view against the credit applications standard in the same steps as the accounts
 * receivable checker, column names and then the sorting flag. Unlike that checker, it checks no
 * activities.
 */
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Standards.CreditApplications
{
	/// <summary>
	/// Credit Applications Standard Information mining model
	/// </summary>
	public class StandardCreditApplications : IStandardChecker
	{

		public StandardInfo CheckForStandard(SuperCaseView caseView )
		{
			var log = caseView.CaseTable.Log;

			var resultDescription = CheckColumnNames(log: log);


		    // The sorting flag adds its issue to the same result the column check returned.
		    if (!log.UseDateOnlySorting)
		    {
		        resultDescription.AddIssue(issue: $"UseDateOnlySorting should be true");
            }

			return resultDescription;
		}

		/// <summary>
		/// check column names
		/// </summary>
		public StandardInfo CheckColumnNames(SuperLog log)
		{
			var eventTable = log.EventTable.ColumnList.Select(p => p.ColumnName).ToArray();
			var caseTable = log.CaseTable.ColumnList.Select(p => p.ColumnName).ToArray();

			var result = new StandardInfo()
			{
				StandardCheckOk = true
			};

			// caseID must be a case-table column, while Activity and org:resource must be
			// event-table columns.
			result.CheckColumnName(caseTable, CreditApplicationsStandardAttributes.caseID);
			result.CheckColumnName(eventTable, CreditApplicationsStandardAttributes.Activity);
			result.CheckColumnName(eventTable, CreditApplicationsStandardAttributes.org_resource);

			return result;
		}
	}
}
