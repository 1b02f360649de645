/*
 * Holds token counts per place in sparse form. The indexer reads an absent place as 0, and setting
 * a count of 0 or below removes the entry, so only places with positive counts are stored and
 * enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.PetriNet
{
    public class Marking : Dictionary<Place, int>
    {
        public Marking() : base()
        {
        }

        public Marking(Marking other) : base(other)
        {
        }

        /// <summary>
        /// The new modifier hides the base indexer, so code that accesses a Marking through a
        /// Dictionary&lt;Place, int&gt; reference bypasses these rules.
        /// </summary>
        public new int this[Place place]
        {
            get => TryGetValue(place, out int value) ? value : 0;
            set
            {
                if (value <= 0)
                    Remove(place);
                else
                    base[place] = value;
            }
        }

        /// <summary>
        /// Returns true when every place in other holds at least as many tokens here; places that
        /// appear only in this marking are ignored. Example: {p:2, q:1} against {p:1} returns true.
        /// </summary>
        public bool IsGreaterOrEqual(Marking other)
        {
            foreach (var kvp in other)
            {
                if (this[kvp.Key] < kvp.Value)
                    return false;
            }
            return true;
        }

        public Marking Copy()
        {
            return new Marking(this);
        }

        public override string ToString()
        {
            var items = this.OrderBy(kvp => kvp.Key.Name)
                .Select(kvp => $"{kvp.Key.Name}:{kvp.Value}");
            return "[" + string.Join(", ", items) + "]";
        }
    }
}
