/*
 * Holds one documented column: its name, origin, and notes.
 */
namespace valdetor.Engine.TranformData.Documentation
{
    public class ColumnInfo
    {
        public string ColumnName { get; set; }
        public string Source { get; set; }
        public string Notes { get; set; }
    }
}
