/*
 * Holds a file path and a display name for a data source.
 */
using System.Data.Common;

namespace valdetor.Engine.TranformData
{
    public class FileDataSource
    {
        public string FilePath { get; set; }
        public string DataSourceName { get; set; }

    }
}
