/*
 * Computes accounts-receivable lateness figures for a case view. IsCaseViewValid checks that the
 * view has a log and the create-invoice and invoice-paid activities. Calculate then filters the
 * rows with deferred LINQ queries into invoiced, paid, paid-late and overdue-unpaid sets. Paid and
 * late counts, plus the mean and maximum lateness, go into a two-column name/value table. The
 * output also carries case views of the paid, paid-late and removed rows, and the row with the
 * highest payment timeliness.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsReceivable
{
    public class CalculatorARLateness : CalculatorBase, ICalculator<CalculatorARLatenessOutput>
    {
        /// <summary>
        /// Returns at the first missing prerequisite, a null view and then a null log, with its
        /// error message; otherwise both activity checks run against the same result object.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // Check if all the valid results are present
            var result = new CalculatorResult(true);

            if (caseView == null)
                return result.AddErrorMessage("caseView is null");
            if (caseView.CaseTable.Log == null)
                return result.AddErrorMessage("Log is null");
            result.CheckForActivity(caseView, AccountsReceivableStandardActivities.CreateInvoice.Name);
            result.CheckForActivity(caseView, AccountsReceivableStandardActivities.InvoicePaid.Name);

            return result;
        }
        public const string LateDurationPropertyName = "LateDuration";
        public const string DueDatePropertyName = "DueDate";
        public const string PaidDatePropertyName = "PaidDate";

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorARLatenessOutput Calculate(SuperCaseView caseView)
        {
            // Reference time for deciding that an unpaid invoice is overdue: its due date must be
            // strictly earlier than this value.
            DateTime curTime = caseView.Log.GetCompanyCurrentDate();
            var table = new DataTable ();
            table.Columns.Add ("Name", typeof (string));
            table.Columns.Add ("Value", typeof (object));


            // Only rows with at least one create-invoice event count as invoices; the query is
            // deferred and re-runs each time it is enumerated, such as by the Count below.
            var cases = caseView.Rows.Where(
                c => c.Events.Where(
                        e => e.Activity == AccountsReceivableStandardActivities.CreateInvoice.Name)
                    .Any());
            int casesCount = cases.Count();

            // Cases that have a due date attribute 
            var casesThatHaveDueDate = cases.Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) != null);

            // Invoices that were paid
            var paidCases = cases.Where(c => c.Events.Where(e => e.Activity == AccountsReceivableStandardActivities.InvoicePaid.Name).Any());

            // Paid invices with due date
            var paidCasesWithDueDate = paidCases.Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) != null);

            // paid late
            var paidLateCases = caseView.Rows.Where(c => c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) != null && c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name) > 0);

            // paid not received yet
            IEnumerable<SuperCaseRow> paidNotReceived = cases.Where(c => !c.Events.Where(e => e.Activity == AccountsReceivableStandardActivities.InvoicePaid.Name).Any())
                .Where(c => c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name) != null && curTime > c.GetValue(AccountsReceivableStandardAttributes.DueDate.Name));

            // Cases paid late or still unpaid
            var casesMissingDueDate = paidLateCases
                .Concat(paidNotReceived);

            // Shares the input view's case table but is restricted to rows whose payment
            // timeliness is non-null and greater than zero.
            var paidLateCasView = new SuperCaseView(caseView.CaseTable, paidLateCases);
            
            // Find the case row that has the greatest late value
            var LatestPayment = caseView.Rows.OrderByDescending(c => c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name)).FirstOrDefault();

            // Lateness of the late paid cases as time spans
            var timespans = paidLateCases.Select(c => TimeSpan.FromDays((double)c.GetValue(AccountsReceivableStandardAttributes.PaymentTimeliness.Name))).ToArray();


            // Each call appends one row, with the label in column 0 and the value in column 1.
            AddRow (table, "Paid invoices", paidCases.Count ());
            AddRow (table, "Invoices paid late", paidLateCases.Count ());
            // Each timespan reads the timeliness value as a number of days, so 2.5 becomes 2 days
            // 12 hours; the mean and the max are taken over those spans.
            AddRow (table, "Average lateness", SuperStatistics.Mean (timespans));
            AddRow (table, "Latest payment", SuperStatistics.Max (timespans));

            casesMissingDueDate.Count ();
            casesThatHaveDueDate.Count ();

            // Only slot 0 is assigned here; the other five entries stay null.
            var tables = new DataTable[6];
            tables[0] = table;

            // RemovedCaseView keeps every row that is not a paid invoice with a due date.
            // LatestPaymentCaseRow is null when the view has no rows.
            CalculatorARLatenessOutput output = new CalculatorARLatenessOutput () {
				OperatorName = "CalulcatorLateness",
				Tables = tables,
				RemovedCaseView = new SuperCaseView (caseView.CaseTable, caseView.Rows.Except (paidCasesWithDueDate)),
                PaidInvoicesCaseView = new SuperCaseView(caseView.CaseTable, paidCases),
				PaidLateCaseView = paidLateCasView,
				LatestPaymentCaseRow = LatestPayment
			};

            // An exception from a progress handler is logged instead of rethrown, so Calculate
            // still returns its output.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

			return output;
        }

		/// <summary>
		/// Writes by column position, so it depends on Name being added before Value when the table
		/// is built in Calculate.
		/// </summary>
		private static void AddRow (DataTable table, string name, object value)
		{
			DataRow row = table.NewRow ();
			row [0] = name;
			row [1] = value;
			table.Rows.Add (row);
		}

		#region SaveAndLoad

        public string SaveSettingsToString()
        {
            // Serializes this calculator instance with the project's JSON helper.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
        }
        #endregion
    }
}
