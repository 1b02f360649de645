/*
 * Declares a single string RadiusValue property for pie series data fields.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface IPieSeriesDataFields
    {
        string RadiusValue { get; set; }
    }
}
