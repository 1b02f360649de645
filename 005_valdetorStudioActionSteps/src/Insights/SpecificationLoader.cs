/*
 * Reads a fixed list of twelve JSON section specifications from a folder found by probing several
 * candidate directories. Each file becomes an InsightsSectionSpec, and the results are cached in a
 * static list sorted by SectionNumber. Every public query goes through LoadAllSpecs, so the first
 * call of any of them does the disk reads, and ClearCache empties the cache under the same lock.
 * The summary and gap reports walk all metrics of all sections and group or count them by the
 * flags on each metric's Source. Missing or unparsable files are skipped without any error, so the
 * cache can hold fewer than twelve sections.
 */
#nullable enable

using System.Reflection;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Loads and manages Insights section specifications from JSON files.
/// Each specification defines a section's data requirements in a clear, structured format.
/// </summary>
public static class SpecificationLoader
{
    /// <summary>
    /// _lock serialises building and clearing the cache; a null _cachedSpecs means nothing has been
    /// loaded yet.
    /// </summary>
    private static readonly object _lock = new();
    private static List<InsightsSectionSpec>? _cachedSpecs;

    /// <summary>
    /// List of specification files to load.
    /// </summary>
    private static readonly string[] SpecificationFiles = new[]
    {
        "01_EventLogQualitySpec.json",
        "02_ProcessOverviewSpec.json",
        "03_AttributeAnalysisSpec.json",
        "04_BottleneckAnalysisSpec.json",
        "05_CaseDurationSpec.json",
        "06_VariantAnalysisSpec.json",
        "07_RootCauseAnalysisSpec.json",
        "08_ConformanceCheckingSpec.json",
        "09_ResourcePerformanceSpec.json",
        "10_CycleTimeSpec.json",
        "11_ReworkAndLoopsSpec.json",
        "12_TrendAnalysisSpec.json"
    };

    /// <summary>
    /// Loads all specifications from the Specifications folder.
    /// Results are cached for performance.
    /// </summary>
    public static List<InsightsSectionSpec> LoadAllSpecs()
    {
        // Lock-free fast path: once the list is built, callers return here without contending for
        // the lock.
        if (_cachedSpecs != null)
        {
            return _cachedSpecs;
        }

        lock (_lock)
        {
            // Re-check inside the lock, because another thread may have filled the cache while
            // this one waited; without it the files would be read twice.
            if (_cachedSpecs != null)
            {
                return _cachedSpecs;
            }

            var specs = new List<InsightsSectionSpec>();
            var assembly = Assembly.GetExecutingAssembly();
            var assemblyDir = GetSpecificationsBasePath();

            // Files are read in array order, but the final order comes from SectionNumber, not
            // from the numeric prefix of the file name.
            foreach (var fileName in SpecificationFiles)
            {
                // Any exception from reading or deserialising drops only that one file; the loop
                // moves on to the rest.
                try
                {
                    var spec = LoadSpecFromFile(assemblyDir, fileName);
                    // LoadSpecFromFile returns null for a missing file or a JSON document that is
                    // the literal null, and such entries are not added.
                    if (spec != null)
                    {
                        specs.Add(spec);
                    }
                }
                catch (Exception)
                {
                    // Continue with other files
                }
            }

            // OrderBy is stable, so two specs with the same SectionNumber keep their file order.
            // The same list instance is handed to every caller until ClearCache runs.
            _cachedSpecs = specs.OrderBy(s => s.SectionNumber).ToList();
            return _cachedSpecs;
        }
    }

    /// <summary>
    /// Loads a specific section specification by section type.
    /// </summary>
    public static InsightsSectionSpec? LoadSpec(string sectionType)
    {
        var allSpecs = LoadAllSpecs();
        // Matching ignores case, and if several specs share a SectionType the first in
        // SectionNumber order wins.
        return allSpecs.FirstOrDefault(s =>
            s.SectionType.Equals(sectionType, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Loads a specific section specification by section number.
    /// </summary>
    public static InsightsSectionSpec? LoadSpecByNumber(int sectionNumber)
    {
        var allSpecs = LoadAllSpecs();
        // Returns null when no loaded spec carries that number, including when its file failed to
        // load.
        return allSpecs.FirstOrDefault(s => s.SectionNumber == sectionNumber);
    }

    /// <summary>
    /// Gets a summary of all specifications.
    /// </summary>
    public static SpecificationSummary GetSummary()
    {
        var specs = LoadAllSpecs();
        // The category counts below can overlap, because a metric is counted in each category
        // whose Source flag is set.
        var allMetrics = specs.SelectMany(s => s.Metrics).ToList();

        return new SpecificationSummary
        {
            TotalSections = specs.Count,
            EnabledSections = specs.Count(s => s.Enabled),
            TotalMetrics = allMetrics.Count,
            AvailableMetrics = allMetrics.Count(m => m.Source.IsAvailable),
            NeedsExtractionMetrics = allMetrics.Count(m => m.Source.NeedsExtraction),
            NeedsNewCalculatorMetrics = allMetrics.Count(m => m.Source.NeedsNewCalculator),
            RequiredMetrics = allMetrics.Count(m => m.Required),
            RequiredAvailableMetrics = allMetrics.Count(m => m.Required && m.Source.IsAvailable)
        };
    }

    /// <summary>
    /// Gets all calculators that need to be developed.
    /// </summary>
    public static List<CalculatorGap> GetMissingCalculators()
    {
        var specs = LoadAllSpecs();
        var gaps = new Dictionary<string, CalculatorGap>();

        foreach (var spec in specs)
        {
            foreach (var metric in spec.Metrics.Where(m => m.Source.NeedsNewCalculator))
            {
                // The calculator name is the grouping key, compared case-sensitively, so metrics
                // from different sections that name the same calculator end up in one
                // CalculatorGap.
                var calcName = metric.Source.Calculator;
                if (!gaps.ContainsKey(calcName))
                {
                    gaps[calcName] = new CalculatorGap
                    {
                        CalculatorName = calcName,
                        Metrics = new List<MetricGapInfo>()
                    };
                }

                gaps[calcName].Metrics.Add(new MetricGapInfo
                {
                    MetricId = metric.Id,
                    MetricName = metric.Name,
                    SectionType = spec.SectionType,
                    SectionName = spec.DisplayName,
                    ExtractionLogic = metric.Source.ExtractionLogic,
                    IsRequired = metric.Required
                });
            }
        }

        // Calculators with the most required metrics come first, with ties broken by total metric
        // count; for example, A with 3 required out of 4 precedes B with 2 required out of 6.
        return gaps.Values
            .OrderByDescending(g => g.Metrics.Count(m => m.IsRequired))
            .ThenByDescending(g => g.Metrics.Count)
            .ToList();
    }

    /// <summary>
    /// Gets all metrics that need data extraction (column computation).
    /// </summary>
    public static List<ExtractionGap> GetMetricsNeedingExtraction()
    {
        var specs = LoadAllSpecs();
        var gaps = new List<ExtractionGap>();

        foreach (var spec in specs)
        {
            foreach (var metric in spec.Metrics.Where(m => m.Source.NeedsExtraction))
            {
                gaps.Add(new ExtractionGap
                {
                    MetricId = metric.Id,
                    MetricName = metric.Name,
                    SectionType = spec.SectionType,
                    SectionName = spec.DisplayName,
                    CalculatorName = metric.Source.Calculator,
                    ExtractionLogic = metric.Source.ExtractionLogic,
                    IsRequired = metric.Required
                });
            }
        }

        // Ordering descending on a bool puts required metrics (true) before optional ones, then
        // groups entries by section type.
        return gaps
            .OrderByDescending(g => g.IsRequired)
            .ThenBy(g => g.SectionType)
            .ToList();
    }

    /// <summary>
    /// Clears the cached specifications, forcing a reload on next access.
    /// </summary>
    public static void ClearCache()
    {
        // Taking the lock keeps the reset from interleaving with a load that is in progress; the
        // next LoadAllSpecs call reads the files again.
        lock (_lock)
        {
            _cachedSpecs = null;
        }
    }

    /// <summary>
    /// Returns the first candidate folder that exists, as a normalised full path.
    /// </summary>
    private static string GetSpecificationsBasePath()
    {
        // Find the assembly location
        var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        // Fall back to the application base directory
        if (string.IsNullOrEmpty(assemblyPath))
        {
            // Used when the assembly location yields no directory name.
            assemblyPath = AppDomain.CurrentDomain.BaseDirectory;
        }

        // Look for Specifications folder in several possible locations
        var possiblePaths = new[]
        {
            Path.Combine(assemblyPath, "Insights", "Specifications"),
            Path.Combine(assemblyPath, "..", "..", "..", "Insights", "Specifications"),
            // Direct path from workspace
            @"C:\ReposValdetor\valdetorWeb\Components\valdetor.Studio.ActionSteps\Insights\Specifications"
        };

        // GetFullPath resolves the ".." segments before the existence check. If no candidate
        // exists, the first candidate is returned unnormalised; every file lookup then misses and
        // the cache ends up empty.
        foreach (var path in possiblePaths)
        {
            var fullPath = Path.GetFullPath(path);
            if (Directory.Exists(fullPath))
            {
                return fullPath;
            }
        }

        // Return the first path as default (will fail gracefully if not found)
        return possiblePaths[0];
    }

    /// <summary>
    /// A missing file gives null rather than an exception, while read and parse errors propagate to
    /// the catch in LoadAllSpecs.
    /// </summary>
    private static InsightsSectionSpec? LoadSpecFromFile(string basePath, string fileName)
    {
        var filePath = Path.Combine(basePath, fileName);

        if (!File.Exists(filePath))
        {
            return null;
        }

        var jsonContent = File.ReadAllText(filePath);

        // Property names match regardless of case, and JSON comments in the spec files are skipped
        // rather than rejected.
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip
        };

        var spec = JsonSerializer.Deserialize<InsightsSectionSpec>(jsonContent, options);

        return spec;
    }
}

/// <summary>
/// Summary of all specifications.
/// </summary>
public class SpecificationSummary
{
    /// <summary>
    /// Each count is filled in by GetSummary from the loaded specs.
    /// </summary>
    public int TotalSections { get; set; }
    public int EnabledSections { get; set; }
    public int TotalMetrics { get; set; }
    public int AvailableMetrics { get; set; }
    public int NeedsExtractionMetrics { get; set; }
    public int NeedsNewCalculatorMetrics { get; set; }
    public int RequiredMetrics { get; set; }
    public int RequiredAvailableMetrics { get; set; }

    /// <summary>
    /// Returns 0 when there are no metrics, which avoids dividing by zero; for example, 30
    /// available out of 40 gives 75.
    /// </summary>
    public double AvailablePercentage =>
        TotalMetrics > 0 ? (double)AvailableMetrics / TotalMetrics * 100 : 0;

    /// <summary>
    /// Returns 0 when no metric is required; for example, 9 required-and-available out of 12
    /// required gives 75.
    /// </summary>
    public double RequiredCoveragePercentage =>
        RequiredMetrics > 0 ? (double)RequiredAvailableMetrics / RequiredMetrics * 100 : 0;
}

/// <summary>
/// Information about a calculator gap.
/// </summary>
public class CalculatorGap
{
    public string CalculatorName { get; set; } = string.Empty;
    public List<MetricGapInfo> Metrics { get; set; } = new();
    /// <summary>
    /// Recomputed from Metrics on every access and equals the primary sort key used in
    /// GetMissingCalculators.
    /// </summary>
    public int RequiredMetricCount => Metrics.Count(m => m.IsRequired);
}

/// <summary>
/// Information about a specific metric gap.
/// </summary>
public class MetricGapInfo
{
    /// <summary>
    /// One entry per metric that needs a new calculator, carrying the section it came from.
    /// </summary>
    public string MetricId { get; set; } = string.Empty;
    public string MetricName { get; set; } = string.Empty;
    public string SectionType { get; set; } = string.Empty;
    public string SectionName { get; set; } = string.Empty;
    public string ExtractionLogic { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
}

/// <summary>
/// Information about an extraction gap (metric needs column computation).
/// </summary>
public class ExtractionGap
{
    /// <summary>
    /// Unlike CalculatorGap, these entries are not grouped: each metric needing extraction yields
    /// its own flat record, including the calculator it names.
    /// </summary>
    public string MetricId { get; set; } = string.Empty;
    public string MetricName { get; set; } = string.Empty;
    public string SectionType { get; set; } = string.Empty;
    public string SectionName { get; set; } = string.Empty;
    public string CalculatorName { get; set; } = string.Empty;
    public string ExtractionLogic { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
}
