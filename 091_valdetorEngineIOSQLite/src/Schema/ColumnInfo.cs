/*
 * One column's name, its declared SQLite type and whether it accepts NULL.
 */
namespace valdetor.Engine.IO.SQLite.Schema
{
    public class ColumnInfo
    {
        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public bool IsNullable { get; set; }
    }
}
