/*
 * Holds the four nullable padding values that AmXYChart copies one by one onto its Chart.
 */
namespace valdetor.AMCharts.Components
{
    public class ChartPadding
    {
        public double? PaddingTop { get; set; }
        public double? PaddingBottom { get; set; }
        public double? PaddingLeft { get; set; }
        public double? PaddingRight { get; set; }
    }

}
