using System.Collections.Generic;

namespace valdetor.Engine.Discovery.InductiveMiner;

/// <summary>
/// Chooses the operator that splits a log and the sublogs it splits into (one per operand);
/// null when the log cannot be split further.
/// </summary>
public delegate (ProcessOperatorEnum Operator, IEnumerable<ILog<TVertex>> Sublogs)? SelectFunction<TVertex>(ILog<TVertex> log);
