/*
 * Defines process tree nodes (operators with child operands, named activities and silent steps)
 * that share one text rendering.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Discovery.InductiveMiner;

public abstract class ProcessTreeBaseNode
{
    /// <summary>
    /// Renders recursively, with operands joined by commas and no spaces: a sequence over
    /// activities a and b prints as Seq(a,b). Any other subclass throws.
    /// </summary>
    public override string ToString()
    {
        switch (this)
        {
            case OperatorNode current:
                return $"{current.Operator}({string.Join(",", current.Operands)})";
            case ActivityNode current:
                return current.Activity?.ToString() ?? string.Empty;
            case SilentActivityNode _:
                return "~inactive~";
            default:
                throw new NotImplementedException();
        }
    }
}

public class OperatorNode : ProcessTreeBaseNode
{
    public required ProcessOperatorEnum Operator { get; init; }
    public required IEnumerable<ProcessTreeBaseNode> Operands { get; init; }
}

public class ActivityNode : ProcessTreeBaseNode
{
    public required string Activity { get; init; }
}

public class SilentActivityNode : ProcessTreeBaseNode
{
}
