using System;
using System.Collections.Generic;
using valdetor.Types.Formatters;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;

namespace valdetor.Engine.Actions.Models;

/// <summary>
/// Configuration settings for a DataTable block that displays a specific table from a Python block's output.
/// </summary>
public record DataTableSelector
{
    /// <summary>
    /// Gets or sets the unique identifier for this selector.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the ID of the Python block from which to retrieve table data.
    /// </summary>
    public Guid BlockId { get; set; }

    /// <summary>
    /// Gets or sets the zero-based index of the table within the Python block's output.
    /// </summary>
    public int TableIndex { get; set; }

    /// <summary>
    /// Gets or sets the column name to sort the table by.
    /// </summary>
    public string SortColumnName { get; set; }

    /// <summary>
    /// Gets or sets the sorting order for the table.
    /// </summary>
    public EnumOrdering SortOrder { get; set; }

    /// <summary>
    /// Gets or sets the column format settings for custom column formatting.
    /// </summary>
    public List<DataTableColumnFormatSettings> ColumnFormatSettings { get; set; }

    /// <summary>
    /// Gets or sets the number of columns to display in the table viewer.
    /// </summary>
    public int? VisibleColumnCount { get; set; } = 5;

    /// <summary>
    /// Gets or sets the number of rows to display per page in the table viewer.
    /// </summary>
    public int? VisibleRowCount { get; set; } = 10;
}
