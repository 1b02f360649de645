/*
 * Builds a troubleshooting zip in memory and returns its bytes. CreatePackageAsync first writes
 * four entries every time: the problem text, context metadata, conversation and agent log. It then
 * adds optional sections chosen by PackageOptions, but only where PackageContext holds the id each
 * one needs. Each optional section catches its own exceptions, logs them, and writes an ERROR.txt
 * in its folder instead, so one failed export still yields a package.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using valdetor.SolutionIO.MCL;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.AutomatedActions;

namespace valdetor.Studio.Shared.Services
{
	public class TroubleshootingPackageService
	{
		/// <summary>
		/// Database access shared by the notebook export, the action lookup and the dataset lookup.
		/// </summary>
		private readonly ValdetorDbService _dbService;
		private readonly Microsoft.Extensions.Logging.ILogger<TroubleshootingPackageService> _logger;

		public TroubleshootingPackageService(
			ValdetorDbService dbService,
			Microsoft.Extensions.Logging.ILogger<TroubleshootingPackageService> logger)
		{
			_dbService = dbService;
			_logger = logger;
		}

		public async Task<byte[]> CreatePackageAsync(PackageOptions options, PackageContext context)
		{
			_logger.LogInformation(
				"Creating troubleshooting package for teammate: {TeammateId}",
				context.TeammateId);

			using var memoryStream = new MemoryStream();
			// leaveOpen is true so memoryStream survives the archive's disposal. Disposing the
			// archive at the end of this block writes the zip's central directory, so the bytes
			// must be read only after the block closes.
			using (var archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
			{
				// Always include problem description
				AddProblemDescription(archive, options.ProblemDescription);

				// Always include context metadata
				AddContextMetadata(archive, context);

				// Always include conversation
				AddConversation(archive, context.Messages);

				// Always include agent log
				AddAgentLog(archive, context.LogEntries);

				// Conditional: Analysis notebook
				if (options.IncludeAnalysis)
				{
					// Requesting analysis without a notebook id adds nothing at all, not even an
					// error file.
					if (context.AnalysisNotebookId.HasValue)
					{
						await AddAnalysisMzlAsync(archive, context.AnalysisNotebookId.Value);
					}
				}

				// Conditional: Enrichment
				if (options.IncludeEnrichment)
				{
					if (context.EnrichmentId.HasValue)
					{
						await AddEnrichmentMzlAsync(archive, context.EnrichmentId.Value);
					}
				}

				// Conditional: Actions
				if (options.IncludeActions)
				{
					// Runs whenever actions are requested; ProjectId is not checked here for
					// Guid.Empty.
					await AddActionsJsonAsync(archive, context.ProjectId);
				}

				// Conditional: Dataset
				if (options.IncludeDataset && context.DatasetId != Guid.Empty)
				{
					await AddDatasetAsync(archive, context.DatasetId, context.TenantId, context.DatasetName);
				}
			}

			_logger.LogInformation("Troubleshooting package created successfully");
			// The archive is already disposed at this point, so the returned bytes form a complete
			// zip.
			return memoryStream.ToArray();
		}

		/// <summary>
		/// The id is inserted as given and the time is UTC; teammate "abc" yields
		/// "troubleshooting-abc-" followed by the yyyyMMdd-HHmmss stamp and ".zip".
		/// </summary>
		public static string GetPackageFileName(string teammateId)
		{
			var timestamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
			return $"troubleshooting-{teammateId}-{timestamp}.zip";
		}

		private void AddProblemDescription(System.IO.Compression.ZipArchive archive, string problemDescription)
		{
			// In Create mode only one entry may be open at a time. The using declarations close
			// this entry's stream when the method returns, before the next entry is created.
			var entry = archive.CreateEntry("PROBLEM_DESCRIPTION.txt");
			using var stream = entry.Open();
			// StreamWriter with Encoding.UTF8 writes a byte-order mark at the start of each entry.
			using var writer = new StreamWriter(stream, Encoding.UTF8);
			writer.Write(problemDescription);
		}

		private void AddContextMetadata(System.IO.Compression.ZipArchive archive, PackageContext context)
		{
			// Property names of this anonymous object become the JSON keys. Null message or log
			// lists are reported as count 0 rather than failing.
			var metadata = new
			{
				generatedAt = DateTime.UtcNow.ToString("o"),
				teammateId = context.TeammateId,
				datasetName = context.DatasetName,
				datasetId = context.DatasetId.ToString(),
				projectId = context.ProjectId.ToString(),
				tenantId = context.TenantId.ToString(),
				conversationMessageCount = context.Messages?.Count ?? 0,
				agentLogEntryCount = context.LogEntries?.Count ?? 0,
				applicationVersion = GetApplicationVersion()
			};

			var entry = archive.CreateEntry("CONTEXT.json");
			using var stream = entry.Open();
			using var writer = new StreamWriter(stream, Encoding.UTF8);
			writer.Write(JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true }));
		}

		private void AddConversation(System.IO.Compression.ZipArchive archive, List<ConversationMessage> messages)
		{
			// Null messages become an empty list, so the JSON always holds a "messages" array. The
			// cast to object lets both branches of ?? share one type. Timestamps use the
			// round-trip "o" format.
			var messageList = messages?.Select(m => new
			{
				id = m.Id,
				role = m.Role,
				content = m.Content,
				agentName = m.AgentName,
				timestamp = m.Timestamp.ToString("o"),
				isError = m.IsError
			}).ToList() ?? (object)new List<object>();

			var conversation = new { messages = messageList };
			var json = JsonSerializer.Serialize(conversation, new JsonSerializerOptions { WriteIndented = true });

			var entry = archive.CreateEntry("CONVERSATION.json");
			using var stream = entry.Open();
			using var writer = new StreamWriter(stream, Encoding.UTF8);
			writer.Write(json);
		}

		private void AddAgentLog(System.IO.Compression.ZipArchive archive, List<LogEntryData> logEntries)
		{
			var sb = new StringBuilder();

			// Null and empty lists both produce a placeholder line, so the file is never blank.
			if (logEntries == null || logEntries.Count == 0)
			{
				sb.AppendLine("(No agent log entries)");
			}
			else
			{
				foreach (var entry in logEntries)
				{
					// Category "Info", agent "Planner" and message "Started" give "[timestamp]
					// [Info] Planner: Started". Without an agent name the line is "[timestamp]
					// [Info] Started". The timestamp carries no zone marker.
					var agentPrefix = string.IsNullOrEmpty(entry.AgentName) ? "" : $" {entry.AgentName}:";
					sb.AppendLine($"[{entry.Timestamp:yyyy-MM-dd HH:mm:ss}] [{entry.Category}]{agentPrefix} {entry.Message}");
				}
			}

			var archiveEntry = archive.CreateEntry("AGENT_LOG.txt");
			using var stream = archiveEntry.Open();
			using var writer = new StreamWriter(stream, Encoding.UTF8);
			writer.Write(sb.ToString());
		}

		private async Task AddAnalysisMzlAsync(System.IO.Compression.ZipArchive archive, Guid notebookId)
		{
			try
			{
				// The notebook is serialized from the database synchronously; only the entry write
				// is awaited.
				var writer = new MclNotebookWriter(_dbService.Database);
				var mclJson = writer.CreateNotebookMclJson(notebookId);

				var entry = archive.CreateEntry("analysis/notebook.mzl");
				using var stream = entry.Open();
				using var streamWriter = new StreamWriter(stream, Encoding.UTF8);
				await streamWriter.WriteAsync(mclJson);

				_logger.LogInformation("Added analysis notebook MZL to package: {NotebookId}", notebookId);
			}
			catch (Exception ex)
			{
				// The try block's using declarations dispose the entry stream before this catch
				// runs. Because of that, creating ERROR.txt does not clash with an open entry. A
				// partly written notebook.mzl may still remain beside it.
				_logger.LogError(ex, "Failed to add analysis notebook MZL to package: {NotebookId}", notebookId);

				// Add error file instead of failing entire package
				var errorEntry = archive.CreateEntry("analysis/ERROR.txt");
				using var stream = errorEntry.Open();
				using var writer = new StreamWriter(stream, Encoding.UTF8);
				await writer.WriteAsync($"Failed to export analysis notebook: {ex.Message}");
			}
		}

		private async Task AddEnrichmentMzlAsync(System.IO.Compression.ZipArchive archive, Guid enrichmentId)
		{
			try
			{
				var writer = new MclEnrichmentWriter();
				var mclJson = writer.CreateEnrichmentMclJson(enrichmentId);

				var entry = archive.CreateEntry("enrichment/enrichment.mzl");
				using var stream = entry.Open();
				using var streamWriter = new StreamWriter(stream, Encoding.UTF8);
				await streamWriter.WriteAsync(mclJson);

				_logger.LogInformation("Added enrichment MZL to package: {EnrichmentId}", enrichmentId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to add enrichment MZL to package: {EnrichmentId}", enrichmentId);

				// Add error file instead of failing entire package
				var errorEntry = archive.CreateEntry("enrichment/ERROR.txt");
				using var stream = errorEntry.Open();
				using var writer = new StreamWriter(stream, Encoding.UTF8);
				await writer.WriteAsync($"Failed to export enrichment: {ex.Message}");
			}
		}

		private async Task AddActionsJsonAsync(System.IO.Compression.ZipArchive archive, Guid projectId)
		{
			try
			{
				// Export all actions for this project (including teammate actions)
				var actionService = new ActionDomainService(_dbService);
				// The result is an array; its Length is logged below.
				var actions = actionService.GetActionsForProject(projectId);

				var json = JsonSerializer.Serialize(actions, new JsonSerializerOptions { WriteIndented = true });

				var entry = archive.CreateEntry("actions/actions.json");
				using var stream = entry.Open();
				using var writer = new StreamWriter(stream, Encoding.UTF8);
				await writer.WriteAsync(json);

				_logger.LogInformation("Added {Count} actions to package for project: {ProjectId}", actions.Length, projectId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to add actions JSON to package: {ProjectId}", projectId);

				// Add error file instead of failing entire package
				var errorEntry = archive.CreateEntry("actions/ERROR.txt");
				using var stream = errorEntry.Open();
				using var writer = new StreamWriter(stream, Encoding.UTF8);
				await writer.WriteAsync($"Failed to export actions: {ex.Message}");
			}
		}

		private async Task AddDatasetAsync(System.IO.Compression.ZipArchive archive, Guid datasetId, Guid tenantId, string datasetName)
		{
			try
			{
				// Get dataset info for metadata
				var dataset = _dbService.Database.Datasets.FindById(datasetId);
				// A missing dataset is turned into an exception so that the catch writes
				// dataset/ERROR.txt with "Dataset not found" and the id.
				if (dataset == null)
				{
					throw new InvalidOperationException($"Dataset not found: {datasetId}");
				}

				// Only dataset metadata is added; the dataset contents are not exported
				var metadata = new
				{
					datasetId = dataset.DatasetId.ToString(),
					datasetName = dataset.DatasetName,
					originalFileName = dataset.OriginalFileName,
					dateCreated = dataset.DateCreated.ToString("o"),
					note = "Full dataset export is not available in troubleshooting package. Contact support if dataset data is needed for debugging."
				};

				var json = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });

				var entry = archive.CreateEntry("dataset/dataset_info.json");
				using var stream = entry.Open();
				using var writer = new StreamWriter(stream, Encoding.UTF8);
				await writer.WriteAsync(json);

				_logger.LogInformation("Added dataset info to package: {DatasetId} ({DatasetName})", datasetId, dataset.DatasetName);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to add dataset to package: {DatasetId}", datasetId);

				// Add error file instead of failing entire package
				var errorEntry = archive.CreateEntry("dataset/ERROR.txt");
				using var stream = errorEntry.Open();
				using var writer = new StreamWriter(stream, Encoding.UTF8);
				await writer.WriteAsync($"Failed to export dataset: {ex.Message}");
			}
		}

		/// <summary>
		/// Reads the version of the assembly that holds this service. A null version or any
		/// exception gives "Unknown", so building the metadata never fails on it.
		/// </summary>
		private static string GetApplicationVersion()
		{
			try
			{
				var assembly = typeof(TroubleshootingPackageService).Assembly;
				return assembly.GetName().Version?.ToString() ?? "Unknown";
			}
			catch
			{
				return "Unknown";
			}
		}
	}
}
