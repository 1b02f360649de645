/*
 * Database snapshot: its tables, starting as an empty list.
 */
using System.Collections.Generic;

namespace valdetor.Engine.IO.SQLite.Schema
{
    public class DatabaseSchema
    {
        public List<TableInfo> Tables { get; set; } = new List<TableInfo>();
    }
}
