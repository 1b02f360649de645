using System;

namespace valdetor.Engine.Llm.Testing
{
	/// <summary>
	/// Configuration options for basic model testing.
	/// </summary>
	public class BasicTestOptions
	{
		/// <summary>
		/// Whether to test basic connectivity.
		/// Default: true
		/// </summary>
		public bool TestBasicConnectivity { get; set; } = true;

		/// <summary>
		/// Whether to test temperature parameter.
		/// Default: true
		/// </summary>
		public bool TestTemperature { get; set; } = true;

		/// <summary>
		/// Whether to test TopP parameter.
		/// Default: false
		/// </summary>
		public bool TestTopP { get; set; } = false;

		/// <summary>
		/// Whether to test streaming responses.
		/// Default: false
		/// </summary>
		public bool TestStreaming { get; set; } = false;

		/// <summary>
		/// Whether to test MaxOutputTokens parameter.
		/// Default: false
		/// </summary>
		public bool TestMaxOutputTokens { get; set; } = false;

		/// <summary>
		/// Whether to test system messages.
		/// Default: true
		/// </summary>
		public bool TestSystemMessages { get; set; } = true;

		/// <summary>
		/// Whether to test JSON response mode.
		/// Default: false
		/// </summary>
		public bool TestJSONMode { get; set; } = false;

		/// <summary>
		/// Whether to test tool/function calling.
		/// Default: false
		/// </summary>
		public bool TestToolCalling { get; set; } = false;

		/// <summary>
		/// Whether to test vision/image support.
		/// Default: false
		/// </summary>
		public bool TestVision { get; set; } = false;

		/// <summary>
		/// Whether to test large context windows.
		/// Default: true
		/// </summary>
		public bool TestLargeContext { get; set; } = true;

		/// <summary>
		/// Size of large context to test (in characters).
		/// Default: 16,000 characters (~4,000 tokens).
		/// </summary>
		public int LargeContextSize { get; set; } = 16000;

		/// <summary>
		/// Timeout for each test.
		/// Default: 30 seconds.
		/// </summary>
		public TimeSpan TestTimeout { get; set; } = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Test temperature value to use.
		/// Default: 0.7
		/// </summary>
		public float TestTemperatureValue { get; set; } = 0.7f;

		/// <summary>
		/// Test max tokens value to use.
		/// Default: 200
		/// </summary>
		public int TestMaxTokensValue { get; set; } = 200;

		/// <summary>
		/// Maximum cost allowed in USD for all tests combined.
		/// If null, no limit is enforced.
		/// </summary>
		public decimal? MaxCostUSD { get; set; }

		/// <summary>
		/// Callback for progress updates during testing.
		/// </summary>
		public Action<string, string, int, int> OnProgress { get; set; }
	}
}
