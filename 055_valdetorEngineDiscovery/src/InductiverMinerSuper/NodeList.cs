using System.Collections.Generic;

namespace valdetor.Engine.Discovery.InductiverMinerSuper
{
    /// <summary>
    /// A set of unique node identifiers.
    /// </summary>
    public class NodeList : HashSet<string>
    {
        public NodeList()
        {
        }

        public NodeList(IEnumerable<string> collection)
            : base(collection)
        {
        }
    }
}
