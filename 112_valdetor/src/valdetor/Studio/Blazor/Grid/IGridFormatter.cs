namespace valdetor.Studio.Blazor.Grid;

/// <summary>
/// The export button calls this only for string-typed columns; obj may be DBNull for empty cells.
/// </summary>
public interface IGridFormatter
{
    /// <summary>
    /// Receives a request to format a value and returns an appropriate string value.
    /// </summary>
    /// <param name="obj">The value to be formatted</param>
    /// <param name="type">a representation of the value's type</param>
    /// <param name="columnName">the name of the column of data</param>
    /// <returns>The formatted version of the value as a string</returns>
    string Format(object obj, System.Type type, string columnName);
}
