/*
 * X picks the histogram bin; Y is aggregated within it.
 */
namespace valdetor.Engine.SuperMath
{
	public class HistogramTuple
	{
		public double XValue { get; set; }

		public double YValue { get; set; }
	}
}
