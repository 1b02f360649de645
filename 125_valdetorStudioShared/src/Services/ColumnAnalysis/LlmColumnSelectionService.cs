using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>
	/// Asks the tenant's LLM which columns hold the case id, activity, timestamp and resource.
	/// Returns null when no LLM is available or its reply cannot be read; the caller then falls
	/// back to heuristics.
	/// </summary>
	public class LlmColumnSelectionService
	{
		private readonly ILogger<LlmColumnSelectionService> _logger;

		private const string SystemPrompt = @"You are a process mining expert. Given the columns of a CSV file (name and detected type) and sample rows, pick the column for each role:
- caseIdColumn: identifies one case (order, ticket, claim...)
- activityColumn: the name of the step performed (must be a String column)
- timestampColumn: when the step happened (must be a DateTime column)
- resourceColumn: who performed the step (optional, null if none)
Use exact column names from the list. Give each a confidence from 0 to 100.
Respond with JSON only (no markdown code blocks):
{ ""caseIdColumn"": """", ""caseIdConfidence"": 0, ""activityColumn"": """", ""activityConfidence"": 0, ""timestampColumn"": """", ""timestampConfidence"": 0, ""resourceColumn"": null, ""resourceConfidence"": 0 }";

		public LlmColumnSelectionService(ILogger<LlmColumnSelectionService> logger)
		{
			_logger = logger;
		}

		public async Task<ColumnSelectionResult> SelectColumnsAsync(
			List<DetectedColumn> columns,
			List<string[]> sampleRows,
			Guid tenantId,
			CancellationToken cancellationToken = default)
		{
			try
			{
				var prompt = new StringBuilder();
				prompt.AppendLine("Columns:");
				foreach (var column in columns)
				{
					prompt.AppendLine($"- {column.Name} ({column.DetectedType})");
				}
				prompt.AppendLine("Sample rows:");
				foreach (var row in sampleRows.Take(5))
				{
					prompt.AppendLine(string.Join(" | ", row));
				}

				var json = await ColumnAnalysisLlm.AskForJsonAsync(tenantId, SystemPrompt, prompt.ToString(), _logger, cancellationToken);
				if (json == null)
				{
					return null;
				}

				return JsonSerializer.Deserialize<ColumnSelectionResult>(json,
					new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "LLM column selection failed");
				return null;
			}
		}
	}
}
