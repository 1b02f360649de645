using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Helpers.GroupByCases
{
    /// <summary>
    /// Each instance of this class contains an individual node in the tree.
    /// </summary>
    public class CaseGroup
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="groupColumnName"></param>
        public CaseGroup(string groupColumnName)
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
        public ICollection<SuperCaseRow> Cases { get; set; }

        /// <summary>
        /// All of the groupByCases that are children of this one.
        /// </summary>
        public CaseGroup[] GroupList { get; private set; }

        /// <summary>
        /// Used to assign the groupByCases to this node's groupValue
        /// </summary>
        /// <param name="groupByCases"></param>
        internal void AddGroups(CaseGroup[] groupByCases)
        {
            // This replaces any previous children, so grouping a node again discards its earlier
            // subtree.
            GroupList = groupByCases;
        }
    }
}
