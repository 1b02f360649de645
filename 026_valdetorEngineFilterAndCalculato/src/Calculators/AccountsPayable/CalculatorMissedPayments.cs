/*
 * Computes late-payment statistics for accounts-payable cases. Cases with a pay-invoice event form
 * the paid set, and those paid after their due date form the late set. Both sets feed three tables
 * (summary, per-vendor, per-month) and two case views. IsCaseViewValid checks the columns and
 * activity that Calculate later reads, and Calculate does not repeat those checks.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
	public class CalculatorMissedPayments : CalculatorBase, ICalculator<CalculatorMissedPaymentsOutput>
	{
		private readonly string _dueDateColumnName = AccountsPayableStandardAttributes.DueDate.Name;

		private readonly string _costColumnName = AccountsPayableStandardAttributes.TotalAmountValue.Name;

		private readonly string _vendorColumnName = AccountsPayableStandardAttributes.Vendor.Name;

		private readonly string _payInvoiceActivityName = AccountsPayableStandardActivities.PayInvoice.Name;

		private readonly DateTime _minDate = new DateTime(1900, 1, 1);

		public event CalculateProgressChangedEventHandler ProgressEvent;

		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
            CalculatorResult result = new CalculatorResult(true);
			if (caseView == null)
			{
				return result.AddErrorMessage("caseView is null");
			}
			if (caseView.CaseTable.Log == null)
			{
				return result.AddErrorMessage("Log is null");
			}
			// Unlike the null checks above, these calls do not return early, so each column and
			// activity check runs against the same result.
			result.CheckForEventColumn(caseView.CaseTable.Log, _dueDateColumnName);
			result.CheckForEventColumn(caseView.CaseTable.Log, _costColumnName);
			result.CheckForEventColumn(caseView.CaseTable.Log, _vendorColumnName);
			result.CheckForActivity(caseView, _payInvoiceActivityName);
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

		public CalculatorMissedPaymentsOutput Calculate(SuperCaseView caseView)
		{
			// There are no null checks here, so a case view that failed IsCaseViewValid can throw.
			SuperLog superLog = caseView.CaseTable.Log;
			DataTable summaryTable = new DataTable();
			summaryTable.Columns.Add("Name", typeof(string));
			summaryTable.Columns.Add("Value", typeof(object));
			// A case counts as paid if any of its events has the pay-invoice activity.
			IEnumerable<SuperCaseRow> paidCases = caseView.Rows.Where((SuperCaseRow c) => c.Events.Where((SuperEventRow p) => p.Activity == _payInvoiceActivityName).Any());
			AddRow(summaryTable, "Invoices paid", paidCases.Count());
			// A case is late when any pay event's time is later than that same event's due-date
			// value, for example paid on day 12 against a due day of 10. The comparison goes
			// through dynamic, so it is resolved at runtime from the stored value's type.
			IEnumerable<SuperCaseRow> lateCases = paidCases.Where((SuperCaseRow c) => c.Events.Where((SuperEventRow p) => p.Activity == _payInvoiceActivityName && p.Time > (dynamic)p.GetValue(_dueDateColumnName)).Any());
			AddRow(summaryTable, "Late payments", lateCases.Count());
			// Only the first pay event's cost is summed for each late case. A missing event or a
			// null cost adds 0.0, and the dynamic cast converts the stored value to double at
			// runtime.
			double sum = lateCases.Sum((SuperCaseRow p) => (double)(dynamic)(p.Events.Where((SuperEventRow e) => e.Activity == _payInvoiceActivityName).FirstOrDefault()?.GetValue(_costColumnName) ?? 0.0));
			AddRow(summaryTable, "Total value", sum);
			DataTable vendorTable = new DataTable();
			vendorTable.Columns.Add("Vendor", typeof(string));
			vendorTable.Columns.Add("Total Cost", typeof(double));
			vendorTable.Columns.Add("Counts", typeof(int));
			// Late cases are grouped by the vendor on their first pay event. A null vendor key
			// becomes "Unknown", and the groups are ordered by total cost, highest first.
			foreach (var vendorTotal in from grp in lateCases.GroupBy(delegate(SuperCaseRow c)
			{
				SuperEventRow superEventRow = c.Events.Where((SuperEventRow p) => p.Activity == _payInvoiceActivityName).FirstOrDefault();
				return (superEventRow == null) ? null : superEventRow.GetValue(_vendorColumnName);
			})
			select new
			{
				Vendor = grp.Key?.ToString() ?? "Unknown",
				Sum = grp.Sum((SuperCaseRow p) => (double)(dynamic)(p.Events.Where((SuperEventRow e) => e.Activity == _payInvoiceActivityName).FirstOrDefault()?.GetValue(_costColumnName) ?? 0.0)),
				Count = grp.Count()
			} into p
			orderby p.Sum descending
			select p)
			{
				DataRow vendorRow = vendorTable.NewRow();
				vendorRow[0] = vendorTotal.Vendor;
				vendorRow[1] = vendorTotal.Sum;
				vendorRow[2] = vendorTotal.Count;
				vendorTable.Rows.Add(vendorRow);
			}
			// This counts every pay event of each late case, not only the late ones, per calendar
			// year and month.
			IEnumerable<(int, int, int)> lateCaseEventsPerMonth = from e in lateCases.SelectMany((SuperCaseRow p) => p.Events)
					where e.Activity == _payInvoiceActivityName
					group e by (e.Time.Year, e.Time.Month) into grp
					select (grp.Key.Year, grp.Key.Month, grp.Count());
			DataTable monthTable = new DataTable();
			monthTable.Columns.Add("Month", typeof(string));
			monthTable.Columns.Add("Count", typeof(int));
			// Months are ordered newest first, by year and then by month.
			foreach (var month in from p in lateCaseEventsPerMonth.OrderByDescending(((int Year, int Month, int Count) p) => p.Year).ThenByDescending<(int Year, int Month, int Count), int>(((int Year, int Month, int Count) p) => p.Month)
			select new { p.Year, p.Month, p.Count })
			{
				DataRow monthRow = monthTable.NewRow();
				// The month is padded to two digits, so month 3 appears as "-03".
				monthRow[0] = $"{month.Year}-{month.Month:00}";
				monthRow[1] = month.Count;
				monthTable.Rows.Add(monthRow);
			}
			DataTable[] tables = new DataTable[3]
			{
				summaryTable,
				vendorTable,
				monthTable
			};
			CalculatorMissedPaymentsOutput output = new CalculatorMissedPaymentsOutput();
			output.OperatorName = "CalculatorMissedPayments";
			output.Tables = tables;
			// lateCases and paidCases are lazy queries, so each enumeration of these views re-runs
			// the filters.
			output.LatePaymentCaseView = new SuperCaseView(superLog.CaseTable, lateCases);
			output.AllInvoicesCaseView = new SuperCaseView(superLog.CaseTable, paidCases);
			try
			{
				// Handler exceptions are logged and swallowed, so a failing progress listener
				// cannot lose the computed output.
				this.ProgressEvent?.Invoke(100);
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message ?? "");
			}
			return output;
		}

		/// <summary>
		/// dynValue can be an int count or a double sum, which the object-typed Value column
		/// accepts.
		/// </summary>
		private static void AddRow(DataTable table, string name, dynamic dynValue)
		{
			DataRow dataRow = table.NewRow();
			dataRow[0] = name;
			dataRow[1] = dynValue;
			table.Rows.Add(dataRow);
		}

		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		public void LoadSettingsFromText(string text)
		{
		}
	}
}
