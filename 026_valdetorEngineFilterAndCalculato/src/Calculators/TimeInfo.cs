using System;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	/// <summary>
	/// Case-timing summary of a log; the property setters are internal, so other assemblies can
	/// only read them.
	/// </summary>
	public class TimeInfo : CalculatorOutputBase
	{
		/// <summary>
		/// The start time of the earliest case.
		/// </summary>
		[JsonProperty]
		public DateTime StartTime { get; set; }

		/// <summary>
		/// The start time of the latest case.
		/// </summary>
		[JsonProperty]
		public DateTime EndTime { get; set; }

		/// <summary>
		/// The smallest case time as a value
		/// </summary>
		[JsonProperty]
		public System.TimeSpan SmallestCaseTime { get; internal set; }

		/// <summary>
		/// The largest case time as a value
		/// </summary>
		[JsonProperty]
		public System.TimeSpan LargestCaseTime { get; internal set; }

		/// <summary>
		/// The log time span as a value
		/// </summary>
		[JsonProperty]
		public System.TimeSpan LogTimeSpan { get; internal set; }

		/// <summary>
		/// The median case time as a value
		/// </summary>
		[JsonProperty]
		public System.TimeSpan MedianCaseTime { get; internal set; }

		/// <summary>
		/// The mean case time as a value
		/// </summary>
		[JsonProperty]
		public System.TimeSpan MeanCaseTime { get; internal set; }
	}
}
