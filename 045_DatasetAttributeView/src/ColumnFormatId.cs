using System;
using valdetor.Super.Components.Grid.SuperDataTable;

/// <summary>
/// Wraps a formatter with a fresh Guid so two entries holding equal formatters can still be told
/// apart.
/// </summary>
public class ColumnFormatId
{
    public Guid Id { get; set; }
    public SuperDataTableColumnFormatter Formatter { get; set; }
    public ColumnFormatId(SuperDataTableColumnFormatter formatter)
    {
        Id = Guid.NewGuid(); // Generate a unique ID for the item
        Formatter = formatter;
    }
}
