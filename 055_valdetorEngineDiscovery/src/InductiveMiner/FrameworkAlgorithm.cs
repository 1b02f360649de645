using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.Discovery.InductiveMiner;

/// <summary>
/// Represents the FrameworkAlgorithm class that calculates the visualisation tree of machine supported algorithm.
/// </summary>
/// <param name="log"></param>
/// <param name="selectFunction"></param>
public class FrameworkAlgorithm(ILog<string> log, SelectFunction<string> selectFunction)
{
    /// <summary>
    /// Gets the log.
    /// </summary>
    public ILog<string> Log { get; } = log;

    /// <summary>
    /// Gets the function that selects a log.
    /// </summary>
    public SelectFunction<string> SelectFunction { get; } = selectFunction;

    /// <summary>
    /// Calculates the visualisation tree for the Machine Supported Algorithm.
    /// </summary>
    /// <returns></returns>
    public ProcessTreeBaseNode Calculate()
    {
        var activityOption = new HashSet<string>();

        // An empty log and a log of empty traces both become a single silent step, marked by a
        // null entry.
        if (!Log.Traces.Any() || Log.Traces.All(trace => !trace.Any()))
        {
            // If there are no traces or all traces are empty
            activityOption.Add(null);
        }
        else if (Log.Traces.All(trace => trace.Count() == 1) && Log.Traces.Select(trace => trace.First()).Distinct().Count() == 1)
        {
            // If every trace contains only one event and it is the same activity
            activityOption.Add(Log.Traces.First().First());
        }

        // The selected cut decides the split; a null split means the log is handled here as a leaf
        // or fall-through.
        var split = SelectFunction.Invoke(Log);

        // If there is no split, node can be a decision point
        if (split == null)
        {
            // With no split and more than one activity, this falls back to a loop over all
            // activities, which lets each run any number of times in any order.
            if (!activityOption.Any())
            {
                // Multiple activities, decision point split, create a loop with the option of each activity. 
                List<ProcessTreeBaseNode> operands = new() { new SilentActivityNode() };
                foreach (var activity in Log.GetActivities())
                {
                    // The literal "~tau~" marks a silent step; the same mapping is used for the
                    // single-activity case below.
                    if (activity == "~tau~")
                    {
                        operands.Add(new SilentActivityNode());
                    }
                    else
                    {
                        operands.Add(new ActivityNode { Activity = activity ?? "" });
                    }
                }

                return new OperatorNode { Operator = ProcessOperatorEnum.Loop, Operands = operands };
            }
            else
            {
                // One activity, give Activity to leaf
                return activityOption.First() switch
                {
                    null => new SilentActivityNode(),
                    "~tau~" => new SilentActivityNode(),
                    _ => new ActivityNode { Activity = activityOption.First() ?? "" }
                };
            }
        }
        // split isn't null so there is an operator to us, for each Operand construct with the coresponding sub-itemset
        var trees = new List<ProcessTreeBaseNode>();
        foreach (var sublog in split.Value.Sublogs)
        {
            // Each sublog is solved recursively with the same select function. It stops only when
            // a sublog yields no split, so a cut must return sublogs smaller than their parent.
            var framework = new FrameworkAlgorithm(sublog, SelectFunction);
            var tree = framework.Calculate();
            trees.Add(tree);
        }
        // return the operator with its children. 
        return new OperatorNode { Operator = split.Value.Operator, Operands = trees };
    }
}
