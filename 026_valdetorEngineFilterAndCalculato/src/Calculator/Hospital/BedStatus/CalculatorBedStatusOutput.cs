/*
 * Calculator output holding bed status records, in a list that starts empty so callers can append
 * without creating it.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.BedStatus
{
    public class CalculatorBedStatusOutput : CalculatorOutputBase
    {


        public List<BedStatusItem> BedStatusItems { get; set; } = new List<BedStatusItem>();

        public CalculatorBedStatusOutput()
        {
        }
    }
}
