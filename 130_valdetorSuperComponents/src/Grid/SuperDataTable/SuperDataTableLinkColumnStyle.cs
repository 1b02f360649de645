/*
 * Holds a column name paired with a CSS string, as plain data with no behaviour.
 */
namespace valdetor.Super.Components.Grid.SuperDataTable
{
    public class SuperDataTableLinkColumnStyle
    {
        public string ColumnName { get; set; }
        public string StlyeCSS { get; set; }
    }
}
