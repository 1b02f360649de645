namespace valdetor.Super.Components.Grid
{
    /// <summary>
    /// Stepped 0, 1, 2 by the header template, in this order.
    /// </summary>
    public enum ESuperDataGridSortOrder
    {
        Default = 0,
        Ascending = 1,
        Descending = 2
    }

    /// <summary>
    /// Table (the default) holds DataRow items read by field name; Object holds plain objects
    /// read by property name.
    /// </summary>
    public enum ESuperDataGridType
    {
        Table,
        Object
    }

    public enum ESuperDataGridSelectionMode
    {
        None,
        Cell,
        Row,
        Column
    }
}
