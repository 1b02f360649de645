using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Procurement
{
    /// <summary>
    /// One case of the purchase-order three-way match: its create, receive and invoice amounts
    /// (value or quantity) and which of the three disagrees.
    /// </summary>
    public class ThreeWayRow
    {
        public ThreeWayRow(SuperCaseRow caseRow, double valueCreate, double valueReceive, double valueInvoice)
        {
            CaseRow = caseRow;
            ValueCreate = valueCreate;
            ValueReceive = valueReceive;
            ValueInvoice = valueInvoice;
        }

        public SuperCaseRow CaseRow { get; private set; }

        public double ValueCreate { get; set; }

        public double ValueReceive { get; set; }

        public double ValueInvoice { get; set; }

        public ThreeWayCompareEnum WrongIndex { get; set; }

        public string WrongTextName { get; set; }

        public double WrongValue { get; set; }
    }
}
