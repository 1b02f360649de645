using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
	/// <summary>
	/// Contains information about the case pass through the lateness calculation.
	/// </summary>
	public class CalculatorLatenessOutput : CalculatorOutputBase
	{
		/// <summary>
		/// Internal setters mean only code in this assembly assigns these views.
		/// </summary>
		public SuperCaseView PaidInvoicesCaseView { get; internal set; }

		public SuperCaseView PaidLateCaseView { get; internal set; }

		/// <summary>
		/// Unlike the views above, this row can be set publicly.
		/// </summary>
		public SuperCaseRow LatestPaymentCaseRow { get; set; }
	}
}
