/*
 * Names two plugin methods; an unset PluginMethods field reads as Linear.
 */
namespace valdetor.AMCharts.Components
{
	public enum PluginMethods
	{
		Linear,
		Polynomial
	}
}
