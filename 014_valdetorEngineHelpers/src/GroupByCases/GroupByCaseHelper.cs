using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.Helpers.GroupByCases
{
    /// <summary>
    /// Helper functions to create a DataTable that can be used to create a table. This table will contain groups. Each row is a group, and includes the group count.
    /// </summary>
    public class GroupByCaseHelper
    {
        /// <summary>
        /// The columns that are grouped by. The order of the columns indicates the order of the grouping and their priority.
        /// </summary>
        public SuperColumn[] GroupByColumns
        {
            // Each read builds a new array, so callers can't change the grouping order, and a loop
            // that indexes it copies the list on every access.
            get
            {
                return _groupByList.ToArray();
            }
        }

        /// <summary>
        /// Returns the case view that is being used to group columns
        /// </summary>
        public SuperCaseView CaseView { get; private set; }

        /// <summary>
        /// Internal List of the columns that are being grouped by. The order of the columns will determine how the grouping is done.
        /// </summary>
        private readonly List<SuperColumn> _groupByList = new List<SuperColumn>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="caseView"></param>
        public GroupByCaseHelper(SuperCaseView caseView)
        {
            // The view is kept as given; AddGroupByColumn and Execute read its Log and Rows later,
            // not at construction.
            CaseView = caseView;
        }

        /// <summary>
        /// This is the root of the Group By structure. It will be null until Execute is called.
        /// </summary>
        public CaseGroup RootGroupBy { get; private set; }

        /// <summary>
        /// The values are stored in an array instead of a single string. If the case table has duplicate column names, the column header will be inaccurate.
        /// </summary>
        public const string CasesColumnName = "~Cases";

        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName )
        {
            if (columnName == null)
            {
                throw new ValdetorEngineException("columnName is null");
            }
            // The grouping column name is also the key used to fill row cells, so two group-by
            // columns with the same name would make Columns.Add throw.
            dataTable.Columns.Add(columnName, type).Caption = displayName;
        }

        /// <summary>
        /// This function will take a nested set of CasesGroup and generate the rows in a table. The quasi code is:
        /// o foreach level 1 node(CaseGroup)
        ///   o foreach level 2 node(CaseGroup)
        ///     o e foreach level 3 node (CaseGroup)
        ///       o create a row with all columns in level 1 node, level 2 node, and level 3 node
        ///       o add data to that row
        /// </summary>
        /// <param name="groupBy"></param>
        /// <param name="groupByIndex"></param>
        /// <param name="parents"></param>
        /// <param name="table"></param>
        /// <exception cref="ValdetorEngineException"></exception>
        private void RecursiveGetResults(CaseGroup groupBy, int groupByIndex, CaseGroup[] parents, DataTable table)
        {
            // The tree is only read here; ExecuteRecursive must have run to the depth of
            // _groupByList or a GroupList below is still null.
            if (groupBy == null)
            {
                throw new ValdetorEngineException("groupBy is null");
            }

            if (groupBy.GroupColumnName == null)
            {
                throw new ValdetorEngineException("GroupColumnName is null");
            }

            // A row is made only at the deepest level. With two group-by columns, the root comes
            // in at -1, the first level at 0 and the leaves at 1, and 1 + 1 == 2 writes the row.
            if (groupByIndex + 1 == _groupByList.Count) // get the rows to add. We can get attributes from the previous groups in the parents.
            {
                DataRow row = table.NewRow();
                // The leaf row holds every ancestor's value, so three grouping levels fill three
                // value columns in each row.
                foreach (var parent in parents)
                {
                    // null means the value was null (blank) in the original column. Null means that the underlying column has no value, and therfore will never have any non-null children.
                    // The Column Group-by feature is now used to assign name of node1 attribute to the child (level2) nodes, so we need to be able to add that field if it is null
                    // in GetGroupByCaseTable. It will be null if the value of node 1 is also null.
                    if (parent.GroupValue != null)
                    {
                        // A null group value leaves the cell at its default DBNull, so a blank
                        // value in the log reads as an empty cell.
                        row[parent.GroupColumnName] = parent.GroupValue;
                    }
                }
                // Put in the values for the leaf node.
                if (groupBy.GroupValue != null)
                {
                    row[groupBy.GroupColumnName] = groupBy.GroupValue;
                }

                if (groupBy.Cases != null)
                {
                    // The whole collection is stored in one cell of the ~Cases column, which is
                    // typed SuperCaseRow[].
                    row[CasesColumnName] = (object)groupBy.Cases;
                }
                // Each leaf adds exactly one row, so the row count equals the number of distinct
                // value combinations that occur, not the full cross product.
                table.Rows.Add(row);
            }
            else
            {
                // Each branch gets its own copy of the parent list, so siblings don't see each
                // other's values.
                var outputParents = new List<CaseGroup>(parents);
                // The root is never added as a parent; its column name "ROOT" is not a table
                // column and its value is null.
                if (groupByIndex >= 0) // < 0 means we are dealing with the rrot.
                {
                    outputParents.Add(groupBy);
                }

                if (groupBy.GroupList == null)
                {
                    throw new ValdetorEngineException("groupBy.GroupList is null");
                }
                // The index moves to the children's level before the loop, so all children share
                // one level.
                groupByIndex++;

                foreach (var child in groupBy.GroupList)
                {
                    RecursiveGetResults(child, groupByIndex, outputParents.ToArray(), table);
                }
            }
        }

        /// <summary>
        /// This function recursively, or more accurately iteratively, will take a list of cases, and group the cases based upon a list of casess (_groupByList)
        /// Each new group becomes a child of the current group. The currentGroupBy is the group of cases that were created by this function, and not the cases
        /// in this node of the tree. Each child group (new group) will also count the number of instances. The _groupByList is a set of columns.
        /// </summary>
        /// <param name="currentGroupByCases"></param>
        /// <param name="groupByIndex"></param>
        /// <exception cref="ValdetorEngineException"></exception>
        private void ExecuteRecursive(CaseGroup currentGroupByCases, int groupByIndex)
        {
            // Execute always starts at 0, so with no group-by columns this throws rather than
            // build a tree with nothing below the root.
            if (groupByIndex >= GroupByColumns.Length)
            {
                throw new ValdetorEngineException($"groupByIndex: {groupByIndex} is out of range [{GroupByColumns.Length}]");
            }

            // ReSharper disable once PossibleNullReferenceException
            var column = GroupByColumns[groupByIndex];
            // Each GroupByColumns call copies the list, so this check runs on the copy that was
            // just indexed.
            if (column == null)
            {
                throw new ValdetorEngineException("columnName is null");
            }
            // The column name is the key for GetValue and also the node's GroupColumnName; the
            // table writer later rejects a null one.
            if (column.ColumnName == null)
            {
                throw new ValdetorEngineException("column.ColumnName is null");
            }

            // Get the list of child groups
            var childGroups =   
                currentGroupByCases.Cases.GroupBy(c => c.GetValue(column.ColumnName)).Select(
                    grp => new CaseGroup(column.ColumnName)
                           {
                               GroupValue = grp.Key,
                               Cases = grp.ToArray()
                           });

            // Add the children. This will set the count as well
            currentGroupByCases.AddGroups(childGroups.ToArray());

            // Every item added in the Cases will have a group list assigned. 
            if (currentGroupByCases.GroupList == null)
            {
                // AddGroups sets GroupList even when there are no cases, so an empty view gives an
                // empty array rather than null.
                throw new ValdetorEngineException("currentGroupByCases.GroupList is null");
            }

            // Loop back and use this function recursively.
            groupByIndex++;
            // Leaf groups keep a GroupList with no children below it; the table writer stops one
            // level above that.
            if (groupByIndex < GroupByColumns.Length)
            {
                foreach (var groupBy in currentGroupByCases.GroupList)
                {
                    ExecuteRecursive(groupBy, groupByIndex);
                }
            }
        }

        /// <summary>
        /// Add a new column to group the cases by. The order the columns are added is the order of grouping. The first column added will group the events.
        /// </summary>
        /// <param name="column"></param>
        /// <exception cref="ValdetorEngineException"></exception>
        public void AddGroupByColumn(SuperColumn column)
        {
            // Contains matches by SuperColumn equality, so the same name held in another instance
            // may get past this check.
            if (_groupByList.Contains(column))
            {
                throw new ValdetorEngineException($"Column name {column.ColumnName} already exists in GroupByNames");
            }
            // Only case-table columns are accepted; event attributes belong to GroupByEventHelper.
            if (!CaseView.Log.CaseTable.HasColumn(column.ColumnName))
            {
                throw new ValdetorEngineException($"Column name {column.ColumnName} does not exist");
            }

            _groupByList.Add(column);
            // Adding a column drops the tree, so GetGroupByCaseTable throws until Execute is
            // called again.
            RootGroupBy = null; // Clear out any old results since we are adding a new group by column. Future calls to GetGroupByCaseTable will reexecute this To get the latest data.
        }

        /// <summary>
        /// This will start the run by creating the root of the tree, then call ExecuteRecursive to do the rest.
        /// </summary>
        public void Execute()
        {
            RootGroupBy = new CaseGroup("ROOT")
            {
                GroupValue = null,
                Cases = CaseView.Rows
            };

            // Grouping starts at the first column; each deeper level splits only the cases of its
            // parent.
            ExecuteRecursive(RootGroupBy, 0);
        }

        /// <summary>
        /// This function returns the final table that was computed. This table can be added to the model.
        /// </summary>
        /// <exception cref="ValdetorEngineException"></exception>
        public DataTable GetGroupByCaseTable()
        {
            if (RootGroupBy == null)
            {
                // Execute must be called after the last AddGroupByColumn, since adding a column
                // clears the root.
                throw new ValdetorEngineException("RootGroupBy is null");
            }

            var table = new DataTable();
            foreach (var column in GroupByColumns)
            {
                AddColumn(table, column.ColumnName, TypeHelper.GetType(column.DataType), column.DisplayName);
            }
            AddColumn(table, CasesColumnName, typeof(SuperCaseRow[]), CasesColumnName);

            // Build the table to handle n grouping columns.
            var outputParents = new List<CaseGroup>();
            // The -1 index marks the root, so its children are read as level 0.
            RecursiveGetResults(RootGroupBy, -1, outputParents.ToArray(), table);
            return table;
        }
    }
}
