/*
 * Builds a process tree by running FrameworkAlgorithm over a log with BPrimeAlgorithm.Calculate as
 * its cut-finding step. The case-view entry point wraps the view in SuperLogAdapter so both entry
 * points feed the same pipeline.
 */
using valdetor.Engine.Discovery.InductiveMiner.Utilities;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.InductiveMiner
{
    public static class InductiveMinerAlgorithm
    {
        public static ProcessTreeBaseNode Calculate(ILog<string> Log, double noiseThreshold = 0.0)
        {
            FrameworkAlgorithm framework = new FrameworkAlgorithm(Log, BPrimeAlgorithm.Calculate);
            return framework.Calculate();
        }

        public static ProcessTreeBaseNode CalculateFromCaseView(SuperCaseView caseView,
            double noiseThreshold = 0.0)
        {
            // The adapter lets a case view be passed wherever FrameworkAlgorithm expects a log.
            SuperLogAdapter log = new SuperLogAdapter(caseView);
            FrameworkAlgorithm framework = new FrameworkAlgorithm(log, BPrimeAlgorithm.Calculate);
            return framework.Calculate();
        }
    }
}
