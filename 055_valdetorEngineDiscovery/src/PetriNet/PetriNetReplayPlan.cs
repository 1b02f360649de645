using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.PetriNet
{
    // A compiled, index-based form of a Petri net, so replay can run on arrays instead of traversing the object graph
    public sealed class PetriNetReplayPlan
    {
        /// <summary>
        /// Builds the plan for the given net.
        /// </summary>
        /// <param name="initialMarking">
        /// The marking replay starts from; the plan keeps its own copy as a token count per place.
        /// </param>
        /// <param name="labelToTransition">
        /// The transitions to model, keyed by their label. Only labels named here, whose transition
        /// belongs to the net, can be looked up in the plan.
        /// </param>
        public static PetriNetReplayPlan Compile (PetriNet net, Marking initialMarking, Marking finalMarking, Dictionary<string, Transition> labelToTransition)
        {
            ArgumentNullException.ThrowIfNull (net);
            ArgumentNullException.ThrowIfNull (initialMarking);
            ArgumentNullException.ThrowIfNull (finalMarking);
            ArgumentNullException.ThrowIfNull (labelToTransition);

            // Each place is addressed by its slot.
            var idOfPlace = new Dictionary<Place, int> (net.Places.Count);
            // Slots run from 0 to n-1 in set enumeration order, read from Count before each
            // insert. They mean something only within this plan.
            foreach (var place in net.Places)
                idOfPlace[place] = idOfPlace.Count;

            // A transition is legitimatly addressed by object, since more than one can carry the
            // same label, and an invisible one carries no label at all.
            var idOfTransition = new Dictionary<Transition, int> (net.Transitions.Count);
            var transitionList = new List<Transition> (net.Transitions.Count);
            foreach (var transition in net.Transitions)
            {
                // Taken before the add, so a transition's slot equals its index in transitionList.
                idOfTransition[transition] = transitionList.Count;
                transitionList.Add (transition);
            }
            int transitionCount = transitionList.Count;

            // COMPILED STRUCTURE
            var inputPlaces = new int[transitionCount][];
            var inputWeights = new int[transitionCount][];
            var outputPlaces = new int[transitionCount][];
            var outputWeights = new int[transitionCount][];
            var consumedWhenFired = new int[transitionCount];
            var producedWhenFired = new int[transitionCount];
            var transitionNames = new string[transitionCount];

            // Slot of every invisible transition, in the order the net's transitions are traversed,
            // and for each transition its position in that list (-1 when it is visible).
            var invisibleSlots = new List<int> ();
            var invisibleOrderOfTransition = new int[transitionCount];
            Array.Fill (invisibleOrderOfTransition, -1);

            // Invisible transitions that have no input place at all.
            var invisibleWithNoInput = new List<int> ();

            // Invisible transitions that consume from a given place.
            var invisibleFedByPlace = new List<int>[idOfPlace.Count];

            for (int slot = 0; slot < transitionCount; slot++)
            {
                var transition = transitionList[slot];
                transitionNames[slot] = transition.Name;

                (inputPlaces[slot], inputWeights[slot], consumedWhenFired[slot]) = CompileArcs (transition.InArcs, idOfPlace, takeSource: true);
                (outputPlaces[slot], outputWeights[slot], producedWhenFired[slot]) = CompileArcs (transition.OutArcs, idOfPlace, takeSource: false);

                if (transition.IsInvisible)
                {
                    invisibleOrderOfTransition[slot] = invisibleSlots.Count;
                    invisibleSlots.Add (slot);

                    // No place lookup reaches these, so they are kept in their own list.
                    if (inputPlaces[slot].Length == 0)
                        invisibleWithNoInput.Add (slot);
                    else
                        foreach (int place in inputPlaces[slot])
                            (invisibleFedByPlace[place] ??= []).Add (slot);
                }
            }

            // Silent transitions that put tokens into a given place, for the backward-credit search.
            var silentProducersOfPlace = new List<int>[idOfPlace.Count];
            // Built after the first loop because it needs the output places of every silent
            // transition.
            foreach (int silent in invisibleSlots)
                foreach (int place in outputPlaces[silent])
                    (silentProducersOfPlace[place] ??= []).Add (silent);

            var silentTransitionsThatCanHelp = new bool[transitionCount][];
            for (int slot = 0; slot < transitionCount; slot++)
                silentTransitionsThatCanHelp[slot] = SilentTransitionsFeeding (inputPlaces[slot], silentProducersOfPlace, inputPlaces, transitionCount);

            // Marking as used by the completability test: which of its places are named, and its
            // tokens in its own order.
            var finalMarkingHasPlace = NamedPlaces (finalMarking, idOfPlace);
            // FinalPlaces and FinalTokens come from two passes over the same unmodified marking
            // with the same filter, so they line up by index. Keep both filters identical.
            var finalPlaces = PlacesNamedBy (finalMarking, idOfPlace);
            var finalTokens = TokensNamedBy (finalMarking, idOfPlace);

            var transitionOfLabel = new Dictionary<string, int> (labelToTransition.Count);
            foreach (var entry in labelToTransition)
                if (idOfTransition.TryGetValue (entry.Value, out int slot))
                    transitionOfLabel[entry.Key] = slot;

            // Places with no invisible consumer get an empty array rather than null. The last
            // argument is the same search run from the final places.
            return new PetriNetReplayPlan (
                idOfPlace.Count,
                inputPlaces, inputWeights, outputPlaces, outputWeights,
                consumedWhenFired, producedWhenFired, invisibleSlots.ToArray (), invisibleOrderOfTransition, invisibleFedByPlace.Select (static lst => lst?.ToArray () ?? Array.Empty<int> ()).ToArray (),
                invisibleWithNoInput.ToArray (),
                ToVector (initialMarking, idOfPlace), ToVector (finalMarking, idOfPlace),
                finalMarkingHasPlace, finalPlaces, finalTokens, transitionOfLabel, transitionNames, silentTransitionsThatCanHelp, SilentTransitionsFeeding (finalPlaces, silentProducersOfPlace, inputPlaces, transitionCount));
        }

        // Builds, for one side of a transition: the slot of each place on that side, that place's
        // weight, and the total of the weights. Those are the only facts the firing rule
        // consults, and they are resolved here once so nothing downstream does another
        // dictionary lookup.
        private static (int[] places, int[] weights, int consumed) CompileArcs (
            IEnumerable<Arc> arcs, Dictionary<Place, int> idOfPlace, bool takeSource)
        {
            var places = new List<int> ();
            var weights = new List<int> ();
            int totalWeight = 0;

            foreach (var arc in arcs)
            {
                // Credited in full whether or not the other end is a known place.
                totalWeight += arc.Weight;

                // A side's total can therefore exceed the sum of its weights array: weights {2}
                // plus a skipped arc of weight 1 give a total of 3.
                var other = (takeSource ? arc.Source : arc.Target) as Place;
                if (other != null && idOfPlace.TryGetValue (other, out int slot))
                {
                    places.Add (slot);
                    weights.Add (arc.Weight);
                }
            }

            return (places.ToArray (), weights.ToArray (), totalWeight);
        }

        // Which of the net's places the marking refers to, resolved into a table once.
        private static bool[] NamedPlaces (Marking marking, Dictionary<Place, int> idOfPlace)
        {
            // A place counts as named whenever it is a key, whatever its count.
            var named = new bool[idOfPlace.Count];
            foreach (var entry in marking)
                if (idOfPlace.TryGetValue (entry.Key, out int slot))
                    named[slot] = true;
            return named;
        }

        private static int[] PlacesNamedBy (Marking marking, Dictionary<Place, int> idOfPlace)
        {
            var places = new List<int> (marking.Count);
            foreach (var entry in marking)
                if (idOfPlace.TryGetValue (entry.Key, out int slot))
                    places.Add (slot);
            return places.ToArray ();
        }

        // The tokens of each place the marking names, in the same order as PlacesNamedBy.
        private static int[] TokensNamedBy (Marking marking, Dictionary<Place, int> idOfPlace)
        {
            var tokens = new List<int> (marking.Count);
            foreach (var entry in marking)
                if (idOfPlace.ContainsKey (entry.Key))
                    tokens.Add (entry.Value);
            return tokens.ToArray ();
        }

        // The marking as a token count per place slot; places outside the net are skipped.
        private static int[] ToVector (Marking marking, Dictionary<Place, int> idOfPlace)
        {
            // Places the marking does not name stay 0. The array is new, so later changes to the
            // marking do not reach the plan.
            var vector = new int[idOfPlace.Count];
            foreach (var entry in marking)
                if (idOfPlace.TryGetValue (entry.Key, out int slot))
                    vector[slot] = entry.Value;
            return vector;
        }

        // The silent transitions that can put tokens into the given places, directly or through
        // other silent transitions, flagged by slot.
        private static bool[] SilentTransitionsFeeding (int[] wantedPlaces, List<int>[] silentProducersOfPlace, int[][] inputPlaces, int transitionCount)
        {
            var found = new bool[transitionCount];
            // Wanted places start as seen, so they are never pushed a second time.
            var toInvestigate = new Stack<int> (wantedPlaces);
            var seen = new HashSet<int> (wantedPlaces);

            while (toInvestigate.Count > 0)
            {
                int place = toInvestigate.Pop ();
                // A place with no silent producer ends this branch of the search.
                if (silentProducersOfPlace[place] is not { } silentProducers)
                    continue;

                foreach (int silent in silentProducers)
                {
                    // Each silent transition is expanded once, so cycles of silent transitions
                    // still terminate.
                    if (found[silent])
                        continue;
                    found[silent] = true;

                    // A silent producer needs tokens of its own, so the search goes on backward
                    // into its input places.
                    foreach (int inputPlace in inputPlaces[silent])
                        if (seen.Add (inputPlace))
                            toInvestigate.Push (inputPlace);
                }
            }
            return found;
        }

        private PetriNetReplayPlan (
            int placeCount,
            int[][] inputPlaces, int[][] inputWeights,
            int[][] outputPlaces, int[][] outputWeights,
            int[] consumedWhenFired, int[] producedWhenFired,
            int[] invisibleInNetOrder, int[] invisibleOrderOfTransition, int[][] invisibleFedByPlace, int[] invisibleWithNoInput,
            int[] initialMarking, int[] finalMarking, bool[] finalMarkingHasPlace, int[] finalPlaces, int[] finalTokens,
            Dictionary<string, int> transitionOfLabel, string[] transitionNames, bool[][] silentTransitionsThatCanHelp, bool[] silentTransitionsThatCanReachFinal)
        {
            PlaceCount = placeCount;
            InputPlaces = inputPlaces;
            InputWeights = inputWeights;
            OutputPlaces = outputPlaces;
            OutputWeights = outputWeights;
            ConsumedWhenFired = consumedWhenFired;
            ProducedWhenFired = producedWhenFired;
            InvisibleInNetOrder = invisibleInNetOrder;
            InvisibleOrderOfTransition = invisibleOrderOfTransition;
            InvisibleFedByPlace = invisibleFedByPlace;
            InvisibleWithNoInput = invisibleWithNoInput;
            InitialMarking = initialMarking;
            FinalMarking = finalMarking;
            FinalMarkingHasPlace = finalMarkingHasPlace;
            FinalPlaces = finalPlaces;
            FinalTokens = finalTokens;
            TransitionOfLabel = transitionOfLabel;
            TransitionNames = transitionNames;
            SilentTransitionsThatCanHelp = silentTransitionsThatCanHelp;
            SilentTransitionsThatCanReachFinal = silentTransitionsThatCanReachFinal;
        }

        public int PlaceCount { get; }
        /// <summary>
        /// Equals the number of the net's transitions at compile time.
        /// </summary>
        public int TransitionCount => InputPlaces.Length;

        // OBSERVABLE STRUCTURE
        internal int[][] InputPlaces { get; }
        internal int[][] InputWeights { get; }
        internal int[][] OutputPlaces { get; }
        internal int[][] OutputWeights { get; }
        internal int[] ConsumedWhenFired { get; }
        internal int[] ProducedWhenFired { get; }
        /// <summary>
        /// For an invisible slot s, InvisibleInNetOrder[InvisibleOrderOfTransition[s]] == s.
        /// </summary>
        internal int[] InvisibleInNetOrder { get; }
        internal int[] InvisibleOrderOfTransition { get; }
        /// <summary>
        /// Indexed by place slot; every entry is an array, never null.
        /// </summary>
        internal int[][] InvisibleFedByPlace { get; }
        internal int[] InvisibleWithNoInput { get; }
        /// <summary>
        /// The arrays are handed out as they are, so writing into one changes the plan for every
        /// user.
        /// </summary>
        internal int[] InitialMarking { get; }
        internal int[] FinalMarking { get; }
        internal bool[] FinalMarkingHasPlace { get; }
        /// <summary>
        /// FinalPlaces[i] is the slot that holds FinalTokens[i] tokens in the final marking.
        /// </summary>
        internal int[] FinalPlaces { get; }
        internal int[] FinalTokens { get; }
        internal Dictionary<string, int> TransitionOfLabel { get; }
        internal string[] TransitionNames { get; }
        /// <summary>
        /// Indexed by transition slot, then by silent transition slot.
        /// </summary>
        internal bool[][] SilentTransitionsThatCanHelp { get; }
        internal bool[] SilentTransitionsThatCanReachFinal { get; }
    }
}
