using System.Collections.Generic;

namespace valdetor.Engine.Discovery.InductiveMiner;

/// <summary>
/// An event log seen as its traces: each trace is the sequence of activities of one case.
/// </summary>
public interface ILog<TVertex>
{
    IEnumerable<IEnumerable<TVertex>> Traces { get; }
}
