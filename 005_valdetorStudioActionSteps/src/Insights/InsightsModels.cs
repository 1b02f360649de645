using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// The result of one report section: the notebooks run for it with their block results, the key
    /// figures, and the narrative, charts and block images stored as JSON (see Get/Set pairs).
    /// </summary>
    public class InsightsSectionResult
    {
        public InsightsSectionType SectionType { get; set; }

        public string SectionName { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public InsightsSectionStatus Status { get; set; }

        public string? ErrorMessage { get; set; }

        public Guid InvestigationId { get; set; }

        public string InvestigationName { get; set; } = string.Empty;

        public DateTime GeneratedDate { get; set; } = DateTime.UtcNow;

        public long TotalExecutionDurationMs { get; set; }

        public List<InsightsNotebookResult> NotebookResults { get; set; } = new();

        /// <summary>
        /// Headline figures of the section by name (e.g. "Start", "End").
        /// </summary>
        public Dictionary<string, object?> KeyMetrics { get; set; } = new();

        public string? NarrativeJson { get; set; }

        public string? ChartsJson { get; set; }

        public string? BlockImagesJson { get; set; }

        public SectionNarrative? GetNarrative() => string.IsNullOrEmpty(NarrativeJson) ? null : SectionNarrative.FromJson(NarrativeJson);

        public void SetNarrative(SectionNarrative? narrative) => NarrativeJson = narrative?.ToJson();

        public SectionCharts? GetCharts() => string.IsNullOrEmpty(ChartsJson) ? null : SectionCharts.FromJson(ChartsJson);

        public void SetCharts(SectionCharts? charts) => ChartsJson = charts?.ToJson();

        public SectionCharts? GetBlockImages() => string.IsNullOrEmpty(BlockImagesJson) ? null : SectionCharts.FromJson(BlockImagesJson);

        public void SetBlockImages(SectionCharts? images) => BlockImagesJson = images?.ToJson();

        /// <summary>
        /// Reads a result as the report step stores it (Newtonsoft.Json); null for blank or unreadable JSON.
        /// </summary>
        public static InsightsSectionResult? FromJson(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<InsightsSectionResult>(json);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        public static InsightsSectionResult CreateSkipped(InsightsSectionDefinition section, Guid investigationId, string investigationName, string reason)
        {
            return new InsightsSectionResult
            {
                SectionType = section.SectionType,
                SectionName = section.Name,
                DisplayName = section.DisplayName,
                InvestigationId = investigationId,
                InvestigationName = investigationName,
                Status = InsightsSectionStatus.Skipped,
                ErrorMessage = reason
            };
        }

        public static InsightsSectionResult CreateMissingTemplate(InsightsSectionDefinition section, Guid investigationId, string investigationName)
        {
            return new InsightsSectionResult
            {
                SectionType = section.SectionType,
                SectionName = section.Name,
                DisplayName = section.DisplayName,
                InvestigationId = investigationId,
                InvestigationName = investigationName,
                Status = InsightsSectionStatus.MissingTemplate,
                ErrorMessage = $"No notebook template found for section {section.DisplayName}: {string.Join(", ", section.TemplateNames)}"
            };
        }
    }

    /// <summary>
    /// A section of the insights report as the report step knows it: its type and names, the
    /// notebook templates that compute it, and its place in the report.
    /// </summary>
    public class InsightsSectionDefinition
    {
        public InsightsSectionType SectionType { get; set; }

        public string Name { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public List<string> TemplateNames { get; set; } = new();

        public int SortOrder { get; set; }

        /// <summary>
        /// Why the section is left out of this run (e.g. no resource column), when it is.
        /// </summary>
        public string? RuntimeSkipReason { get; set; }

        /// <summary>
        /// The section is left out of this run (and reported as skipped).
        /// </summary>
        public bool RuntimeSkipped { get; set; }

        public bool ShouldProcess => !RuntimeSkipped;

        /// <summary>
        /// The sections that need the dataset's Resource column.
        /// </summary>
        private static readonly InsightsSectionType[] ResourceSections = { InsightsSectionType.ResourcePerformance };

        /// <summary>
        /// Every section of the report, one per section type, in report order. Only "Process Overview"
        /// has a known notebook template; the others have none configured, which the report step
        /// handles with an empty notebook and a missing-template result.
        /// </summary>
        public static InsightsSectionDefinition[] GetAllSections() => new[]
        {
            Define(InsightsSectionType.EventLogQuality, "Event Log Quality", "Completeness and consistency of the event log: cases, events, time span and duplicates."),
            Define(InsightsSectionType.ProcessOverview, "Process Overview", "The shape of the process: activities, events per case and throughput.", "Process Overview"),
            Define(InsightsSectionType.AttributeAnalysis, "Attribute Analysis", "How activities and case attributes are distributed."),
            Define(InsightsSectionType.BottleneckAnalysis, "Bottleneck Analysis", "Where cases wait longest between activities."),
            Define(InsightsSectionType.CaseDuration, "Case Duration", "How long cases take from start to end and how that spreads."),
            Define(InsightsSectionType.VariantAnalysis, "Variant Analysis", "The paths cases take through the process and how concentrated they are."),
            Define(InsightsSectionType.RootCauseAnalysis, "Root Cause Analysis", "What drives long or reworked cases."),
            Define(InsightsSectionType.ConformanceChecking, "Conformance Checking", "How far cases follow the expected path."),
            Define(InsightsSectionType.ResourcePerformance, "Resource Performance", "Workload and speed of the resources that perform the activities."),
            Define(InsightsSectionType.CycleTime, "Cycle Time", "Time spent in and between activities."),
            Define(InsightsSectionType.ReworkAndLoops, "Rework and Loops", "Activities repeated within a case."),
            Define(InsightsSectionType.TrendAnalysis, "Trend Analysis", "How volume and duration change over time."),
        };

        /// <summary>
        /// The sections for a run on a dataset: all of them, with those that need a Resource column
        /// marked as skipped (with the reason) when the dataset has none.
        /// </summary>
        public static InsightsSectionDefinition[] GetEnabledSections(bool hasResource)
        {
            var sections = GetAllSections();
            if (!hasResource)
            {
                foreach (var section in sections.Where(s => ResourceSections.Contains(s.SectionType)))
                {
                    section.RuntimeSkipped = true;
                    section.RuntimeSkipReason = "Resource column not configured";
                }
            }

            return sections;
        }

        private static InsightsSectionDefinition Define(InsightsSectionType type, string displayName, string description, params string[] templateNames) => new()
        {
            SectionType = type,
            Name = type.ToString(),
            DisplayName = displayName,
            Description = description,
            TemplateNames = templateNames.ToList(),
            SortOrder = (int)type
        };
    }

    /// <summary>
    /// One notebook run for a section and the results of its blocks.
    /// </summary>
    public class InsightsNotebookResult
    {
        public Guid NotebookId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string TemplateName { get; set; } = string.Empty;

        public bool CreatedFromTemplate { get; set; }

        public bool Success { get; set; }

        public string? ErrorMessage { get; set; }

        public long ExecutionDurationMs { get; set; }

        public List<InsightsBlockResult> BlockResults { get; set; } = new();
    }

    /// <summary>
    /// What one calculator block gave: a single value, named statistics (TableData) or table rows
    /// (column name to value).
    /// </summary>
    public class InsightsBlockResult
    {
        public Guid BlockId { get; set; }

        public string Title { get; set; } = string.Empty;

        public string? OperatorName { get; set; }

        public bool Success { get; set; }

        public string? ErrorMessage { get; set; }

        public object? SingleValue { get; set; }

        public int TableCount { get; set; }

        public int? FirstTableRowCount { get; set; }

        public Dictionary<string, object?>? TableData { get; set; }

        public List<Dictionary<string, object?>>? TableRows { get; set; }
    }

    /// <summary>
    /// The specification of one report section, read from its JSON file.
    /// </summary>
    public class InsightsSectionSpec
    {
        public int SectionNumber { get; set; }

        public string SectionType { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string BusinessContext { get; set; } = string.Empty;

        public bool Enabled { get; set; } = true;

        public List<MetricSpec> Metrics { get; set; } = new();

        public InterpretationGuide? InterpretationGuide { get; set; }
    }

    /// <summary>
    /// How to read a section's figures: signs that things are good, worth a look, or critical.
    /// </summary>
    public class InterpretationGuide
    {
        public List<string> GoodIndicators { get; set; } = new();

        public List<string> WarningIndicators { get; set; } = new();

        public List<string> CriticalIndicators { get; set; } = new();
    }

    /// <summary>
    /// One metric a section shows: what it is, how it is typed and formatted, and where it comes from.
    /// </summary>
    public class MetricSpec
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Category { get; set; } = string.Empty;

        /// <summary>
        /// "integer", "decimal", "percentage", "duration", "date", "string", "table", ...
        /// </summary>
        public string DataType { get; set; } = "string";

        public string? DisplayFormat { get; set; }

        public bool Required { get; set; }

        public string BusinessMeaning { get; set; } = string.Empty;

        /// <summary>
        /// A sample value shown when the metric cannot be computed and fallback examples are on.
        /// </summary>
        public object? Example { get; set; }

        public MetricSource Source { get; set; } = new();
    }

    /// <summary>
    /// Where a metric comes from: the calculator (and block title) that gives it, and whether it
    /// can be read as it is, needs extraction logic, or needs a calculator that does not exist yet.
    /// </summary>
    public class MetricSource
    {
        public string Calculator { get; set; } = string.Empty;

        public string? BlockReference { get; set; }

        public bool IsAvailable { get; set; }

        public bool NeedsExtraction { get; set; }

        public bool NeedsNewCalculator { get; set; }

        public string? ExtractionLogic { get; set; }
    }

    /// <summary>
    /// A metric's value as extracted from the section's block results (or why it is not available).
    /// </summary>
    public class ExtractedMetric
    {
        public string MetricId { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Category { get; set; } = string.Empty;

        public bool Required { get; set; }

        public string BusinessMeaning { get; set; } = string.Empty;

        public bool IsAvailable { get; set; }

        public object? Value { get; set; }

        public string? FormattedValue { get; set; }

        public string? UnavailableReason { get; set; }

        public Guid? BlockId { get; set; }

        public Guid? NotebookId { get; set; }

        /// <summary>
        /// The block (calculator) the value was read from.
        /// </summary>
        public string? CalculatorName { get; set; }

        private static ExtractedMetric FromSpec(MetricSpec spec) => new()
        {
            MetricId = spec.Id,
            Name = spec.Name,
            Category = spec.Category,
            Required = spec.Required,
            BusinessMeaning = spec.BusinessMeaning
        };

        public static ExtractedMetric CreateAvailable(MetricSpec spec, object? value, string? formattedValue, Guid? blockId = null, Guid? notebookId = null, string? calculatorName = null)
        {
            var metric = FromSpec(spec);
            metric.IsAvailable = true;
            metric.Value = value;
            metric.FormattedValue = formattedValue;
            metric.BlockId = blockId;
            metric.NotebookId = notebookId;
            metric.CalculatorName = calculatorName;
            return metric;
        }

        public static ExtractedMetric CreateUnavailable(MetricSpec spec, string reason)
        {
            var metric = FromSpec(spec);
            metric.IsAvailable = false;
            metric.UnavailableReason = reason;
            return metric;
        }

        /// <summary>
        /// The spec's example value stands in for the metric; it is shown, marked as an example.
        /// </summary>
        public static ExtractedMetric CreateFromExample(MetricSpec spec)
        {
            var metric = FromSpec(spec);
            metric.IsAvailable = true;
            metric.Value = spec.Example is JsonElement element ? element.ToString() : spec.Example;
            metric.FormattedValue = $"{metric.Value} (example)";
            return metric;
        }
    }

    /// <summary>
    /// The files and figures of one report run.
    /// </summary>
    public class InsightsReportOutput
    {
        public string? UserHtml { get; set; }

        public string? DeveloperHtml { get; set; }

        public string? BaseKnowledgeHtml { get; set; }

        public byte[]? PdfBytes { get; set; }

        public byte[]? BaseKnowledgePdfBytes { get; set; }

        public byte[]? PowerPointBytes { get; set; }

        public int ChartCount { get; set; }

        public int BlockImageCount { get; set; }

        public bool NarrativesGenerated { get; set; }

        public bool BaseKnowledgeSaved { get; set; }

        public string? BaseKnowledgePath { get; set; }
    }

    /// <summary>
    /// What a report run produces and with what inputs.
    /// </summary>
    public class InsightsReportOptions
    {
        public string DatasetName { get; set; } = string.Empty;

        public string ProjectName { get; set; } = string.Empty;

        public string BaseUrl { get; set; } = string.Empty;

        public Guid? TenantId { get; set; }

        public Guid? ProjectId { get; set; }

        public bool GenerateCharts { get; set; }

        public bool GenerateNarratives { get; set; }

        public bool GenerateBlockImages { get; set; }

        public bool GeneratePdf { get; set; }

        public bool GeneratePowerPoint { get; set; }

        public bool GenerateBaseKnowledgeReport { get; set; }

        public bool SaveBaseKnowledge { get; set; }

        public string BaseKnowledgeOutputDir { get; set; } = string.Empty;

        public bool UseFallbackExamples { get; set; }

        public string? OpenAiApiKey { get; set; }

        public string LlmModel { get; set; } = "gpt-4o-mini";
    }

    /// <summary>
    /// Whether a section's notebook template is in the template library, and in a category the
    /// report accepts.
    /// </summary>
    public class InsightsTemplateValidationResult
    {
        public string SectionType { get; set; } = string.Empty;

        public string TemplateName { get; set; } = string.Empty;

        public bool Exists { get; set; }

        public bool IsValidCategory { get; set; }

        public string? ActualCategory { get; set; }

        public string? ErrorMessage { get; set; }

        public bool IsValid => Exists && IsValidCategory;
    }
}
