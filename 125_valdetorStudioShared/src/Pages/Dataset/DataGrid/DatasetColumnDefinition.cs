/*
 * Describes one dataset grid column by its name, its current column type and a desired TypeEnum.
 */
using valdetor.Engine.Model;
using valdetor.Shared.Enums;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    public class DatasetColumnDefinition
    {
        public DatasetColumnType ColumnType { get; set; }

        public string ColumnName { get; set; }

        public TypeEnum DesiredColumnType { get; set; }
    }
}
