/*
 * Adds the late-payment and all-paid-invoice case views to the tables held by the base output.
 */
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
	public class CalculatorMissedPaymentsOutput : CalculatorOutputBase
	{
		public SuperCaseView LatePaymentCaseView
		{
			get;
			set;
		}

		public SuperCaseView AllInvoicesCaseView
		{
			get;
			internal set;
		}
	}
}
