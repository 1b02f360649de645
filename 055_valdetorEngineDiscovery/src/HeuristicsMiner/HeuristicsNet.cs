namespace valdetor.Engine.Discovery.HeuristicsMiner
{
    /// <summary>
    /// Represents a Heuristics Net - dependency graph with logical bindings.
    /// </summary>
    public class HeuristicsNet
    {
        /// <summary>
        /// List of activities (nodes) in the Heuristics Net.
        /// </summary>
        public HashSet<string> Activities { get; set; } = new HashSet<string>();

        /// <summary>
        /// Start activities (first activities in traces).
        /// </summary>
        public HashSet<string> StartActivities { get; set; } = new HashSet<string>();

        /// <summary>
        /// End activities (last activities in traces).
        /// </summary>
        public HashSet<string> EndActivities { get; set; } = new HashSet<string>();

        /// <summary>
        /// Direct dependency relationships with their dependency measures.
        /// Key is "sourceActivity|targetActivity", value is dependency measure.
        /// </summary>
        public Dictionary<string, double> DependencyEdges { get; set; } = new Dictionary<string, double>();

        /// <summary>
        /// Input bindings for activities (logical operators).
        /// Key is activity, value is list of binding sets.
        /// </summary>
        public Dictionary<string, List<HashSet<string>>> InputBindings { get; set; } = new Dictionary<string, List<HashSet<string>>>();

        /// <summary>
        /// Output bindings for activities (logical operators).
        /// Key is activity, value is list of binding sets.
        /// </summary>
        public Dictionary<string, List<HashSet<string>>> OutputBindings { get; set; } = new Dictionary<string, List<HashSet<string>>>();

        /// <summary>
        /// Detected loops of length 1 (self-loops).
        /// </summary>
        public HashSet<string> Length1Loops { get; set; } = new HashSet<string>();

        /// <summary>
        /// Detected loops of length 2.
        /// </summary>
        public HashSet<string> Length2Loops { get; set; } = new HashSet<string>();

        /// <summary>
        /// Gets the direct predecessors of an activity.
        /// </summary>
        public HashSet<string> GetPredecessors(string activity)
        {
            // Edges are stored as "from|to" strings, so this scans every key and splits it; cost
            // is linear in the edge count for each call. Keys that do not split into exactly two
            // parts, such as an activity name that itself contains '|', are skipped.
            var predecessors = new HashSet<string>();
            foreach (var edge in DependencyEdges.Keys)
            {
                var parts = edge.Split('|');
                if (parts.Length == 2 && parts[1] == activity)
                {
                    predecessors.Add(parts[0]);
                }
            }
            return predecessors;
        }

        /// <summary>
        /// Gets the direct successors of an activity.
        /// </summary>
        public HashSet<string> GetSuccessors(string activity)
        {
            // Mirror of GetPredecessors using the source half of each key; the same linear scan
            // applies, and keys with a stray '|' are skipped.
            var successors = new HashSet<string>();
            foreach (var edge in DependencyEdges.Keys)
            {
                var parts = edge.Split('|');
                if (parts.Length == 2 && parts[0] == activity)
                {
                    successors.Add(parts[1]);
                }
            }
            return successors;
        }

        /// <summary>
        /// Adds a dependency edge to the Heuristics Net.
        /// </summary>
        public void AddDependency(string from, string to, double measure)
        {
            // The key format must match the split in GetPredecessors, GetSuccessors and the
            // "from|to" keys the conformance engines build, or lookups silently miss.
            var key = from + "|" + to;
            // Overwrites any earlier measure for the same pair, so adding an edge twice keeps only
            // the last measure.
            DependencyEdges[key] = measure;
            Activities.Add(from);
            Activities.Add(to);
        }

        /// <summary>
        /// Checks if there's a direct dependency between two activities.
        /// </summary>
        public bool HasDependency(string from, string to)
        {
            var key = from + "|" + to;
            return DependencyEdges.ContainsKey(key);
        }

        /// <summary>
        /// Gets the dependency measure between two activities.
        /// </summary>
        public double GetDependency(string from, string to)
        {
            var key = from + "|" + to;
            // An absent edge reads as 0, so a caller cannot tell a missing edge from an edge whose
            // stored measure is 0; use HasDependency for that.
            return DependencyEdges.TryGetValue(key, out var measure) ? measure : 0;
        }

        /// <summary>
        /// Converts the Heuristics Net to a DFG transition set.
        /// </summary>
        public HashSet<string> ToDfgTransitions()
        {
            var transitions = new HashSet<string>();

            // Add start activity transitions
            foreach (var start in StartActivities)
            {
                // "~Start" and "~End" match the sentinel nodes used by the token replay and
                // alignment engines, so the resulting set can be passed to them as model
                // transitions directly.
                transitions.Add("~Start|" + start);
            }

            // Add all dependency edges
            transitions.UnionWith(DependencyEdges.Keys);

            // Add end activity transitions
            foreach (var end in EndActivities)
            {
                transitions.Add(end + "|~End");
            }

            return transitions;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"HeuristicsNet: {Activities.Count} activities, {DependencyEdges.Count} edges");
            sb.AppendLine($"Start: {string.Join(", ", StartActivities)}");
            sb.AppendLine($"End: {string.Join(", ", EndActivities)}");
            sb.AppendLine("Dependencies:");
            // Strongest dependencies are listed first; ties keep the dictionary's enumeration
            // order.
            foreach (var edge in DependencyEdges.OrderByDescending(e => e.Value))
            {
                sb.AppendLine($"  {edge.Key}: {edge.Value:F3}");
            }
            return sb.ToString();
        }
    }
}
