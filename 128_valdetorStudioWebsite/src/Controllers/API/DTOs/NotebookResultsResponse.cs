/*
 * Shapes of a notebook's results as plain settable classes. NotebookResultsResponse holds a list
 * of BlockOutputDto. Each block can carry its tables as TableDto entries and its case counts as a
 * FilterStatisticsDto.
 */
namespace valdetor.Studio.Website.Controllers.API.DTOs;

/// <summary>
/// DTO for block output data
/// </summary>
public class BlockOutputDto
{
    public Guid BlockId { get; set; }
    public string BlockType { get; set; } = string.Empty;
    public string BlockName { get; set; } = string.Empty;
    public int ExecutionOrder { get; set; }
    public bool IsExecuted { get; set; }
    /// <summary>
    /// Defaults to the text None rather than null. SingleValue, Tables, FilterStats and
    /// ExecutionTimeMilliseconds are nullable and stay null unless they are set.
    /// </summary>
    public string OutputType { get; set; } = "None";
    public object? SingleValue { get; set; }
    public List<TableDto>? Tables { get; set; }
    public FilterStatisticsDto? FilterStats { get; set; }
    public decimal? ExecutionTimeMilliseconds { get; set; }
}

/// <summary>
/// DTO for notebook results response
/// </summary>
public class NotebookResultsResponse
{
    public Guid NotebookId { get; set; }
    public string NotebookName { get; set; } = string.Empty;
    public bool IsExecuted { get; set; }
    public DateTime? ExecutionDate { get; set; }
    /// <summary>
    /// Starts as an empty list, so a response with no blocks serializes an empty array rather than
    /// null.
    /// </summary>
    public List<BlockOutputDto> Blocks { get; set; } = new();
}

/// <summary>
/// DTO for filter statistics
/// </summary>
public class FilterStatisticsDto
{
    public int CasesBeforeFilter { get; set; }
    public int CasesAfterFilter { get; set; }
    /// <summary>
    /// CasesRemoved and PercentageRemoved are stored, not derived from the two counts, so whoever
    /// fills this DTO sets them too.
    /// </summary>
    public int CasesRemoved { get; set; }
    public decimal PercentageRemoved { get; set; }
}

/// <summary>
/// DTO for table data
/// </summary>
public class TableDto
{
    public string TableName { get; set; } = string.Empty;
    public List<string> Columns { get; set; } = new();
    public List<string> ColumnTypes { get; set; } = new();
    public List<List<object?>> Rows { get; set; } = new();
    /// <summary>
    /// RowCount and ColumnCount are set separately, not computed from Rows and Columns.
    /// </summary>
    public int RowCount { get; set; }
    public int ColumnCount { get; set; }
}
