using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.Conformance
{
    /// <summary>
    /// Interface for conformance checking algorithms.
    /// Conformance checking determines how well a process model fits historical execution data.
    /// </summary>
    /// <remarks>
    /// Conformance checking algorithms determine the extent to which a process model
    /// reproduces the behavior recorded in an event log. Different algorithms trade off
    /// between accuracy, performance, and ability to explain deviations.
    /// </remarks>
    public interface IConformanceChecker
    {
        /// <summary>
        /// Checks conformance between a Super SQL Engine CaseView and a Process Model.
        /// </summary>
        /// <param name="caseView">Super SQL Engine CaseView containing cases (pre-filtered as needed)</param>
        /// <param name="modelTransitions">Set of allowed transitions in DFG format</param>
        /// <returns>Conformance result with fitness score and detailed diagnostics</returns>
        ConformanceResult CheckConformance(
            SuperCaseView caseView,
            HashSet<string> modelTransitions);
    }
}
