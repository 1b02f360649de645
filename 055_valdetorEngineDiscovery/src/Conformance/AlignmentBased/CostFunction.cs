namespace valdetor.Engine.Discovery.Conformance.AlignmentBased
{
    /// <summary>
    /// Defines the cost function for alignment-based conformance checking.
    /// Costs indicate the "weight" of different types of moves during alignment computation.
    /// </summary>
    /// <remarks>
    /// The cost function determines how to weigh different types of deviations:
    /// - SynchronousCost: when trace activity matches model (usually 0 - preferred)
    /// - LogOnlyCost: when trace has activity not in model (usually 1 - deviation)
    /// - ModelOnlyCost: when model has activity not in trace (usually 1 - deviation)
    /// - InvisibleTransitionCost: internal model transitions (usually 0 - neutral)
    /// </remarks>
    public class CostFunction
    {
        /// <summary>
        /// Cost for a log-only move (activity in trace but not expected by model).
        /// Standard value is 1 (one unit of deviation).
        /// </summary>
        public int LogOnlyCost { get; set; } = 1;

        /// <summary>
        /// Cost for a model-only move (activity expected by model but missing from trace).
        /// Standard value is 1 (one unit of deviation).
        /// </summary>
        public int ModelOnlyCost { get; set; } = 1;

        /// <summary>
        /// Cost for a synchronous move (activity in trace matches model).
        /// Standard value is 0 (perfect match - no cost).
        /// </summary>
        public int SynchronousCost { get; set; }

        /// <summary>
        /// Cost for an invisible (tau) transition in the model.
        /// Invisible transitions are model steps not visible in the log.
        /// Standard value is 0 (neutral - no cost for just traversing model structure).
        /// </summary>
        public int InvisibleTransitionCost { get; set; }

        /// <summary>
        /// Standard cost function with typical values.
        /// </summary>
        public static CostFunction Standard => new CostFunction();

        /// <summary>
        /// Cost function that treats all deviations equally.
        /// </summary>
        public static CostFunction Unit => new CostFunction
        {
            SynchronousCost = 0,
            LogOnlyCost = 1,
            ModelOnlyCost = 1,
            InvisibleTransitionCost = 1
        };

        /// <summary>
        /// Gets the appropriate cost for a given move type.
        /// </summary>
        public int GetCost(AlignmentMoveType moveType, bool isInvisibleTransition = false)
        {
            // Unknown enum values cost nothing rather than throwing an exception.
            return moveType switch
            {
                AlignmentMoveType.Synchronous => SynchronousCost,
                AlignmentMoveType.LogOnly => LogOnlyCost,
                AlignmentMoveType.ModelOnly => isInvisibleTransition ? InvisibleTransitionCost : ModelOnlyCost,
                _ => 0
            };
        }
    }
}
