using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Services.AiInvestigation
{
	/// <summary>
	/// Response payload listing generated reports. Each item carries the report name, title,
	/// recorded byte size and last modification time.
	/// </summary>
	/// <param name="Reports">Report entries.</param>
	public record AgentReportListResponse(
		[property: JsonPropertyName("reports")] List<AgentReportInfo> Reports);
}
