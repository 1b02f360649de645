namespace valdetor.Super.Components.Grid.SuperDataTable
{
    public enum GridSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>
    /// What a click on a SuperDataTable cell selects; None makes clicks do nothing.
    /// </summary>
    public enum GridSelectionMode
    {
        None,
        Cell,
        Row,
        Column
    }
}
