using valdetor.Engine.Discovery.InductiveMiner.Utilities;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.AlphaMiner
{
    public static partial class AlphaMinerAlgorithm
    {
        /// <summary>
        /// Mines the cases of a view, each case's events in order as one trace.
        /// </summary>
        public static AlphaResult Discover(SuperCaseView caseView)
        {
            return Discover(caseView == null ? null : new SuperLogAdapter(caseView));
        }
    }
}
