/*
 * Result of the duplicate-invoice calculator: the base output plus the row scores that passed the
 * threshold, settable only within the same assembly.
 */
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    public class OutputDuplicateInvoices : CalculatorOutputBase
    {
        public DuplicateScoreForOneRow[] RowScores { get; internal set; }

        public OutputDuplicateInvoices() : base()
        {
        }
    }
}
