/*
 * Holds a weighted link between two integer node indices, with no set direction.
 */
namespace valdetor.Engine.Algorithm.Causality
{
    public class Edge
    {
        public int Node1 { get; set; }
        public int Node2 { get; set; }
        public double Weight { get; set; }
    }
}
