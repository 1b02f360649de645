using System.Collections.Generic;

namespace valdetor.Shared.Events;
/// <summary>
/// Only ChartColors is carried; the constructor is empty and leaves it null until a publisher sets
/// it.
/// </summary>
public class RefreshValdetorChartsEvents
{
    /// <summary>
    /// Colors to refresh the element with. 
    /// </summary>
    public IEnumerable<string> ChartColors { get; set; }

    public RefreshValdetorChartsEvents()
    {

    }
}
