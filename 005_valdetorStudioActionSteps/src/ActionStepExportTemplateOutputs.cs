using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using Newtonsoft.Json;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps
{
    /// <summary>
    /// Action step to export template outputs for a dataset.
    /// Runs all templates against the specified dataset using the configured user
    /// and outputs results to a JSON file.
    /// </summary>
    public class ActionStepExportTemplateOutputs : ActionStepBase
    {
        /// <summary>
        /// The dataset ID to run the templates against
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Path of the JSON output file (empty = temp folder)
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// User ID the templates are run as
        /// </summary>
        public Guid? CreatedByUserId { get; set; }

        /// <summary>
        /// Executes the template export action step.
        /// </summary>
        /// <param name="valdetorActionData">Data about the executing valdetor action</param>
        /// <param name="parameterJson">JSON string with execution parameters</param>
        /// <returns>Execution result with success status and output path</returns>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);
            var stopwatch = Stopwatch.StartNew();

            try
            {
                // Parse parameters
                if (string.IsNullOrWhiteSpace(parameterJson))
                {
                    return stepResult.AddError("parameterJson is required");
                }

                // Parameters use System.Text.Json while settings use Newtonsoft, so the two JSON
                // payloads are read by different serializers.
                var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);

                // Validate required parameters
                if (executionParameters?.DbConnectionString == null)
                {
                    return stepResult.AddError("DbConnectionString is required in ExecutionParameters");
                }

                if (executionParameters.TenantInfo == null)
                {
                    return stepResult.AddError("TenantInfo is required in ExecutionParameters");
                }

                // Guid.Empty is what an unset DatasetId deserializes to, so it counts as not
                // configured.
                if (DatasetId == Guid.Empty)
                {
                    return stepResult.AddError("DatasetId is required");
                }

                // Initialize database connection
                var database = new ValdetorDatabase(executionParameters.DbConnectionString);

                // Get project ID from action
                var action = database.Actions.Find(valdetorActionData.ActionId, true);
                // The project is taken from the owning action, so the templates run in that
                // action's project scope.
                if (action == null)
                {
                    return stepResult.AddError($"Could not find action with ID {valdetorActionData.ActionId}");
                }
                var projectId = action.ProjectId;

                SuperLogging.Log.Information($"[ExportTemplateOutputs] Starting export for project {projectId}, dataset {DatasetId}");

                // Create exporter and execute
                var exporter = new InsightsTemplateExporter(
                    database,
                    executionParameters.DbConnectionString,
                    executionParameters.TenantInfo.Name,
                    projectId,
                    DatasetId);
                // A null CreatedByUserId is passed through unchanged to the exporter.
                var result = await exporter.ExportAllTemplates(CreatedByUserId);

                // Save JSON output
                string outputPath = OutputPath;
                // Only null or empty falls back to the temp folder; a whitespace path is used as
                // given.
                if (string.IsNullOrEmpty(outputPath))
                {
                    // Default to temp folder with filename
                    outputPath = Path.Combine(Path.GetTempPath(), $"template_export_{DateTime.Now:yyyyMMdd_HHmmss}.json");
                }

                InsightsTemplateExporter.ExportToJson(result, outputPath);

                // Also save a simple summary text file
                var summaryPath = Path.ChangeExtension(outputPath, ".summary.txt");
                var summaryText = result.GenerateMetricSummary();
                // Written after the JSON, so a failure here leaves the JSON file in place but
                // reports the step as failed.
                File.WriteAllText(summaryPath, summaryText);

                // The reported time covers the export and both file writes but not the note
                // building below.
                stopwatch.Stop();

                // Set success result
                stepResult.Notes += $"=== Template Export Complete ===\n";
                stepResult.Notes += $"Templates processed: {result.TotalTemplateCount}\n";
                stepResult.Notes += $"Successful: {result.SuccessCount}\n";
                stepResult.Notes += $"Errors: {result.ErrorCount}\n";
                stepResult.Notes += $"Total time: {stopwatch.Elapsed.TotalSeconds:F1}s\n";
                stepResult.Notes += $"\nJSON Output: {outputPath}\n";
                stepResult.Notes += $"Summary Output: {summaryPath}\n";

                // Add statistics about what was found
                stepResult.Notes += $"\n=== Calculators Found ===\n";
                var calculatorCounts = new Dictionary<string, int>();
                // Only successful blocks of successful templates are counted; a null OperatorName
                // is grouped under "Unknown".
                foreach (var template in result.TemplateResults.Where(t => t.Success))
                {
                    foreach (var blockOutput in template.BlockOutputs.Where(b => b.Success))
                    {
                        var opName = blockOutput.OperatorName ?? "Unknown";
                        if (!calculatorCounts.ContainsKey(opName))
                            calculatorCounts[opName] = 0;
                        calculatorCounts[opName]++;
                    }
                }

                // Sorted by count, most frequent first; ties keep no guaranteed order.
                foreach (var kvp in calculatorCounts.OrderByDescending(c => c.Value))
                {
                    stepResult.Notes += $"  {kvp.Key}: {kvp.Value} blocks\n";
                }

                // List all key-value pairs found
                stepResult.Notes += $"\n=== Key-Value Outputs Found ===\n";
                foreach (var template in result.TemplateResults.Where(t => t.Success))
                {
                    // Blocks with null or empty key-value data are skipped, so templates with no
                    // such data add no heading.
                    foreach (var blockOutput in template.BlockOutputs.Where(b => b.Success && b.KeyValueData != null && b.KeyValueData.Count > 0))
                    {
                        stepResult.Notes += $"\n{template.TemplateName} -> {blockOutput.OperatorName} ({blockOutput.BlockTitle}):\n";
                        foreach (var kvp in blockOutput.KeyValueData)
                        {
                            stepResult.Notes += $"    \"{kvp.Key}\": {kvp.Value}\n";
                        }
                    }
                }

                SuperLogging.Log.Information($"[ExportTemplateOutputs] Completed: {result.SuccessCount}/{result.TotalTemplateCount} templates");

                // Return success (no output parameters - results are in the JSON file)
                return stepResult;
            }
            catch (Exception exception)
            {
                SuperLogging.Log.Error(exception, $"[ExportTemplateOutputs] Fatal error during export");
                return stepResult.AddError($"Fatal error: {exception.Message}");
            }
        }

        /// <summary>
        /// Gets the type of this action step.
        /// </summary>
        public override Type GetActionStepType()
        {
            return typeof(ActionStepExportTemplateOutputs);
        }

        /// <summary>
        /// Gets the name of this action step type.
        /// </summary>
        public override string GetActionStepTypeName()
        {
            return "ActionStepExportTemplateOutputs";
        }

        /// <summary>
        /// Loads the action step settings from JSON and populates properties.
        /// </summary>
        public override void LoadSettings(string jsonText)
        {
            // Fields absent from the JSON take the defaults of the throwaway instance, so
            // OutputPath becomes null and falls back to the temp folder.
            var settings = JsonConvert.DeserializeObject<ActionStepExportTemplateOutputs>(jsonText);

            if (settings != null)
            {
                DatasetId = settings.DatasetId;
                OutputPath = settings.OutputPath;
                CreatedByUserId = settings.CreatedByUserId;
            }
        }

        /// <summary>
        /// Serializes the current action step settings to JSON.
        /// </summary>
        public override string SaveSettings()
        {
            // Must list the same properties LoadSettings copies to round-trip settings.
            var settings = new
            {
                DatasetId,
                OutputPath,
                CreatedByUserId
            };
            return JsonConvert.SerializeObject(settings);
        }
    }
}
