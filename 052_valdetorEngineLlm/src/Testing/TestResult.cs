/*
 * Records one test's outcome with timing, the model's response, optional token counts, metadata
 * and advice, and derives Duration from StartTime and EndTime on each read.
 */
using System;

namespace valdetor.Engine.Llm.Testing
{
	/// <summary>
	/// Represents the result of a single test.
	/// </summary>
	public class TestResult
	{
		public string TestName { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public TestStatus Status { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public TimeSpan Duration => EndTime - StartTime;
		public string ErrorMessage { get; set; }
		public string ErrorDetails { get; set; }
		public string Response { get; set; }
		/// <summary>
		/// Nullable, so a result can tell absent usage from zero.
		/// </summary>
		public int? InputTokens { get; set; }
		public int? OutputTokens { get; set; }
		public int? TotalTokens { get; set; }
		public System.Collections.Generic.Dictionary<string, object> Metadata { get; set; }
		public string Recommendation { get; set; }
	}
}
