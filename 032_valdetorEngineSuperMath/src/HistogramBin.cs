/*
 * Plain holder for one histogram bin's bounds and its count.
 */
namespace valdetor.Engine.SuperMath
{
	public class HistogramBin
	{
		public double LowerValue { get; set; } = 0;

		public double UpperValue { get; set; } = 0;

		public int Count { get; set; } = 0;
	}
}
