using System.Collections.Generic;

namespace valdetor.Engine.Discovery.AlphaMiner
{
    /// <summary>
    /// The Petri net found by the Alpha Miner: its transitions (the activities), the places between
    /// them, and the activities that start and end the cases (joined to the net's source and sink).
    /// </summary>
    public class AlphaResult
    {
        public List<string> Activities { get; set; } = new List<string>();
        public HashSet<string> StartActivities { get; set; } = new HashSet<string>();
        public HashSet<string> EndActivities { get; set; } = new HashSet<string>();
        public List<AlphaPlace> Places { get; set; } = new List<AlphaPlace>();
    }
}
