namespace valdetor.Engine.Discovery.InductiveMiner;

/// <summary>
/// Operator of a process-tree node. The miners name them Seq, XOr, And and Loop (the names a tree
/// prints with); the views call the same operators Sequence, ExclusiveChoice, Parallel/Concurrency.
/// </summary>
public enum ProcessOperatorEnum
{
    Seq,
    XOr,
    And,
    Loop,
    Sequence = Seq,
    ExclusiveChoice = XOr,
    Parallel = And,
    Concurrency = And
}
