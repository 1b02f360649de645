/*
 * Histogram settings on top of BaseOptions: XName, YName, the x-axis title and its size, all held
 * as strings.
 */
namespace valdetor.Studio.DashboardComponents.ValdetorHistogram
{
    public class ValdetorHistogramComponentOptions : BaseOptions
    {
        public string XName { get; set; }

        public string YName { get; set; }

        public string XAxisTitle { get; set; }

        public string XAxisTitleSize { get; set; }
    }
}
