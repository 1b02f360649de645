namespace valdetor.Engine.Discovery.Conformance.AlignmentBased
{
    /// <summary>
    /// Represents the result of an alignment computation between a case trace and model path.
    /// Contains the alignment, fitness score, and detailed statistics.
    /// </summary>
    /// <remarks>
    /// An alignment is a sequence of moves that reconciles a log trace with a model path:
    /// - Synchronous move: activity matches on both log and model
    /// - Log-only move: activity occurs in log but not in model (insertion in log)
    /// - Model-only move: activity occurs in model but not in log (activity missing from log)
    /// </remarks>
    public class AlignmentResult
    {
        /// <summary>
        /// The case ID this alignment was computed for.
        /// </summary>
        public string CaseId { get; set; } = "";

        /// <summary>
        /// The sequence of moves in the alignment.
        /// Each move represents how a log event maps to a model activity.
        /// </summary>
        public List<AlignmentMove> Alignment { get; set; } = new();

        /// <summary>
        /// Total cost of the alignment (sum of all move costs).
        /// A cost of 0 indicates perfect conformance (all synchronous moves).
        /// Higher costs indicate more deviations.
        /// </summary>
        public int TotalCost { get; set; }

        /// <summary>
        /// Fitness score for this alignment (0.0 - 1.0).
        /// 1.0 = perfect fit (total cost = 0)
        /// 0.0 = completely mismatched (all moves are log-only or model-only)
        /// </summary>
        public double Fitness { get; set; }

        /// <summary>
        /// Count of synchronous moves (log activity matches model activity).
        /// </summary>
        public int SynchronousMoves => Alignment.Count(m => m.MoveType == AlignmentMoveType.Synchronous);

        /// <summary>
        /// Count of log-only moves (activity in log but not in model).
        /// </summary>
        public int LogOnlyMoves => Alignment.Count(m => m.MoveType == AlignmentMoveType.LogOnly);

        /// <summary>
        /// Count of model-only moves (activity in model but not in log).
        /// </summary>
        public int ModelOnlyMoves => Alignment.Count(m => m.MoveType == AlignmentMoveType.ModelOnly);

        /// <summary>
        /// Indicates whether the alignment was computed successfully.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if alignment failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Indicates the alignment was computed with zero cost (perfect conformance).
        /// </summary>
        public bool IsPerfectFit => TotalCost == 0;

        /// <summary>
        /// Time taken to compute this alignment.
        /// </summary>
        public TimeSpan ComputationTime { get; set; }

        /// <summary>
        /// Returns a human-readable representation of the alignment.
        /// </summary>
        public override string ToString()
        {
            // Moves are joined with " | ", the same character used as the separator inside
            // transition keys, so this text cannot be parsed back into keys.
            return string.Join(" | ", Alignment.Select(m => m.ToString()));
        }
    }

    /// <summary>
    /// Extended conformance result that includes alignment-specific information.
    /// </summary>
    public class AlignmentConformanceResult : ConformanceResult
    {
        /// <summary>
        /// Detailed alignment results for each case.
        /// </summary>
        public List<AlignmentResult> AlignmentResults { get; set; } = new();

        /// <summary>
        /// Average cost across all case alignments.
        /// </summary>
        public double AverageCost { get; set; }

        /// <summary>
        /// Total synchronous moves across all alignments.
        /// </summary>
        public int TotalSynchronousMoves { get; set; }

        /// <summary>
        /// Total log-only moves across all alignments.
        /// </summary>
        public int TotalLogOnlyMoves { get; set; }

        /// <summary>
        /// Total model-only moves across all alignments.
        /// </summary>
        public int TotalModelOnlyMoves { get; set; }
    }
}
