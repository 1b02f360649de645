/*
 * Represents a place identified by its name. Equality and hashing use only Name, so two Place
 * objects with the same name act as one key in Marking and in the net's sets, while each object
 * keeps its own arc sets.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Discovery.PetriNet
{
    public class Place : INode
    {
        public string Name { get; }
        public HashSet<Arc> InArcs { get; } = [];
        public HashSet<Arc> OutArcs { get; } = [];

        public Place(string name)
        {
            Name = name;
        }

        public override string ToString() => Name;

        public override int GetHashCode() => Name.GetHashCode();

        public override bool Equals(object? obj)
        {
            return obj is Place other && other.Name == Name;
        }
    }
}
