/*
 * Pairs a System.Data DataTable holding the data with a string Id for a component.
 */
using System.Data;

namespace valdetor.AMCharts.Components.Interfaces
{
    public interface IComponentDataFields
    {
        DataTable Data { get; set; }
        string Id { get; set; }
    }
}
