using System;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Manifest file containing metadata about an insights report run.
/// Serves as an index for the report artifacts.
/// </summary>
public class InsightsReportRunManifest
{
    /// <summary>
    /// The action ID for this report run
    /// </summary>
    public Guid ActionId { get; set; }

    /// <summary>
    /// The dataset name used for the report
    /// </summary>
    public string DatasetName { get; set; } = string.Empty;

    /// <summary>
    /// The dataset ID processed
    /// </summary>
    public Guid DatasetId { get; set; }

    /// <summary>
    /// The tenant ID
    /// </summary>
    public Guid TenantId { get; set; }

    /// <summary>
    /// The project ID
    /// </summary>
    public Guid ProjectId { get; set; }

    /// <summary>
    /// The project name for report header
    /// </summary>
    public string ProjectName { get; set; } = string.Empty;

    /// <summary>
    /// The investigation ID (optional)
    /// </summary>
    public Guid InvestigationId { get; set; }

    /// <summary>
    /// The investigation name for report header (optional)
    /// </summary>
    public string InvestigationName { get; set; } = string.Empty;

    /// <summary>
    /// When the report run started (UTC)
    /// </summary>
    public DateTime RunStartedAt { get; set; }

    /// <summary>
    /// When the report run completed (UTC)
    /// </summary>
    public DateTime? RunCompletedAt { get; set; }

    /// <summary>
    /// Total duration in milliseconds
    /// </summary>
    public long TotalDurationMs { get; set; }

    /// <summary>
    /// Version of the report generator
    /// </summary>
    public string Version { get; set; } = "1.0.0";

    /// <summary>
    /// Machine name where the report was generated
    /// </summary>
    public string MachineName { get; set; } = Environment.MachineName;

    /// <summary>
    /// Total number of sections in the report
    /// </summary>
    public int SectionCount { get; set; }

    /// <summary>
    /// Number of successful sections
    /// </summary>
    public int SuccessfulSectionCount { get; set; }

    /// <summary>
    /// Number of skipped sections
    /// </summary>
    public int SkippedSectionCount { get; set; }

    /// <summary>
    /// Number of sections missing templates
    /// </summary>
    public int MissingTemplateSectionCount { get; set; }

    /// <summary>
    /// Number of sections with errors
    /// </summary>
    public int ErrorSectionCount { get; set; }

    /// <summary>
    /// Whether PDF was generated
    /// </summary>
    public bool PdfGenerated { get; set; }

    /// <summary>
    /// Size of the PDF file in bytes
    /// </summary>
    public long PdfSizeBytes { get; set; }

    /// <summary>
    /// Whether email was sent
    /// </summary>
    public bool EmailSent { get; set; }

    /// <summary>
    /// Number of email recipients
    /// </summary>
    public int EmailRecipientCount { get; set; }
}
