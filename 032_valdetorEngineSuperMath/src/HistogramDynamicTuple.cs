/*
 * Pairs an X and a Y value typed dynamic, resolved at run time.
 */
namespace valdetor.Engine.SuperMath
{
	public class HistogramDynamicTuple
	{
		public dynamic XValue { get; set; }

		public dynamic YValue { get; set; }
	}
}
