/*
 * Describes one NetSuite table: its name and type, key names, created and last-modified date
 * column names, its NetSuiteTableColumn entries and its search settings.
 */
using System.Collections.Generic;

namespace valdetor.Gateway.Models.TableOptions.NetSuite
{
    public class NetSuiteTableOptions
    {
        public string TableName { get; set; }
        public string TableType { get; set; }
        public string[] Keys { get; set; }
        public string CreatedDateColumnName { get; set; }
        public string LastModifiedDateColumnName { get; set; }
        public IEnumerable<NetSuiteTableColumn> Columns { get; set; }
        public NetSuiteTableSearchOptions SearchOptions { get; set; }
    }
}
