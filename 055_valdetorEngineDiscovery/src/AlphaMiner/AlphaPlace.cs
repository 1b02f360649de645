using System.Collections.Generic;

namespace valdetor.Engine.Discovery.AlphaMiner
{
    /// <summary>
    /// A place p(A,B) of the net the Alpha Miner finds: every activity of A puts a token in it and
    /// every activity of B can take it.
    /// </summary>
    public class AlphaPlace
    {
        public string Name { get; set; }
        public List<string> InputActivities { get; set; } = new List<string>();
        public List<string> OutputActivities { get; set; } = new List<string>();

        public override string ToString() => Name;
    }
}
