/*
 * Column names paired with an untyped array of row data.
 */
namespace valdetor.Engine.IO.Csv
{
    public class RawCsvWithHeaders
    {
        public string[] ColumnNames { get; set; }
        public object[] Data { get; set; }
    }
}
