/*
 * Grouping-tree node holding a column name, the value its rows share, those rows, and child
 * groups, which only AddGroups sets since GroupList's setter is private.
 */
using valdetor.Engine.Model.Super;
using System.Collections.Generic;

namespace valdetor.Engine.Helpers.GroupByCases
{
    public class CaseGroup
    {
        public CaseGroup(string groupColumnName)
        {
            this.GroupColumnName = groupColumnName;
        }

        public string GroupColumnName { get; set; }

        public object GroupValue { get; set; }

        public IEnumerable<SuperCaseRow> Cases { get; set; }

        public CaseGroup[] GroupList { get; private set; }

        internal void AddGroups(CaseGroup[] groupByCases)
        {
            GroupList = groupByCases;
        }
    }
}
