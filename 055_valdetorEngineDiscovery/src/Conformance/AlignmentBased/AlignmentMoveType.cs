namespace valdetor.Engine.Discovery.Conformance.AlignmentBased
{
    /// <summary>
    /// Kind of alignment move: log and model move together, only the log moves, or only the model moves.
    /// </summary>
    public enum AlignmentMoveType
    {
        Synchronous,
        LogOnly,
        ModelOnly
    }
}
