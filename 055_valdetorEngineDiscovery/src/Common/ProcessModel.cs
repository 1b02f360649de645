namespace valdetor.Engine.Discovery.Common
{
    /// <summary>
    /// Represents a discovered process model with multiple representations.
    /// </summary>
    public class ProcessModel
    {
        /// <summary>
        /// Gets or sets all allowed transitions (DFG format).
        /// Each transition is "activity1|activity2" representing a directly-follows relationship.
        /// </summary>
        public HashSet<string> Transitions { get; set; } = new HashSet<string>();

        /// <summary>
        /// Gets or sets the transition counts for frequency information.
        /// </summary>
        public Dictionary<string, int> TransitionCounts { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Gets or sets all activities in the model.
        /// </summary>
        public List<string> Activities { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the total number of unique variants in the log.
        /// </summary>
        public int VariantCount { get; set; }

        /// <summary>
        /// Gets or sets the total number of traces in the log.
        /// </summary>
        public int CaseCount { get; set; }

        /// <summary>
        /// Gets or sets the ProcessTree representation (Inductive Miner tree).
        /// </summary>
        public InductiveMiner.ProcessTreeBaseNode ProcessTree { get; set; }

        /// <summary>
        /// Gets or sets the ProcessTree as a string representation.
        /// </summary>
        public string ProcessTreeString { get; set; }

        /// <summary>
        /// Gets or sets the BPMN model as XML string.
        /// </summary>
        public string BpmnXml { get; set; }

        /// <summary>
        /// Gets or sets whether building the process tree failed.
        /// </summary>
        public bool ProcessTreeGenerationFailed { get; set; }

        /// <summary>
        /// Gets or sets why building the process tree failed.
        /// </summary>
        public string ProcessTreeGenerationError { get; set; }

        /// <summary>
        /// Gets or sets the algorithm used to discover this model.
        /// </summary>
        public DiscoveryAlgorithm Algorithm { get; set; }
    }
}
