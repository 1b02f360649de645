/*
 * Builds an insights report from a list of section results as a fixed sequence of steps, each
 * switched on by a flag in the options, and returns every artifact in one InsightsReportOutput. A
 * single user-type HTML generator is shared across the narrative, chart and block-image steps, and
 * it later renders the user HTML. The PowerPoint step reads that generator's ExecutiveOverview and
 * ExtractedMetricsBySection. The optional steps catch their own exceptions and log a warning, so a
 * failed step leaves its output fields at their defaults and the remaining steps still run. Base
 * knowledge can also be written to disk as one indented JSON file per notebook in a timestamped
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Service for generating the final insights report
/// Orchestrates all report generation activities (charts, narratives, HTML, PDF)
/// </summary>
public class InsightsReportGenerationService
{
    /// <summary>
    /// The cancellation token reaches only the narrative, chart and block-image calls. The PDF,
    /// PowerPoint, HTML and disk-saving steps run without it. The user and developer HTML steps are
    /// not inside a try block, so an exception from either of them escapes this method and no
    /// output is returned.
    /// </summary>
    public async Task<InsightsReportOutput> GenerateReportAsync(
        List<InsightsSectionResult> sectionResults,
        InsightsReportOptions options,
        CancellationToken cancellationToken = default)
    {
        Log.Information($"[InsightsReportService] Starting report generation for {options.DatasetName}");
        Log.Information($"[InsightsReportService] Options: Charts={options.GenerateCharts}, Narratives={options.GenerateNarratives}, BlockImages={options.GenerateBlockImages}, PDF={options.GeneratePdf}, PPTX={options.GeneratePowerPoint}");

        // Initialize HTML report generators (User type and Developer type)
        var userGenerator = new InsightsHtmlReportGenerator(
            options.DatasetName,
            options.ProjectName,
            options.BaseUrl,
            DateTime.UtcNow,
            InsightsReportType.User,
            options.TenantId,
            options.UseFallbackExamples);

        // Both HTML strings start empty. Flags, counts, paths and byte arrays keep their default
        // values unless their step succeeds.
        var output = new InsightsReportOutput
        {
            UserHtml = string.Empty,
            DeveloperHtml = string.Empty
        };

        // Step 1: Save base knowledge to disk if requested
        if (options.SaveBaseKnowledge)
        {
            // If saving fails, BaseKnowledgeSaved stays false and BaseKnowledgePath stays unset,
            // and report generation continues.
            try
            {
                var baseKnowledgeDir = await SaveBaseKnowledgeAsync(sectionResults, options);
                output.BaseKnowledgeSaved = true;
                output.BaseKnowledgePath = baseKnowledgeDir;
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to save base knowledge: {ex.Message}");
            }
        }

        // Step 2: Generate LLM narratives if requested
        if (options.GenerateNarratives)
        {
            try
            {
                // The environment variable is read only when the option is null. An option set to
                // an empty string does not fall back, and the check below then skips narratives.
                var apiKey = options.OpenAiApiKey ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY");
                if (!string.IsNullOrEmpty(apiKey))
                {
                    Log.Information("[InsightsReportService] Generating LLM narratives...");

                    // Create LLM delegate that matches the expected signature
                    var llmClient = new SimpleOpenAiClient(apiKey, options.LlmModel);
                    var narrativeGenerator = new InsightsNarrativeGenerator(llmClient.SendAsync, options.LlmModel);
                    // The narrative generator must be attached before GenerateNarrativesAsync is
                    // called on the same instance. The developer and base-knowledge generators
                    // created later never get one.
                    userGenerator.SetNarrativeGenerator(narrativeGenerator);

                    await userGenerator.GenerateNarrativesAsync(sectionResults, cancellationToken);
                    output.NarrativesGenerated = true;
                    Log.Information("[InsightsReportService] Narratives generated successfully");
                }
                else
                {
                    Log.Warning("[InsightsReportService] OPENAI_API_KEY not set - skipping narratives");
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to generate narratives: {ex.Message}");
            }
        }

        // Step 3: Generate chart images if requested
        if (options.GenerateCharts)
        {
            try
            {
                Log.Information("[InsightsReportService] Generating chart images...");
                await userGenerator.GenerateChartsAsync(sectionResults, cancellationToken);
                // The count is read back from the section results after generation, and a section
                // with no chart group counts as zero. For example, sections holding 2 charts, no
                // charts object and 3 charts give 5.
                output.ChartCount = sectionResults.Sum(s => s.GetCharts()?.ChartImages?.Count ?? 0);
                Log.Information($"[InsightsReportService] Generated {output.ChartCount} charts");
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to generate charts: {ex.Message}");
            }
        }

        // Step 3.5: Generate block images (Process Map, Vertical Process Map, Roles, etc.)
        if (options.GenerateBlockImages && options.TenantId.HasValue && options.ProjectId.HasValue)
        {
            try
            {
                Log.Information("[InsightsReportService] Generating block images (Process Map, etc.)...");
                // This step runs only when both TenantId and ProjectId have values. If either is
                // missing while the flag is set, the else branch below logs a warning instead.
                await userGenerator.GenerateBlockImagesAsync(
                    sectionResults,
                    options.TenantId.Value,
                    options.ProjectId.Value,
                    cancellationToken);
                // Counted the same way as charts, but from each section's block-image group.
                output.BlockImageCount = sectionResults.Sum(s => s.GetBlockImages()?.ChartImages?.Count ?? 0);
                Log.Information($"[InsightsReportService] Generated {output.BlockImageCount} block images");
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to generate block images: {ex.Message}");
            }
        }
        else if (options.GenerateBlockImages)
        {
            Log.Warning("[InsightsReportService] GenerateBlockImages=true but TenantId/ProjectId not provided - skipping");
        }

        // Step 4: Generate HTML report (User version - friendly, no metadata)
        Log.Information("[InsightsReportService] Generating User HTML report...");
        // This runs after the narrative, chart and block-image steps so the user report can use
        // whatever they produced. It still runs when any of those steps failed.
        output.UserHtml = userGenerator.GenerateHtmlReport(sectionResults);

        // Step 4b: Generate Developer HTML report (includes metadata, template names, raw data)
        Log.Information("[InsightsReportService] Generating Developer HTML report...");
        // This is a separate generator instance with its own DateTime.UtcNow call, so its
        // timestamp can differ slightly from the user report's. Nothing that the narrative, chart
        // or block-image calls kept inside userGenerator is available to it.
        var developerGenerator = new InsightsHtmlReportGenerator(
            options.DatasetName,
            options.ProjectName,
            options.BaseUrl,
            DateTime.UtcNow,
            InsightsReportType.Developer,
            options.TenantId,
            options.UseFallbackExamples);
        output.DeveloperHtml = developerGenerator.GenerateHtmlReport(sectionResults);

        // Step 5: Generate PDF if requested (from User HTML - cleaner, no metadata)
        if (options.GeneratePdf)
        {
            try
            {
                Log.Information("[InsightsReportService] Generating PDF report...");
                // The PDF is rendered from the user HTML built above, so it matches the user
                // report rather than the developer one.
                output.PdfBytes = await InsightsHtmlReportGenerator.GeneratePdfAsync(output.UserHtml);
                // Integer division rounds the size down, so 1,500 bytes is logged as 1 KB.
                Log.Information($"[InsightsReportService] PDF generated: {output.PdfBytes.Length / 1024} KB");
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to generate PDF: {ex.Message}");
            }
        }

        // Step 6: Generate PowerPoint if requested
        if (options.GeneratePowerPoint)
        {
            try
            {
                Log.Information("[InsightsReportService] Generating PowerPoint report...");
                var pptBuilder = new InsightsPowerPointBuilder();
                // Takes its overview and extracted metrics from userGenerator as they stand after
                // all the earlier calls on that instance.
                output.PowerPointBytes = pptBuilder.Build(
                    sectionResults,
                    userGenerator.ExecutiveOverview,
                    options.DatasetName,
                    userGenerator.ExtractedMetricsBySection);
                var successfulSectionCount = sectionResults.Count(s => s.Status == InsightsSectionStatus.Complete);
                // The slide count in this message is computed here as the number of Complete
                // sections plus 3, not taken from the builder. For example, 5 complete sections
                // log 8 slides.
                Log.Information($"[InsightsReportService] PowerPoint generated: {output.PowerPointBytes.Length / 1024} KB, {successfulSectionCount + 3} slides");
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to generate PowerPoint: {ex.Message}");
            }
        }

        // Step 7: Generate Base Knowledge HTML report (data-focused: overview, script blocks, all notebook tables)
        if (options.GenerateBaseKnowledgeReport)
        {
            try
            {
                Log.Information("[InsightsReportService] Generating Base Knowledge report (data-focused, no LLM)...");
                // This third generator gets a null tenant and fallback examples turned off. No
                // narrative generator is attached to it.
                var baseKnowledgeGenerator = new InsightsHtmlReportGenerator(
                    options.DatasetName,
                    options.ProjectName,
                    options.BaseUrl,
                    DateTime.UtcNow,
                    InsightsReportType.BaseKnowledge,
                    null, // No TenantId needed for BaseKnowledge type
                    false); // No fallback examples for BaseKnowledge type

                output.BaseKnowledgeHtml = baseKnowledgeGenerator.GenerateHtmlReport(sectionResults);
                Log.Information($"[InsightsReportService] Base Knowledge HTML report generated");

                // Generate PDF from Base Knowledge HTML if PDF was requested
                if (options.GeneratePdf && !string.IsNullOrEmpty(output.BaseKnowledgeHtml))
                {
                    Log.Information("[InsightsReportService] Generating Base Knowledge PDF report...");
                    output.BaseKnowledgePdfBytes = await InsightsHtmlReportGenerator.GeneratePdfAsync(output.BaseKnowledgeHtml);
                    Log.Information($"[InsightsReportService] Base Knowledge PDF generated: {output.BaseKnowledgePdfBytes.Length / 1024} KB");
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[InsightsReportService] Failed to generate Base Knowledge report: {ex.Message}");
            }
        }

        Log.Information("[InsightsReportService] Report generation complete");
        return output;
    }

    /// <summary>
    /// Save all notebook base knowledge to disk for debugging/analysis
    /// </summary>
    private async Task<string> SaveBaseKnowledgeAsync(
        List<InsightsSectionResult> sectionResults,
        InsightsReportOptions options)
    {
        // Create timestamped subdirectory: datasetname_2026-01-20_143052
        var datasetNameSafe = string.Join("_", options.DatasetName.Split(System.IO.Path.GetInvalidFileNameChars()));
        // Uses local time, not UTC, with second precision. Two runs for the same dataset in the
        // same second resolve to the same folder; CreateDirectory accepts an existing folder, so
        // files with matching names are overwritten.
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
        // Each invalid file-name character in the dataset name is replaced by "_" through the
        // split and join above, so "a/b" becomes "a_b".
        var rootDir = System.IO.Path.Combine(options.BaseKnowledgeOutputDir, $"{datasetNameSafe}_{timestamp}");

        // Ensure base directory exists
        if (!System.IO.Directory.Exists(options.BaseKnowledgeOutputDir))
        {
            System.IO.Directory.CreateDirectory(options.BaseKnowledgeOutputDir);
        }

        // Create the timestamped run directory
        System.IO.Directory.CreateDirectory(rootDir);

        Log.Information($"[InsightsReportService] Saving base knowledge to: {rootDir}");

        // Only sections with Complete status are written. Sections with any other status produce
        // no folder.
        var completedSections = sectionResults.Where(s => s.Status == InsightsSectionStatus.Complete).ToList();
        Log.Information($"[InsightsReportService] Found {completedSections.Count} completed sections to save");

        foreach (var section in completedSections)
        {
            var sectionName = section.SectionName ?? "Unknown";

            // Create section subdirectory
            var sectionDir = System.IO.Path.Combine(rootDir, sectionName);
            System.IO.Directory.CreateDirectory(sectionDir);

            // Save each notebook result as a JSON file
            foreach (var notebook in section.NotebookResults)
            {
                // Falls back from TemplateName to Name to "Unknown". Two notebooks in one section
                // that resolve to the same file name write to the same path, and the later one
                // overwrites the earlier.
                var templateName = notebook.TemplateName ?? notebook.Name ?? "Unknown";
                var fileName = string.Join("_", templateName.Split(System.IO.Path.GetInvalidFileNameChars())) + ".json";
                var filePath = System.IO.Path.Combine(sectionDir, fileName);

                // Serializes the whole notebook result object as indented JSON, using a new
                // options instance for each notebook.
                var json = System.Text.Json.JsonSerializer.Serialize(notebook, new System.Text.Json.JsonSerializerOptions
                {
                    WriteIndented = true
                });

                await System.IO.File.WriteAllTextAsync(filePath, json);
                Log.Debug($"[InsightsReportService] Saved notebook: {filePath}");
            }
        }

        Log.Information($"[InsightsReportService] Saved base knowledge for {completedSections.Count} sections to: {rootDir}");

        // The caller stores this run folder path as BaseKnowledgePath.
        return rootDir;
    }
}
