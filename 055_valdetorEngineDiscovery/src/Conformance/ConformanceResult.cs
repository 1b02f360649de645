namespace valdetor.Engine.Discovery.Conformance
{
    /// <summary>
    /// Results of conformance checking between a process model and event log.
    /// </summary>
    public class ConformanceResult
    {
        /// <summary>
        /// Overall fitness score (0.0 = 0% fit, 1.0 = 100% fit).
        /// </summary>
        public double Fitness { get; set; }

        /// <summary>
        /// Number of cases replayed.
        /// </summary>
        public int TracesReplayed { get; set; }

        /// <summary>
        /// Number of cases with perfect fit.
        /// </summary>
        public int PerfectFitTraces { get; set; }

        /// <summary>
        /// Detailed results for each case.
        /// </summary>
        public List<TraceConformanceResult> TraceResults { get; set; } = new();

        /// <summary>
        /// Missing transitions identified during replay.
        /// </summary>
        public List<MissingTransition> MissingTransitions { get; set; } = new();

        /// <summary>
        /// Indicates whether conformance checking succeeded.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if conformance checking failed.
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Conformance result for a single case.
    /// </summary>
    public class TraceConformanceResult
    {
        /// <summary>
        /// Case ID.
        /// </summary>
        public string CaseId { get; set; } = "";

        /// <summary>
        /// Number of events in the case.
        /// </summary>
        public int EventCount { get; set; }

        /// <summary>
        /// Fitness score for this case (0.0 - 1.0).
        /// </summary>
        public double Fitness { get; set; }

        /// <summary>
        /// Whether the case has perfect fit.
        /// </summary>
        public bool IsPerfectFit => Math.Abs(Fitness - 1.0) < 0.0001;

        /// <summary>
        /// List of deviations found in this case.
        /// </summary>
        public List<string> Deviations { get; set; } = new();
    }

    /// <summary>
    /// Represents a missing transition in the process model.
    /// </summary>
    public class MissingTransition
    {
        /// <summary>
        /// Source activity of the missing transition.
        /// </summary>
        public string FromActivity { get; set; } = "";

        /// <summary>
        /// Target activity of the missing transition.
        /// </summary>
        public string ToActivity { get; set; } = "";

        /// <summary>
        /// Number of times this transition was missing.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Percentage of total transitions this represents.
        /// </summary>
        public double Percentage { get; set; }
    }
}
