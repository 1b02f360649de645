/*
 * Represents a directed, weighted edge of the net. The constructor rejects place-to-place and
 * transition-to-transition pairs, so each arc it builds joins a place to a transition or a
 * transition to a place.
 */
using System;

namespace valdetor.Engine.Discovery.PetriNet
{
    public class Arc
    {
        public INode Source { get; }
        public INode Target { get; }
        public int Weight { get; set; }

        public Arc(INode source, INode target, int weight = 1)
        {
            // Only same-kind pairs are rejected here. The weight defaults to 1 and is stored as
            // given, and it stays settable after construction.
            if ((source is Place && target is Place) || (source is Transition && target is Transition))
            {
                throw new ArgumentException(
                    "Petri nets are bipartite: arcs must connect places to transitions or transitions to places");
            }
            Source = source;
            Target = target;
            Weight = weight;
        }

        public override string ToString() => $"{Source} -> {Target}";
    }
}
