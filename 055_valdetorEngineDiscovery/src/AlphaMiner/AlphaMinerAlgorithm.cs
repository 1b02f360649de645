using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery.InductiveMiner;

namespace valdetor.Engine.Discovery.AlphaMiner
{
    /// <summary>
    /// The classic Alpha algorithm (van der Aalst): from the directly-follows relation of the log it
    /// derives causality (a→b: a>b and not b>a) and choice (a#b: neither a>b nor b>a), and makes one
    /// place for every maximal pair (A,B) with a→b for all a in A, b in B and A, B each free of
    /// mutual following.
    /// </summary>
    public static partial class AlphaMinerAlgorithm
    {
        public static AlphaResult Discover(ILog<string> log)
        {
            var result = new AlphaResult();
            if (log == null)
            {
                return result;
            }

            var follows = new HashSet<(string, string)>();
            var activities = new List<string>();
            var seen = new HashSet<string>();
            foreach (var trace in log.Traces)
            {
                var events = trace.ToArray();
                if (events.Length == 0)
                {
                    continue;
                }
                result.StartActivities.Add(events[0]);
                result.EndActivities.Add(events[^1]);
                for (int i = 0; i < events.Length; i++)
                {
                    if (seen.Add(events[i]))
                    {
                        activities.Add(events[i]);
                    }
                    if (i + 1 < events.Length)
                    {
                        follows.Add((events[i], events[i + 1]));
                    }
                }
            }
            result.Activities = activities;

            bool Causal(string a, string b) => follows.Contains((a, b)) && !follows.Contains((b, a));
            bool Choice(string a, string b) => !follows.Contains((a, b)) && !follows.Contains((b, a));
            bool Valid(SortedSet<string> a, SortedSet<string> b) =>
                a.All(x => b.All(y => Causal(x, y))) &&
                a.All(x => a.All(y => Choice(x, y))) &&
                b.All(x => b.All(y => Choice(x, y)));

            // X_L: every valid pair, grown from the single causal pairs one activity at a time.
            var pairs = new Dictionary<string, (SortedSet<string> A, SortedSet<string> B)>();
            var work = new Queue<(SortedSet<string> A, SortedSet<string> B)>();
            foreach (var a in activities)
            {
                foreach (var b in activities)
                {
                    var start = (new SortedSet<string>(System.StringComparer.Ordinal) { a }, new SortedSet<string>(System.StringComparer.Ordinal) { b });
                    if (Valid(start.Item1, start.Item2) && pairs.TryAdd(Key(start.Item1, start.Item2), start))
                    {
                        work.Enqueue(start);
                    }
                }
            }
            while (work.Count > 0)
            {
                var (a, b) = work.Dequeue();
                foreach (var x in activities)
                {
                    foreach (var grown in new[]
                    {
                        (A: new SortedSet<string>(a.Append(x), System.StringComparer.Ordinal), B: b),
                        (A: a, B: new SortedSet<string>(b.Append(x), System.StringComparer.Ordinal))
                    })
                    {
                        if (grown.A.Count + grown.B.Count == a.Count + b.Count + 1 && Valid(grown.A, grown.B)
                            && pairs.TryAdd(Key(grown.A, grown.B), grown))
                        {
                            work.Enqueue(grown);
                        }
                    }
                }
            }

            // Y_L: the pairs that no other pair contains.
            var all = pairs.Values.ToList();
            foreach (var (a, b) in all)
            {
                bool maximal = !all.Any(o => (o.A.Count + o.B.Count) > (a.Count + b.Count) && a.IsSubsetOf(o.A) && b.IsSubsetOf(o.B));
                if (maximal)
                {
                    result.Places.Add(new AlphaPlace
                    {
                        Name = $"p({{{string.Join(",", a)}}},{{{string.Join(",", b)}}})",
                        InputActivities = a.ToList(),
                        OutputActivities = b.ToList()
                    });
                }
            }
            return result;
        }

        private static string Key(SortedSet<string> a, SortedSet<string> b) =>
            string.Join("\u001f", a) + "\u001e" + string.Join("\u001f", b);
    }
}
