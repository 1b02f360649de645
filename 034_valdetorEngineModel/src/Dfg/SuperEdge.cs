/*
 * Describes one directed edge between two named nodes, with an integer count and an array of
 * SuperEventPair values, all stored as passed.
 */
using valdetor.Engine.Model.Follows;

namespace valdetor.Engine.Model.Dfg
{
    public class SuperEdge
    {
        public SuperEdge(string from, string to, int count, SuperEventPair[] eventPairs)
        {
            From = from;
            To = to;
            Count = count;
            EventPairs = eventPairs;
        }

        public string From { get; set; }
        public string To { get; set; }
        public int Count { get; set; }

        public SuperEventPair[] EventPairs { get; set; }
    }
}
