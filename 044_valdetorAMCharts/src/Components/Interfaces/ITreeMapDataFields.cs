/*
 * Declares four string properties for tree map data: Children, Color, Name and Value.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface ITreeMapDataFields
    {
        string Children { get; set; }

        string Color { get; set; }

        string Name { get; set; }

        string Value { get; set; }
    }
}
