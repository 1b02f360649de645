using QuikGraph;

namespace valdetor.Engine.Discovery.InductiveMiner;

/// <summary>
/// Represents the BPrimeAlgorithm class that calculates the optimal operator and splits for a given input.
/// </summary>
public class BPrimeAlgorithm
{
    /// <summary>
    /// Calculates the optimal operator and splits for a given process operator.
    /// </summary>
    /// <param name="log"></param>
    /// <returns></returns>
    public static (ProcessOperatorEnum, IEnumerable<ILog<string>>)? Calculate(ILog<string> log)
    {
        // If any trace is empty, quit
        if (log.Traces.Any(trace => !trace.Any()))
        {
            // An empty trace means the activity can be skipped; no cut is offered, and the caller
            // must handle this case.
            return null;
        }

        // If the log holds a single trace with a single activity, quit
        if (log.Traces.Count() == 1 && log.Traces.First().Count() == 1)
        {
            // A single trace with one activity is a leaf and cannot be split further.
            return null;
        }

        // calculate the so-called (heuristic) DFG of the log
        var (g, startActivities, endActivities) = log.CalculateDfg();

        // Exclusive Choice, find the maximum of independent segments. 
        var exclusiveChoiceCut = ProcessCuts.ExclusiveChoiceCut(g, startActivities, endActivities);
        // If we have more than one segment, we can split, returns a exclusive choice so XOr. 
        if (exclusiveChoiceCut.Count() > 1)
        {
            // For every individual segment, we make its own log. 
            var sublogs = ProcessSplits.ExclusiveChoiceSplit(log, exclusiveChoiceCut);
            return (ProcessOperatorEnum.XOr, sublogs);
        }

        // Sequential, find the maximum of independent segments. (With list of Nodes, so between Heads-Tails a head shouldn't be a tail before)
        var sequenceCut = ProcessCuts.SequenceCut(g, startActivities, endActivities);
        // If we have more than one segment, we can split, returns a sequential so Seq. 
        if (sequenceCut.Count() > 1)
        {
            // We have different branches of activities, where each activity should come before another. so we split. 
            var sublogs = ProcessSplits.SequenceSplit(log, sequenceCut);
            return (ProcessOperatorEnum.Seq, sublogs);
        }

        // Parallel, find the segments whose activities run concurrently
        var parallelCut = ProcessCuts.ParallelCut(g);
        // Two or more groups mean the activities can be run as concurrent branches.
        if (parallelCut.Count() > 1)
        {
            var sublogs = ProcessSplits.ParallelSplit(log, parallelCut);
            return (ProcessOperatorEnum.And, sublogs);
        }

        // Loop, find the do-part and the redo-parts of the process
        var loopCut = ProcessCuts.LoopCut(g, startActivities, endActivities);
        // If we have more than one segment, we can split, returns a loop so Loop.
        if (loopCut.Count() > 1)
        {
            // Split the log into a sublog for each loop cut component (do, redo1, redo2...)
            var sublogs = ProcessSplits.LoopSplit(log, loopCut);
            return (ProcessOperatorEnum.Loop, sublogs);
        }

        // No cut yielded at least two parts, so the caller falls back to its own leaf handling.
        return null;
    }
}
