/*
 * Declares a formatter that turns a column index, value and type into a string.
 */
namespace valdetor.Studio.Blazor.Grid
{
    public interface IRowHeaderFormatter
    {
        string Format(int columnIndex, object value, System.Type dataType);
    }
}
