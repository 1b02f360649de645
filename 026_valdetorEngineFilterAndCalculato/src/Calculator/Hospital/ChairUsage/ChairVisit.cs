/*
 * A visit given by its start date-time and its length.
 */
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage
{
    public class ChairVisit
    {
        public DateTime StartTime { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
