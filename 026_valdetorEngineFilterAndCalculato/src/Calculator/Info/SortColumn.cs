namespace valdetor.Engine.FilterAndCalculator.Calculator.Info;

/// <summary>
/// Defines a column and sort order.
/// </summary>
public record SortColumn
{
    /// <summary>
    /// The name of the column that is being sorted.
    /// </summary>
    public string ColumnName { get; set; } = null!;

    /// <summary>
    /// The sort order of the column.
    /// </summary>
    public SortOrderEnum SortOrder { get; set; }
}
