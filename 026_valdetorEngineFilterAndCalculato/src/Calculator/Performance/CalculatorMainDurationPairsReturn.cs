/*
 * Carries the follow pairs a calculation produces; the list starts empty and the property has no
 * setter.
 */
using valdetor.Engine.Model.Follows;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class CalculatorMainDurationPairsReturn
    {
        public List<SuperFollowPair> PairList { get; }

        public CalculatorMainDurationPairsReturn() => PairList = new List<SuperFollowPair>();
    }
}
