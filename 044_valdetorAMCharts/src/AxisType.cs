/*
 * Names four axis kinds; as the first member, ValueAxis is the enum's default value.
 */
namespace valdetor.AMCharts
{
    public enum AxisType
    {
        ValueAxis,
        DateAxis,
        CategoryAxis,
        DurationAxis
    }
}
