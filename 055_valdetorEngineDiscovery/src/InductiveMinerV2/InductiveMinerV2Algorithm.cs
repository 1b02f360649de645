using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Engine.Discovery.InductiveMiner.Utilities;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.InductiveMinerV2
{
    /// <summary>
    /// Inductive Miner V2 - Clean implementation following the original paper structure.
    ///
    /// This implementation directly follows the structure from PM4Py's inductive_miner.py:
    /// 1. Build DFG (Directly Follows Graph)
    /// 2. Detect cut - tries XOR, Sequence, Parallel, Loop
    /// 3. If cut found: split log and recurse on each subtree
    /// 4. If no cut: apply fall-through (flower model)
    ///
    /// Reference: Leemans, Fahland, Van der Aalst - "Discovering Block-Structured Process Models from Event Logs"
    /// </summary>
    public static class InductiveMinerV2Algorithm
    {
        /// <summary>
        /// Runs the Inductive Miner V2 algorithm on an event log.
        /// </summary>
        /// <param name="log">The input event log.</param>
        /// <returns>The root node of the discovered process tree.</returns>
        public static ProcessTreeBaseNode Calculate(ILog<string> log)
        {
            return BuildTree(log);
        }

        /// <summary>
        /// Runs the algorithm on a SuperCaseView.
        /// </summary>
        /// <param name="caseView">The case view containing cases and events.</param>
        /// <returns>The root node of the discovered process tree.</returns>
        public static ProcessTreeBaseNode CalculateFromCaseView(SuperCaseView caseView)
        {
            var log = new SuperLogAdapter(caseView);
            return Calculate(log);
        }

        /// <summary>
        /// Main recursive function - follows PM4Py's inductive_miner_recursion.
        /// </summary>
        private static ProcessTreeBaseNode BuildTree(ILog<string> log)
        {
            // The activity set is computed before the empty-log check, so an empty log yields an
            // empty set and still reaches the silent-node return below.
            var activities = log.GetActivities().ToHashSet();

            // Base case: empty log
            if (IsEmptyLog(log))
            {
                // Empty logs and logs made only of empty traces both collapse to a silent step,
                // which is what XOR and parallel splitting rely on when they pad a partition with
                // one empty trace.
                return new SilentActivityNode();
            }

            // Check for single activity (all traces have same activity)
            if (activities.Count == 1)
            {
                var activity = activities.First();
                // "~tau~" is the marker the sequence and loop splitters insert for traces that had
                // nothing in a partition, so it must become a silent node, not a visible activity.
                if (activity == "~tau~")
                    return new SilentActivityNode();
                ProcessTreeBaseNode node = new ActivityNode { Activity = activity };
                if (log.Traces.Any(trace => trace.Skip(1).Any()))
                {
                    node = new OperatorNode
                    {
                        Operator = ProcessOperatorEnum.Loop,
                        Operands = new List<ProcessTreeBaseNode> { node, new SilentActivityNode() }
                    };
                }
                if (log.Traces.Any(trace => !trace.Any()))
                {
                    node = new OperatorNode
                    {
                        Operator = ProcessOperatorEnum.XOr,
                        Operands = new List<ProcessTreeBaseNode> { node, new SilentActivityNode() }
                    };
                }
                return node;
            }

            // Check if log has exactly one activity across all traces
            if (IsSingleActivityLog(log, out var singleActivity))
            {
                // This repeats the single-activity test above with its own scan of the traces, and
                // returns a plain activity node when exactly one distinct activity appears.
                if (singleActivity == "~tau~")
                    return new SilentActivityNode();
                return new ActivityNode { Activity = singleActivity };
            }

            // Build DFG
            var (dfg, starts, ends) = BuildDfg(log, activities);

            // Try to detect cut - follows PM4Py order: XOR, Sequence, Parallel, Loop
            // XOR first because it doesn't require all activities to connect
            var xorPartitions = CutDetectionV2.DetectXorCut(dfg, activities);
            // A result with one partition means no real split, so recursing on it would rebuild
            // the same log forever; only two or more partitions count as a cut.
            if (xorPartitions != null && xorPartitions.Count > 1)
            {
                var subLogs = LogSplittingV2.SplitForXor(log, xorPartitions);
                return new OperatorNode
                {
                    Operator = ProcessOperatorEnum.XOr,
                    Operands = subLogs.Select(BuildTree).ToList()
                };
            }

            // Cuts are tried in a fixed order and the first one that succeeds wins, so changing
            // the order changes which tree is produced for the same log.
            var seqPartitions = CutDetectionV2.DetectSequenceCut(dfg, starts, ends, activities);
            if (seqPartitions != null && seqPartitions.Count > 1)
            {
                var subLogs = LogSplittingV2.SplitForSequence(log, seqPartitions);
                return new OperatorNode
                {
                    Operator = ProcessOperatorEnum.Seq,
                    Operands = subLogs.Select(BuildTree).ToList()
                };
            }

            var parPartitions = CutDetectionV2.DetectParallelCut(dfg, activities, starts, ends);
            if (parPartitions != null && parPartitions.Count > 1)
            {
                var subLogs = LogSplittingV2.SplitForParallel(log, parPartitions);
                return new OperatorNode
                {
                    Operator = ProcessOperatorEnum.And,
                    Operands = subLogs.Select(BuildTree).ToList()
                };
            }

            var loopPartitions = CutDetectionV2.DetectLoopCut(dfg, starts, ends, activities);
            if (loopPartitions != null && loopPartitions.Count > 1)
            {
                // Loop operands come back as do part first and redo parts after, and the Loop node
                // keeps that order.
                var subLogs = LogSplittingV2.SplitForLoop(log, loopPartitions);
                return new OperatorNode
                {
                    Operator = ProcessOperatorEnum.Loop,
                    Operands = subLogs.Select(BuildTree).ToList()
                };
            }

            // Fall-through: no cut found
            return FallThroughV2.CreateFlowerModel(activities);
        }

        /// <summary>
        /// Checks if the log is empty (no traces or all empty traces).
        /// </summary>
        private static bool IsEmptyLog(ILog<string> log)
        {
            if (!log.Traces.Any())
                return true;

            // A log such as [[], []] counts as empty even though it has traces.
            return log.Traces.All(trace => !trace.Any());
        }

        /// <summary>
        /// Checks if the log has exactly one unique activity across all traces.
        /// </summary>
        private static bool IsSingleActivityLog(ILog<string> log, out string activity)
        {
            activity = null;
            var activities = new HashSet<string>();

            foreach (var trace in log.Traces)
            {
                foreach (var a in trace)
                {
                    activities.Add(a);
                }
            }

            if (activities.Count == 1)
            {
                activity = activities.First();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the Directly Follows Graph from the log.
        /// </summary>
        private static (Dictionary<string, HashSet<string>> dfg, HashSet<string> starts, HashSet<string> ends) BuildDfg(
            ILog<string> log, HashSet<string> activities)
        {
            var dfg = new Dictionary<string, HashSet<string>>();
            var starts = new HashSet<string>();
            var ends = new HashSet<string>();

            foreach (var act in activities)
            {
                dfg[act] = new HashSet<string>();
            }

            foreach (var trace in log.Traces)
            {
                // Traces are enumerated once into a list so indexing is cheap and an empty trace
                // is skipped before reading its first and last element.
                var traceList = trace.ToList();
                if (traceList.Count == 0)
                    continue;

                // A trace with one event adds that activity to both starts and ends and adds no
                // edge.
                starts.Add(traceList[0]);
                ends.Add(traceList[traceList.Count - 1]);

                for (int i = 0; i < traceList.Count - 1; i++)
                {
                    var a = traceList[i];
                    var b = traceList[i + 1];
                    // An activity missing from the precomputed set still gets an adjacency entry,
                    // so every source in a trace appears as a key.
                    if (!dfg.ContainsKey(a))
                        dfg[a] = new HashSet<string>();
                    // The graph stores only whether a directly-follows edge exists; counts are
                    // dropped, so one noisy occurrence weighs as much as many.
                    dfg[a].Add(b);
                }
            }

            return (dfg, starts, ends);
        }
    }
}
