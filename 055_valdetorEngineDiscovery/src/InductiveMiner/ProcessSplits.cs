/*
 * Splits an event log into one sub-log per cut, each cut being a set of activity names. There are
 * four ways to do it, one per process tree operator: keep whole traces, project traces with a
 * placeholder for empty results, project traces plainly, or cut traces into fragments. Each method
 * walks the cuts in the given order. All but the loop split return exactly one log per cut in that
 * order, so callers can pair results with cuts by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.InductiveMiner;

public static class ProcessSplits
{
    /// <summary>
    /// Keeps each trace whose events all lie in the cut. An empty trace passes every cut, and a
    /// trace with events from several cuts lands in none.
    /// </summary>
    public static IEnumerable<ILog<string>> ExclusiveChoiceSplit(ILog<string> log, IEnumerable<ISet<string>> cuts)
    {
        var logs = new List<ArrayLog<string>>();

        foreach (var cut in cuts)
        {
            var acc = new List<IEnumerable<string>>();

            foreach (var trace in log.Traces)
            {
                if (trace.All(vertex => cut.Contains(vertex)))
                    acc.Add(trace);
            }

            logs.Add(new ArrayLog<string>(acc));
        }

        return logs;
    }

    public static IEnumerable<ILog<string>> SequenceSplit(ILog<string> log, IEnumerable<ISet<string>> cuts)
    {
        var logs = new List<ArrayLog<string>>();

        foreach (var cut in cuts)
        {
            var acc = new List<List<string>>();

            foreach (var trace in log.Traces)
            {
                // Projects the trace onto the cut and keeps event order: with cut {a,b}, trace a c
                // b gives a b.
                var projectedTrace = trace.Where(vertex => cut.Contains(vertex)).ToList();
                if (projectedTrace.Count > 0)
                {
                    acc.Add(projectedTrace);
                }
                else
                {
                    // A trace with no event from the cut still counts for this part. It is kept as
                    // the single event ~tau~, so every sub-log keeps the original trace count.
                    acc.Add(new List<string> { "~tau~" });
                }
            }

            logs.Add(new ArrayLog<string>(acc));
        }

        return logs;
    }

    public static IEnumerable<ILog<string>> ParallelSplit(ILog<string> log, IEnumerable<ISet<string>> cuts)
    {
        var logs = new List<ArrayLog<string>>();
        Func<IEnumerable<string>, ISet<string>, IEnumerable<string>> projectTrace = (trace, cut) =>
        {
            var projectedTrace = new List<string>();
            foreach (var vertex in trace)
            {
                if (cut.Contains(vertex))
                    projectedTrace.Add(vertex);
            }

            return projectedTrace;
        };
        foreach (var cut in cuts)
        {
            // Unlike the sequence split, empty projections stay as empty traces.
            var projectedLog = log.Traces.Select(trace => projectTrace(trace, cut)).ToList();
            logs.Add(new ArrayLog<string>(projectedLog));
        }

        return logs;
    }

    public static IEnumerable<ILog<string>> LoopSplit(ILog<string> log, IEnumerable<ISet<string>> cuts)
    {
        // Adds a non-empty fragment unless an equal sequence is already in the log, so each
        // sub-log holds distinct fragments.
        void PopFragment(List<IEnumerable<string>> cutLog, List<string> cutTrace)
        {
            if (cutTrace.Count > 0 &&
                !cutLog.Any(t => t.SequenceEqual(cutTrace)))
            {
                cutLog.Add(cutTrace);
            }
        }
        var logs = new List<ArrayLog<string>>();

        foreach (var cut in cuts)
        {
            var cutLog = new List<IEnumerable<string>>();

            foreach (var trace in log.Traces)
            {
                var cutTrace = new List<string>();

                // Each event outside the cut closes the current run. With cut {a,b}, trace a b c a
                // b yields [a,b] twice, and the second copy is dropped.
                foreach (var vertex in trace)
                {
                    if (cut.Contains(vertex))
                        cutTrace.Add(vertex);
                    else if (cutTrace.Any())
                    {
                        PopFragment(cutLog, cutTrace);
                        // A fresh list is needed because the closed one is now held by the log.
                        cutTrace = new List<string>();
                    }
                }

                // Flushes the run that reaches the end of the trace.
                if (cutTrace.Any())
                    PopFragment(cutLog, cutTrace);
            }

            // A cut that matched no event yields no sub-log, so the result can be shorter than the
            // cuts and lose positional pairing.
            if (cutLog.Any())
                logs.Add(new ArrayLog<string>(cutLog));
        }

        return logs;
    }
}
