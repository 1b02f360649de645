/*
 * Holds a grid column together with the sort order set for it.
 */
namespace valdetor.Studio.ShowDataGrid
{
    public class SuperGridSortResult
    {
        public valdetor.Engine.Model.Super.SuperColumn Column { get; set; }

        public valdetor.Super.Components.Grid.SuperDataTable.GridSortOrder SortOrder { get; set; }
    }
}
