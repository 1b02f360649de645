/*
 * Turns engine calculator results into API response DTOs, with one public mapper per calculator
 * family. Each mapper rejects a null output and reads one of three shapes: a typed result object,
 * the first DataTable in Tables, or the scalar SingleValue. It builds its DTO and passes it
 * through WithEnvelope, which copies the shared status fields from an OutputEnvelope and adds a
 * fixed calculator-type tag. Table readers find columns by trying candidate names in order, and
 * they turn missing, null or unconvertible cells into defaults instead of throwing. Many families
 * share ProjectSingleTable, which copies the table generically, while the histogram, breakdown,
 * rate, category and duration-pair mappers pick named columns and compute fractions or rates. The
 * class holds no state, so the mappers can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

/// <summary>
/// Converts Calculator::Output::* types produced by the engine into the wire
/// DTO types defined under Controllers.API.Calculators.Dto.Output.*. The engine's
/// calculator output types are an internal concern; only the DTO surface crosses the
/// API boundary.
/// </summary>
public static class CalculatorOutputMappers
{
    /// <summary>
    /// Copies the invariant output-envelope fields (blockId/executedUtc/hasError/
    /// errorMessage/hasWarning/warningMessage/calculatorType) from the mapper-internal
    /// OutputEnvelope onto a per-family DTO. The fields are declared on
    /// CalculatorOutputResponseBase and are applied reflectively.
    /// </summary>
    private static T WithEnvelope<T>(T dto, OutputEnvelope env, string calculatorType)
        where T : CalculatorOutputResponseBase
    {
        // The property names come from nameof on the base class, so renaming one of them breaks
        // the build here. The calculatorType argument, not the envelope, supplies the family tag
        // such as "histogram".
        var baseType = typeof(CalculatorOutputResponseBase);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.BlockId), env.BlockId);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.ExecutedUtc), env.ExecutedUtc);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.HasError), env.HasError);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.ErrorMessage), env.ErrorMessage);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.HasWarning), env.HasWarning);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.WarningMessage), env.WarningMessage);
        SetBaseProperty(baseType, dto, nameof(CalculatorOutputResponseBase.CalculatorType), calculatorType);
        return dto;
    }

    /// <summary>
    /// Looks up a public property by name on the given type and sets it on dto through reflection.
    /// A lookup that returns null throws InvalidOperationException instead of silently leaving the
    /// field at its default.
    /// </summary>
    private static void SetBaseProperty(Type type, object dto, string propertyName, object value)
    {
        var property = type.GetProperty(propertyName)
                       ?? throw new InvalidOperationException(
                           $"Property '{propertyName}' not found on {type.Name}. The CalculatorOutputResponseBase " +
                           "definition is out of sync with CalculatorOutputMappers.");
        property.SetValue(dto, value);
    }

    /// <summary>
    /// Carries the status fields common to every response. The calculator-type tag is not part of
    /// it, because each mapper passes its own constant to WithEnvelope.
    /// </summary>
    public sealed record OutputEnvelope(
        Guid BlockId,
        DateTime ExecutedUtc,
        bool HasError,
        string? ErrorMessage,
        bool HasWarning,
        string? WarningMessage);

    /// <summary>
    /// Rebuilds explicit bin edges from MinValue, BinWidth and each bin's index, sums the in-range
    /// and overflow counts, and turns every bin count into a fraction of all counted cases,
    /// overflow included. Without a Histogram object the result has no bins and zero totals.
    /// </summary>
    public static HistogramOutputDto ToHistogramOutput(
        CalculatorOutputHistogram output,
        OutputEnvelope env,
        string columnName,
        string mode)
    {
        ArgumentNullException.ThrowIfNull(output);

        var bins = new List<HistogramBinDto>();
        long total = 0;
        long tooLow = 0;
        long tooHigh = 0;

        if (output.Histogram is { } histogram)
        {
            // A non-positive BinWidth becomes 0, which puts every bin's lower edge at MinValue.
            var width = histogram.BinWidth > 0 ? histogram.BinWidth : 0;
            for (var index = 0; index < histogram.Bins.Length; index += 1)
            {
                var count = (long)histogram.Bins[index];
                total += count;
                // With MinValue 0, BinWidth 10 and three bins, the edges are [0,10], [10,20] and
                // [20, MaxValue]. The last bin's upper edge is taken from MaxValue instead of
                // lower + width.
                var lower = histogram.MinValue + (index * width);
                var upper = index == histogram.Bins.Length - 1 ? histogram.MaxValue : lower + width;

                // Fraction starts at 0 and is filled in later, once the denominator that includes
                // overflow is known. The bin list is then copied with the fractions set.
                bins.Add(new HistogramBinDto
                {
                    Lower = lower,
                    Upper = upper,
                    Count = count,
                    Fraction = 0
                });
            }

            // Overflow counts are read only when a Histogram exists; otherwise they stay 0.
            tooLow = (long)histogram.TooLowCount;
            tooHigh = (long)histogram.TooHighCount;
        }

        // The denominator includes the overflow counts, so bin fractions sum to less than 1 when
        // cases fall outside the range. For example, bins of 5, 3 and 2 with one case below and
        // one above give 12, and the first bin's fraction is 5/12, about 0.417.
        var denominator = total + tooLow + tooHigh;
        // When nothing was counted, the fractions stay 0 instead of dividing by zero.
        var binsWithFractions = denominator > 0
            ? bins.Select(b => new HistogramBinDto
              {
                  Lower = b.Lower,
                  Upper = b.Upper,
                  Count = b.Count,
                  Fraction = (double)b.Count / denominator
              }).ToArray()
            : bins.ToArray();

        // TotalCount reports the denominator, so it includes overflow. An XDurationType or
        // YDurationType of Error is sent as null rather than as the enum name.
        var dto = new HistogramOutputDto
        {
            Bins = binsWithFractions,
            TotalCount = denominator,
            OverflowBelow = tooLow,
            OverflowAbove = tooHigh,
            Metadata = new HistogramOutputMetadata
            {
                Column = columnName,
                Mode = mode,
                XDurationType = output.XDurationType != TimeSpanDurationTypeEnum.Error
                    ? output.XDurationType.ToString()
                    : null,
                YDurationType = output.YDurationType != TimeSpanDurationTypeEnum.Error
                    ? output.YDurationType.ToString()
                    : null,
            }
        };

        return WithEnvelope(dto, env, "histogram");
    }

    /// <summary>
    /// Reads category and count pairs from the first table and adds each row's fraction of the
    /// summed counts. With no table or no rows, the result is empty and TotalCaseCount is 0.
    /// </summary>
    public static BreakdownOutputDto ToBreakdownOutput(CalculatorOutputBase output, OutputEnvelope env, string categoryColumnName)
    {
        ArgumentNullException.ThrowIfNull(output);

        var rows = new List<BreakdownRowDto>();
        long total = 0;

        // Only the first table in Tables is read; a null or empty array leaves table null.
        var table = (output.Tables is { Length: > 0 }) ? output.Tables[0] : null;
        if (table is not null && table.Rows.Count > 0)
        {
            // Category column preference is a column named "Category", then the caller's
            // categoryColumnName if it is given and present, then "Value", "Column" or
            // "ColumnValue", in that order.
            var categoryColumn = FindColumn(table, "Category") ??
                                 (!string.IsNullOrEmpty(categoryColumnName) && table.Columns.Contains(categoryColumnName)
                                     ? table.Columns[categoryColumnName]
                                     : null) ??
                                 FindColumn(table, "Value", "Column", "ColumnValue");

            // As a last resort, the category is the first column, in table order, whose name is
            // not one of the known count or percent names.
            if (categoryColumn is null)
            {
                foreach (DataColumn column in table.Columns)
                {
                    var name = column.ColumnName;
                    if (name is not ("CaseCount" or "CasePercent" or "EventCount" or "EventPercent"
                        or "Count" or "Cases" or "Value" or "Percent"))
                    {
                        categoryColumn = column;
                        break;
                    }
                }
            }

            // Count column preference is "Value", "CaseCount", "Count", then "Cases". When none of
            // them exists, every row counts 0.
            var countColumn = FindColumn(table, "Value", "CaseCount", "Count", "Cases");

            foreach (DataRow row in table.Rows)
            {
                // A DBNull cell becomes an empty string through DBNull.ToString, while a missing
                // category column gives null.
                var categoryValue = categoryColumn is not null ? row[categoryColumn]?.ToString() : null;
                long count = 0;
                if (countColumn is not null && row[countColumn] is not DBNull)
                {
                    // A DBNull or unconvertible count is treated as 0, so the row is still listed
                    // but adds nothing to the total.
                    try { count = Convert.ToInt64(row[countColumn]); } catch { count = 0; }
                }
                rows.Add(new BreakdownRowDto { Category = categoryValue, CaseCount = count, Fraction = 0 });
                total += count;
            }
        }

        // For example, counts of 6 and 4 give a total of 10 and fractions of 0.6 and 0.4. When
        // every count is 0, the fractions stay 0.
        var rowsWithFractions = total > 0
            ? rows.Select(r => new BreakdownRowDto
              {
                  Category = r.Category,
                  CaseCount = r.CaseCount,
                  Fraction = (double)r.CaseCount / total
              }).ToArray()
            : rows.ToArray();

        var dto = new BreakdownOutputDto { Rows = rowsWithFractions, TotalCaseCount = total };
        return WithEnvelope(dto, env, "breakdown");
    }

    /// <summary>
    /// Each rework stat becomes one activity row; a null stats list yields an empty array.
    /// </summary>
    public static RepeatedActivitiesOutputDto ToRepeatedActivitiesOutput(CalculatorOutputReworkGeneric output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);

        // RepeatsTotal is the average repeats per case times the number of cases with repeats,
        // rounded with Math.Round's default round-half-to-even rule, so 1.5 × 3 = 4.5 rounds to 4.
        // A zero added time is sent as null. Any other value uses the constant TimeSpan format,
        // such as "1.02:03:00" for one day, two hours and three minutes.
        var activities = (output.ReworkStatsList ?? new List<ActivityReworkStats>()).Select(s => new RepeatedActivityRowDto
        {
            Activity = s.Activity ?? string.Empty,
            RepeatsTotal = (long)Math.Round(s.AverageRepetitionsPerCase * s.NumberOfCasesWithRepetitions),
            CasesImpacted = s.NumberOfCasesWithRepetitions,
            AvgDurationImpact = s.TotalAddedTimePerCase == TimeSpan.Zero ? null : FormatDuration(s.TotalAddedTimePerCase),
        }).ToArray();

        var dto = new RepeatedActivitiesOutputDto { Activities = activities };
        return WithEnvelope(dto, env, "repeated-activities");
    }

    /// <summary>
    /// Reads one row per activity pair from the first table by exact column names. A missing column
    /// leaves that field as an empty string, 0 or null rather than failing.
    /// </summary>
    public static MainDurationPairsOutputDto ToMainDurationPairsOutput(CalculatorMainDurationPairsOutput output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);

        var pairs = new List<MainDurationPairRowDto>();
        var table = (output.Tables is { Length: > 0 }) ? output.Tables[0] : null;
        if (table is not null)
        {
            var activity1Column = FindColumn(table, "Activity1");
            var activity2Column = FindColumn(table, "Activity2");
            var caseCountColumn = FindColumn(table, "CaseCount");
            var meanColumn = FindColumn(table, "Mean Duration");
            var medianColumn = FindColumn(table, "Median Duration");

            foreach (DataRow row in table.Rows)
            {
                // Duration cells go through FormatDurationCell, so a TimeSpan cell is sent in the
                // constant format and a string cell passes through unchanged. A count cell goes
                // through SafeLong, so DBNull becomes 0.
                pairs.Add(new MainDurationPairRowDto
                {
                    ActivityFrom = activity1Column is not null ? row[activity1Column]?.ToString() ?? string.Empty : string.Empty,
                    ActivityTo = activity2Column is not null ? row[activity2Column]?.ToString() ?? string.Empty : string.Empty,
                    CaseCount = caseCountColumn is not null ? SafeLong(row[caseCountColumn]) : 0,
                    MeanDuration = FormatDurationCell(row, meanColumn),
                    MedianDuration = FormatDurationCell(row, medianColumn),
                    // The calculator's table holds no percentile column, and its maximum is no
                    // 95th percentile, so this stays null.
                    P95Duration = null,
                });
            }
        }

        var dto = new MainDurationPairsOutputDto { Pairs = pairs.ToArray() };
        return WithEnvelope(dto, env, "time-between-pairs");
    }

    /// <summary>
    /// Builds one bucket per table row with the period start, numerator, denominator and rate. The
    /// period argument is only echoed on the DTO; it is not used to compute the buckets.
    /// </summary>
    public static RateOverTimeOutputDto ToRateOverTimeOutput(CalculatorRateOverTimeOutput output, OutputEnvelope env, string period)
    {
        ArgumentNullException.ThrowIfNull(output);

        var buckets = new List<RateOverTimeBucketDto>();
        var table = (output.Tables is { Length: > 0 }) ? output.Tables[0] : null;
        if (table is not null)
        {
            // Each lookup takes the first listed name the table contains, so a table with both
            // "PeriodStart" and "Date" uses "PeriodStart".
            var periodColumn = FindColumn(table, "PeriodStart", "PeriodDate", "Date", "Period");
            var numeratorColumn = FindColumn(table, "Numerator", "Matching", "MatchingCount");
            var denominatorColumn = FindColumn(table, "Denominator", "Total", "TotalCount");
            var rateColumn = FindColumn(table, "Rate", "Value");

            foreach (DataRow row in table.Rows)
            {
                // A missing period column or a non-DateTime cell leaves DateTime.MinValue, and the
                // bucket is still emitted.
                DateTime periodStart = DateTime.MinValue;
                if (periodColumn is not null)
                {
                    var rawPeriod = row[periodColumn];
                    if (rawPeriod is DateTime dt) { periodStart = dt; }
                }

                var numerator = numeratorColumn is not null ? SafeDouble(row[numeratorColumn]) : 0;
                var denominator = denominatorColumn is not null ? SafeDouble(row[denominatorColumn]) : 0;
                // A rate column wins when present, even if its value differs from
                // numerator/denominator. Otherwise 3 of 12 gives 0.25, and a zero denominator
                // gives 0.
                var rate = rateColumn is not null
                    ? SafeDouble(row[rateColumn])
                    : (denominator > 0 ? numerator / denominator : 0);

                buckets.Add(new RateOverTimeBucketDto
                {
                    PeriodStart = periodStart,
                    Numerator = numerator,
                    Denominator = denominator,
                    Rate = rate,
                });
            }
        }

        var dto = new RateOverTimeOutputDto { Period = period, Series = buckets.ToArray() };
        return WithEnvelope(dto, env, "rate-over-time");
    }

    /// <summary>
    /// Pivots the first table into one bucket per period, each holding a value per numeric category
    /// column, and lists the category names in column order.
    /// </summary>
    public static CasesByCategoryOverTimeOutputDto ToCasesByCategoryOverTimeOutput(
        OutputCasesByCategoryOverTime output,
        OutputEnvelope env,
        string period)
    {
        ArgumentNullException.ThrowIfNull(output);

        var columns = new List<string>();
        var buckets = new List<CasesByCategoryOverTimeBucketDto>();

        var table = (output.Tables is { Length: > 0 }) ? output.Tables[0] : null;
        if (table is not null && table.Columns.Count > 0)
        {
            // Only the exact name "PeriodDate" is used as the period column here, with no list of
            // alternatives.
            var periodColumn = table.Columns.Contains("PeriodDate") ? table.Columns["PeriodDate"] : null;

            // Pivot: every column whose name isn't a calculator-internal helper becomes a category.
            foreach (DataColumn column in table.Columns)
            {
                var name = column.ColumnName;
                if (name is "PeriodDate" or "Year" or "SubYear") { continue; }
                // Only numeric columns are categories; non-numeric (strings, DBNull) get skipped silently.
                if (column.DataType == typeof(double) || column.DataType == typeof(int) || column.DataType == typeof(long))
                {
                    // Column types outside double, int and long, such as decimal or float, are not
                    // listed as categories.
                    columns.Add(column.ColumnName);
                }
            }

            foreach (DataRow row in table.Rows)
            {
                DateTime periodStart = DateTime.MinValue;
                if (periodColumn is not null)
                {
                    var raw = row[periodColumn];
                    if (raw is DateTime dt) { periodStart = dt; }
                }
                // Rows without a DateTime period are dropped entirely, unlike the rate-over-time
                // mapper, which keeps them with DateTime.MinValue.
                if (periodStart == DateTime.MinValue) { continue; }

                // A bucket has keys only for cells that were non-null and convertible, so a
                // category can be missing from some buckets instead of holding 0.
                var values = new Dictionary<string, double>();
                foreach (var name in columns)
                {
                    var raw = row[name];
                    if (raw is null || raw is DBNull) { continue; }
                    try { values[name] = Convert.ToDouble(raw); } catch { continue; }
                }

                buckets.Add(new CasesByCategoryOverTimeBucketDto
                {
                    PeriodStart = periodStart,
                    Values = values,
                });
            }
        }

        // Fallback path: no category columns came from the table, so the category names are
        // taken from CategoryTotals instead.
        if (columns.Count == 0 && output.CategoryTotals is not null)
        {
            // Null category values become an empty string, and repeated keys are added once.
            // Buckets are left as built above, so their Values hold no entries for these
            // categories.
            foreach (var total in output.CategoryTotals)
            {
                var key = total.CategoryValue?.ToString() ?? string.Empty;
                if (!columns.Contains(key)) { columns.Add(key); }
            }
        }

        var dto = new CasesByCategoryOverTimeOutputDto
        {
            Period = period,
            Categories = columns.ToArray(),
            Buckets = buckets.ToArray(),
        };
        return WithEnvelope(dto, env, "cases-by-category");
    }

    /// <summary>
    /// Flattens each adjudicated rule into a driver row that combines the rule's statistics with
    /// the adjudication's badge, structural signal and adjusted effect. A null rule list gives no
    /// drivers.
    /// </summary>
    public static CausalAnalysisOutputDto ToCausalAnalysisOutput(CalculatorCausalAnalysisOutput output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);

        var drivers = new List<CausalDriverDto>();
        if (output.AdjudicatedRules is not null)
        {
            foreach (var adjudicated in output.AdjudicatedRules)
            {
                var rule = adjudicated.Rule;
                // AdjustedEffect falls back to 0 when there is no adjustment result, so 0 can mean
                // either no adjustment or a zero effect. The badge is sent as its enum name.
                drivers.Add(new CausalDriverDto
                {
                    Description = rule.Description ?? string.Empty,
                    Depth = rule.Depth,
                    CaseCount = rule.CaseCount,
                    OutcomeCount = rule.OutcomeCount,
                    RateInRule = rule.RateInRule,
                    Lift = rule.Lift,
                    AvoidableCases = rule.AvoidableCases,
                    WRAcc = rule.WRAcc,
                    CoverageOfOutcome = rule.CoverageOfOutcome,
                    CiLower = rule.CI_Lower,
                    CiUpper = rule.CI_Upper,
                    PValueAdjusted = rule.PValueAdjusted,
                    CausalBadge = adjudicated.Badge.ToString(),
                    StructuralSignal = adjudicated.StructuralSignal,
                    AdjustedEffect = adjudicated.AdjustmentResult?.AdjustedEffect ?? 0,
                });
            }
        }

        // The sampled and original case counts are copied side by side with WasSampled and
        // SampleSize. Narratives are copied into a new array, and a null list becomes empty.
        var dto = new CausalAnalysisOutputDto
        {
            Outcome = output.OutcomeName,
            TotalCaseCount = output.TotalCaseCount,
            OutcomeCaseCount = output.OutcomeCaseCount,
            OriginalCaseCount = output.OriginalCaseCount,
            OriginalOutcomeCaseCount = output.OriginalOutcomeCaseCount,
            BaselineRate = output.BaselineRate,
            WasSampled = output.WasSampled,
            SampleSize = output.SampleSize,
            Drivers = drivers.ToArray(),
            Narratives = (output.Narratives ?? Array.Empty<string>()).ToArray(),
        };

        return WithEnvelope(dto, env, "causal-analysis");
    }

    /// <summary>
    /// Lists the root causes from the decision-tree stats and echoes the thresholds stored on the
    /// output.
    /// </summary>
    public static DecisionTreeOutputDto ToDecisionTreeOutput(CalculatorDecisionTreeOutput output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);

        var rootCauses = new List<DecisionTreeRowDto>();
        IEnumerable<SingleStats> stats;
        // Any exception from GetHighestLikelihoodStats switches to OrderedStats. An OrderedStats
        // that is null, or is not an IEnumerable<SingleStats>, yields no rows, and a null result
        // from the first call does the same.
        try
        {
            stats = output.GetHighestLikelihoodStats() ?? Enumerable.Empty<SingleStats>();
        }
        catch (Exception)
        {
            // Fall back to the ordered stats when the highest-likelihood stats cannot be produced.
            stats = (output.OrderedStats as IEnumerable<SingleStats>) ?? Enumerable.Empty<SingleStats>();
        }

        foreach (var s in stats)
        {
            // Sentence text comes from TryGetSentence, so a stat whose sentence fails still
            // appears, with Sentence set to null.
            rootCauses.Add(new DecisionTreeRowDto
            {
                ColumnName = s.ColumnName ?? string.Empty,
                ColumnDisplayName = s.ColumnDisplayName,
                ColumnValue = s.ColumnValue?.ToString(),
                CaseCountCategory = s.CaseCountCategory,
                CaseCountCategoryWithOutcome = s.CaseCountCategoryWithOutcome,
                CaseCountAllData = s.CaseCountAllData,
                CaseCountAllDataWithOutcome = s.CaseCountAllDataWithOutcome,
                Likelihood = s.Likelihood,
                RiskRatio = s.RiskRatio,
                FractionExplained = s.FractionExplained,
                Priority = s.Priority,
                Sentence = TryGetSentence(s),
            });
        }

        var dto = new DecisionTreeOutputDto
        {
            Outcome = output.OutcomeName,
            Thresholds = new DecisionTreeThresholds
            {
                MinCaseCount = output.MinCaseCount,
                LikelihoodIncreaseThreshold = output.LikelihoodIncreaseThreshold,
                PercentExplainedThreshold = output.PercentExplainedThreshold,
                MaximumRootCauses = output.MaximumRootCauses,
                CategoryPercentThreshold = output.CategoryPercentThreshold,
            },
            RootCauses = rootCauses.ToArray(),
        };

        return WithEnvelope(dto, env, "root-cause");
    }

    /// <summary>
    /// Catches every exception from GetSentence and returns null, so one row's sentence cannot fail
    /// the whole response.
    /// </summary>
    private static string? TryGetSentence(SingleStats s)
    {
        try { return s.GetSentence(); }
        catch { return null; }
    }

    /// <summary>
    /// Returns the first listed name the table contains, so argument order sets precedence. Returns
    /// null when none match.
    /// </summary>
    private static DataColumn? FindColumn(DataTable table, params string[] names)
    {
        foreach (var name in names)
        {
            if (table.Columns.Contains(name)) { return table.Columns[name]; }
        }
        return null;
    }

    /// <summary>
    /// DBNull, null and unconvertible values all become 0, so callers cannot tell a missing count
    /// from a real zero.
    /// </summary>
    private static long SafeLong(object value)
    {
        if (value is null || value is DBNull) { return 0; }
        try { return Convert.ToInt64(value); } catch { return 0; }
    }

    /// <summary>
    /// Applies the same rule as SafeLong to doubles: null, DBNull or a failed conversion yields 0.
    /// </summary>
    private static double SafeDouble(object value)
    {
        if (value is null || value is DBNull) { return 0; }
        try { return Convert.ToDouble(value); } catch { return 0; }
    }

    private static string FormatDuration(TimeSpan duration)
    {
        // Constant ("c") format - lossless and machine-parseable.
        return duration.ToString("c", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns null when the column is absent or the cell is null or DBNull. TimeSpan cells get the
    /// constant format, strings pass through, and any other value uses its own ToString.
    /// </summary>
    private static string? FormatDurationCell(DataRow row, DataColumn? column)
    {
        if (column is null) { return null; }
        var raw = row[column];
        if (raw is null || raw is DBNull) { return null; }
        if (raw is TimeSpan ts) { return FormatDuration(ts); }
        if (raw is string s) { return s; }
        return raw.ToString();
    }

    /// <summary>
    /// SingleValue goes through ConvertSingleValueToLong, so a null or unconvertible scalar reports
    /// a count of 0.
    /// </summary>
    public static CaseCountOutputDto ToCaseCountOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var total = ConvertSingleValueToLong(output.SingleValue);
        var dto = new CaseCountOutputDto { CaseCount = total };
        return WithEnvelope(dto, env, "case-count");
    }

    /// <summary>
    /// Follows the same scalar rule as the case count. A double of 42.6 becomes 43, because
    /// Convert.ToInt64 rounds to the nearest integer.
    /// </summary>
    public static EventCountOutputDto ToEventCountOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var total = ConvertSingleValueToLong(output.SingleValue);
        var dto = new EventCountOutputDto { EventCount = total };
        return WithEnvelope(dto, env, "event-count");
    }

    /// <summary>
    /// Only a boxed DateTime is accepted. Any other scalar, including a date written as a string,
    /// yields null.
    /// </summary>
    public static LastExtractionDateTimeOutputDto ToLastExtractionDateTimeOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        DateTime? value = output.SingleValue as DateTime?;
        if (value is null && output.SingleValue is DateTime dt)
        {
            value = dt;
        }
        var dto = new LastExtractionDateTimeOutputDto { LastExtractionDateTime = value };
        return WithEnvelope(dto, env, "last-extraction-date-time");
    }

    /// <summary>
    /// Null gives 0, and cast or format failures also give 0. Any other exception from
    /// Convert.ToInt64, such as an overflow, reaches the caller.
    /// </summary>
    private static long ConvertSingleValueToLong(object? singleValue)
    {
        if (singleValue is null) { return 0; }
        try { return Convert.ToInt64(singleValue); }
        catch (InvalidCastException) { return 0; }
        catch (FormatException) { return 0; }
    }

    /// <summary>
    /// Builds the column-descriptor list and pivots the first calculator table into row
    /// dictionaries. Column DataType names are projected to JSON-friendly tokens
    /// (string/int/long/double/bool/datetime/duration/guid); any other .NET type is
    /// mapped to "object" so the wire DTO never carries a host-language type name.
    /// </summary>
    private static (TableColumnDto[] Columns, IDictionary<string, object?>[] Rows) ProjectSingleTable(
        CalculatorOutputBase output)
    {
        // Only the first table is projected, and any further tables in Tables are not read. A
        // missing table gives empty columns and rows.
        var table = (output.Tables is { Length: > 0 }) ? output.Tables[0] : null;
        if (table is null)
        {
            return (Array.Empty<TableColumnDto>(), Array.Empty<IDictionary<string, object?>>());
        }

        var columns = new TableColumnDto[table.Columns.Count];
        for (var i = 0; i < table.Columns.Count; i++)
        {
            var column = table.Columns[i];
            // DisplayName falls back to the column name when Caption is empty, and DataType is
            // reduced to a JSON type token.
            columns[i] = new TableColumnDto
            {
                Name = column.ColumnName ?? string.Empty,
                DisplayName = string.IsNullOrEmpty(column.Caption) ? (column.ColumnName ?? string.Empty) : column.Caption,
                DataType = JsonTypeName(column.DataType),
            };
        }

        // Each row becomes a dictionary from column name to cell value, with DBNull mapped to
        // null. Values keep their .NET types for the serializer.
        var rows = new IDictionary<string, object?>[table.Rows.Count];
        for (var r = 0; r < table.Rows.Count; r++)
        {
            var row = table.Rows[r];
            // Capacity is set to the column count, and keys compare ordinally, so names that
            // differ only in case stay distinct.
            var dict = new Dictionary<string, object?>(table.Columns.Count, StringComparer.Ordinal);
            for (var i = 0; i < table.Columns.Count; i++)
            {
                var raw = row[i];
                dict[columns[i].Name] = raw is null || raw is DBNull ? null : raw;
            }
            rows[r] = dict;
        }
        return (columns, rows);
    }

    /// <summary>
    /// For example, short maps to "int", decimal and float map to "double", and DateTimeOffset or a
    /// null type maps to "object".
    /// </summary>
    private static string JsonTypeName(Type? t)
    {
        if (t == typeof(string)) { return "string"; }
        if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) { return "int"; }
        if (t == typeof(long)) { return "long"; }
        if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) { return "double"; }
        if (t == typeof(bool)) { return "bool"; }
        if (t == typeof(DateTime)) { return "datetime"; }
        if (t == typeof(TimeSpan)) { return "duration"; }
        if (t == typeof(Guid)) { return "guid"; }
        return "object";
    }

    /// <summary>
    /// Table-shaped families such as this one share ProjectSingleTable. They differ only in DTO
    /// type, echoed request parameters and the calculator-type tag.
    /// </summary>
    public static ActivityInfoOutputDto ToActivityInfoOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ActivityInfoOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "activity-info");
    }

    public static ColumnInfoOutputDto ToColumnInfoOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ColumnInfoOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "column-info");
    }

    public static DataInformationOutputDto ToDataInformationOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new DataInformationOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "data-information");
    }

    /// <summary>
    /// Unlike ConvertSingleValueToLong, this turns a null or unconvertible scalar into null rather
    /// than 0, so the DTO can show that there is no value.
    /// </summary>
    private static double? ConvertSingleValueToNullableDouble(object? singleValue)
    {
        if (singleValue is null) { return null; }
        try { return Convert.ToDouble(singleValue); }
        catch (InvalidCastException) { return null; }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// Only a boxed DateTime passes; strings are not parsed and give null.
    /// </summary>
    private static DateTime? ConvertSingleValueToNullableDateTime(object? singleValue)
    {
        if (singleValue is null) { return null; }
        if (singleValue is DateTime dt) { return dt; }
        return null;
    }

    /// <summary>
    /// The average is read as a nullable double from SingleValue. The column name is echoed and
    /// takes no part in the conversion.
    /// </summary>
    public static AttributeAverageOutputDto ToAttributeAverageOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dto = new AttributeAverageOutputDto
        {
            Value = ConvertSingleValueToNullableDouble(output.SingleValue),
            AttributeColumnName = columnName,
        };
        return WithEnvelope(dto, env, "attribute-average");
    }

    /// <summary>
    /// A DateTime scalar fills DateTimeValue and leaves Value null; otherwise Value holds the
    /// numeric conversion. At most one of the two is set.
    /// </summary>
    public static AttributeMaxOutputDto ToAttributeMaxOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dateTimeValue = ConvertSingleValueToNullableDateTime(output.SingleValue);
        var numericValue = dateTimeValue is null ? ConvertSingleValueToNullableDouble(output.SingleValue) : null;
        var dto = new AttributeMaxOutputDto
        {
            Value = numericValue,
            DateTimeValue = dateTimeValue,
            AttributeColumnName = columnName,
        };
        return WithEnvelope(dto, env, "attribute-max");
    }

    /// <summary>
    /// Uses the same split as the maximum: a DateTime minimum goes to DateTimeValue and a numeric
    /// one goes to Value.
    /// </summary>
    public static AttributeMinOutputDto ToAttributeMinOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dateTimeValue = ConvertSingleValueToNullableDateTime(output.SingleValue);
        var numericValue = dateTimeValue is null ? ConvertSingleValueToNullableDouble(output.SingleValue) : null;
        var dto = new AttributeMinOutputDto
        {
            Value = numericValue,
            DateTimeValue = dateTimeValue,
            AttributeColumnName = columnName,
        };
        return WithEnvelope(dto, env, "attribute-min");
    }

    public static AttributeMedianOutputDto ToAttributeMedianOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dto = new AttributeMedianOutputDto
        {
            Value = ConvertSingleValueToNullableDouble(output.SingleValue),
            AttributeColumnName = columnName,
        };
        return WithEnvelope(dto, env, "attribute-median");
    }

    /// <summary>
    /// The event column name is echoed on the DTO, and the table is projected as it is.
    /// </summary>
    public static CaseFrequencyByFirstEventOutputDto ToCaseFrequencyByFirstEventOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new CaseFrequencyByFirstEventOutputDto { Columns = columns, Rows = rows, EventColumnName = columnName };
        return WithEnvelope(dto, env, "case-frequency-by-first-event");
    }

    public static CaseFrequencyByLastEventOutputDto ToCaseFrequencyByLastEventOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new CaseFrequencyByLastEventOutputDto { Columns = columns, Rows = rows, EventColumnName = columnName };
        return WithEnvelope(dto, env, "case-frequency-by-last-event");
    }

    public static EndsWithFrequencyOutputDto ToEndsWithFrequencyOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new EndsWithFrequencyOutputDto { Columns = columns, Rows = rows, ColumnName = columnName };
        return WithEnvelope(dto, env, "ends-with-frequency");
    }

    public static StartsWithFrequencyOutputDto ToStartsWithFrequencyOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new StartsWithFrequencyOutputDto { Columns = columns, Rows = rows, ColumnName = columnName };
        return WithEnvelope(dto, env, "starts-with-frequency");
    }

    public static EventFrequencyByDayOutputDto ToEventFrequencyByDayOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new EventFrequencyByDayOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "event-frequency-by-day");
    }

    public static CaseDurationsOutputDto ToCaseDurationsOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new CaseDurationsOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "case-durations");
    }

    /// <summary>
    /// timeSpanDurationType is echoed as the string it was given and does not change the
    /// projection.
    /// </summary>
    public static ActivityCountByPeriodOutputDto ToActivityCountByPeriodOutput(CalculatorOutputBase output, OutputEnvelope env, string timeSpanDurationType)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ActivityCountByPeriodOutputDto { Columns = columns, Rows = rows, TimeSpanDurationType = timeSpanDurationType };
        return WithEnvelope(dto, env, "activity-count-by-period");
    }

    /// <summary>
    /// The from and to activity values are echoed beside the projected table.
    /// </summary>
    public static TimeFromActivityToActivityOutputDto ToTimeFromActivityToActivityOutput(CalculatorOutputBase output, OutputEnvelope env, string fromValue, string toValue)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new TimeFromActivityToActivityOutputDto { Columns = columns, Rows = rows, FromEventValue = fromValue, ToEventValue = toValue };
        return WithEnvelope(dto, env, "time-from-activity-to-activity");
    }

    public static TimeToActivityOutputDto ToTimeToActivityOutput(CalculatorOutputBase output, OutputEnvelope env, string eventValue)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new TimeToActivityOutputDto { Columns = columns, Rows = rows, EventValue = eventValue };
        return WithEnvelope(dto, env, "time-to-activity");
    }

    /// <summary>
    /// defaultTopN is echoed as DefaultTopNVariants; the projected rows are not limited by it here.
    /// </summary>
    public static ProcessFollowsOutputDto ToProcessFollowsOutput(CalculatorOutputBase output, OutputEnvelope env, int defaultTopN)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ProcessFollowsOutputDto { Columns = columns, Rows = rows, DefaultTopNVariants = defaultTopN };
        return WithEnvelope(dto, env, "process-follows");
    }

    public static ProcessMapOutputDto ToProcessMapOutput(CalculatorOutputBase output, OutputEnvelope env, string variantSortMethod)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ProcessMapOutputDto { Columns = columns, Rows = rows, VariantSortMethod = variantSortMethod };
        return WithEnvelope(dto, env, "process-map");
    }

    public static ProcessPerformanceMatrixOutputDto ToProcessPerformanceMatrixOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ProcessPerformanceMatrixOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "process-performance-matrix");
    }

    public static ConcurrentActivitiesOutputDto ToConcurrentActivitiesOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ConcurrentActivitiesOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "concurrent-activities");
    }

    public static CaseOutcomeByCategoryOutputDto ToCaseOutcomeByCategoryOutput(CalculatorOutputBase output, OutputEnvelope env, string attributeName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new CaseOutcomeByCategoryOutputDto { Columns = columns, Rows = rows, AttributeName = attributeName };
        return WithEnvelope(dto, env, "case-outcome-by-category");
    }

    public static DuplicateCasesOutputDto ToDuplicateCasesOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new DuplicateCasesOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "duplicate-cases");
    }

    /// <summary>
    /// Besides the projected table, the three summary counts are read from the typed output rather
    /// than computed from the table rows.
    /// </summary>
    public static DuplicateEventsOutputDto ToDuplicateEventsOutput(CalculatorDuplicateEventsOutput output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new DuplicateEventsOutputDto
        {
            Columns = columns,
            Rows = rows,
            TotalEventCount = output.TotalEventCount,
            DuplicateEventCount = output.DuplicateEventCount,
            CasesWithDuplicates = output.CasesWithDuplicates,
        };
        return WithEnvelope(dto, env, "duplicate-events");
    }

    public static ThreeWayMatchOutputDto ToThreeWayMatchOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ThreeWayMatchOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "3-way-match");
    }

    /// <summary>
    /// The outstanding value is null when the scalar is missing or cannot be converted to double.
    /// </summary>
    public static OutstandingInvoicesOutputDto ToOutstandingInvoicesOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dto = new OutstandingInvoicesOutputDto
        {
            OutstandingValue = ConvertSingleValueToNullableDouble(output.SingleValue),
        };
        return WithEnvelope(dto, env, "outstanding-invoices");
    }

    public static DuplicateInvoicesOutputDto ToDuplicateInvoicesOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new DuplicateInvoicesOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "duplicate-invoices");
    }

    /// <summary>
    /// The sum stays null, not 0, when SingleValue is absent or unconvertible.
    /// </summary>
    public static SumEventColumnOutputDto ToSumEventColumnOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dto = new SumEventColumnOutputDto
        {
            Sum = ConvertSingleValueToNullableDouble(output.SingleValue),
            EventColumnName = columnName,
        };
        return WithEnvelope(dto, env, "sum-event-column");
    }

    /// <summary>
    /// activityValue and the column name are echoed, and the sum comes only from SingleValue.
    /// </summary>
    public static SumEventColumnWithValueOutputDto ToSumEventColumnWithValueOutput(CalculatorOutputBase output, OutputEnvelope env, string columnName, string activityValue)
    {
        ArgumentNullException.ThrowIfNull(output);
        var dto = new SumEventColumnWithValueOutputDto
        {
            Sum = ConvertSingleValueToNullableDouble(output.SingleValue),
            EventColumnName = columnName,
            ActivityValue = activityValue,
        };
        return WithEnvelope(dto, env, "sum-event-column-with-value");
    }

    /// <summary>
    /// period is echoed. Rows are not bucketed here; they are projected as the calculator produced
    /// them.
    /// </summary>
    public static ValueOverTimeOutputDto ToValueOverTimeOutput(CalculatorOutputBase output, OutputEnvelope env, string period)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new ValueOverTimeOutputDto { Columns = columns, Rows = rows, Period = period };
        return WithEnvelope(dto, env, "value-over-time");
    }

    public static UtilizationOutputDto ToUtilizationOutput(CalculatorOutputBase output, OutputEnvelope env, string attributeName)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new UtilizationOutputDto { Columns = columns, Rows = rows, AttributeName = attributeName };
        return WithEnvelope(dto, env, "utilization");
    }

    public static FindTextInAttributesOutputDto ToFindTextInAttributesOutput(CalculatorOutputBase output, OutputEnvelope env, string findText)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new FindTextInAttributesOutputDto { Columns = columns, Rows = rows, FindText = findText };
        return WithEnvelope(dto, env, "find-text-in-attributes");
    }

    public static TimestampQualityOutputDto ToTimestampQualityOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new TimestampQualityOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "timestamp-quality");
    }

    public static AttributeVsActivityMatrixOutputDto ToAttributeVsActivityMatrixOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new AttributeVsActivityMatrixOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "attribute-vs-activity-matrix");
    }

    public static WhatIfReworkOutputDto ToWhatIfReworkOutput(CalculatorOutputBase output, OutputEnvelope env)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new WhatIfReworkOutputDto { Columns = columns, Rows = rows };
        return WithEnvelope(dto, env, "what-if-rework");
    }

    /// <summary>
    /// increaseLateDays and numberOfMonth are echoed as given beside the projected table.
    /// </summary>
    public static WhatIfWorkingCapitalOutputDto ToWhatIfWorkingCapitalOutput(CalculatorOutputBase output, OutputEnvelope env, int increaseLateDays, int numberOfMonth)
    {
        ArgumentNullException.ThrowIfNull(output);
        var (columns, rows) = ProjectSingleTable(output);
        var dto = new WhatIfWorkingCapitalOutputDto { Columns = columns, Rows = rows, IncreaseLateDays = increaseLateDays, NumberOfMonth = numberOfMonth };
        return WithEnvelope(dto, env, "what-if-working-capital");
    }

    /// <summary>
    /// discoveryAlgorithm is echoed next to the XML and does not affect how it is read.
    /// </summary>
    public static BpmnOutputDto ToBpmnOutput(CalculatorOutputBase output, OutputEnvelope env, string discoveryAlgorithm)
    {
        ArgumentNullException.ThrowIfNull(output);
        // The BPMN XML is read from SingleValue; a non-string value yields null.
        var dto = new BpmnOutputDto
        {
            BpmnXml = output.SingleValue as string,
            DiscoveryAlgorithm = discoveryAlgorithm,
        };
        return WithEnvelope(dto, env, "bpmn");
    }
}
