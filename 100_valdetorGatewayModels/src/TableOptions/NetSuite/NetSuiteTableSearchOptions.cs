using System.Collections.Generic;

namespace valdetor.Gateway.Models.TableOptions.NetSuite
{
    /// <summary>
    /// Search settings for a table; ColumnsForDateFilter names the Date columns that take the date
    /// filters.
    /// </summary>
    public class NetSuiteTableSearchOptions
    {
        public string Type { get; set; }

        public List<NetSuiteSearchFilter> Filters { get; set; }
        
        /// <summary>
        /// Column names which are Date types to apply Date PreRun filters for
        /// </summary>
        public List<string> ColumnsForDateFilter { get; set; }
    }
}
