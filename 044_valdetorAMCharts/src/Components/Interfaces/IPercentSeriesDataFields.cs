/*
 * Declares string Category and HiddenInLegend properties for percent series data fields.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface IPercentSeriesDataFields
    {
        string Category { get; set; }

        string HiddenInLegend { get; set; }
    }
}
