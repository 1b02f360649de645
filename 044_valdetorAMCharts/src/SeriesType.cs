/*
 * Members are numbered from 1, so an unset SeriesType field holds 0, which matches no member.
 */
namespace valdetor.AMCharts
{
    public enum SeriesType
    {
        ColumnSeries = 1,
        PieSeries = 2,
        LineSeries = 3,
        StepLineSeries = 4
    }
}
