using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using valdetor.Compress;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Manages the output directory structure for Insights Runner reports.
/// All report artifacts are saved here for debugging and review.
/// </summary>
public class InsightsReportOutputDirectory
{
    /// <summary>
    /// Root directory for all report outputs
    /// </summary>
    public const string RootDirectoryName = @"C:\ProgramData\valdetor\InsightsReport\Runs";

    /// <summary>
    /// Number of days to retain old report directories
    /// </summary>
    public const int RetentionDays = 30;

    /// <summary>
    /// Gets the full path to this output directory
    /// </summary>
    public string RootPath { get; }

    /// <summary>
    /// Gets the path to the report subdirectory (HTML, PDF, PowerPoint)
    /// </summary>
    public string ReportPath => Path.Combine(RootPath, "report");

    /// <summary>
    /// Gets the path to the charts subdirectory
    /// </summary>
    public string ChartsPath => Path.Combine(RootPath, "charts");

    /// <summary>
    /// Gets the path to the block images subdirectory (process maps, etc.)
    /// </summary>
    public string BlockImagesPath => Path.Combine(RootPath, "block_images");

    /// <summary>
    /// Gets the path to the base knowledge subdirectory
    /// </summary>
    public string BaseKnowledgePath => Path.Combine(RootPath, "base_knowledge");

    /// <summary>
    /// Gets the path to the metadata subdirectory
    /// </summary>
    public string MetadataPath => Path.Combine(RootPath, "metadata");

    /// <summary>
    /// Gets the directory name (not full path)
    /// </summary>
    public string DirectoryName { get; }

    /// <summary>
    /// Gets the action ID
    /// </summary>
    public Guid ActionId { get; }

    /// <summary>
    /// Gets the dataset name
    /// </summary>
    public string DatasetName { get; }

    /// <summary>
    /// Gets the creation timestamp
    /// </summary>
    public DateTime CreatedAt { get; }

    /// <summary>
    /// JSON serialization options for pretty-printed output
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    /// <summary>
    /// The folder name combines the sanitised dataset name, the action ID and the UTC timestamp,
    /// for example Sales_Data_&lt;guid&gt;_2025-03-01_091500. The action ID keeps the names apart
    /// even when two runs start in the same second.
    /// </summary>
    private InsightsReportOutputDirectory(Guid actionId, string datasetName, DateTime createdAt)
    {
        ActionId = actionId;
        DatasetName = datasetName;
        CreatedAt = createdAt;

        // Create directory name: {dataset}_{actionId}_{timestamp}
        var safeDatasetName = MakeSafeFileName(datasetName);
        var timestamp = createdAt.ToString("yyyy-MM-dd_HHmmss");
        DirectoryName = $"{safeDatasetName}_{actionId}_{timestamp}";

        RootPath = Path.Combine(RootDirectoryName, DirectoryName);
    }

    /// <summary>
    /// Creates a new output directory for an insights report run
    /// </summary>
    /// <param name="actionId">The action ID</param>
    /// <param name="datasetName">The dataset name</param>
    /// <returns>A new output directory instance</returns>
    public static InsightsReportOutputDirectory Create(Guid actionId, string datasetName)
    {
        return new InsightsReportOutputDirectory(actionId, datasetName, DateTime.UtcNow);
    }

    /// <summary>
    /// Creates the root directory and all subdirectories
    /// </summary>
    public void Initialize()
    {
        // Create root directory if it doesn't exist
        if (!Directory.Exists(RootDirectoryName))
        {
            Directory.CreateDirectory(RootDirectoryName);
            Log.Information($"[InsightsReportOutput] Created root directory: {RootDirectoryName}");
        }

        // Create this run's directory and subdirectories
        Directory.CreateDirectory(RootPath);
        Directory.CreateDirectory(ReportPath);
        Directory.CreateDirectory(ChartsPath);
        Directory.CreateDirectory(BlockImagesPath);
        Directory.CreateDirectory(BaseKnowledgePath);
        Directory.CreateDirectory(MetadataPath);

        Log.Information($"[InsightsReportOutput] Initialized output directory: {RootPath}");
    }

    /// <summary>
    /// Cleans up report directories older than the retention period
    /// </summary>
    public static void CleanupOldDirectories()
    {
        try
        {
            if (!Directory.Exists(RootDirectoryName))
                return;

            // The age check compares the folder's creation time in UTC against now minus
            // RetentionDays, so a folder created 31 days ago is removed and one created 29 days
            // ago is kept.
            var cutoffDate = DateTime.UtcNow.AddDays(-RetentionDays);
            var deletedCount = 0;

            var directories = Directory.GetDirectories(RootDirectoryName);

            foreach (var dir in directories)
            {
                // Each folder is deleted inside its own try, so a locked or in-use folder is
                // logged and skipped while the rest are still processed.
                try
                {
                    var dirInfo = new DirectoryInfo(dir);

                    // Use the directory creation time
                    var createTime = dirInfo.CreationTimeUtc;

                    // The decision uses the file system's creation time, not the timestamp in the
                    // folder name, so a folder that is copied or restored starts its 30 days
                    // again.
                    if (createTime < cutoffDate)
                    {
                        Directory.Delete(dir, recursive: true);
                        deletedCount++;
                        Log.Information($"[InsightsReportOutput] Deleted old run directory: {dir}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning($"[InsightsReportOutput] Failed to delete old directory {dir}: {ex.Message}");
                }
            }

            if (deletedCount > 0)
            {
                Log.Information($"[InsightsReportOutput] Cleanup complete: deleted {deletedCount} directories older than {RetentionDays} days");
            }
        }
        catch (Exception ex)
        {
            Log.Warning($"[InsightsReportOutput] Cleanup failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves the run manifest to the root of the output directory
    /// </summary>
    public void SaveManifest(InsightsReportRunManifest manifest)
    {
        var path = Path.Combine(RootPath, "manifest.json");
        var json = JsonSerializer.Serialize(manifest, JsonOptions);
        File.WriteAllText(path, json);
        Log.Debug($"[InsightsReportOutput] Saved manifest: {path}");
    }

    /// <summary>
    /// Saves the User HTML report
    /// </summary>
    public void SaveUserHtml(string html)
    {
        var path = Path.Combine(ReportPath, "user_report.html");
        File.WriteAllText(path, html);
        Log.Debug($"[InsightsReportOutput] Saved user HTML: {path}");
    }

    /// <summary>
    /// Saves the Developer HTML report
    /// </summary>
    public void SaveDeveloperHtml(string html)
    {
        var path = Path.Combine(ReportPath, "developer_report.html");
        File.WriteAllText(path, html);
        Log.Debug($"[InsightsReportOutput] Saved developer HTML: {path}");
    }

    /// <summary>
    /// Saves the PDF report
    /// </summary>
    public void SavePdf(byte[] pdfBytes)
    {
        var path = Path.Combine(ReportPath, "insights_report.pdf");
        File.WriteAllBytes(path, pdfBytes);
        Log.Debug($"[InsightsReportOutput] Saved PDF: {path} ({pdfBytes.Length} bytes)");
    }

    /// <summary>
    /// Saves the PowerPoint report
    /// </summary>
    public void SavePowerPoint(byte[] pptxBytes)
    {
        var path = Path.Combine(ReportPath, "insights_report.pptx");
        File.WriteAllBytes(path, pptxBytes);
        Log.Debug($"[InsightsReportOutput] Saved PowerPoint: {path} ({pptxBytes.Length} bytes)");
    }

    /// <summary>
    /// Saves a chart image (base64 encoded)
    /// </summary>
    public void SaveChartImage(string sectionName, int index, string base64Data)
    {
        var safeSectionName = MakeSafeFileName(sectionName);
        var fileName = $"chart_{safeSectionName}_{index}.png";
        var path = Path.Combine(ChartsPath, fileName);

        // Invalid base64 throws FormatException before any file is written. ExtractAndSaveImages
        // catches this per image.
        var imageBytes = Convert.FromBase64String(base64Data);
        File.WriteAllBytes(path, imageBytes);
        Log.Debug($"[InsightsReportOutput] Saved chart: {path}");
    }

    /// <summary>
    /// Saves a chart image from raw bytes
    /// </summary>
    public void SaveChartImageBytes(string sectionName, int index, byte[] imageBytes)
    {
        var safeSectionName = MakeSafeFileName(sectionName);
        var fileName = $"chart_{safeSectionName}_{index}.png";
        var path = Path.Combine(ChartsPath, fileName);

        File.WriteAllBytes(path, imageBytes);
        Log.Debug($"[InsightsReportOutput] Saved chart: {path}");
    }

    /// <summary>
    /// Saves a block visualization image (base64 encoded)
    /// </summary>
    public void SaveBlockImage(string sectionName, Guid blockId, string base64Data)
    {
        var safeSectionName = MakeSafeFileName(sectionName);
        // The file name includes the block ID, so several block images for the same section do not
        // overwrite one another.
        var fileName = $"block_{safeSectionName}_{blockId}.png";
        var path = Path.Combine(BlockImagesPath, fileName);

        var imageBytes = Convert.FromBase64String(base64Data);
        File.WriteAllBytes(path, imageBytes);
        Log.Debug($"[InsightsReportOutput] Saved block image: {path}");
    }

    /// <summary>
    /// Saves a block visualization image from raw bytes
    /// </summary>
    public void SaveBlockImageBytes(string sectionName, Guid blockId, byte[] imageBytes)
    {
        var safeSectionName = MakeSafeFileName(sectionName);
        var fileName = $"block_{safeSectionName}_{blockId}.png";
        var path = Path.Combine(BlockImagesPath, fileName);

        File.WriteAllBytes(path, imageBytes);
        Log.Debug($"[InsightsReportOutput] Saved block image: {path}");
    }

    /// <summary>
    /// Saves a block visualization image with a custom identifier (base64 encoded)
    /// </summary>
    public void SaveBlockImageByIdentifier(string sectionName, string identifier, string base64Data)
    {
        var safeSectionName = MakeSafeFileName(sectionName);
        // The identifier is sanitised like the section name, because a ChartId may contain
        // characters that are not valid in a file name.
        var safeIdentifier = MakeSafeFileName(identifier);
        var fileName = $"block_{safeSectionName}_{safeIdentifier}.png";
        var path = Path.Combine(BlockImagesPath, fileName);

        var imageBytes = Convert.FromBase64String(base64Data);
        File.WriteAllBytes(path, imageBytes);
        Log.Debug($"[InsightsReportOutput] Saved block image: {path}");
    }

    /// <summary>
    /// Saves section base knowledge as JSON
    /// </summary>
    public void SaveSectionBaseKnowledge(string sectionName, string templateName, object data)
    {
        var safeSectionName = MakeSafeFileName(sectionName);
        var sectionPath = Path.Combine(BaseKnowledgePath, safeSectionName);

        // Section folders are created on demand, because Initialize creates only the
        // base_knowledge folder itself.
        if (!Directory.Exists(sectionPath))
        {
            Directory.CreateDirectory(sectionPath);
        }

        var safeTemplateName = MakeSafeFileName(templateName);
        var fileName = $"{safeTemplateName}.json";
        var filePath = Path.Combine(sectionPath, fileName);

        var json = JsonSerializer.Serialize(data, JsonOptions);
        File.WriteAllText(filePath, json);
        Log.Debug($"[InsightsReportOutput] Saved base knowledge: {filePath}");
    }

    /// <summary>
    /// Saves section results as JSON
    /// </summary>
    public void SaveSectionResults(List<InsightsSectionResult> results)
    {
        var path = Path.Combine(MetadataPath, "section_results.json");
        var json = JsonSerializer.Serialize(results, JsonOptions);
        File.WriteAllText(path, json);
        Log.Debug($"[InsightsReportOutput] Saved section results: {path}");
    }

    /// <summary>
    /// Saves execution summary as JSON
    /// </summary>
    public void SaveExecutionSummary(InsightsExecutionSummary summary)
    {
        var path = Path.Combine(MetadataPath, "execution_summary.json");
        var json = JsonSerializer.Serialize(summary, JsonOptions);
        File.WriteAllText(path, json);
        Log.Debug($"[InsightsReportOutput] Saved execution summary: {path}");
    }

    /// <summary>
    /// Extracts and saves all images from section results
    /// </summary>
    public void ExtractAndSaveImages(List<InsightsSectionResult> sectionResults)
    {
        var chartCount = 0;
        var blockImageCount = 0;

        foreach (var section in sectionResults)
        {
            var sectionName = section.SectionName ?? "Unknown";

            // Save report charts
            var charts = section.GetCharts();
            if (charts?.ChartImages != null)
            {
                // The chart's list index becomes part of its file name, so skipped empty entries
                // leave gaps in the numbering instead of shifting later files.
                for (var i = 0; i < charts.ChartImages.Count; i++)
                {
                    var chart = charts.ChartImages[i];
                    if (!string.IsNullOrEmpty(chart.ImageBase64))
                    {
                        try
                        {
                            SaveChartImage(sectionName, i, chart.ImageBase64);
                            chartCount++;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning($"[InsightsReportOutput] Failed to save chart {sectionName}_{i}: {ex.Message}");
                        }
                    }
                }
            }

            // Save block images
            var blockImages = section.GetBlockImages();
            if (blockImages?.ChartImages != null)
            {
                for (var i = 0; i < blockImages.ChartImages.Count; i++)
                {
                    var blockImage = blockImages.ChartImages[i];
                    if (!string.IsNullOrEmpty(blockImage.ImageBase64))
                    {
                        try
                        {
                            // Use ChartId if available, otherwise use index
                            var identifier = !string.IsNullOrEmpty(blockImage.ChartId)
                                ? blockImage.ChartId
                                : i.ToString();
                            SaveBlockImageByIdentifier(sectionName, identifier, blockImage.ImageBase64);
                            blockImageCount++;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning($"[InsightsReportOutput] Failed to save block image {sectionName}_{i}: {ex.Message}");
                        }
                    }
                }
            }
        }

        if (chartCount > 0 || blockImageCount > 0)
        {
            Log.Information($"[InsightsReportOutput] Extracted {chartCount} charts and {blockImageCount} block images");
        }
    }

    /// <summary>
    /// Extracts and saves base knowledge from deserialized section results
    /// </summary>
    public void ExtractAndSaveBaseKnowledge(List<InsightsSectionResult> sectionResults)
    {
        var savedCount = 0;

        // InsightsNotebookResult objects are already the structured base knowledge
        foreach (var section in sectionResults.Where(s => s.Status == InsightsSectionStatus.Complete))
        {
            var sectionName = section.SectionName ?? "Unknown";

            foreach (var notebook in section.NotebookResults)
            {
                var templateName = notebook.TemplateName ?? notebook.Name ?? "Unknown";
                try
                {
                    SaveSectionBaseKnowledge(sectionName, templateName, notebook);
                    savedCount++;
                }
                catch (Exception ex)
                {
                    Log.Warning($"[InsightsReportOutput] Failed to save base knowledge {sectionName}/{templateName}: {ex.Message}");
                }
            }
        }

        if (savedCount > 0)
        {
            Log.Information($"[InsightsReportOutput] Saved {savedCount} base knowledge files");
        }
    }

    /// <summary>
    /// Saves all report outputs to the directory
    /// </summary>
    public void SaveAllOutputs(
        InsightsReportOutput reportOutput,
        List<InsightsSectionResult> sectionResults,
        InsightsReportRunManifest manifest,
        InsightsExecutionSummary summary)
    {
        // Save reports
        if (!string.IsNullOrEmpty(reportOutput.UserHtml))
        {
            SaveUserHtml(reportOutput.UserHtml);
        }

        if (!string.IsNullOrEmpty(reportOutput.DeveloperHtml))
        {
            SaveDeveloperHtml(reportOutput.DeveloperHtml);
        }

        // A null or empty PDF or PowerPoint means the step failed or was not requested, so no file
        // is written.
        if (reportOutput.PdfBytes != null && reportOutput.PdfBytes.Length > 0)
        {
            SavePdf(reportOutput.PdfBytes);
        }

        if (reportOutput.PowerPointBytes != null && reportOutput.PowerPointBytes.Length > 0)
        {
            SavePowerPoint(reportOutput.PowerPointBytes);
        }

        // Save images from section results
        ExtractAndSaveImages(sectionResults);

        // Save base knowledge from section results
        ExtractAndSaveBaseKnowledge(sectionResults);

        // Save metadata
        SaveSectionResults(sectionResults);
        // Metadata is written last and the manifest last of all, so a manifest in a folder
        // indicates the earlier saves finished. Any exception in the metadata writes propagates to
        // the caller.
        SaveExecutionSummary(summary);
        SaveManifest(manifest);

        Log.Information($"[InsightsReportOutput] All outputs saved to: {RootPath}");
    }

    /// <summary>
    /// Creates a ZIP archive of the entire output directory
    /// </summary>
    /// <returns>The ZIP file as a byte array</returns>
    public byte[] CreateZipPackage()
    {
        Log.Information($"[InsightsReportOutput] Creating ZIP package from: {RootPath}");

        // Everything currently in RootPath goes into the zip, so it should be called after
        // SaveAllOutputs.
        var zipBytes = CompressionHelper.CompressDirectory(RootPath);

        Log.Information($"[InsightsReportOutput] ZIP package created: {zipBytes.Length:N0} bytes");

        return zipBytes;
    }

    /// <summary>
    /// Makes a filename safe by removing/replacing invalid characters
    /// </summary>
    private static string MakeSafeFileName(string name)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        // Each invalid file-name character becomes an underscore, and spaces are replaced too, so
        // "Q1 Sales/EU" becomes "Q1_Sales_EU". A null name throws.
        var safeName = string.Join("_", name.Split(invalidChars));
        return safeName.Replace(" ", "_");
    }
}
