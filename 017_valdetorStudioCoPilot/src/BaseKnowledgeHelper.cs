using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using valdetor.DatabaseRepository.Implementation;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.CoPilot
{
	/// <summary>
	/// Helper class for base knowledge operations in CoPilot services.
	/// </summary>
	public class BaseKnowledgeHelper
	{
		/// <summary>
		/// Gets base knowledge by aggregating sections from all notebook executions.
		/// </summary>
		/// <param name="datasetId">The dataset ID to get base knowledge for</param>
		/// <param name="database">The database connection</param>
		/// <param name="logger">Optional logger for diagnostic output</param>
		/// <returns>Aggregated base knowledge from all notebooks</returns>
		public static async System.Threading.Tasks.Task<valdetor.Engine.Blocks.BaseKnowledge> GetBaseKnowledgeForDatasetAsync(
			Guid datasetId, ValdetorDatabase database, ILogger logger = null)
		{
			// Any exception, from the repository calls or from FromJson, ends in an empty
			// BaseKnowledge, so callers see the same result for a failure as for missing data.
			try
			{
				logger?.LogInformation("Loading base knowledge from database for dataset {DatasetId}", datasetId);

				// Get ALL notebook executions for this dataset's base knowledge investigation
				var investigation = database.Investigations.GetBaseKnowledgeInvestigation(datasetId);
				if (investigation == null)
				{
					logger?.LogError("CRITICAL: No base knowledge investigation found in database for dataset {DatasetId}", datasetId);
					return new valdetor.Engine.Blocks.BaseKnowledge();
				}

				var executions = await database.NotebookExecutions.GetBaseKnowledgeForInvestigationAsync(investigation.InvestigationId);

				// An investigation with no executions is treated like a missing one and returns
				// empty knowledge.
				if (!executions.Any())
				{
					logger?.LogError("CRITICAL: No base knowledge found in NotebookExecutions table for dataset {DatasetId}. " +
						"Project load may have failed to execute base knowledge notebooks.", datasetId);
					return new valdetor.Engine.Blocks.BaseKnowledge();
				}

				// Collect ALL sections from all notebooks
				var allSections = new List<valdetor.Engine.FilterAndCalculator.KnowledgeSegment>();

				foreach (var execution in executions)
				{
					var notebookId = execution.Item1; // notebookId (Guid)
					var resultsJson = execution.Item2; // resultsJson (string)

					var knowledge = valdetor.Engine.Blocks.BaseKnowledge.FromJson(resultsJson);

					// A notebook whose results give null or no sections is skipped with a warning;
					// the other notebooks still contribute.
					if (knowledge != null && knowledge.MessageSections != null)
					{
						// Sections are appended in execution order; identical sections from
						// different notebooks are kept twice, not merged.
						allSections.AddRange(knowledge.MessageSections);
						logger?.LogDebug("Loaded {Count} sections from notebook {NotebookId}",
							knowledge.SectionCount, notebookId);
					}
					else
					{
						logger?.LogWarning("Failed to deserialize base knowledge for notebook {NotebookId}", notebookId);
					}
				}

				logger?.LogInformation("Loaded {Count} base knowledge sections from database for dataset {DatasetId}",
					allSections.Count, datasetId);

				// Return ONE BaseKnowledge object containing ALL sections
				return new valdetor.Engine.Blocks.BaseKnowledge
				{
					MessageSections = allSections
				};
			}
			catch (Exception ex)
			{
				logger?.LogError(ex, "Error loading base knowledge from database for dataset {DatasetId}", datasetId);
				return new valdetor.Engine.Blocks.BaseKnowledge();
			}
		}

		/// <summary>
		/// Gets all embedded .mcl files from the CoPilot assembly that contain base knowledge.
		/// </summary>
		/// <returns>Array of MclFileContent entries for each embedded .mcl file</returns>
		public static MclFileContent[] GetEmbeddedMclFiles()
		{
			// Only resources embedded in the assembly that contains this helper are read.
			var assembly = Assembly.GetExecutingAssembly();
			ArgumentNullException.ThrowIfNull(assembly, nameof (assembly));
			var resourceNames = assembly.GetManifestResourceNames();
			var result = new List<MclFileContent>();

			foreach (var resourceName in resourceNames)
			{
				// Only process BaseKnowledge notebooks
				if (resourceName.EndsWith(".mcl") && resourceName.Contains("BaseKnowledge_Analysis"))
				{
					using var stream = assembly.GetManifestResourceStream(resourceName);
					if (stream != null)
					{
						using var reader = new StreamReader(stream);
						var content = reader.ReadToEnd();
						result.Add(new MclFileContent(resourceName, content));
					}
				}
			}

			// Returns an empty array when no resource matches.
			return result.ToArray();
		}
	}
}
