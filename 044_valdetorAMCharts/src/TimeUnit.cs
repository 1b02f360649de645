/*
 * Time units run from Millisecond (0) to Year (7), so comparing members compares unit size.
 */
namespace valdetor.AMCharts
{
    public enum TimeUnit
    {
        Millisecond,
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    }
}
