/*
 * Sorts the invoices of a case view into payment groups and reports their counts and shares as
 * data tables, plus one case view per group. A case counts as paid when any of its events has the
 * InvoicePaid activity. Unpaid cases are split by their due date against the log's company current
 * date, and paid cases with a due date are split by the sign of their payment timeliness value.
 * Calculate builds the Paid and Unpaid tables, copies their rows into a combined table and then
 * into the main table after the two totals, and raises a final progress event before returning.
 * IsCaseViewValid checks for the due date column and paid activity that this grouping reads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Design;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using valdetor.SuperLogging;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.AccountsReceivable;
namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsReceivable
{
	public class CalculatorARPaymentSummary : CalculatorBase, ICalculator<CalculatorARPaymentSummaryOutput>
	{
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Returns at once on a null case view or a null log; otherwise both the column check and
		/// the activity check run on the same result, so one call can report both as missing.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			var result = new CalculatorResult(true);
			if (caseView == null)
				return result.AddErrorMessage("caseView is null");
			if (caseView.CaseTable.Log == null)
				return result.AddErrorMessage("Log is null");
			result.CheckForCaseColumn(caseView.CaseTable.Log, AccountsReceivableStandardAttributes.DueDate.Name);
			result.CheckForActivity(caseView, AccountsReceivableStandardActivities.InvoicePaid.Name);
			return result;
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		/// <summary>
		/// The grouping queries are lazy LINQ, so each Count() reruns its filter over the rows.
		/// Every percent uses the same denominator, allPaymentCount, which is the number of rows in
		/// the case view.
		/// </summary>
		public CalculatorARPaymentSummaryOutput Calculate(SuperCaseView caseView)
		{
			// main table
			var WithPayments = new DataTable("Main");
			WithPayments.Columns.Add("Name", typeof(string));
			WithPayments.Columns.Add("Value", typeof(int));
			WithPayments.Columns.Add("Percent", typeof(double));

			// all invoices
			var caseWithPayments = caseView.Rows.AsEnumerable();
			var allPaymentCount = caseWithPayments.Count();

			// 0 - paid
			var paidCases = caseWithPayments.Where(c => c.Events.Where(e => e.Activity == AccountsReceivableStandardActivities.InvoicePaid.Name).Any());

// 1 - unpaid
			var unpaidCases = caseWithPayments.Where(c => c.Events.Where(e => e.Activity == AccountsReceivableStandardActivities.InvoicePaid.Name).Any() == false);

			// calculate
			var curTime = caseView.Log.GetCompanyCurrentDate();
			// Read with the not-due filter below: a curTime strictly after the due date means
			// overdue, while on or before means not due, so an invoice due exactly at curTime
			// counts as not due. Cases without a due date fall into neither group and are counted
			// separately.
			var unpaidOverdueCaseView = unpaidCases.Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) != null && curTime > c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name));
			var noDueDateCaseView = caseWithPayments.Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) == null);
			var paidNoDueDateCaseView = noDueDateCaseView.Where(c => c.Events.Where(p => p.Activity == AccountsReceivableStandardActivities.InvoicePaid.Name).Any());
			// Unpaid cases with no due date are the no-due-date cases minus the paid ones, which
			// matches the test for unpaid used above.
			var unpaidNoDueDateCaseView = noDueDateCaseView.Except(paidNoDueDateCaseView);
			var unpaidNotDueCaseView = unpaidCases.Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) != null && curTime <= c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name));

// 2 - paid
			var paidInvoices = paidCases.Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) != null);
			// A timeliness above zero means late, below zero means early and zero means on time. A
			// paid case with a due date but a null timeliness value lands in none of these three
			// rows.
			var paidLateCaseView = paidInvoices.Where(c => c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) != null && c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) > 0);
			var paidEarlyCaseView = paidInvoices.Where(c => c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) != null && c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) < 0);
			var paidOnTimeCaseView = paidInvoices.Where(c => c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) != null && c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) == 0);

			var Unpaid = new DataTable("Unpaid");
			Unpaid.Columns.Add("Name", typeof(string));
			Unpaid.Columns.Add("Value", typeof(int));
			Unpaid.Columns.Add("Percent", typeof(double));

			// Example: with 20 invoices of which 5 are overdue, this row holds Value 5 and Percent
			// 0.25.
			AddRow(Unpaid, "Unpaid - overdue", unpaidOverdueCaseView.Count(), allPaymentCount);
			AddRow(Unpaid, "Unpaid - not due", unpaidNotDueCaseView.Count(), allPaymentCount);
			AddRow(Unpaid, "Unpaid - no due date", unpaidNoDueDateCaseView.Count(), allPaymentCount);

			var UnpaidAndPaid = new DataTable("Paid and Unpaid");
			UnpaidAndPaid.Columns.Add("Name", typeof(string));
			UnpaidAndPaid.Columns.Add("Value", typeof(int));
			UnpaidAndPaid.Columns.Add("Percent", typeof(double));

			var Paid = new DataTable("Paid");
			Paid.Columns.Add("Name", typeof(string));
			Paid.Columns.Add("Value", typeof(int));
			Paid.Columns.Add("Percent", typeof(double));

			AddRow(Paid, "Paid early", paidEarlyCaseView.Count(), allPaymentCount);
			AddRow(Paid, "Paid on time", paidOnTimeCaseView.Count(), allPaymentCount);
			AddRow(Paid, "Paid late", paidLateCaseView.Count(), allPaymentCount);
			AddRow(Paid, "Paid - no due date", paidNoDueDateCaseView.Count(), allPaymentCount);

			// The order matters because AddTable appends, so the combined table lists the four
			// paid rows before the three unpaid rows.
			AddTable(UnpaidAndPaid, Paid);
			AddTable(UnpaidAndPaid, Unpaid);

			// add data to main table
			AddRow(WithPayments, "Total invoices", allPaymentCount, allPaymentCount);
			AddRow(WithPayments, "Total paid", paidCases.Count(), allPaymentCount);
			AddTable(WithPayments, UnpaidAndPaid);

			// final output
			var output = new CalculatorARPaymentSummaryOutput
			{
				OperatorName = "CalculatorPaymentSummary",
				Tables = new DataTable [] { WithPayments, Paid, Unpaid, UnpaidAndPaid },
				RemovedCaseView = new SuperCaseView(caseView.CaseTable, caseView.Rows.Except(caseWithPayments)),
				InvoicesCaseView = new SuperCaseView(caseView.CaseTable, caseWithPayments),
				PaidInvoicesCaseView = new SuperCaseView(caseView.CaseTable, paidCases),

				NoDueDateCaseView = new SuperCaseView(caseView.CaseTable, noDueDateCaseView),
				UnpaidNotDueCaseView = new SuperCaseView(caseView.CaseTable, unpaidNotDueCaseView),
				UnpaidOverdueCaseView = new SuperCaseView(caseView.CaseTable, unpaidOverdueCaseView),

				PaidLateCaseView = new SuperCaseView(caseView.CaseTable, paidLateCaseView),
				PaidOnTimeCaseView = new SuperCaseView(caseView.CaseTable, paidOnTimeCaseView),
				PaidEarlyCaseView = new SuperCaseView(caseView.CaseTable, paidEarlyCaseView),
				PaidNoDueDateCaseView = new SuperCaseView(caseView.CaseTable, paidNoDueDateCaseView),
				UnpaidNoDueDateCaseView = new SuperCaseView(caseView.CaseTable, unpaidNoDueDateCaseView)
			};

			try
			{
				// A failing handler is logged and swallowed, so the computed output is still
				// returned.
				ProgressEvent?.Invoke(100);
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message ?? "");
			}

			return output;
		}

		/// <summary>
		/// Copies values by column index for as many columns as mainTable has, so addTable needs at
		/// least that many columns in the same order. Every table built in Calculate has the
		/// columns Name, Value and Percent.
		/// </summary>
		private static void AddTable(DataTable mainTable, DataTable addTable)
		{
			foreach (DataRow row in addTable.Rows)
			{
				var newRow = mainTable.NewRow();
				for (var i = 0; i < mainTable.Columns.Count; i++)
				{
					newRow [i] = row [i];
				}
				mainTable.Rows.Add(newRow);
			}


		}

		private static void AddRow(DataTable table, string name, int count, int totalInvoices)
		{
			var row = table.NewRow();
			row [0] = name;
			row [1] = count;
			// Without this guard a zero total would compute 0.0/0.0, putting NaN in the Percent
			// column.
			if (totalInvoices > 0)
				row [2] = (double) count / (double) totalInvoices;
			else
				row [2] = 0;
			table.Rows.Add(row);
		}

		public string SaveSettingsToString()
		{
			return String.Empty;
		}

		public void LoadSettingsFromText(string text)
		{
		}
	}
}
