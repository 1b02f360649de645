using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
    /// <summary>
    /// This class is a CalculatorOutputBase object with the prebuilt views the calculator will output
    /// </summary>
    /// <seealso cref="CalculatorOutputBase" />
    public class CalculatorPaymentSummaryOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Gets or sets the invoices case view.
        /// </summary>
        /// <value>
        /// The invoices case view.
        /// </value>
        public SuperCaseView InvoicesCaseView { get; set; }

        /// <summary>
        /// Gets or sets the paid invoices case view.
        /// </summary>
        /// <value>
        /// The paid invoices case view.
        /// </value>
        public SuperCaseView PaidInvoicesCaseView { get; set; }

        /// <summary>
        /// Gets or sets the no due date case view.
        /// </summary>
        /// <value>
        /// The no due date case view.
        /// </value>
        public SuperCaseView NoDueDateCaseView { get; set; }

        /// <summary>
        /// Gets or sets the unpaid not due case view.
        /// </summary>
        /// <value>
        /// The unpaid not due case view.
        /// </value>
        public SuperCaseView UnpaidNotDueCaseView { get; set; }

        /// <summary>
        /// Gets or sets the unpaid overdue case view.
        /// </summary>
        /// <value>
        /// The unpaid overdue case view.
        /// </value>
        public SuperCaseView UnpaidOverdueCaseView { get; set; }

        /// <summary>
        /// Gets or sets the paid late case view.
        /// </summary>
        /// <value>
        /// The paid late case view.
        /// </value>
        public SuperCaseView PaidLateCaseView { get; set; }

        /// <summary>
        /// Gets or sets the paid on time case view.
        /// </summary>
        /// <value>
        /// The paid on time case view.
        /// </value>
        public SuperCaseView PaidOnTimeCaseView { get; set; }

        /// <summary>
        /// Gets or sets the paid early case view.
        /// </summary>
        /// <value>
        /// The paid early case view.
        /// </value>
        public SuperCaseView PaidEarlyCaseView { get; set; }

        /// <summary>
        /// Gets the paid no due date case view.
        /// </summary>
        /// <value>
        /// The paid no due date case view.
        /// </value>
        public SuperCaseView PaidNoDueDateCaseView { get; internal set; }

        /// <summary>
        /// Gets the unpaid no due date case view.
        /// </summary>
        /// <value>
        /// The unpaid no due date case view.
        /// </value>
        public SuperCaseView UnpaidNoDueDateCaseView { get; internal set; }
    }
}
