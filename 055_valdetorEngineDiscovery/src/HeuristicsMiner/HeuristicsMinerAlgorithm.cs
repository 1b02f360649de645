/*
 * Discover scans every case once, counting directly-follows pairs under "a|b" keys and a-b-a
 * return patterns while collecting activities, start activities and end activities. It then scores
 * each ordered pair seen in either direction, records the best score per source activity, and
 * detects self loops and two-activity loops. Pairs that pass the dependency, relative-to-best and
 * support filters, or that belong to a detected loop, become edges, after which BuildBindings
 * derives bindings from those edges. DiscoverModel turns the net into a ProcessModel and reports
 * any exception as a failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Discovery.Common;

namespace valdetor.Engine.Discovery.HeuristicsMiner
{
    /// <summary>
    /// Implementation of the Heuristics Miner algorithm for process discovery.
    /// The Heuristics Miner uses dependency measures to discover process models from event logs.
    ///
    /// This algorithm is particularly good at:
    /// - Handling noise in event logs
    /// - Discovering short loops
    /// - Producing readable process models
    ///
    /// Reference: A.J.M.M. Weijters, W.M.P. van der Aalst, A.K. Alves de Medeiros
    /// "Process Mining with the HeuristicsMiner Algorithm"
    /// </summary>
    public static class HeuristicsMinerAlgorithm
    {
        /// <summary>
        /// Discovers a process model using the Heuristics Miner algorithm.
        /// This is the synchronous core method.
        /// </summary>
        /// <param name="caseView">The case view containing the event log.</param>
        /// <param name="settings">Discovery settings including dependency thresholds.</param>
        /// <returns>Discovered process model as a HeuristicsNet.</returns>
        public static HeuristicsNet Discover(SuperCaseView caseView, HeuristicsMinerSettings settings = null)
        {
            // A null argument is replaced by the default thresholds, which come from a new
            // settings instance each time.
            settings = settings ?? HeuristicsMinerSettings.Default;

            var model = new HeuristicsNet();

            // A null or empty case view yields a net with no activities, edges or bindings.
            if (caseView == null || caseView.Rows.Count == 0)
            {
                return model;
            }

            var directFollowCounts = new Dictionary<string, int>();
            var activityCounts = new Dictionary<string, int>();
            // Keyed by the first two activities of a pattern where the activity two steps later
            // repeats the first; for example, trace A B A adds 1 to "A|B" and nothing to "B|A".
            var length2PatternCounts = new Dictionary<string, int>();

            foreach (var caseRow in caseView.Rows)
            {
                var events = caseRow.Events;
                if (events.Length == 0)
                    continue;

                model.StartActivities.Add(events[0].Activity);
                model.EndActivities.Add(events[events.Length - 1].Activity);

                for (int i = 0; i < events.Length; i++)
                {
                    var activity = events[i].Activity;
                    model.Activities.Add(activity);
                    activityCounts[activity] = activityCounts.GetValueOrDefault(activity) + 1;

                    // The last event has no successor, so it adds only to the activity count.
                    if (i < events.Length - 1)
                    {
                        var nextActivity = events[i + 1].Activity;
                        var pairKey = activity + "|" + nextActivity;
                        directFollowCounts[pairKey] = directFollowCounts.GetValueOrDefault(pairKey) + 1;
                        if (i < events.Length - 2 && events[i + 2].Activity == activity)
                        {
                            length2PatternCounts[pairKey] = length2PatternCounts.GetValueOrDefault(pairKey) + 1;
                        }
                    }
                }
            }

            var dependencies = new Dictionary<string, double>();
            var maxDependencyPerActivity = new Dictionary<string, double>();

            foreach (var activity in model.Activities)
            {
                maxDependencyPerActivity[activity] = 0;
            }

            foreach (var a in model.Activities)
            {
                foreach (var b in model.Activities)
                {
                    var pairAB = a + "|" + b;
                    var pairBA = b + "|" + a;

                    var countAB = directFollowCounts.GetValueOrDefault(pairAB);
                    var countBA = directFollowCounts.GetValueOrDefault(pairBA);

                    // Pairs never seen adjacent in either direction get no dependency entry, so
                    // they can never become edges, even through the loop rules below.
                    if (countAB > 0 || countBA > 0)
                    {
                        // Example: A>B seen 5 times and B>A once gives (5 - 1) / (5 + 1 + 1) ≈
                        // 0.571; when a equals b both counts are the same, so a self pair always
                        // scores 0.
                        var dependency = DependencyMeasures.CalculateDependency(countAB, countBA);
                        dependencies[pairAB] = dependency;

                        if (dependency > maxDependencyPerActivity[a])
                        {
                            maxDependencyPerActivity[a] = dependency;
                        }

                        // Because a self pair's dependency is 0, self loops are found through the
                        // length-1 measure instead; with the default threshold 0.5, a single A>A
                        // occurrence (1 / 2) is enough.
                        if (a == b && DependencyMeasures.CalculateLength1LoopMeasure(countAB) >= settings.Length1LoopThreshold)
                        {
                            model.Length1Loops.Add(a);
                        }
                    }
                }
            }

            foreach (var a in model.Activities)
            {
                foreach (var b in model.Activities)
                {
                    if (a.CompareTo(b) < 0)
                    {
                        var pairAB = a + "|" + b;
                        var pairBA = b + "|" + a;

                        // This measure uses counts of the a-b-a and b-a-b return patterns.
                        var length2Loop = DependencyMeasures.CalculateLength2LoopMeasure(
                            length2PatternCounts.GetValueOrDefault(pairAB), length2PatternCounts.GetValueOrDefault(pairBA));
                        // Example: one A B A and no B A B gives (1 + 0) / (1 + 0 + 1) = 0.5, which
                        // meets the default threshold; a pair with no patterns scores 0.
                        if (length2Loop >= settings.Length2LoopThreshold)
                        {
                            model.Length2Loops.Add(pairAB);
                        }
                    }
                }
            }

            foreach (var kvp in dependencies)
            {
                var parts = kvp.Key.Split('|');
                // A key splits into exactly two parts only when neither activity name contains
                // '|'; any other key is skipped and gets no edge.
                if (parts.Length != 2) continue;

                var source = parts[0];
                var target = parts[1];
                var dependency = kvp.Value;

                bool include = false;

                if (dependency >= settings.DependencyThreshold)
                {
                    // Example: a best dependency of 0.8 for the source and this edge at 0.6 gives
                    // 0.75; a best value of 0 or less returns 0.
                    var relativeToBest = DependencyMeasures.CalculateRelativeToBest(dependency, maxDependencyPerActivity[source]);
                    if (relativeToBest >= settings.RelativeToBestThreshold)
                    {
                        // Support is the raw A>B count, compared against MinActivityCount.
                        var supportCount = directFollowCounts.GetValueOrDefault(kvp.Key);
                        if (supportCount >= settings.MinActivityCount)
                        {
                            include = true;
                        }
                    }
                }

                // Membership in a detected loop overrides all three filters, in either key
                // direction.
                if (model.Length2Loops.Contains(kvp.Key) || model.Length2Loops.Contains(target + "|" + source))
                {
                    include = true;
                }

                if (source == target && model.Length1Loops.Contains(source))
                {
                    include = true;
                }

                if (include)
                {
                    // Self-loop edges are added with their dependency value, which is 0.
                    model.AddDependency(source, target, dependency);
                }
            }

            // Bindings are built only after every edge is in place, since they are read from the
            // net's predecessors and successors.
            BuildBindings(model);

            return model;
        }

        /// <summary>
        /// Discovers a process model using the Heuristics Miner algorithm and returns
        /// the result as a DiscoveryResult for easy integration.
        /// </summary>
        /// <param name="caseView">The case view containing the event log.</param>
        /// <param name="settings">Discovery settings including dependency thresholds.</param>
        /// <returns>Discovery result containing the process model.</returns>
        public static DiscoveryResult DiscoverModel(SuperCaseView caseView, HeuristicsMinerSettings settings = null)
        {
            try
            {
                var heuristicsNet = Discover(caseView, settings);

                var processModel = new ProcessModel
                {
                    Transitions = heuristicsNet.ToDfgTransitions(),
                    Activities = heuristicsNet.Activities.OrderBy(a => a).ToList(),
                    CaseCount = caseView?.Rows.Count ?? 0,
                    Algorithm = DiscoveryAlgorithm.HeuristicsMiner
                };

                foreach (var edge in heuristicsNet.DependencyEdges.Keys)
                {
                    // Each edge gets a count of 1 here rather than its observed directly-follows
                    // count.
                    processModel.TransitionCounts[edge] = 1;
                }

                return DiscoveryResult.Success(processModel, DiscoveryAlgorithm.HeuristicsMiner);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept in the failure result.
                return DiscoveryResult.Failure($"Heuristics Miner failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds input and output bindings for the Heuristics Net.
        /// </summary>
        private static void BuildBindings(HeuristicsNet net)
        {
            foreach (var activity in net.Activities)
            {
                var predecessors = net.GetPredecessors(activity);
                if (predecessors.Count > 0)
                {
                    // All predecessors form one binding set; an activity with no predecessors that
                    // is not a start activity gets no input entry at all.
                    net.InputBindings[activity] = new List<HashSet<string>> { predecessors };
                }
                else if (net.StartActivities.Contains(activity))
                {
                    net.InputBindings[activity] = new List<HashSet<string>> { new HashSet<string>() };
                }

                var successors = net.GetSuccessors(activity);
                if (successors.Count > 0)
                {
                    net.OutputBindings[activity] = new List<HashSet<string>> { successors };
                }
                else if (net.EndActivities.Contains(activity))
                {
                    // An end activity without successors gets a single empty output set, while
                    // other activities without successors get no output entry.
                    net.OutputBindings[activity] = new List<HashSet<string>> { new HashSet<string>() };
                }
            }
        }
    }
}
