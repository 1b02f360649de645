/*
 * Names four template kinds; an unset TemplateType field reads as Bullet.
 */
namespace valdetor.AMCharts
{
    public enum TemplateType
    {
        Bullet,
        Grid,
        Column,
        Slice
    }
}
