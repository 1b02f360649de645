/*
 * A fixed list of row handles for rows 0 to RowCount - 1, taken when the view is built; rows added
 * to the table later are not in the list, while the values read through each handle are always
 * current.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
    public sealed class SuperTableView
    {
        private readonly SuperTable Table;

        public SuperTableView(SuperTable table)
        {
            Table = table;
            Rows = new System.Collections.Generic.List<SuperRow>();
            for (var index = 0; index < table.RowCount; index++)
            {
                var row = new SuperRow(table: Table, rowIndex: index);
                Rows.Add(row);
            }
        }

        public List<SuperRow> Rows { get;}

        public SuperLog Log { get => Table.Log; }

        /// <summary>
        /// Checks against the table's name lookup, so it follows the table's current columns.
        /// </summary>
        public bool HasColumn(string columnName)
        {
            return Table.HasColumn(columnName);
        }
    }
}
