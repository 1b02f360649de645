namespace valdetor.Api.Dto.GlobalLog
{
	/// <summary>
	/// One entry for the global log API (posted as JSON by GloblaLogClient.SendLog). The snake_case
	/// names are the JSON field names, like those of CoPilotEnvironmentInfo.
	/// </summary>
	public class GlobalLogRequest
	{
		public string? action { get; set; }

		public string? short_text { get; set; }

		public string? large_text { get; set; }

		public Guid? session_id { get; set; }

		public string? tenant_name { get; set; }

		public string? user_email { get; set; }

		public string? user_name { get; set; }

		public string? product_name { get; set; }

		public string? product_version { get; set; }

		public string? license_email { get; set; }

		public string? source_url { get; set; }

		public bool is_visible_error { get; set; }

		public Dictionary<string, string>? AdditionalParameters { get; set; }
	}
}
