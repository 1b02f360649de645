/*
 * Carries a follows-graph result: the case view it was computed on, plus directly-follows and
 * eventually-follows pair lists that can only be set inside the assembly.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process
{
    public class FollowsGraphsOutput : CalculatorOutputBase
    {
        public SuperCaseView CaseView { get; set; }

        public SuperPairFollowList DirectlyFollowsList { get; internal set; }

        public SuperPairFollowList EventuallyFollowsList { get; internal set; }
    }
}
