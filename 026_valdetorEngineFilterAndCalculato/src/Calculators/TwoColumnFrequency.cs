/*
 * Plain holder pairing two values with a count and a percent.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class TwoColumnFrequency
	{
		/// <summary>
		/// Leaves both values null and the count and percent zero until they are set.
		/// </summary>
		public TwoColumnFrequency()
		{

		}

		public TwoColumnFrequency(object value1, object value2, int count, double percent)
		{
			Value1 = value1;
			Value2 = value2;
			Count = count;
			Percent = percent;
		}

		public object Value1 { get; set; }

		public object Value2 { get; set; }

		public int Count { get; set; }

		public double Percent { get; set; }
	}
}
