namespace valdetor.Engine.Discovery.Common
{
    /// <summary>
    /// Result of a process discovery operation.
    /// </summary>
    public class DiscoveryResult
    {
        /// <summary>
        /// Indicates whether the discovery was successful.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if discovery failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The discovered process model.
        /// </summary>
        public ProcessModel Model { get; set; }

        /// <summary>
        /// The process tree representing the discovered model.
        /// </summary>
        public InductiveMiner.ProcessTreeBaseNode ProcessTree => Model?.ProcessTree;

        /// <summary>
        /// Warnings encountered during discovery (non-fatal issues).
        /// </summary>
        public List<string> Warnings { get; set; } = new List<string>();

        /// <summary>
        /// Additional information messages.
        /// </summary>
        public List<string> InfoMessages { get; set; } = new List<string>();

        /// <summary>
        /// Time taken for discovery.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Algorithm used for discovery.
        /// </summary>
        public DiscoveryAlgorithm Algorithm { get; set; }

        /// <summary>
        /// Creates a successful discovery result.
        /// </summary>
        public static DiscoveryResult Success(ProcessModel model, DiscoveryAlgorithm algorithm)
        {
            // Duration, Warnings and InfoMessages are left at their defaults; the caller fills
            // them in.
            return new DiscoveryResult
            {
                IsSuccess = true,
                Model = model,
                Algorithm = algorithm
            };
        }

        /// <summary>
        /// Creates a failed discovery result.
        /// </summary>
        public static DiscoveryResult Failure(string errorMessage)
        {
            // A failed result has no Model, so ProcessTree reads as null, and its Algorithm is the
            // enum's default value.
            return new DiscoveryResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
