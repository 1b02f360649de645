using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Helpers.GroupByCases
{
    /// <summary>
    /// Each instance of this class contains an individual node in the tree.
    /// </summary>
    public class EventGroup
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="groupColumnName"></param>
        public EventGroup(string groupColumnName)
        {
            // The name given here is the table column that GroupValue is written to.
            GroupColumnName = groupColumnName;
        }

        /// <summary>
        /// The name of the column that these values are from.
        /// </summary>
        public string GroupColumnName { get; set; }

        /// <summary>
        /// The value that all the contained rows have.
        /// </summary>
        public dynamic GroupValue { get; set; }

        /// <summary>
        /// All the case rows that have the same GroupValue
        /// </summary>
        public IEnumerable<SuperEventRow> Events { get; set; }

        /// <summary>
        /// All of the EventGroup that are children of this one.
        /// </summary>
        public EventGroup[] GroupList { get; private set; }

        /// <summary>
        /// Used to assign the groupByCases to this node's groupValue
        /// </summary>
        /// <param name="groupByCases"></param>
        internal void AddGroups(EventGroup[] groupByCases)
        {
            // This replaces any previous children instead of adding to them, so grouping a node a
            // second time discards the earlier subtree.
            GroupList = groupByCases;
        }
    }
}
