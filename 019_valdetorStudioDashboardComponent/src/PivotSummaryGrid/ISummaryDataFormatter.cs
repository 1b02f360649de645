using System;
using valdetor.Studio.Blazor.Grid;

namespace valdetor.Studio.DashboardComponents.PivotSummaryGrid
{
    /// <summary>
    /// Turns a pivot summary value of the given type into the text a summary cell shows.
    /// </summary>
    public interface ISummaryDataFormatter
    {
        string Format(object obj, Type type);
    }

    /// <summary>
    /// The grid's own formatting, for the values a summary formatter leaves to the default.
    /// </summary>
    public class DefaultSummaryDataFormatter : ISummaryDataFormatter
    {
        private readonly DefaultGridFormatter gridFormatter = new DefaultGridFormatter();

        public string Format(object obj, Type type) => gridFormatter.Format(obj, type);
    }
}
