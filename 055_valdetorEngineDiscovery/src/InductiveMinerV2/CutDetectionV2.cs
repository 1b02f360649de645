using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.InductiveMinerV2
{
    /// <summary>
    /// Cut detection of Inductive Miner V2 on a directly-follows graph (activity to the activities
    /// that directly follow it), as in Leemans et al. and PM4Py. Each detector gives the partitions of
    /// the activities (in operand order) or null when there is no such cut.
    /// </summary>
    public static class CutDetectionV2
    {
        /// <summary>
        /// Exclusive choice: the connected components of the graph, its edges taken both ways.
        /// </summary>
        public static List<HashSet<string>> DetectXorCut(Dictionary<string, HashSet<string>> dfg, HashSet<string> activities)
        {
            var groups = Components(activities, (a, b) => Follows(dfg, a, b) || Follows(dfg, b, a));
            return groups.Count > 1 ? groups : null;
        }

        /// <summary>
        /// Sequence: groups whose activities either reach each other both ways or not at all, merged
        /// until stable, then ordered so that every group reaches the ones after it and none before.
        /// </summary>
        public static List<HashSet<string>> DetectSequenceCut(Dictionary<string, HashSet<string>> dfg, HashSet<string> starts, HashSet<string> ends, HashSet<string> activities)
        {
            var reach = activities.ToDictionary(a => a, a => Reachable(dfg, a));
            bool Reaches(string a, string b) => reach[a].Contains(b);

            // Strongly connected components first, then pairwise unreachable groups merged.
            var groups = Components(activities, (a, b) => Reaches(a, b) && Reaches(b, a));
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < groups.Count && !merged; i++)
                {
                    for (int j = i + 1; j < groups.Count && !merged; j++)
                    {
                        bool unreachable = groups[i].All(a => groups[j].All(b => !Reaches(a, b) && !Reaches(b, a)));
                        if (unreachable)
                        {
                            groups[i].UnionWith(groups[j]);
                            groups.RemoveAt(j);
                            merged = true;
                        }
                    }
                }
            }

            if (groups.Count < 2)
                return null;

            // Every pair of groups must be ordered one way only: the earlier reaches all of the later
            // and the later reaches none of the earlier.
            // In a sequence the n-th group is reached from exactly the n groups before it.
            groups = groups
                .OrderBy(g => groups.Count(other => other != g && other.Any(a => g.Any(b => Reaches(a, b)))))
                .ToList();
            for (int i = 0; i < groups.Count; i++)
            {
                for (int j = i + 1; j < groups.Count; j++)
                {
                    if (groups[j].Any(a => groups[i].Any(b => Reaches(a, b))))
                        return null;
                    if (!groups[i].All(a => groups[j].All(b => Reaches(a, b))))
                        return null;
                }
            }
            return groups;
        }

        /// <summary>
        /// Parallel: the connected components of the negated graph (two activities are joined unless
        /// each directly follows the other). A component without a start or without an end activity is
        /// merged into the next one.
        /// </summary>
        public static List<HashSet<string>> DetectParallelCut(Dictionary<string, HashSet<string>> dfg, HashSet<string> activities, HashSet<string> starts, HashSet<string> ends)
        {
            var groups = Components(activities, (a, b) => !(Follows(dfg, a, b) && Follows(dfg, b, a)))
                .OrderBy(g => g.Count)
                .ToList();

            int i = 0;
            while (i < groups.Count && groups.Count > 1)
            {
                if (groups[i].Overlaps(starts) && groups[i].Overlaps(ends))
                {
                    i++;
                    continue;
                }
                var next = (i + 1) % groups.Count;
                groups[next].UnionWith(groups[i]);
                groups.RemoveAt(i);
                i = 0;
            }
            return groups.Count > 1 ? groups : null;
        }

        /// <summary>
        /// Loop: the do part is the start and end activities; the other activities split into the
        /// components of the graph without the do part, each a redo part unless it is entered other
        /// than from every end activity or left other than to every start activity, in which case it
        /// joins the do part. The do part comes first.
        /// </summary>
        public static List<HashSet<string>> DetectLoopCut(Dictionary<string, HashSet<string>> dfg, HashSet<string> starts, HashSet<string> ends, HashSet<string> activities)
        {
            var doPart = new HashSet<string>(starts.Union(ends));
            var rest = new HashSet<string>(activities.Except(doPart));
            var redo = Components(rest, (a, b) => Follows(dfg, a, b) || Follows(dfg, b, a));

            // An edge out of a start activity that is not an end, or into an end activity that is not
            // a start, stays inside the do part.
            foreach (var start in starts.Except(ends))
                foreach (var b in dfg.GetValueOrDefault(start) ?? new HashSet<string>())
                    MergeIntoDo(doPart, redo, b);
            foreach (var end in ends.Except(starts))
                foreach (var a in activities.Where(a => Follows(dfg, a, end)))
                    MergeIntoDo(doPart, redo, a);

            // A redo part that goes back to the start must go to every start activity, and one left
            // from the end must be reachable from every end activity.
            foreach (var group in redo.ToList())
            {
                bool complete = group.All(a =>
                    (!starts.Any(s => Follows(dfg, a, s)) || starts.All(s => Follows(dfg, a, s))) &&
                    (!ends.Any(e => Follows(dfg, e, a)) || ends.All(e => Follows(dfg, e, a))));
                if (!complete)
                {
                    doPart.UnionWith(group);
                    redo.Remove(group);
                }
            }

            var result = new List<HashSet<string>> { doPart };
            result.AddRange(redo.Where(g => g.Count > 0));
            return result.Count > 1 ? result : null;
        }

        private static void MergeIntoDo(HashSet<string> doPart, List<HashSet<string>> redo, string activity)
        {
            var group = redo.FirstOrDefault(g => g.Contains(activity));
            if (group != null)
            {
                doPart.UnionWith(group);
                redo.Remove(group);
            }
        }

        private static bool Follows(Dictionary<string, HashSet<string>> dfg, string a, string b) =>
            dfg.TryGetValue(a, out var next) && next.Contains(b);

        private static HashSet<string> Reachable(Dictionary<string, HashSet<string>> dfg, string from)
        {
            var seen = new HashSet<string>();
            var todo = new Stack<string>(dfg.GetValueOrDefault(from) ?? new HashSet<string>());
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                if (seen.Add(a))
                    foreach (var b in dfg.GetValueOrDefault(a) ?? new HashSet<string>())
                        todo.Push(b);
            }
            return seen;
        }

        /// <summary>
        /// The groups of activities joined, directly or through others, by the given relation; in
        /// order of each group's first activity in the set.
        /// </summary>
        private static List<HashSet<string>> Components(HashSet<string> activities, System.Func<string, string, bool> joined)
        {
            var groups = new List<HashSet<string>>();
            var left = new List<string>(activities);
            while (left.Count > 0)
            {
                var group = new HashSet<string> { left[0] };
                var todo = new Queue<string>(group);
                left.RemoveAt(0);
                while (todo.Count > 0)
                {
                    var a = todo.Dequeue();
                    foreach (var b in left.Where(b => joined(a, b)).ToList())
                    {
                        group.Add(b);
                        todo.Enqueue(b);
                        left.Remove(b);
                    }
                }
                groups.Add(group);
            }
            return groups;
        }
    }
}
