/*
 * Result holder for a duplicate-invoice calculation: the summed duplicate value, how many
 * duplicates were found, and the nearest due date if one exists.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable
{
	public class CalculatorDuplicateInvoicesOutput : CalculatorOutputBase
	{
		public double TotalDuplicateValue { get; internal set; }

		public int NumberOfDuplicates { get; internal set; }

		public System.DateTime? ClosestDueDate { get; internal set; }
	}
}
