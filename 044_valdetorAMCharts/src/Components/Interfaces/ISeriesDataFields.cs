/*
 * Declares a boolean Hidden flag and a string Value for series data fields.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface ISeriesDataFields
    {
        bool Hidden { get; set; }

        string Value { get; set; }
    }
}
