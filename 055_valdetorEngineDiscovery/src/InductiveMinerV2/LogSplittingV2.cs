using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery.InductiveMiner;

namespace valdetor.Engine.Discovery.InductiveMinerV2
{
    /// <summary>
    /// Log splitting functions for Inductive Miner V2.
    /// Splits event logs into sublogs based on cut type.
    /// </summary>
    public static class LogSplittingV2
    {
        /// <summary>
        /// Splits a log for XOR cut - each sublog contains traces with activities from one partition.
        /// </summary>
        public static List<ILog<string>> SplitForXor(ILog<string> log, List<HashSet<string>> partitions)
        {
            var result = new List<ILog<string>>();

            foreach (var partition in partitions)
            {
                var subTraces = new List<IEnumerable<string>>();

                foreach (var trace in log.Traces)
                {
                    // Traces containing any activity outside the partition are dropped entirely;
                    // an XOR cut assumes no trace mixes partitions.
                    var traceList = trace.ToList();
                    if (traceList.Count > 0)
                    {
                        // Include trace if ALL activities are in this partition
                        bool allInPartition = traceList.All(activity => partition.Contains(activity));
                        if (allInPartition)
                        {
                            subTraces.Add(traceList);
                        }
                    }
                }

                // Always add sublog for each partition (even if empty) - required for correct OperatorNode structure
                if (subTraces.Count == 0)
                {
                    // A partition that no trace fits gets one empty trace, which recursion turns
                    // into a silent node, keeping one operand per partition.
                    subTraces.Add(new List<string>());
                }
                result.Add(new ArrayLog<string>(subTraces));
            }

            return result;
        }

        /// <summary>
        /// Splits a log for sequence cut - keeps only activities in each partition, preserving order.
        /// </summary>
        public static List<ILog<string>> SplitForSequence(ILog<string> log, List<HashSet<string>> partitions)
        {
            var result = new List<ILog<string>>();

            foreach (var partition in partitions)
            {
                var subTraces = new List<IEnumerable<string>>();

                foreach (var trace in log.Traces)
                {
                    var traceList = trace.ToList();
                    // Filter to only activities in this partition
                    var filteredTrace = traceList.Where(a => partition.Contains(a)).ToList();

                    if (filteredTrace.Count > 0)
                    {
                        subTraces.Add(filteredTrace);
                    }
                    else
                    {
                        // PM4Py: if sub_trace == []: sub_trace.append(tau)
                        subTraces.Add(new List<string> { "~tau~" });
                    }
                }

                result.Add(new ArrayLog<string>(subTraces));
            }

            return result;
        }

        /// <summary>
        /// Splits a log for parallel cut - keeps only activities in each partition.
        /// </summary>
        public static List<ILog<string>> SplitForParallel(ILog<string> log, List<HashSet<string>> partitions)
        {
            var result = new List<ILog<string>>();

            foreach (var partition in partitions)
            {
                var subTraces = new List<IEnumerable<string>>();

                foreach (var trace in log.Traces)
                {
                    var traceList = trace.ToList();
                    var filteredTrace = traceList.Where(a => partition.Contains(a)).ToList();

                    // Unlike the sequence split, traces with nothing in this partition are dropped
                    // rather than replaced by a silent marker.
                    if (filteredTrace.Count > 0)
                    {
                        subTraces.Add(filteredTrace);
                    }
                }

                if (subTraces.Count == 0)
                {
                    subTraces.Add(new List<string>());
                }
                result.Add(new ArrayLog<string>(subTraces));
            }

            return result;
        }

        /// <summary>
        /// Splits a log for loop cut - separates do and redo parts.
        ///
        /// - For each trace, walk through activities
        /// - If activity is in 'do' part:
        ///   - If we were in redo mode, switch back to do mode, add redo sublog, start new do sublog
        ///   - Add activity to current do sublog
        /// - If activity is in 'redo' part:
        ///   - If we were in do mode, switch to redo mode, close do sublog, add do sublog, start new redo sublog
        ///   - Add activity to current redo sublog
        /// - Handle empty redo sublogs with tau
        /// </summary>
        public static List<ILog<string>> SplitForLoop(ILog<string> log, List<HashSet<string>> partitions)
        {
            if (partitions.Count < 2)
                throw new ArgumentException("Loop cut requires at least 2 partitions (do and redo)");

            // The first partition is treated as the do part; every later partition is a separate
            // redo part.
            var doPart = partitions[0];
            var redoParts = partitions.Skip(1).ToList();

            var doTraces = new List<List<string>>();
            var redoTraces = new List<List<List<string>>>();
            for (int i = 0; i < redoParts.Count; i++)
            {
                redoTraces.Add(new List<List<string>>());
            }

            foreach (var trace in log.Traces)
            {
                var activities = trace.ToList();
                // Despite its name this buffer collects the current segment whether it belongs to
                // the do part or to a redo part.
                var currentDoTrace = new List<string>();
                bool inDoMode = true;
                int currentRedoIndex = -1;

                foreach (var activity in activities)
                {
                    if (doPart.Contains(activity))
                    {
                        // Returning to the do part ends the open redo segment; for trace a b a
                        // with do {a} and redo {b}, segments are a, b, a.
                        if (!inDoMode)
                        {
                            // Close redo part
                            if (currentDoTrace.Count > 0 && currentRedoIndex >= 0)
                            {
                                AddUniqueTrace(redoTraces[currentRedoIndex], currentDoTrace);
                            }
                            currentDoTrace = new List<string>();
                        }

                        inDoMode = true;
                        currentRedoIndex = -1;
                        currentDoTrace.Add(activity);
                    }
                    else
                    {
                        // An activity found in no redo part is filed under redo index 0.
                        int redoIndex = FindRedoPartIndex(activity, redoParts);

                        if (inDoMode)
                        {
                            // Close do part
                            if (currentDoTrace.Count > 0)
                            {
                                AddUniqueTrace(doTraces, currentDoTrace);
                            }
                            currentDoTrace = new List<string>();
                        }
                        else if (redoIndex != currentRedoIndex && currentRedoIndex >= 0)
                        {
                            // Switching between redo parts - close current one
                            if (currentDoTrace.Count > 0)
                            {
                                AddUniqueTrace(redoTraces[currentRedoIndex], currentDoTrace);
                            }
                            currentDoTrace = new List<string>();
                        }

                        inDoMode = false;
                        currentRedoIndex = redoIndex;
                        currentDoTrace.Add(activity);
                    }
                }

                // Close remaining trace
                if (currentDoTrace.Count > 0)
                {
                    // A trailing redo segment is kept as well, so a trace ending in a redo part
                    // still contributes it.
                    if (inDoMode)
                    {
                        AddUniqueTrace(doTraces, currentDoTrace);
                    }
                    else if (currentRedoIndex >= 0)
                    {
                        AddUniqueTrace(redoTraces[currentRedoIndex], currentDoTrace);
                    }
                }
            }

            // Build result: do sublog first, then redo sublogs
            var result = new List<ILog<string>>();

            // Always add do sublog (even if empty) - required for Loop node structure
            if (doTraces.Count > 0)
            {
                // Segments are de-duplicated, so the do sublog holds each distinct segment once
                // and frequency is lost.
                result.Add(new ArrayLog<string>(doTraces));
            }
            else
            {
                result.Add(new ArrayLog<string>(new List<IEnumerable<string>> { new List<string>() }));
            }

            foreach (var redoTraceList in redoTraces)
            {
                if (redoTraceList.Count > 0)
                {
                    result.Add(new ArrayLog<string>(redoTraceList));
                }
                else
                {
                    // PM4Py: if sub_trace == []: sub_trace.append(tau)
                    result.Add(new ArrayLog<string>(new List<IEnumerable<string>> { new List<string> { "~tau~" } }));
                }
            }

            return result;
        }

        /// <summary>
        /// Finds which redo part (0-indexed) contains the activity.
        /// Returns 0 if not found (should not happen in practice).
        /// </summary>
        private static int FindRedoPartIndex(string activity, List<HashSet<string>> redoParts)
        {
            for (int i = 0; i < redoParts.Count; i++)
            {
                if (redoParts[i].Contains(activity))
                    return i;
            }
            // Callers cannot tell a real match in part 0 from no match.
            return 0;
        }

        /// <summary>
        /// Adds a trace to a list only if it's not empty and not already present.
        /// </summary>
        private static void AddUniqueTrace(List<List<string>> traces, List<string> trace)
        {
            // Lists are compared element by element, giving a linear scan per insertion over the
            // segments already stored.
            if (trace.Count > 0 && !traces.Any(t => t.SequenceEqual(trace)))
            {
                // A copy is stored because the caller keeps mutating or replacing its working
                // list.
                traces.Add(new List<string>(trace));
            }
        }
    }
}
