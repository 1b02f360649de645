/*
 * Extends calculator output with time statistics and an activity frequency table.
 */
using System.Data;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class LogInfo : CalculatorOutputBase
	{
		[JsonProperty]
		public TimeInfo Times { get; set; }

		public int ActivityCount
		{
			get
			{
				// ActivityCount is the table's row count, and zero while no table is set.
				if (ActivityFrequencyTable != null)
				{
					return ActivityFrequencyTable.Rows.Count;
				}
				return 0;
			}
		}

		public DataTable ActivityFrequencyTable { get; set; }
	}
}
