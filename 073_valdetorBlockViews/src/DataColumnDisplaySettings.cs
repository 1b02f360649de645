using System.Collections.Generic;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The column formats of a block's data grid, kept as JSON in the block's display settings.
    /// </summary>
    public class DataColumnDisplaySettings
    {
        /// <summary>
        /// The list starts empty so a new instance or JSON missing the property has no null list to
        /// query.
        /// </summary>
        public DataColumnDisplaySettings()
        {
            DataColumnSettings = new List<SuperDataTableColumnFormatter>();
        }

        public List<SuperDataTableColumnFormatter> DataColumnSettings { get; set; }
    }
}
