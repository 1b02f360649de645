using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
	/// <summary>
	/// Entry for a single generated report.
	/// </summary>
	/// <param name="Name">Name of the report.</param>
	/// <param name="Filename">Human-readable title of the report.</param>
	/// <param name="SizeBytes">Recorded size in bytes.</param>
	/// <param name="Modified">Time of the last modification.</param>
	public record AgentReportInfo(
		[property: JsonPropertyName("name")] string Name,
		[property: JsonPropertyName("filename")] string Filename,
		[property: JsonPropertyName("size_bytes")] long SizeBytes,
		[property: JsonPropertyName("modified")] long Modified);
}
