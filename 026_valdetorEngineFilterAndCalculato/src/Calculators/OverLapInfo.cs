/*
 * Plain holder for a same-count and two percentages, all settable.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class OverLapInfo
	{
		public int SameCount { get; set; }

		public double Percent1 { get; set; }

		public double Percent2 { get; set; }
	}
}
