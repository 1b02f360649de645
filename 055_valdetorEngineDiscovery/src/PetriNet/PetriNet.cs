/*
 * Models a Petri net as sets of places, transitions and arcs. AddArc also registers each arc in
 * the OutArcs of its source and the InArcs of its target, which are the sets that the firing rules
 * in PetriNetSemantics read. An arc added straight to Arcs is therefore never seen by those rules.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.PetriNet
{
    public class PetriNet
    {
        public string Name { get; set; } = "";
        public HashSet<Place> Places { get; } = [];
        public HashSet<Transition> Transitions { get; } = [];
        public HashSet<Arc> Arcs { get; } = [];

        public Place AddPlace(string name)
        {
            // Places compare by name, so adding a second place with an existing name leaves the
            // set unchanged but still returns the new object.
            var p = new Place(name);
            Places.Add(p);
            return p;
        }

        public Transition AddTransition(string name, string? label = null)
        {
            var t = new Transition(name, label);
            Transitions.Add(t);
            return t;
        }

        public Arc AddArc(INode source, INode target, int weight = 1)
        {
            var a = new Arc(source, target, weight);
            Arcs.Add(a);
            source.OutArcs.Add(a);
            target.InArcs.Add(a);
            return a;
        }

        public Transition? FindTransitionByLabel(string label)
        {
            // When several transitions share a label, which one is returned depends on the set's
            // enumeration order.
            return Transitions.FirstOrDefault(t => t.Label == label);
        }

        public IEnumerable<Transition> GetTransitionsByLabel(string label)
        {
            return Transitions.Where(t => t.Label == label);
        }

        public Dictionary<string, Transition> BuildLabelToTransitionMap()
        {
            var map = new Dictionary<string, Transition>();
            foreach (var t in Transitions)
            {
                // The first transition seen for a label wins, and invisible transitions with a
                // null label are skipped.
                if (t.Label != null && !map.ContainsKey(t.Label))
                {
                    map[t.Label] = t;
                }
            }
            return map;
        }
    }
}
