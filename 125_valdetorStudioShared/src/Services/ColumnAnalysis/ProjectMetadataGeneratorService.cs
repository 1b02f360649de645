using System.IO;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>Name and description proposed for a new project, and whether the LLM wrote them.</summary>
	public class ProjectMetadataResult
	{
		public string ProjectName { get; set; }

		public string ProjectDescription { get; set; }

		/// <summary>0-100, on the same scale as the column confidences.</summary>
		public int Confidence { get; set; }

		public bool IsAiGenerated { get; set; }
	}

	/// <summary>
	/// Proposes a project name and description for an uploaded CSV: asks the LLM from the file
	/// name, the columns and the chosen roles; without an answer the name comes from the file name.
	/// </summary>
	public class ProjectMetadataGeneratorService
	{
		private readonly ILogger<ProjectMetadataGeneratorService> _logger;

		private const string SystemPrompt = @"You are a process mining expert naming a new project for an uploaded event log.
From the file name, the columns, the chosen case/activity/timestamp columns and the sample rows, propose a short project name (at most 60 characters) and a one or two sentence description of the process.
Respond with JSON only (no markdown code blocks):
{ ""projectName"": """", ""projectDescription"": """", ""confidence"": 0 }";

		public ProjectMetadataGeneratorService(ILogger<ProjectMetadataGeneratorService> logger)
		{
			_logger = logger;
		}

		public async Task<ProjectMetadataResult> GenerateMetadataAsync(
			string fileName,
			List<DetectedColumn> columns,
			List<string[]> sampleRows,
			ColumnSelectionResult selection,
			CancellationToken cancellationToken = default)
		{
			try
			{
				var prompt = new StringBuilder();
				prompt.AppendLine($"File name: {fileName}");
				prompt.AppendLine($"Columns: {string.Join(", ", columns.Select(c => $"{c.Name} ({c.DetectedType})"))}");
				prompt.AppendLine($"Case id: {selection?.CaseIdColumn}, activity: {selection?.ActivityColumn}, timestamp: {selection?.TimestampColumn}");
				foreach (var row in sampleRows.Take(5))
				{
					prompt.AppendLine(string.Join(" | ", row));
				}

				var json = await ColumnAnalysisLlm.AskForJsonAsync(Guid.Empty, SystemPrompt, prompt.ToString(), _logger, cancellationToken);
				var result = json == null ? null : JsonSerializer.Deserialize<ProjectMetadataResult>(json,
					new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
				if (!string.IsNullOrWhiteSpace(result?.ProjectName))
				{
					result.IsAiGenerated = true;
					return result;
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Project metadata from the LLM failed; naming the project from the file name");
			}

			var name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty).Replace('_', ' ').Replace('-', ' ').Trim();
			return new ProjectMetadataResult
			{
				ProjectName = name,
				ProjectDescription = $"Process mining project created from {fileName}.",
				Confidence = string.IsNullOrEmpty(name) ? 0 : 50,
				IsAiGenerated = false
			};
		}
	}
}
