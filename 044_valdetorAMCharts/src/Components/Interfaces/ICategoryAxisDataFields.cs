/*
 * Declares a single string Category property for category axis data fields.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface ICategoryAxisDataFields
    {
        string Category { get; set; }
    }
}
