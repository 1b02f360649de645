using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Summary of Insights report execution for logging and diagnostics.
    /// </summary>
    public class InsightsExecutionSummary
    {
        /// <summary>
        /// Start time of Insights execution
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// End time of Insights execution
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Total execution duration in milliseconds
        /// </summary>
        public long TotalDurationMs { get; set; }

        /// <summary>
        /// Total sections processed
        /// </summary>
        public int TotalSections { get; set; }

        /// <summary>
        /// Sections generated successfully
        /// </summary>
        public int CompleteSections { get; set; }

        /// <summary>
        /// Sections with partial data
        /// </summary>
        public int PartialSections { get; set; }

        /// <summary>
        /// Sections skipped
        /// </summary>
        public int SkippedSections { get; set; }

        /// <summary>
        /// Sections with missing templates
        /// </summary>
        public int MissingTemplateSections { get; set; }

        /// <summary>
        /// Sections that failed with errors
        /// </summary>
        public int ErrorSections { get; set; }

        /// <summary>
        /// Total charts rendered
        /// </summary>
        public int TotalCharts { get; set; }

        /// <summary>
        /// Total block images captured
        /// </summary>
        public int TotalBlockImages { get; set; }

        /// <summary>
        /// Whether narratives were generated
        /// </summary>
        public bool NarrativesGenerated { get; set; }

        /// <summary>
        /// PDF size in bytes (if generated)
        /// </summary>
        public long PdfSizeBytes { get; set; }

        /// <summary>
        /// PowerPoint size in bytes (if generated)
        /// </summary>
        public long PowerPointSizeBytes { get; set; }

        /// <summary>
        /// User HTML report size in bytes
        /// </summary>
        public long UserHtmlSizeBytes { get; set; }

        /// <summary>
        /// Developer HTML report size in bytes
        /// </summary>
        public long DeveloperHtmlSizeBytes { get; set; }

        /// <summary>
        /// Create summary from report output
        /// </summary>
        public static InsightsExecutionSummary Create(
            List<InsightsSectionResult> sectionResults,
            InsightsReportOutput reportOutput,
            DateTime startTime,
            DateTime endTime)
        {
            // Counts come from section status, so a status outside these five is included in
            // TotalSections but in no category.
            return new InsightsExecutionSummary
            {
                StartTime = startTime,
                EndTime = endTime,
                TotalDurationMs = (long)(endTime - startTime).TotalMilliseconds,
                TotalSections = sectionResults.Count,
                CompleteSections = sectionResults.Count(s => s.Status == InsightsSectionStatus.Complete),
                PartialSections = sectionResults.Count(s => s.Status == InsightsSectionStatus.Partial),
                SkippedSections = sectionResults.Count(s => s.Status == InsightsSectionStatus.Skipped),
                MissingTemplateSections = sectionResults.Count(s => s.Status == InsightsSectionStatus.MissingTemplate),
                ErrorSections = sectionResults.Count(s => s.Status == InsightsSectionStatus.Error),
                TotalCharts = reportOutput.ChartCount,
                TotalBlockImages = reportOutput.BlockImageCount,
                NarrativesGenerated = reportOutput.NarrativesGenerated,
                PdfSizeBytes = reportOutput.PdfBytes?.Length ?? 0,
                PowerPointSizeBytes = reportOutput.PowerPointBytes?.Length ?? 0,
                UserHtmlSizeBytes = Encoding.UTF8.GetByteCount(reportOutput.UserHtml ?? string.Empty),
                DeveloperHtmlSizeBytes = Encoding.UTF8.GetByteCount(reportOutput.DeveloperHtml ?? string.Empty)
            };
        }
    }
}
