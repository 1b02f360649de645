using System.Data;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
    /// <summary>
    /// Output of the late payments calculation. Besides the summary table, it carries the cases
    /// paid late and two breakdowns of those cases, one by vendor and one by currency.
    /// </summary>
    public class CalculatorLatePaymentsOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Gets or sets the case view with late paid invoices.
        /// </summary>
        public SuperCaseView LatePaymentsCaseView { get; set; }

        /// <summary>
        /// Gets or sets the table with break down late payments by vendor.
        /// </summary>
        public DataTable LatePaymentsBreakdownByVendor { get; set; }
        
        /// <summary>
        /// Gets or sets the table with break down late payments by currency.
        /// </summary>
        public DataTable LatePaymentsBreakdownByCurrency { get; set; }
    }
}
