/*
 * Represents a transition with an optional label, identified by its Name.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Discovery.PetriNet
{
    public class Transition : INode
    {
        public string Name { get; }
        public HashSet<Arc> InArcs { get; } = [];
        public HashSet<Arc> OutArcs { get; } = [];
        public string? Label { get; }
        /// <summary>
        /// A transition with a null label is treated as invisible or silent, and
        /// BuildLabelToTransitionMap leaves it out.
        /// </summary>
        public bool IsInvisible => Label == null;

        public Transition(string name, string? label = null)
        {
            Name = name;
            Label = label;
        }

        public override string ToString() =>
            Label == null ? $"({Name}, None)" : $"({Name}, '{Label}')";

        /// <summary>
        /// Equality compares Name, not Label. Transitions that share a label therefore stay
        /// distinct, while transitions with the same name collapse into one entry in a set.
        /// </summary>
        public override int GetHashCode() => Name.GetHashCode();

        public override bool Equals(object? obj)
        {
            return obj is Transition other && other.Name == Name;
        }
    }
}
