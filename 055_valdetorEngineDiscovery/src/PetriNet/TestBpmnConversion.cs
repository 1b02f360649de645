/*
 * Converts a BPMN XML string into a Petri net with an initial and a final marking, prints the
 * net's structure, and replays three fixed activity sequences on it while counting tokens. Each
 * replay takes the activities in order: a breadth-first search over invisible transitions first
 * tries to enable the labelled transition, missing tokens are injected if it is still not enabled,
 * and then the transition is fired. After the last activity a second breadth-first search tries to
 * reach the final marking. Consumed, produced, missing and remaining counts then give the fitness
 * printed for each trace, and all results go to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery.Bpmn;

namespace valdetor.Engine.Discovery.PetriNet
{
    /// <summary>
    /// Test class for BPMN to Petri Net conversion and token replay.
    /// </summary>
    public static class TestBpmnConversion
    {
        /// <summary>
        /// Limits how long an invisible-transition path may grow. A state is dropped when dequeued
        /// only if its path is longer than this, so states at depth 100 are still checked and
        /// expanded; their depth-101 children are enqueued and then discarded.
        /// </summary>
        private const int MAX_INVISIBLE_DEPTH = 100;

        /// <summary>
        /// Run a test conversion and replay from BPMN XML content.
        /// </summary>
        public static void RunTest(string bpmnXml)
        {
            Console.WriteLine("=== BPMN to Petri Net Conversion Test ===");
            Console.WriteLine();

            // Convert BPMN to Petri Net
            var converter = new BpmnToPetriNetConverter();
            var result = converter.Convert(bpmnXml);

            // A null result from Convert ends the test after the error message, so nothing is
            // printed or replayed.
            if (result == null)
            {
                Console.WriteLine("ERROR: Conversion failed!");
                return;
            }

            var (net, initialMarking, finalMarking) = result.Value;

            Console.WriteLine($"Petri Net: {net.Name}");
            Console.WriteLine($"  Places: {net.Places.Count}");
            Console.WriteLine($"  Transitions: {net.Transitions.Count}");
            Console.WriteLine($"  Arcs: {net.Arcs.Count}");
            Console.WriteLine();

            // Show visible transitions (the activities)
            Console.WriteLine("Visible Transitions (Activities):");
            // Only transitions with a label are listed as activities; the count below uses the
            // same null-label test, while the searches pick transitions by IsInvisible.
            foreach (var t in net.Transitions.Where(t => t.Label != null).OrderBy(t => t.Label))
            {
                Console.WriteLine($"  - {t.Label}");
            }
            Console.WriteLine();

            // Show invisible transitions count
            var invisibleCount = 0;
            foreach (var t in net.Transitions)
            {
                if (t.Label == null) invisibleCount++;
            }
            Console.WriteLine($"Invisible Transitions: {invisibleCount}");
            Console.WriteLine();

            Console.WriteLine($"Initial Marking: {initialMarking}");
            Console.WriteLine($"Final Marking: {finalMarking}");
            Console.WriteLine();

            // Build label to transition map
            var labelMap = PetriNetTokenReplay.BuildLabelToTransitionMap(net);
            // The map skips null labels and keeps the first transition for each label, so it can
            // have fewer entries than there are labelled transitions.
            Console.WriteLine($"Label to Transition Map: {labelMap.Count} entries");
            foreach (var kvp in labelMap.OrderBy(k => k.Key))
            {
                Console.WriteLine($"  '{kvp.Key}' -> {kvp.Value.Name}");
            }
            Console.WriteLine();

            // Test token replay with simulated traces
            Console.WriteLine("=== Token Replay Test ===");

            // Test 1: Standard purchase-to-pay trace
            TestReplay(net, initialMarking, finalMarking, labelMap,
                new[] { "Create Purchase Order Item", "Receive Order Confirmation", "Record Goods Receipt", "Vendor creates invoice", "Record Invoice Receipt", "Clear Invoice" });

            // Test 2: Different order - invoice before goods receipt
            TestReplay(net, initialMarking, finalMarking, labelMap,
                new[] { "Create Purchase Order Item", "Vendor creates invoice", "Record Goods Receipt", "Clear Invoice" });

            // Test 3: Incomplete trace (missing some steps)
            TestReplay(net, initialMarking, finalMarking, labelMap,
                new[] { "Create Purchase Order Item", "Record Goods Receipt", "Clear Invoice" });

            Console.WriteLine("=== Test Complete ===");
        }

        /// <summary>
        /// Replays one activity sequence and prints its counts. Worked example of the fitness: with
        /// missing=1, consumed=10, remaining=2 and produced=8, it is
        /// 0.5*(1-0.1)+0.5*(1-0.25)=0.825, printed as a percentage with one decimal.
        /// </summary>
        private static void TestReplay(PetriNet net, Marking initialMarking, Marking finalMarking,
            Dictionary<string, Transition> labelMap, string[] activities)
        {
            Console.WriteLine($"Trace: {string.Join(" -> ", activities)}");

            // Replay runs on a copy, so the same initialMarking can seed each of the three traces.
            var marking = initialMarking.Copy();
            var missingTokens = 0;
            var consumed = 0;
            var produced = 0;

            // Count initial tokens
            foreach (var kvp in initialMarking)
            {
                // Initial tokens count as produced; a net with one source token starts at
                // produced=1.
                produced += kvp.Value;
            }

            foreach (var activityName in activities)
            {
                // An unknown activity is reported and skipped, and it adds nothing to any counter.
                if (!labelMap.TryGetValue(activityName, out var targetTransition))
                {
                    Console.WriteLine($"  [!] Activity not in model: {activityName}");
                    continue;
                }

                // Try to enable via BFS search over invisible transitions
                var (newMarking, addedConsumed, addedProduced) = TryEnableViaInvisibleBFS(net, marking, targetTransition);
                // A null marking means the search found no path within the depth limit, so the
                // marking stays as it was. When the transition is already enabled, the search
                // returns the same marking with zero counts.
                if (newMarking != null)
                {
                    marking = newMarking;
                    consumed += addedConsumed;
                    produced += addedProduced;
                }

                // If still not enabled, add missing tokens
                if (!PetriNetSemantics.IsEnabled(targetTransition, net, marking))
                {
                    // Missing tokens are injected only when the search could not enable the
                    // transition; the count is added to missingTokens.
                    var missing = PetriNetSemantics.AddMissingTokens(targetTransition, marking, out _);
                    missingTokens += missing;
                    Console.WriteLine($"  [!] {activityName}: needed {missing} missing tokens");
                }
                else
                {
                    Console.WriteLine($"  [OK] {activityName}");
                }

                // Execute the visible transition
                var result = PetriNetSemantics.Execute(targetTransition, net, marking);
                // When Execute returns null, the marking and the token counters stay unchanged.
                if (result != null)
                {
                    marking = result;
                    consumed += PetriNetSemantics.GetConsumedTokens(targetTransition);
                    produced += PetriNetSemantics.GetProducedTokens(targetTransition);
                }
            }

            // Try to reach final marking via BFS
            var (finalMarkingResult, finalConsumed, finalProduced) = TryReachFinalBFS(net, marking, finalMarking);
            // Only a successful search replaces the marking; otherwise the shortfall is counted as
            // missing tokens below.
            if (finalMarkingResult != null)
            {
                marking = finalMarkingResult;
                consumed += finalConsumed;
                produced += finalProduced;
            }

            // Calculate remaining tokens
            var remainingTokens = 0;
            // A token counts as remaining if its place is absent from the final marking or holds
            // more than the final marking requires. Example: final sink=1, with sink=2 and one
            // token in another place, gives remaining=2.
            foreach (var kvp in marking)
            {
                if (finalMarking.ContainsKey(kvp.Key))
                {
                    remainingTokens += Math.Max(0, kvp.Value - finalMarking[kvp.Key]);
                }
                else
                {
                    remainingTokens += kvp.Value;
                }
            }

            // Check if final marking is reached
            foreach (var kvp in finalMarking)
            {
                // The final marking's tokens count as consumed, as if an end step took them, and
                // any shortfall is missing. Example: sink needs 1 and holds 0, so consumed and
                // missing each rise by 1.
                consumed += kvp.Value;
                if (marking[kvp.Key] < kvp.Value)
                {
                    missingTokens += kvp.Value - marking[kvp.Key];
                }
            }

            // Calculate fitness
            var fitness = 1.0;
            // If consumed or produced is zero, the fitness stays 1.0 whatever the missing count.
            if (consumed > 0 && produced > 0)
            {
                var consumedFitness = (double)missingTokens / consumed;
                var producedFitness = (double)remainingTokens / produced;
                fitness = 0.5 * (1 - consumedFitness) + 0.5 * (1 - producedFitness);
            }

            Console.WriteLine($"  Result: missing={missingTokens}, remaining={remainingTokens}, fitness={fitness:P1}");
            Console.WriteLine();
        }

        /// <summary>
        /// BFS search to find path of invisible transitions to enable target transition.
        /// Returns the new marking with tokens consumed and produced by firing invisible transitions.
        /// </summary>
        private static (Marking? marking, int consumed, int produced) TryEnableViaInvisibleBFS(PetriNet net, Marking marking, Transition target)
        {
            // Check if already enabled
            if (PetriNetSemantics.IsEnabled(target, net, marking))
            {
                // The caller's marking object itself is returned, not a copy.
                return (marking, 0, 0);
            }

            // A state is identified by the marking's string form, and it is marked visited when
            // dequeued, so duplicates can wait in the queue until then.
            var visited = new HashSet<string>();
            var queue = new Queue<(Marking marking, List<Transition> path)>();
            queue.Enqueue((marking.Copy(), new List<Transition>()));

            while (queue.Count > 0)
            {
                var (currentMarking, path) = queue.Dequeue();

                // Over-deep paths are skipped before the visited check, so their markings stay
                // unregistered.
                if (path.Count > MAX_INVISIBLE_DEPTH)
                {
                    continue;
                }

                var stateKey = currentMarking.ToString();
                if (visited.Contains(stateKey))
                {
                    continue;
                }

                visited.Add(stateKey);

                // Check if target transition is now enabled
                if (PetriNetSemantics.IsEnabled(target, net, currentMarking))
                {
                    // Calculate total consumed and produced along this path
                    var consumed = 0;
                    var produced = 0;
                    // Tokens are summed only over the returned path. Because states leave the
                    // queue in order of path length, that path has the fewest invisible firings
                    // among those found within the limit, not necessarily the fewest tokens.
                    foreach (var transition in path)
                    {
                        consumed += PetriNetSemantics.GetConsumedTokens(transition);
                        produced += PetriNetSemantics.GetProducedTokens(transition);
                    }
                    return (currentMarking, consumed, produced);
                }

                // Explore all enabled invisible transitions
                foreach (var transition in net.Transitions)
                {
                    // Only IsInvisible transitions that are enabled are expanded, in
                    // net.Transitions order, which decides which of two equally short paths wins.
                    if (transition.IsInvisible && PetriNetSemantics.IsEnabled(transition, net, currentMarking))
                    {
                        var newMarking = PetriNetSemantics.Execute(transition, net, currentMarking);
                        if (newMarking != null)
                        {
                            // Each child copies its parent's path, so queued paths share no
                            // storage, and memory grows with path length times queue size.
                            var newPath = new List<Transition>(path) { transition };
                            queue.Enqueue((newMarking, newPath));
                        }
                    }
                }
            }

            // The queue emptied without enabling the target, so the caller falls back to injecting
            // tokens.
            return (null, 0, 0);
        }

        /// <summary>
        /// BFS search to find path of invisible transitions to reach final marking.
        /// </summary>
        private static (Marking? marking, int consumed, int produced) TryReachFinalBFS(PetriNet net, Marking marking, Marking finalMarking)
        {
            // Check if already at final marking
            if (IsFinalMarkingReached(marking, finalMarking))
            {
                return (marking, 0, 0);
            }

            // The same search as TryEnableViaInvisibleBFS, but with the goal tested by
            // IsFinalMarkingReached.
            var visited = new HashSet<string>();
            var queue = new Queue<(Marking marking, List<Transition> path)>();
            queue.Enqueue((marking.Copy(), new List<Transition>()));

            while (queue.Count > 0)
            {
                var (currentMarking, path) = queue.Dequeue();

                if (path.Count > MAX_INVISIBLE_DEPTH)
                {
                    continue;
                }

                var stateKey = currentMarking.ToString();
                if (visited.Contains(stateKey))
                {
                    continue;
                }

                visited.Add(stateKey);

                // Check if final marking is now reached
                if (IsFinalMarkingReached(currentMarking, finalMarking))
                {
                    var consumed = 0;
                    var produced = 0;
                    foreach (var transition in path)
                    {
                        consumed += PetriNetSemantics.GetConsumedTokens(transition);
                        produced += PetriNetSemantics.GetProducedTokens(transition);
                    }
                    return (currentMarking, consumed, produced);
                }

                // Explore all enabled invisible transitions
                foreach (var transition in net.Transitions)
                {
                    if (transition.IsInvisible && PetriNetSemantics.IsEnabled(transition, net, currentMarking))
                    {
                        var newMarking = PetriNetSemantics.Execute(transition, net, currentMarking);
                        if (newMarking != null)
                        {
                            var newPath = new List<Transition>(path) { transition };
                            queue.Enqueue((newMarking, newPath));
                        }
                    }
                }
            }

            // No reachable marking covers the final marking, so TestReplay keeps its marking and
            // counts the shortfall as missing.
            return (null, 0, 0);
        }

        /// <summary>
        /// A final place with at least its required tokens counts as reached; surplus tokens, or
        /// tokens in other places, do not block it and are counted as remaining by TestReplay. An
        /// empty final marking is always reached.
        /// </summary>
        private static bool IsFinalMarkingReached(Marking current, Marking final)
        {
            foreach (var kvp in final)
            {
                if (current[kvp.Key] < kvp.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
