/*
 * Holds the per-column formatter settings that the email table formatter looks up by column name;
 * the constructor starts the list empty.
 */
using valdetor.Super.Components.Grid.SuperDataTable;
using System.Collections.Generic;

namespace valdetor.Email.ActionSteps.Helpers
{
    internal class DataColumnDisplaySettings
    {
        public DataColumnDisplaySettings()
        {
            DataColumnSettings = new List<SuperDataTableColumnFormatter>();
        }

        public List<SuperDataTableColumnFormatter> DataColumnSettings { get; set; }
    }
}
