/*
 * Declares a label plus optional horizontal and vertical locations for bullet template values, and
 * Value implements it.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface IBulletTemplateValueFields
    {
        Label Label { get; set; }
        double? LocationX { get; set; }
        double? LocationY { get; set; }
    }
}
