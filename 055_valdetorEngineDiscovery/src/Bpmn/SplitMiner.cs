using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.Bpmn
{
    /// <summary>
    /// Split Miner: discovers a BPMN model from the directly-follows graph of a case view.
    /// Self-loops and short loops (a b a) are found first; two activities that follow each other
    /// both ways with frequencies closer than <c>epsilon</c> (relative difference) are taken as
    /// concurrent and their arcs dropped, otherwise the rarer direction is dropped. The graph is then
    /// filtered: every activity keeps its most frequent arc in and out, and other arcs stay only when
    /// their frequency reaches the <c>eta</c> percentile of all arc frequencies. Splits and joins
    /// become gateways: AND where all branches are concurrent, XOR where none are, OR otherwise.
    /// </summary>
    public class SplitMiner
    {
        private const string StartName = "\u0001start";
        private const string EndName = "\u0001end";

        private readonly List<string> warningMessages = new List<string>();
        private readonly List<string> infoMessages = new List<string>();

        /// <summary>
        /// What the last run could not use or had to leave out.
        /// </summary>
        public IEnumerable<string> WarningMessages => warningMessages.ToArray();

        /// <summary>
        /// What the last run found (arcs, concurrency, loops).
        /// </summary>
        public IEnumerable<string> InfoMessages => infoMessages.ToArray();

        /// <summary>
        /// Returns the BPMN 2.0 XML of the discovered model, or an empty string (with a warning)
        /// when the view has no events.
        /// </summary>
        public string Run(string borderLabel, SuperCaseView caseView, double epsilon, double eta, bool isDiagramHorizontal)
        {
            ArgumentNullException.ThrowIfNull(caseView);
            warningMessages.Clear();
            infoMessages.Clear();

            if (epsilon < 0 || epsilon > 1)
            {
                warningMessages.Add($"Epsilon {epsilon} is outside 0..1 and was clamped.");
                epsilon = Math.Clamp(epsilon, 0, 1);
            }
            if (eta < 0 || eta > 1)
            {
                warningMessages.Add($"Eta {eta} is outside 0..1 and was clamped.");
                eta = Math.Clamp(eta, 0, 1);
            }

            var traces = caseView.Rows
                .Select(row => row.Events.Select(e => (string)e.Activity ?? "").ToArray())
                .Where(t => t.Length > 0)
                .ToList();
            if (traces.Count == 0)
            {
                warningMessages.Add("The case view has no events, so no model was discovered.");
                return string.Empty;
            }

            var model = Discover(traces, epsilon, eta);
            var orientation = isDiagramHorizontal ? BPMNDiagramOrientation.Horizontal : BPMNDiagramOrientation.Vertical;
            return model.ToBpmn20(borderLabel ?? "", orientation).ToXmlString();
        }

        private SuperBpmn Discover(List<string[]> traces, double epsilon, double eta)
        {
            // Directly-follows arcs with their frequencies, start and end included.
            var arcs = new Dictionary<(string From, string To), int>();
            var selfLoops = new HashSet<string>();
            var shortLoops = new HashSet<(string, string)>();
            foreach (var trace in traces)
            {
                var path = new List<string> { StartName };
                path.AddRange(trace);
                path.Add(EndName);
                for (int i = 0; i + 1 < path.Count; i++)
                {
                    if (path[i] == path[i + 1])
                    {
                        selfLoops.Add(path[i]);
                        continue;
                    }
                    arcs[(path[i], path[i + 1])] = arcs.GetValueOrDefault((path[i], path[i + 1])) + 1;
                    if (i + 2 < path.Count && path[i + 2] == path[i])
                    {
                        shortLoops.Add((path[i], path[i + 1]));
                        shortLoops.Add((path[i + 1], path[i]));
                    }
                }
            }
            infoMessages.Add($"{traces.Count} case(s), {arcs.Count} directly-follows arc(s).");
            if (selfLoops.Count > 0)
                infoMessages.Add("Self-loops: " + string.Join(", ", selfLoops.OrderBy(a => a, StringComparer.Ordinal)) + ".");

            // Concurrency: both directions present, not a short loop, frequencies close enough.
            var concurrent = new HashSet<(string, string)>();
            foreach (var ((from, to), count) in arcs.ToArray())
            {
                if (string.CompareOrdinal(from, to) > 0 || !arcs.TryGetValue((to, from), out var back))
                    continue;
                if (shortLoops.Contains((from, to)))
                    continue;
                if (Math.Abs(count - back) / (double)(count + back) < epsilon)
                {
                    concurrent.Add((from, to));
                    concurrent.Add((to, from));
                    arcs.Remove((from, to));
                    arcs.Remove((to, from));
                }
                else
                {
                    arcs.Remove(count >= back ? (to, from) : (from, to));
                }
            }
            if (concurrent.Count > 0)
                infoMessages.Add($"{concurrent.Count / 2} concurrent pair(s) of activities.");

            var kept = Filter(arcs, eta);
            infoMessages.Add($"{kept.Count} arc(s) kept after filtering at eta {eta}.");

            return Build(kept, selfLoops, concurrent);
        }

        /// <summary>
        /// Keeps each activity's most frequent incoming and outgoing arc, and every arc whose
        /// frequency is at least the eta percentile of the arc frequencies.
        /// </summary>
        private HashSet<(string From, string To)> Filter(Dictionary<(string From, string To), int> arcs, double eta)
        {
            var kept = new HashSet<(string From, string To)>();
            if (arcs.Count == 0)
                return kept;

            var sorted = arcs.Values.OrderBy(v => v).ToArray();
            int index = (int)Math.Ceiling(eta * sorted.Length) - 1;
            int threshold = sorted[Math.Clamp(index, 0, sorted.Length - 1)];
            foreach (var (arc, count) in arcs)
            {
                if (count >= threshold)
                    kept.Add(arc);
            }

            var nodes = arcs.Keys.SelectMany(a => new[] { a.From, a.To }).Distinct();
            foreach (var node in nodes)
            {
                if (node != StartName)
                {
                    var bestIn = arcs.Where(a => a.Key.To == node).OrderByDescending(a => a.Value).ThenBy(a => a.Key.From, StringComparer.Ordinal).FirstOrDefault();
                    if (bestIn.Value > 0)
                        kept.Add(bestIn.Key);
                }
                if (node != EndName)
                {
                    var bestOut = arcs.Where(a => a.Key.From == node).OrderByDescending(a => a.Value).ThenBy(a => a.Key.To, StringComparer.Ordinal).FirstOrDefault();
                    if (bestOut.Value > 0)
                        kept.Add(bestOut.Key);
                }
            }

            int dropped = arcs.Count - kept.Count;
            if (dropped > 0)
                infoMessages.Add($"{dropped} infrequent arc(s) left out.");
            return kept;
        }

        private static SuperBpmn.Gate.GateTypeEnum GateType(IReadOnlyList<string> branches, HashSet<(string, string)> concurrent)
        {
            int pairs = 0, parallel = 0;
            for (int i = 0; i < branches.Count; i++)
            {
                for (int j = i + 1; j < branches.Count; j++)
                {
                    pairs++;
                    if (concurrent.Contains((branches[i], branches[j])))
                        parallel++;
                }
            }
            if (parallel == 0)
                return SuperBpmn.Gate.GateTypeEnum.XOR;
            return parallel == pairs ? SuperBpmn.Gate.GateTypeEnum.AND : SuperBpmn.Gate.GateTypeEnum.OR;
        }

        private static SuperBpmn Build(HashSet<(string From, string To)> arcs, HashSet<string> selfLoops, HashSet<(string, string)> concurrent)
        {
            var bpmn = new SuperBpmn();
            var start = new SuperBpmn.StartEvent();
            var end = new SuperBpmn.EndEvent();
            bpmn.Nodes.Add(start);
            bpmn.Nodes.Add(end);

            // Each activity has an entry node (where arcs come in) and an exit node (where arcs
            // leave): the activity itself, or XOR gates around it when it repeats itself.
            var entry = new Dictionary<string, SuperBpmn.Node> { [StartName] = start, [EndName] = end };
            var exit = new Dictionary<string, SuperBpmn.Node> { [StartName] = start, [EndName] = end };
            foreach (var name in arcs.SelectMany(a => new[] { a.From, a.To }).Distinct().Where(n => n != StartName && n != EndName))
            {
                var activity = new SuperBpmn.Activity { Name = name };
                bpmn.Nodes.Add(activity);
                entry[name] = exit[name] = activity;
                if (selfLoops.Contains(name))
                {
                    var join = new SuperBpmn.Gate { GateType = SuperBpmn.Gate.GateTypeEnum.XOR };
                    var split = new SuperBpmn.Gate { GateType = SuperBpmn.Gate.GateTypeEnum.XOR };
                    bpmn.Nodes.Add(join);
                    bpmn.Nodes.Add(split);
                    bpmn.Edges.Add(new SuperBpmn.Edge { From = join, To = activity });
                    bpmn.Edges.Add(new SuperBpmn.Edge { From = activity, To = split });
                    bpmn.Edges.Add(new SuperBpmn.Edge { From = split, To = join });
                    entry[name] = join;
                    exit[name] = split;
                }
            }

            // A node with several successors gets a split gateway; one with several predecessors a
            // join gateway.
            var splitOf = new Dictionary<string, SuperBpmn.Node>();
            foreach (var group in arcs.GroupBy(a => a.From).Where(g => g.Count() > 1))
            {
                var gate = new SuperBpmn.Gate { GateType = GateType(group.Select(a => a.To).ToList(), concurrent) };
                bpmn.Nodes.Add(gate);
                bpmn.Edges.Add(new SuperBpmn.Edge { From = exit[group.Key], To = gate });
                splitOf[group.Key] = gate;
            }
            var joinOf = new Dictionary<string, SuperBpmn.Node>();
            foreach (var group in arcs.GroupBy(a => a.To).Where(g => g.Count() > 1))
            {
                var gate = new SuperBpmn.Gate { GateType = GateType(group.Select(a => a.From).ToList(), concurrent) };
                bpmn.Nodes.Add(gate);
                bpmn.Edges.Add(new SuperBpmn.Edge { From = gate, To = entry[group.Key] });
                joinOf[group.Key] = gate;
            }

            foreach (var (from, to) in arcs.OrderBy(a => a.From, StringComparer.Ordinal).ThenBy(a => a.To, StringComparer.Ordinal))
            {
                bpmn.Edges.Add(new SuperBpmn.Edge
                {
                    From = splitOf.GetValueOrDefault(from) ?? exit[from],
                    To = joinOf.GetValueOrDefault(to) ?? entry[to]
                });
            }

            return bpmn;
        }
    }
}
