/*
 * Groups case rows by variant, ranks the groups by case count, and returns both the ranked
 * VariantInfo array and a DataTable with each variant's name, count, share, running share and
 * average case duration. Case durations are computed once up front into a dictionary, so the
 * per-variant averages only look them up. Each VariantInfo is filled in partly during grouping and
 * partly in the ranking loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Variants;

public class CalculatorCaseFrequencyByVariant : CalculatorBase, ICalculator<CalculatorVariantsOutput>
{
    public event CalculateProgressChangedEventHandler ProgressEvent;
    public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
    {
        return new CalculatorResult(BlockResultTypeEnum.Success);
    }

    public string ToEnglish(SuperCaseView caseView)
    {
        return null;
    }

    public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
    {
        return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
    }

    public CalculatorVariantsOutput Calculate(SuperCaseView caseView)
    {
        // Cache the duration of each case
        var durationCache = BuildCaseDurationCache(caseView);

        // Each group keeps all its cases plus the first one as a sample. EventCount is read from
        // that sample only.
        var list = caseView.Rows.GroupBy(c => c.Variant).Select(grp => new VariantInfo()
        {
            Variant = grp.Key,
            Cases = grp.ToArray(),
            Count = grp.Count(),
            SampleCase = grp.First(),
            EventCount = grp.First().EventCount
        }).ToArray();

        var log = caseView.CaseTable.Log;

        var dataTable = new DataTable();
        dataTable.Columns.Add("Variant", typeof(string));
        dataTable.Columns.Add("Count", typeof(long));
        dataTable.Columns.Add("Percent", typeof(double));
        dataTable.Columns.Add("CumulativePercent", typeof(double));
        dataTable.Columns.Add("Average Duration", typeof(TimeSpan));

        // sum is the total number of rows, so the percents add up to 1. With no rows the loop
        // below never runs, and nothing is divided by zero.
        var sum = list.Sum(p => p.Count);
        // Variants with equal counts keep the order in which they first appeared, because
        // OrderByDescending is stable.
        var orderedList = list.OrderByDescending(p => p.Count).ToArray();
        int count = 0;
        double cumulativePercent = 0;
        foreach (var aggValue in orderedList)
        {
            // count is the 1-based rank, used to name variants that have no VariantName of their
            // own; for example, the third-ranked one becomes Variant3.
            count++;
            if (aggValue.SampleCase?.VariantName != null)
            {
                aggValue.VariantName = aggValue.SampleCase.VariantName;
            }
            else
            {
                aggValue.VariantName = $"Variant{count}";
            }

            aggValue.Percent = ((double)aggValue.Count) / (double)sum;
            var row = dataTable.NewRow();
            if (aggValue.SampleCase?.VariantName != null)
            {
                row["Variant"] = aggValue.SampleCase?.VariantName;
            }
            else
            {
                row["Variant"] = aggValue.VariantName;
            }

            row["Count"] = aggValue.Count;
            row["Percent"] = aggValue.Percent;
            // This is a running total over the ranked list: counts 6, 3 and 1 give percents 0.6,
            // 0.3 and 0.1, and cumulative values 0.6, 0.9 and 1.0.
            cumulativePercent += aggValue.Percent;
            row["CumulativePercent"] = cumulativePercent;

            if (aggValue.Cases != null)
            {
                // Every case here came from caseView.Rows, the same set the cache was built from,
                // so each lookup finds its key.
                TimeSpan duration = aggValue.Cases.Select(p => durationCache[p]).ToArray().Mean();
                row["Average Duration"] = duration;

                aggValue.AverageDuration = duration;
            }

            dataTable.Rows.Add(row);
        }
        try
        {
            this.ProgressEvent?.Invoke(100);
        }
        catch (System.Exception error)
        {
            Log.Error(error, error.Message ?? "");
        }


        return new CalculatorVariantsOutput(this.GetType().Name ?? "", dataTable)
        {
            Variants = orderedList
        };
    }

    private static Dictionary<SuperCaseRow, System.TimeSpan> BuildCaseDurationCache(SuperCaseView caseView)
    {
        var cache = new Dictionary<SuperCaseRow, System.TimeSpan>();
        foreach (var row in caseView.Rows)
        {
            cache[row] = row.GetCaseDuration();
        }
        return cache;
    }

    /// <summary>
    /// This calculator has no settings, so loading ignores the text and saving returns an empty
    /// string.
    /// </summary>
    public void LoadSettingsFromText(string text)
    {
        // Nothing to load here
    }

    public string SaveSettingsToString()
    {
        return "";
    }
}
