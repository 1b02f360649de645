/*
 * Implements the firing rules of the object-based net. A transition is enabled when each input
 * place holds at least its arc weight. Firing works on a copy: it subtracts the input weights and
 * adds the output weights, so the caller's marking is left unchanged. AddMissingTokens is the
 * exception; it tops up the marking it is given in place until a transition becomes enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.PetriNet
{
    public static class PetriNetSemantics
    {
        public static bool IsEnabled(Transition t, PetriNet net, Marking marking)
        {
            // Membership uses Transition equality, which compares only Name.
            if (!net.Transitions.Contains(t))
                return false;

            foreach (var arc in t.InArcs)
            {
                var source = (Place)arc.Source;
                if (marking[source] < arc.Weight)
                    return false;
            }
            return true;
        }

        public static Marking? Execute(Transition t, PetriNet net, Marking marking)
        {
            if (!IsEnabled(t, net, marking))
                return null;

            var newMarking = marking.Copy();

            foreach (var arc in t.InArcs)
            {
                var place = (Place)arc.Source;
                // A count that reaches 0 is removed from the copy by the Marking setter.
                newMarking[place] -= arc.Weight;
            }

            foreach (var arc in t.OutArcs)
            {
                var place = (Place)arc.Target;
                newMarking[place] += arc.Weight;
            }

            return newMarking;
        }

        /// <summary>
        /// Fires without checking that the transition is enabled. A deficit produces a negative
        /// count, which the Marking setter turns into a removal, so the shortfall is dropped rather
        /// than recorded. Example: p holds 0 and the arc weight is 1, giving -1, and p is removed.
        /// </summary>
        public static Marking WeakExecute(Transition t, Marking marking)
        {
            var newMarking = marking.Copy();

            foreach (var arc in t.InArcs)
            {
                var place = (Place)arc.Source;
                newMarking[place] -= arc.Weight;
            }

            foreach (var arc in t.OutArcs)
            {
                var place = (Place)arc.Target;
                newMarking[place] += arc.Weight;
            }

            return newMarking;
        }

        public static HashSet<Transition> EnabledTransitions(PetriNet net, Marking marking)
        {
            var enabled = new HashSet<Transition>();
            foreach (var t in net.Transitions)
            {
                if (IsEnabled(t, net, marking))
                    enabled.Add(t);
            }
            return enabled;
        }

        /// <summary>
        /// Adds the tokens missing to enable this transition and returns how many were added
        /// </summary>
        public static int AddMissingTokens(Transition t, Marking marking, out Dictionary<Place, int> tokensAdded)
        {
            // Mutates the marking it is given. Example: an arc of weight 3 from a place holding 1
            // adds 2 tokens, records tokensAdded[p] = 2, and returns 2.
            int numberMissingTokens = 0;
            tokensAdded = new Dictionary<Place, int>();

            foreach (var arc in t.InArcs)
            {
                var place = (Place)arc.Source;
                if (marking[place] < arc.Weight)
                {
                    int missing = arc.Weight - marking[place];
                    numberMissingTokens += missing;
                    tokensAdded[place] = missing;
                    marking[place] = arc.Weight;
                }
            }
            return numberMissingTokens;
        }

        /// <summary>
        /// Sums the weights of all input arcs. GetProducedTokens does the same for the output arcs.
        /// </summary>
        public static int GetConsumedTokens(Transition t)
        {
            int sum = 0;
            foreach (var arc in t.InArcs)
            {
                sum += arc.Weight;
            }
            return sum;
        }

        public static int GetProducedTokens(Transition t)
        {
            int sum = 0;
            foreach (var arc in t.OutArcs)
            {
                sum += arc.Weight;
            }
            return sum;
        }
    }
}
