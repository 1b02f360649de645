/*
 * Names three plugin kinds; an unset PluginType field reads as Annotation.
 */
namespace valdetor.AMCharts
{
    public enum PluginType
    {
        Annotation,
        SliceGrouper,
        Regression
    }
}
