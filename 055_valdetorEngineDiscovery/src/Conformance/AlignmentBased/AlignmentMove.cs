namespace valdetor.Engine.Discovery.Conformance.AlignmentBased
{
    /// <summary>
    /// Represents a single move in an alignment between a case trace and model path.
    /// Each move describes how events in the log trace correspond to activities in the model.
    /// </summary>
    public class AlignmentMove
    {
        /// <summary>
        /// The type of move performed during alignment.
        /// </summary>
        public AlignmentMoveType MoveType { get; set; }

        /// <summary>
        /// The log activity in this move (null for model-only moves).
        /// </summary>
        public string LogActivity { get; set; }

        /// <summary>
        /// The model activity in this move (null for log-only moves).
        /// </summary>
        public string ModelActivity { get; set; }

        /// <summary>
        /// The cost incurred by this move.
        /// Synchronous moves typically cost 0, log-only and model-only moves typically cost 1.
        /// </summary>
        public int Cost { get; set; }

        /// <summary>
        /// Returns a human-readable representation of this move.
        /// </summary>
        public override string ToString()
        {
            // ">>" marks the side that has no counterpart, following the usual notation for
            // alignment moves.
            return MoveType switch
            {
                AlignmentMoveType.Synchronous => $"({LogActivity}, {ModelActivity})",
                AlignmentMoveType.LogOnly => $"({LogActivity}, >>)",
                AlignmentMoveType.ModelOnly => $"(>>, {ModelActivity})",
                _ => "(?, ?)"
            };
        }
    }
}
