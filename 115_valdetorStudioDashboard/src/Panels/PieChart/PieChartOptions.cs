/*
 * Holds the DataTable column names the pie chart reads its categories and values from.
 */
namespace valdetor.Studio.Dashboard.Panels.PieChart
{
    public class PieChartOptions
    {
        public string CategoryColumnName { get; set; }
        public string ValueColumnName { get; set; }

    }
}
