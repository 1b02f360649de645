/*
 * One table's name, its row count at read time and its columns.
 */
using System.Collections.Generic;

namespace valdetor.Engine.IO.SQLite.Schema
{
    public class TableInfo
    {
        public string TableName { get; set; }
        public long RowCount { get; set; }
        public List<ColumnInfo> Columns { get; set; } = new List<ColumnInfo>();
    }
}
