using System.Collections.Generic;

namespace valdetor.Engine.Discovery.PetriNet
{
    /// <summary>
    /// A node of a Petri net (a place or a transition) with the arcs that enter and leave it.
    /// </summary>
    public interface INode
    {
        string Name { get; }
        HashSet<Arc> InArcs { get; }
        HashSet<Arc> OutArcs { get; }
    }
}
