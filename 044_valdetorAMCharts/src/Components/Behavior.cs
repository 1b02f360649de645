/*
 * Holds one string property and has no JSON naming attribute.
 */
namespace valdetor.AMCharts.Components
{
    public class Behavior
    {
        public string MyProperty { get; set; }
    }
}
