using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsReceivable
{
	/// <summary>
	/// Output class for the AR Payment Summary calculator.
	/// Contains CaseViews for each invoice payment category plus summary DataTables.
	/// </summary>
	public class CalculatorARPaymentSummaryOutput : CalculatorOutputBase
	{
		/// <summary>
		/// All invoice CaseViews passed to the operator.
		/// </summary>
		public SuperCaseView InvoicesCaseView { get; set; }

		/// <summary>
		/// CaseView containing only paid invoices.
		/// </summary>
		public SuperCaseView PaidInvoicesCaseView { get; set; }

		/// <summary>
		/// CaseView of paid invoices that have no due date.
		/// </summary>
		public SuperCaseView NoDueDateCaseView { get; set; }

		/// <summary>
		/// CaseView of unpaid invoices that are not yet past due.
		/// </summary>
		public SuperCaseView UnpaidNotDueCaseView { get; set; }

		/// <summary>
		/// CaseView of unpaid invoices that are past their due date (overdue).
		/// </summary>
		public SuperCaseView UnpaidOverdueCaseView { get; set; }

		/// <summary>
		/// CaseView of paid invoices paid after their due date.
		/// </summary>
		public SuperCaseView PaidLateCaseView { get; set; }

		/// <summary>
		/// CaseView of paid invoices paid within 5 days before or after their due date.
		/// </summary>
		public SuperCaseView PaidOnTimeCaseView { get; set; }

		/// <summary>
		/// CaseView of paid invoices paid more than 5 days before their due date.
		/// </summary>
		public SuperCaseView PaidEarlyCaseView { get; set; }

		/// <summary>
		/// CaseView of paid invoices missing a due date.
		/// </summary>
		public SuperCaseView PaidNoDueDateCaseView { get; internal set; }

		/// <summary>
		/// CaseView of unpaid invoices missing a due date.
		/// </summary>
		public SuperCaseView UnpaidNoDueDateCaseView { get; internal set; }
	}
}
