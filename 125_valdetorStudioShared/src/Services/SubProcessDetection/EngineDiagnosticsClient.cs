using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services.SubProcessDetection.EngineContract;

namespace valdetor.Studio.Shared.Services.SubProcessDetection;

/// <summary>
/// Computes the diagnostic primitives of an event log that HealthCheckThresholds turns into
/// findings: counts, the directly-follows components, start activities, source-system overlap,
/// variant ratio, case durations and how much each case attribute explains the variants.
/// </summary>
public class EngineDiagnosticsClient
{
    /// <summary>Case attribute names read as the case's source system.</summary>
    private static readonly string[] SourceSystemColumns = { "Source", "SourceSystem", "System" };

    private const int MaxAttributeValues = 50;

    public PrimitiveLogSummary GetLogSummary(SuperLog log)
    {
        var events = Cases(log).SelectMany(c => c.Events).ToList();
        var times = events.Select(e => e.GetValue(log.EventTable.TimeColumnName)).OfType<DateTime>().ToList();
        return new PrimitiveLogSummary
        {
            CaseCount = Cases(log).Count,
            EventCount = events.Count,
            DistinctActivityCount = events.Select(e => Activity(log, e)).Where(a => a != null).Distinct().Count(),
            EarliestEvent = times.Count > 0 ? new DateTimeOffset(times.Min()) : null,
            LatestEvent = times.Count > 0 ? new DateTimeOffset(times.Max()) : null,
        };
    }

    /// <summary>Weakly-connected components of the directly-follows graph, most cases first.</summary>
    public IReadOnlyList<PrimitiveComponentInfo> GetComponents(SuperLog log)
    {
        var parent = new Dictionary<string, string>();
        string Find(string a)
        {
            while (parent[a] != a)
            {
                a = parent[a] = parent[parent[a]];
            }
            return a;
        }
        var traces = Cases(log).Select(c => Trace(log, c)).Where(t => t.Count > 0).ToList();
        foreach (var trace in traces)
        {
            foreach (var activity in trace)
            {
                parent.TryAdd(activity, activity);
            }
            for (var i = 1; i < trace.Count; i++)
            {
                parent[Find(trace[i])] = Find(trace[i - 1]);
            }
        }

        var total = Cases(log).Count;
        return traces
            .GroupBy(t => Find(t[0]))
            .OrderByDescending(g => g.Count())
            .Select((g, index) => new PrimitiveComponentInfo
            {
                ComponentId = index + 1,
                CaseCount = g.Count(),
                CaseShare = total > 0 ? (double)g.Count() / total : 0,
                Activities = g.SelectMany(t => t).GroupBy(a => a).OrderByDescending(a => a.Count()).Select(a => a.Key).ToList(),
            })
            .ToList();
    }

    /// <summary>Cases per first activity, most cases first.</summary>
    public IReadOnlyList<PrimitiveStartActivityRow> GetStartActivities(SuperLog log)
    {
        var total = Cases(log).Count;
        return Cases(log)
            .Select(c => Trace(log, c).FirstOrDefault())
            .Where(a => a != null)
            .GroupBy(a => a)
            .OrderByDescending(g => g.Count())
            .Select(g => new PrimitiveStartActivityRow { Activity = g.Key, CaseCount = g.Count(), CaseShare = (double)g.Count() / total })
            .ToList();
    }

    /// <summary>
    /// Activity-set overlap between every two source systems, when the cases carry a source
    /// system attribute; none otherwise.
    /// </summary>
    public IReadOnlyList<PrimitiveJaccardRow> GetSystemJaccards(SuperLog log)
    {
        var column = SourceSystemColumns.FirstOrDefault(log.CaseTable.HasColumn);
        if (column == null)
        {
            return Array.Empty<PrimitiveJaccardRow>();
        }
        var total = Cases(log).Count;
        var systems = Cases(log)
            .GroupBy(c => (string)Convert.ToString(c.GetValue(column)) ?? string.Empty)
            .Select(g => (Name: g.Key, Share: (double)g.Count() / total, Activities: g.SelectMany(c => Trace(log, c)).ToHashSet()))
            .OrderBy(s => s.Name, StringComparer.Ordinal)
            .ToList();
        var rows = new List<PrimitiveJaccardRow>();
        for (var i = 0; i < systems.Count; i++)
        {
            for (var j = i + 1; j < systems.Count; j++)
            {
                var union = systems[i].Activities.Union(systems[j].Activities).Count();
                rows.Add(new PrimitiveJaccardRow
                {
                    SystemA = systems[i].Name,
                    SystemB = systems[j].Name,
                    CaseShareA = systems[i].Share,
                    CaseShareB = systems[j].Share,
                    Jaccard = union > 0 ? (double)systems[i].Activities.Intersect(systems[j].Activities).Count() / union : 0,
                });
            }
        }
        return rows;
    }

    /// <summary>Distinct activity sequences per case (0 for an empty log).</summary>
    public double GetVariantRatio(SuperLog log)
    {
        var cases = Cases(log);
        return cases.Count > 0 ? (double)cases.Select(c => Variant(log, c)).Distinct().Count() / cases.Count : 0;
    }

    /// <summary>Case durations (first to last event) in seconds: 10th, 50th and 90th percentiles.</summary>
    public PrimitiveDurationDistribution GetDurations(SuperLog log)
    {
        var durations = Cases(log)
            .Select(c => c.Events.Select(e => e.GetValue(log.EventTable.TimeColumnName)).OfType<DateTime>().ToList())
            .Where(t => t.Count > 0)
            .Select(t => (t.Max() - t.Min()).TotalSeconds)
            .Order()
            .ToList();
        return new PrimitiveDurationDistribution
        {
            CaseCount = durations.Count,
            P10 = Percentile(durations, 0.10),
            Median = Percentile(durations, 0.50),
            P90 = Percentile(durations, 0.90),
        };
    }

    /// <summary>
    /// Share of the variant entropy that each text case attribute (2 to 50 values) removes,
    /// strongest first.
    /// </summary>
    public IReadOnlyList<PrimitiveAttributeScoreRow> GetAttributeScores(SuperLog log)
    {
        var cases = Cases(log);
        var variants = cases.Select(c => Variant(log, c)).ToList();
        var variantEntropy = Entropy(variants);
        if (variantEntropy <= 0)
        {
            return Array.Empty<PrimitiveAttributeScoreRow>();
        }
        return log.CaseTable.ColumnList
            .Where(c => c.DataType == TypeEnum.String && !c.Hidden && !c.IsCalculated && c.ColumnName != log.CaseTable.CaseIdColumnName)
            .Select(c => (Column: c.ColumnName, Values: cases.Select(r => (string)Convert.ToString(r.GetValue(c.ColumnName)) ?? string.Empty).ToList()))
            .Select(c => (c.Column, c.Values, Distinct: c.Values.Distinct().Count()))
            .Where(c => c.Distinct >= 2 && c.Distinct <= MaxAttributeValues)
            .Select(c => new PrimitiveAttributeScoreRow
            {
                Attribute = c.Column,
                DistinctValues = c.Distinct,
                VariantEntropyReduction = (variantEntropy - c.Values
                    .Select((value, i) => (value, variant: variants[i]))
                    .GroupBy(x => x.value)
                    .Sum(g => (double)g.Count() / cases.Count * Entropy(g.Select(x => x.variant).ToList()))) / variantEntropy,
            })
            .OrderByDescending(r => r.VariantEntropyReduction)
            .ToList();
    }

    private static List<SuperCaseRow> Cases(SuperLog log) => log.CaseView?.Rows?.Cast<SuperCaseRow>().ToList() ?? new List<SuperCaseRow>();

    private static string Activity(SuperLog log, SuperEventRow row) => Convert.ToString(row.GetValue(log.EventTable.ActivityColumnName));

    private static List<string> Trace(SuperLog log, SuperCaseRow row) =>
        (row.Events ?? Array.Empty<SuperEventRow>()).Select(e => Activity(log, e)).Where(a => !string.IsNullOrEmpty(a)).ToList();

    private static string Variant(SuperLog log, SuperCaseRow row) => string.Join("\u001f", Trace(log, row));

    private static double Entropy(IReadOnlyCollection<string> values) =>
        -values.GroupBy(v => v).Sum(g => (double)g.Count() / values.Count * Math.Log2((double)g.Count() / values.Count));

    private static double Percentile(List<double> sorted, double p)
    {
        if (sorted.Count == 0)
        {
            return 0;
        }
        var index = p * (sorted.Count - 1);
        var lower = (int)Math.Floor(index);
        var upper = (int)Math.Ceiling(index);
        return sorted[lower] + (sorted[upper] - sorted[lower]) * (index - lower);
    }
}
