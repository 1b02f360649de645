using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;

namespace valdetor.Engine.Helpers.GroupByCases
{
    /// <summary>
    /// Same tree and flattening as GroupByCaseHelper, but over events; a column can be read from
    /// the event or from its case.
    /// </summary>
    public class GroupByEventHelper
    {
        /// <summary>
        /// The columns that are grouped by. The order of the columns indicates the order of the grouping and their priority.
        /// </summary>
        public SuperColumn[] GroupByColumns
        {
            get
            {
                // Each read builds a new array, so callers can't change the grouping order, and a
                // loop that indexes it copies the list on every access.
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
        public GroupByEventHelper(SuperCaseView caseView)
        {
            CaseView = caseView;
        }

        /// <summary>
        /// This is the root of the Group By structure. It will be null until Execute is called.
        /// </summary>
        public EventGroup RootGroupBy { get; private set; }

        /// <summary>
        /// The values are stored in an array instead of a single string. If the case table has duplicate column names, the column header will be inaccurate.
        /// </summary>
        public const string EventsColumnName = "~Events";

        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            if (columnName == null)
            {
                throw new ValdetorEngineException("columnName is null");
            }
            // Duplicate column names make Columns.Add throw, because the name is also the key for
            // row cells.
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
        ///  <param name="parents"></param>
        /// <param name="table"></param>
        /// <exception cref="ValdetorEngineException"></exception>
        private void RecursiveGetResults(EventGroup groupBy, int groupByIndex, EventGroup[] parents, DataTable table)
        {
            if (groupBy == null)
            {
                throw new ValdetorEngineException("groupBy is null");
            }

            if (groupBy.GroupColumnName == null)
            {
                throw new ValdetorEngineException("GroupColumnName is null");
            }

            // A row is made only at the deepest level. The root comes in at -1, so with two
            // group-by columns the leaves are at index 1.
            if (groupByIndex + 1 == _groupByList.Count) // get the rows to add. We can get attributes from the previous groups in the parents.
            {
                DataRow row = table.NewRow();
                foreach (var parent in parents)
                {
                    // null means the value was null (blank) in the original column. Null means that the underlying column has no value, and therfore will never have any non-null children.
                    // The Column Group-by feature is now used to assign name of node1 attribute to the child (level2) nodes, so we need to be able to add that field if it is null
                    // in GetGroupByCaseTable. It will be null if the value of node 1 is also null.
                    if (parent.GroupValue != null)
                    {
                        // A null value leaves the cell at DBNull; events with no value still get
                        // their own row.
                        row[parent.GroupColumnName] = parent.GroupValue;
                    }
                }
                // Put in the values for the leaf node.
                if (groupBy.GroupValue != null)
                {
                    row[groupBy.GroupColumnName] = groupBy.GroupValue;
                }

                if (groupBy.Events != null)
                {
                    // The cell holds the SuperEventRow[] from the grouping, matching the type of
                    // the ~Events column.
                    row[EventsColumnName] = (object)groupBy.Events;
                }
                table.Rows.Add(row);
            }
            else
            {
                var outputParents = new List<EventGroup>(parents);
                // The root is left out of the parents; "ROOT" is not a column in the table.
                if (groupByIndex >= 0) // < 0 means we are dealing with the root.
                {
                    outputParents.Add(groupBy);
                }

                if (groupBy.GroupList == null)
                {
                    throw new ValdetorEngineException("groupBy.GroupList is null");
                }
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
        /// <param name="currentGroupBy"></param>
        /// <param name="groupByIndex"></param>
        /// <exception cref="ValdetorEngineException"></exception>
        private void ExecuteRecursive(EventGroup currentGroupBy, int groupByIndex)
        {
            // With no group-by columns, Execute throws here.
            if (groupByIndex >= GroupByColumns.Length)
            {
                throw new ValdetorEngineException($"groupByIndex: {groupByIndex} is out of range [{GroupByColumns.Length}]");
            }

            // ReSharper disable once PossibleNullReferenceException
            var column = GroupByColumns[groupByIndex];
            if (column == null)
            {
                throw new ValdetorEngineException("columnName is null");
            }
            if (column.ColumnName == null)
            {
                throw new ValdetorEngineException("column.ColumnName is null");
            }

            // Get the list of child groups
            IEnumerable<EventGroup> childGroups;
            // Case-level attributes are read through each event's case. An event with no case
            // gives a null key, so it groups with events whose case value is blank.
            if (column.Source == SourceEnum.Case)
            {
                childGroups =
                    currentGroupBy.Events.GroupBy(e => e.Case?.GetValue(column.ColumnName)).Select(
                        grp => new EventGroup(column.ColumnName)
                        {
                            GroupValue = grp.Key,
                            Events = grp.ToArray()
                        });
            }
            else
            {
                childGroups =
                    currentGroupBy.Events.GroupBy(e => e.GetValue(column.ColumnName)).Select(
                        grp => new EventGroup(column.ColumnName)
                        {
                            GroupValue = grp.Key,
                            Events = grp.ToArray()
                        });
            }

            // Add the children. This will set the count as well
            currentGroupBy.AddGroups(childGroups.ToArray());

            // Every item added in the Cases will have a group list assigned. 
            if (currentGroupBy.GroupList == null)
            {
                // AddGroups always sets an array, empty when there are no events, so this is not
                // null after the call above.
                throw new ValdetorEngineException("currentGroupByCases.GroupList is null");
            }

            // Loop back and use this function recursively.
            groupByIndex++;
            // Only levels below the last column go deeper; the last level is left as leaves.
            if (groupByIndex < GroupByColumns.Length)
            {
                foreach (var childGroupBy in currentGroupBy.GroupList)
                {
                    ExecuteRecursive(childGroupBy, groupByIndex);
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
            // ReSharper disable once PossibleNullReferenceException
            if (column.ColumnName == null)
            {
                // A null column throws NullReferenceException here before any of these checks run.
                throw new ValdetorEngineException("column.ColumnName is null");
            }

            if (_groupByList.Contains(column))
            {
                throw new ValdetorEngineException($"Column name {column.ColumnName} already exists in GroupByNames");
            }
            // The check is on the whole log rather than the case table, so both event and case
            // columns pass.
            if (!CaseView.Log.HasColumn(column.ColumnName))
            {
                throw new ValdetorEngineException($"Column name {column.ColumnName} does not exist");
            }

            _groupByList.Add(column);
            // The old tree is dropped, so Execute must run again before GetGroupByTable.
            RootGroupBy = null; // Clear out any old results since we are adding a new group by column. Future calls to GetGroupByCaseTable will reexecute this To get the latest data.
        }

        /// <summary>
        /// This will start the run by creating the root of the tree, then call ExecuteRecursive to do the rest.
        /// </summary>
        public void Execute()
        {
            RootGroupBy = new EventGroup("ROOT")
            {
                GroupValue = null,
                Events = CaseView.GetAllEvents()
            };

            // The root holds every event in the view, and the first group-by column splits it.
            ExecuteRecursive(RootGroupBy, 0);
        }

        /// <summary>
        /// This function returns the final table that was computed. This table can be added to the model.
        /// </summary>
        /// <exception cref="ValdetorEngineException"></exception>
        public DataTable GetGroupByTable()
        {
            if (RootGroupBy == null)
            {
                // Execute must run after the last AddGroupByColumn, since adding a column clears
                // the root.
                throw new ValdetorEngineException("RootGroupBy is null");
            }

            var table = new DataTable();
            foreach (var column in GroupByColumns)
            {
                AddColumn(table, column.ColumnName, TypeHelper.GetType(column.DataType), column.DisplayName);
            }
            AddColumn(table, EventsColumnName, typeof(SuperEventRow[]), EventsColumnName);

            // Build the table to handle n grouping columns.
            var outputParents = new List<EventGroup>();
            // The -1 index marks the root, so its children are read as level 0.
            RecursiveGetResults(RootGroupBy, -1, outputParents.ToArray(), table);
            return table;
        }
    }
}
