/*
 * Declares a single string Width property for column series data fields.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface IColumnSeriesDataFields
    {
        string Width { get; set; }
    }
}
