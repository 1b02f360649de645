using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Discovery.PetriNet
{
    /// <summary>
    /// Performs token-based replay of traces on a Petri net to calculate conformance.
    /// Uses the Petri net's own semantics (incoming/outgoing arcs on transitions).
    /// 
    /// This implementation uses BFS (breadth-first search) to explore the state space
    /// of all reachable markings via invisible (epsilon/tau) transitions, ensuring
    /// the minimum number of missing tokens is found.
    /// </summary>
    public class PetriNetTokenReplay
    {
        /// <summary>
        /// Result of replaying a trace on a Petri net.
        /// </summary>
        public class TraceReplayResult
        {
            /// <summary>
            /// Case ID from the Case Explorer event table
            /// </summary>
            public string CaseId { get; set; } = "";

            /// <summary>
            /// Number of events/activities in the trace
            /// </summary>
            public int EventCount { get; set; }

            /// <summary>
            /// Whether the trace can be fully replayed (no missing tokens at the end)
            /// </summary>
            public bool IsFit { get; set; }

            /// <summary>
            /// Fitness score from 0.0 (not fit) to 1.0 (perfectly fit)
            /// Based on formula: 0.5 * (1 - (missing / consumed)) + 0.5 * (1 - (remaining / produced))
            /// </summary>
            public double Fitness { get; set; }

            /// <summary>
            /// Number of missing tokens needed to complete the replay
            /// </summary>
            public int MissingTokens { get; set; }

            /// <summary>
            /// Total tokens consumed during replay
            /// </summary>
            public int ConsumedTokens { get; set; }

            /// <summary>
            /// Total tokens produced during replay
            /// </summary>
            public int ProducedTokens { get; set; }

            /// <summary>
            /// Remaining tokens in the network at the end
            /// </summary>
            public int RemainingTokens { get; set; }

            /// <summary>
            /// Transitions that caused problems (not found or not enabled)
            /// </summary>
            public List<string> ProblematicTransitions { get; set; } = new List<string>();
        }

        /// <summary>
        /// Depth cap for one silent-step search; a state whose path is longer than this is dequeued
        /// but never expanded.
        /// </summary>
        private const int MAX_INVISIBLE_DEPTH = 50;
        private const int MAX_FINAL_ITERATIONS = 5;
        /// <summary>
        /// Cap on states expanded per search; reaching it stops the search with the marking
        /// unchanged and counts a truncated search.
        /// </summary>
        private const int MAX_VISITED_STATES = 1000;

        // Reusable BFS workspace; replay is single-threaded and consumes each state immediately.
        private int[] _marking = Array.Empty<int>();
        /// <summary>
        /// States are stored flat: state n owns PlaceCount slots starting at n * PlaceCount, so 3
        /// places put state 2 at offsets 6 to 8.
        /// </summary>
        private int[] _stateTokens = Array.Empty<int>();
        private int[] _stateDepth = Array.Empty<int>();
        private int[] _stateConsumed = Array.Empty<int>();
        private int[] _stateProduced = Array.Empty<int>();
        private int[] _queue = Array.Empty<int>();
        /// <summary>
        /// Open-addressing table of state id + 1 per slot, so 0 marks an empty slot; its length
        /// stays a power of two so masking works as modulo.
        /// </summary>
        private int[] _seenSlots = Array.Empty<int>();
        /// <summary>
        /// Buffers are sized for this plan's place count and are rebuilt only when a different plan
        /// instance arrives.
        /// </summary>
        private PetriNetReplayPlan _workspaceFor;
        private int _seenMask;
        private int _stateCount;
        private int _queueHead;
        private int _queueTail;

        // One-entry plan cache keyed by net identity for the public API; the conformance loop
        // compiles once and calls the plan overload directly.
        private PetriNetReplayPlan _cachedPlan;
        /// <summary>
        /// Compared by reference, so a net changed in place after the first call keeps its old
        /// compiled plan.
        /// </summary>
        private PetriNet _cachedPlanNet;

        /// <summary>
        /// Number of BFS searches in the current replay that were truncated at MAX_VISITED_STATES.
        /// A truncated search means a fit could have been missed (it does not change a found fit).
        /// </summary>
        public int TruncatedSearches { get; private set; }
        /// <summary>
        /// When true, the search ignores the precomputed relevance filters and tries every
        /// invisible transition.
        /// </summary>
        public bool SearchEverySilentTransition { get; set; }

        /// <summary>
        /// Replays a trace on a Petri net and calculates conformance metrics.
        /// Uses BFS to find the optimal path through invisible transitions to enable
        /// each visible transition in the trace, minimizing total missing tokens.
        /// </summary>
        /// <param name="caseRow">The case to replay</param>
        /// <param name="net">The Petri net to replay on</param>
        /// <param name="initialMarking">Initial marking (usually source = 1)</param>
        /// <param name="finalMarking">Final marking (usually sink = 1)</param>
        /// <param name="labelToTransition">Mapping from activity names to transitions</param>
        /// <returns>Replay result with conformance metrics</returns>
        public TraceReplayResult ReplayTrace(
            SuperCaseRow caseRow,
            PetriNet net,
            Marking initialMarking,
            Marking finalMarking,
            Dictionary<string, Transition> labelToTransition)
        {
            if (net == null)
            {
                throw new ArgumentNullException(nameof(net));
            }

            // Markings and the label map are only read when compiling, so a later call with the
            // same net but different markings reuses the cached plan.
            if (_cachedPlanNet != net || _cachedPlan == null)
            {
                _cachedPlan = PetriNetReplayPlan.Compile(net, initialMarking, finalMarking, labelToTransition);
                _cachedPlanNet = net;
            }

            return ReplayTrace(caseRow, _cachedPlan);
        }

        /// <summary>
        /// Replays a trace on a compiled Petri net plan and calculates conformance metrics.
        /// Uses BFS to find the optimal path through invisible transitions to enable
        /// each visible transition in the trace, minimizing total missing tokens.
        /// </summary>
        /// <param name="caseRow">The case to replay</param>
        /// <param name="plan">Compiled replay plan (markings, transition map and final-marking guidance)</param>
        public TraceReplayResult ReplayTrace(SuperCaseRow caseRow, PetriNetReplayPlan plan)
        {
            if (caseRow == null)
            {
                throw new ArgumentNullException(nameof(caseRow));
            }

            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }

            var result = new TraceReplayResult
            {
                CaseId = caseRow.CaseIdString,
                EventCount = caseRow.Events.Length
            };

            // An empty trace is fit with score 1.0 and never touches the workspace or the initial
            // and final markings.
            if (caseRow.Events.Length == 0)
            {
                result.IsFit = true;
                result.Fitness = 1.0;
                return result;
            }

            // Must run before the copy below, because a new plan reallocates _marking.
            PrepareWorkspace(plan);
            Array.Copy(plan.InitialMarking, _marking, plan.PlaceCount);
            var missingTokens = 0;
            var consumed = 0;
            var produced = 0;
            var problemCount = 0;

            // Start with initial marking
            for (var i = 0; i < plan.PlaceCount; i++)
            {
                // The initial tokens count as produced, so that tokens left unconsumed in those
                // places are measured against them.
                produced += plan.InitialMarking[i];
            }

            // Replay each activity in order
            foreach (var eventRow in caseRow.Events)
            {
                var activityName = eventRow.Activity;

                // Try to find transition for this activity
                if (!plan.TransitionOfLabel.TryGetValue(activityName, out var targetTransition))
                {
                    // Unknown activities are skipped without firing anything; they affect fitness
                    // only through the problem penalty.
                    problemCount++;
                    result.ProblematicTransitions.Add($"Activity not in model: {activityName}");
                    continue;
                }

                if (!IsEnabled(plan, targetTransition, _marking))
                {
                    // Try to enable via BFS search over invisible transitions
                    TryEnableViaHidden(plan, targetTransition, ref consumed, ref produced);
                }

                // If still not enabled, add missing tokens
                if (!IsEnabled(plan, targetTransition, _marking))
                {
                    // Missing tokens are forced into the input places, so the next check always
                    // succeeds and the activity still fires.
                    missingTokens += AddMissingTokens(plan, targetTransition, _marking);
                    result.ProblematicTransitions.Add($"Missing tokens for: {activityName}");
                }

                // Fire the visible transition
                if (IsEnabled(plan, targetTransition, _marking))
                {
                    Fire(plan, targetTransition, _marking);
                    consumed += plan.ConsumedWhenFired[targetTransition];
                    produced += plan.ProducedWhenFired[targetTransition];
                }
            }

            // After replaying all events, try to reach final marking
            TryReachFinalMarking(plan, ref consumed, ref produced);

            // Calculate remaining tokens
            var remainingTokens = 0;
            for (var i = 0; i < plan.PlaceCount; i++)
            {
                var tokens = _marking[i];
                if (tokens == 0)
                {
                    continue;
                }

                if (plan.FinalMarkingHasPlace[i])
                {
                    // A final place holds up to its required count without penalty; only the
                    // surplus counts as remaining.
                    remainingTokens += Math.Max(0, tokens - plan.FinalMarking[i]);
                }
                else
                {
                    remainingTokens += tokens;
                }
            }

            // Check if final marking is reached
            for (var i = 0; i < plan.FinalPlaces.Length; i++)
            {
                var p = plan.FinalPlaces[i];
                var required = plan.FinalTokens[i];
                // The final marking is consumed by an imagined closing step, so its tokens count
                // as consumed whether or not they are present.
                consumed += required;
                if (_marking[p] < required)
                {
                    missingTokens += required - _marking[p];
                }
            }

            result.MissingTokens = missingTokens;
            result.ConsumedTokens = consumed;
            result.ProducedTokens = produced;
            result.RemainingTokens = remainingTokens;
            result.IsFit = missingTokens == 0 && remainingTokens == 0 && problemCount == 0;

            // Calculate fitness (simplified version of the formula)
            if (consumed > 0 && produced > 0)
            {
                // The ternaries are always true inside this branch; the outer check already rules
                // out division by zero.
                var consumedFitness = consumed > 0 ? (double)missingTokens / consumed : 0;
                var producedFitness = produced > 0 ? (double)remainingTokens / produced : 0;
                var fitness = 0.5 * (1 - consumedFitness) + 0.5 * (1 - producedFitness);

                // Penalize missing transitions
                if (problemCount > 0 && result.EventCount > 0)
                {
                    // Example: 2 unknown activities out of 8 events scale the token fitness by
                    // 0.75.
                    var problemFitness = (double)problemCount / result.EventCount;
                    fitness *= 1 - problemFitness;
                }

                result.Fitness = fitness;
            }
            else
            {
                // Reached when nothing was consumed or produced, such as an empty initial and
                // final marking with only unknown activities.
                result.Fitness = problemCount > 0 ? 0 : 1.0;
            }

            return result;
        }

        private static bool IsEnabled(PetriNetReplayPlan plan, int transitionId, int[] marking)
        {
            var inputPlaces = plan.InputPlaces[transitionId];
            var inputWeights = plan.InputWeights[transitionId];
            for (var i = 0; i < inputPlaces.Length; i++)
            {
                if (marking[inputPlaces[i]] < inputWeights[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static void Fire(PetriNetReplayPlan plan, int transitionId, int[] marking)
        {
            var inputPlaces = plan.InputPlaces[transitionId];
            var inputWeights = plan.InputWeights[transitionId];
            for (var i = 0; i < inputPlaces.Length; i++)
            {
                marking[inputPlaces[i]] -= inputWeights[i];
            }

            var outputPlaces = plan.OutputPlaces[transitionId];
            var outputWeights = plan.OutputWeights[transitionId];
            for (var i = 0; i < outputPlaces.Length; i++)
            {
                marking[outputPlaces[i]] += outputWeights[i];
            }
        }

        /// <summary>
        /// Adds missing tokens to all insufficient places for a transition.
        /// </summary>
        private static int AddMissingTokens(PetriNetReplayPlan plan, int transitionId, int[] marking)
        {
            var missing = 0;
            var inputPlaces = plan.InputPlaces[transitionId];
            var inputWeights = plan.InputWeights[transitionId];
            for (var i = 0; i < inputPlaces.Length; i++)
            {
                var place = inputPlaces[i];
                if (marking[place] < inputWeights[i])
                {
                    missing += inputWeights[i] - marking[place];
                    // Raises the place just to the arc weight, and returns the tokens added, for
                    // the missing count.
                    marking[place] = inputWeights[i];
                }
            }

            return missing;
        }

        /// <summary>
        /// Checks if the current marking is at least as high as the final marking.
        /// </summary>
        private static bool IsFinalMarkingReached(PetriNetReplayPlan plan, int[] marking)
        {
            for (var i = 0; i < plan.FinalPlaces.Length; i++)
            {
                if (marking[plan.FinalPlaces[i]] < plan.FinalTokens[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries to enable a target visible transition by firing invisible transitions via BFS.
        /// </summary>
        private void TryEnableViaHidden(PetriNetReplayPlan plan, int targetTransition, ref int consumed, ref int produced)
        {
            Search(plan, targetTransition, ref consumed, ref produced);
        }

        /// <summary>
        /// Tries to reach the final marking by firing invisible transitions via BFS.
        /// </summary>
        private void TryReachFinalMarking(PetriNetReplayPlan plan, ref int consumed, ref int produced)
        {
            // -1 selects the final marking as the goal instead of a transition's enabling.
            Search(plan, -1, ref consumed, ref produced);
        }

        private void Search(PetriNetReplayPlan plan, int targetTransition, ref int consumed, ref int produced)
        {
            var targetReached = targetTransition < 0
                ? IsFinalMarkingReached(plan, _marking)
                : IsEnabled(plan, targetTransition, _marking);
            if (targetReached)
            {
                return;
            }

            // null means no filter; otherwise only silent transitions flagged as able to help this
            // goal are expanded.
            var silentTransitions = SearchEverySilentTransition ? null : targetTransition < 0 ? plan.SilentTransitionsThatCanReachFinal : plan.SilentTransitionsThatCanHelp[targetTransition];
            ResetSearch();
            var startState = AddState(plan, _marking, 0, 0, 0);
            RegisterSeen(plan, startState);
            Enqueue(startState);

            var visitedCount = 0;
            while (_queueHead < _queueTail)
            {
                var current = _queue[_queueHead++];
                var currentOffset = current * plan.PlaceCount;
                // Depth is checked before the visit count, so over-deep states do not use up the
                // visit budget.
                if (_stateDepth[current] > MAX_INVISIBLE_DEPTH)
                {
                    continue;
                }

                visitedCount++;
                if (visitedCount > MAX_VISITED_STATES)
                {
                    TruncatedSearches++;
                    // A truncated search leaves the live marking and the counters as they were
                    // before the search.
                    return;
                }

                var reached = targetTransition < 0
                    ? IsFinalMarkingReachedAt(plan, currentOffset)
                    : IsEnabledAt(plan, targetTransition, currentOffset);
                if (reached)
                {
                    // BFS order makes this the first goal state found with the fewest silent
                    // firings, not necessarily the one with the fewest tokens.
                    Array.Copy(_stateTokens, currentOffset, _marking, 0, plan.PlaceCount);
                    consumed += _stateConsumed[current];
                    produced += _stateProduced[current];
                    return;
                }

                foreach (var id in plan.InvisibleInNetOrder)
                {
                    if (silentTransitions != null && !silentTransitions[id])
                    {
                        continue;
                    }

                    if (!IsEnabledAt(plan, id, currentOffset))
                    {
                        continue;
                    }

                    // The child is reserved and copied before firing so that its hash is taken
                    // from the post-firing tokens.
                    var next = AddStateFrom(plan, currentOffset, _stateDepth[current] + 1, _stateConsumed[current] + plan.ConsumedWhenFired[id], _stateProduced[current] + plan.ProducedWhenFired[id]);
                    Fire(plan, id, _stateTokens.AsSpan(next * plan.PlaceCount, plan.PlaceCount));
                    if (RegisterSeen(plan, next))
                    {
                        Enqueue(next);
                    }
                    else
                    {
                        // A duplicate was the last state reserved, so removing it just frees the
                        // top slot and leaves all other ids valid.
                        _stateCount--;
                    }
                }
            }
        }

        private bool IsEnabledAt(PetriNetReplayPlan plan, int transitionId, int stateOffset)
        {
            var inputPlaces = plan.InputPlaces[transitionId];
            var inputWeights = plan.InputWeights[transitionId];
            for (var i = 0; i < inputPlaces.Length; i++)
            {
                if (_stateTokens[stateOffset + inputPlaces[i]] < inputWeights[i])
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsFinalMarkingReachedAt(PetriNetReplayPlan plan, int stateOffset)
        {
            for (var i = 0; i < plan.FinalPlaces.Length; i++)
            {
                if (_stateTokens[stateOffset + plan.FinalPlaces[i]] < plan.FinalTokens[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static void Fire(PetriNetReplayPlan plan, int transitionId, Span<int> marking)
        {
            var inputPlaces = plan.InputPlaces[transitionId];
            var inputWeights = plan.InputWeights[transitionId];
            for (var i = 0; i < inputPlaces.Length; i++)
            {
                marking[inputPlaces[i]] -= inputWeights[i];
            }

            var outputPlaces = plan.OutputPlaces[transitionId];
            var outputWeights = plan.OutputWeights[transitionId];
            for (var i = 0; i < outputPlaces.Length; i++)
            {
                marking[outputPlaces[i]] += outputWeights[i];
            }
        }

        private void PrepareWorkspace(PetriNetReplayPlan plan)
        {
            if (ReferenceEquals(_workspaceFor, plan))
            {
                return;
            }

            _workspaceFor = plan;
            _marking = new int[plan.PlaceCount];
            // Starts at 256 states; Math.Max keeps the buffer non-empty for a net with no places.
            _stateTokens = new int[256 * Math.Max(1, plan.PlaceCount)];
            _stateDepth = new int[256];
            _stateConsumed = new int[256];
            _stateProduced = new int[256];
            _queue = new int[256];
            _seenSlots = new int[1024];
            _seenMask = _seenSlots.Length - 1;
        }

        private void ResetSearch()
        {
            _stateCount = 0;
            _queueHead = 0;
            _queueTail = 0;
            // Only the seen table needs clearing; state slots are overwritten when they are
            // reserved again.
            Array.Clear(_seenSlots);
        }

        private int AddState(PetriNetReplayPlan plan, int[] tokens, int depth, int consumedOnPath, int producedOnPath)
        {
            var id = ReserveState(plan);
            Array.Copy(tokens, 0, _stateTokens, id * plan.PlaceCount, plan.PlaceCount);
            _stateDepth[id] = depth;
            _stateConsumed[id] = consumedOnPath;
            _stateProduced[id] = producedOnPath;
            return id;
        }

        private int AddStateFrom(PetriNetReplayPlan plan, int sourceOffset, int depth, int consumedOnPath, int producedOnPath)
        {
            var id = ReserveState(plan);
            Array.Copy(_stateTokens, sourceOffset, _stateTokens, id * plan.PlaceCount, plan.PlaceCount);
            _stateDepth[id] = depth;
            _stateConsumed[id] = consumedOnPath;
            _stateProduced[id] = producedOnPath;
            return id;
        }

        private int ReserveState(PetriNetReplayPlan plan)
        {
            var id = _stateCount++;
            var needed = (id + 1) * plan.PlaceCount;
            if (needed > _stateTokens.Length)
            {
                // Growth at least doubles, and never falls short of the size needed for this
                // state.
                Array.Resize(ref _stateTokens, Math.Max(needed, _stateTokens.Length * 2));
            }

            if (id >= _stateDepth.Length)
            {
                var newSize = _stateDepth.Length * 2;
                Array.Resize(ref _stateDepth, newSize);
                Array.Resize(ref _stateConsumed, newSize);
                Array.Resize(ref _stateProduced, newSize);
            }

            return id;
        }

        private void Enqueue(int state)
        {
            if (_queueTail >= _queue.Length)
            {
                Array.Resize(ref _queue, _queue.Length * 2);
            }

            _queue[_queueTail++] = state;
        }

        private bool RegisterSeen(PetriNetReplayPlan plan, int state)
        {
            // Keeps the table at most half full, so linear probing always finds an empty slot and
            // stays short.
            if (_stateCount * 2 >= _seenSlots.Length)
            {
                // States below the new one are already registered; passing its id makes GrowSeen
                // rehash exactly those, and the caller then inserts it.
                GrowSeen(plan, state);
            }

            var stateOffset = state * plan.PlaceCount;
            var slot = HashState(stateOffset, plan.PlaceCount) & _seenMask;
            while (_seenSlots[slot] != 0)
            {
                var existing = _seenSlots[slot] - 1;
                if (SameState(existing * plan.PlaceCount, stateOffset, plan.PlaceCount))
                {
                    return false;
                }

                slot = (slot + 1) & _seenMask;
            }

            _seenSlots[slot] = state + 1;
            return true;
        }

        private void GrowSeen(PetriNetReplayPlan plan, int registeredCount)
        {
            _seenSlots = new int[_seenSlots.Length * 2];
            _seenMask = _seenSlots.Length - 1;
            for (var state = 0; state < registeredCount; state++)
            {
                var offset = state * plan.PlaceCount;
                var slot = HashState(offset, plan.PlaceCount) & _seenMask;
                while (_seenSlots[slot] != 0)
                {
                    slot = (slot + 1) & _seenMask;
                }

                _seenSlots[slot] = state + 1;
            }
        }

        private int HashState(int offset, int placeCount)
        {
            unchecked
            {
                // FNV-1a style constants over whole token counts rather than bytes; the result is
                // masked to non-negative before slot masking.
                var hash = (int)2166136261;
                for (var i = 0; i < placeCount; i++)
                {
                    hash = (hash ^ _stateTokens[offset + i]) * 16777619;
                }

                return hash & int.MaxValue;
            }
        }

        private bool SameState(int leftOffset, int rightOffset, int placeCount)
        {
            for (var i = 0; i < placeCount; i++)
            {
                if (_stateTokens[leftOffset + i] != _stateTokens[rightOffset + i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a mapping from activity names to transitions.
        /// </summary>
        public static Dictionary<string, Transition> BuildLabelToTransitionMap(PetriNet net)
        {
            if (net == null)
            {
                throw new ArgumentNullException(nameof(net));
            }

            var map = new Dictionary<string, Transition>();
            foreach (var transition in net.Transitions)
            {
                // With several transitions sharing a label, the first in net order wins;
                // unlabelled transitions are left out.
                if (transition.Label != null && !map.ContainsKey(transition.Label))
                {
                    map[transition.Label] = transition;
                }
            }

            return map;
        }
    }
}
