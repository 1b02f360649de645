/*
 * Holds the lateness calculator's results beyond the base output: case views of paid and paid-late
 * invoices, and the row with the highest payment timeliness.
 */
using valdetor.Engine.Discovery;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsReceivable
{
    public class CalculatorARLatenessOutput : CalculatorOutputBase
    {
        public SuperCaseView PaidInvoicesCaseView { get; internal set; }

        public SuperCaseView PaidLateCaseView { get; internal set; }

        public SuperCaseRow LatestPaymentCaseRow { get; set; }
    }
}
