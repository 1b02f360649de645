/*
 * Exposes Semantic Kernel functions that answer process-mining questions about the loaded event
 * log and return plain text for a chat model. GetOutcomeByCategory and GetActiveCasesTrend compute
 * their tables directly from the cases in _context.ActiveCaseView. GetFrequencyStatistics
 * serializes an engine calculator's result to JSON. The remaining functions build one engine
 * calculator each and pass it to RunCalculator, which does the shared loaded-log check, error
 * extraction and line truncation. Every function reads the shared _context state (IsLogLoaded,
 * Log, ActiveCaseView) at call time. Failures inside the try blocks come back as returned error
 * text, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Semantic Kernel plugin for answering business questions about process data.
    /// This plugin provides pre-built analyses for common process mining questions.
    /// </summary>
    public partial class DataQuestionsPlugin
    {
        /// <summary>
        /// Analyzes how cases differ by a categorical attribute (e.g., which engines lead to delays).
        /// </summary>
        [KernelFunction("get_outcome_by_category")]
        [Description("Analyze case outcomes broken down by a categorical attribute.")]
        public string GetOutcomeByCategory(
            [Description("The category column to group by")] string categoryColumn,
            [Description("The metric to analyze: 'duration', 'event_count', or 'rework_rate'")] string metric = "duration")
        {
            // The guard comes first so that _context.Log and ActiveCaseView are never read before
            // a log exists.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                var log = _context.Log;
                var caseView = _context.ActiveCaseView;

                // The column is looked up case-insensitively in the log's case table, cast to
                // SuperTable. If the cast fails, caseTable is null and the `!= true` comparison
                // treats that as a missing column, so an error is returned rather than an
                // exception thrown. The grouping below passes categoryColumn exactly as the caller
                // typed it.
                var caseTable = log.CaseTable as SuperTable;
                if (caseTable?.ColumnList?.Any(c => string.Equals(c.ColumnName, categoryColumn, StringComparison.OrdinalIgnoreCase)) != true)
                {
                    return $"Error: Column '{categoryColumn}' not found in case attributes.";
                }

                // Cases whose value is null are grouped under "(empty)". Groups with fewer than
                // two cases are dropped, so a category held by a single case never appears. If
                // every group is dropped, the result holds only the headers.
                var groups = caseView.Rows
                    .GroupBy(c => c.GetValue(categoryColumn)?.ToString() ?? "(empty)")
                    .Where(g => g.Count() >= 2) // Exclude small groups
                    .ToList();

                var result = new StringBuilder();
                result.AppendLine($"=== {metric.ToUpper()} BY '{categoryColumn.ToUpper()}' ===");
                result.AppendLine();

                // One tuple per surviving group is collected here, then sorted and formatted after
                // the loop.
                var analysis = new List<(string Category, double Metric, int Count)>();

                foreach (var group in groups)
                {
                    double metricValue = 0;
                    // The metric name is compared in lower case. Because the unknown-metric check
                    // sits inside the loop, it is reached only when at least one group survived
                    // the size filter.
                    switch (metric.ToLower())
                    {
                        case "duration":
                            // Duration in hours is the span from the first to the last element of
                            // the case's event array. For example, events at 08:00 and at 20:00
                            // the next day give 36. Cases with fewer than two events are skipped,
                            // and a group with no such case reports 0.
                            var durations = group
                                .Where(c => c.Events.Length > 1)
                                .Select(c => (c.Events[c.Events.Length - 1].Time - c.Events[0].Time).TotalHours)
                                .ToList();
                            metricValue = durations.Count > 0 ? durations.Average() : 0;
                            break;
                        case "event_count":
                            // Mean number of events per case in the group. Single-event cases
                            // count here, unlike in the duration branch.
                            metricValue = group.Average(c => c.Events.Length);
                            break;
                        case "rework_rate":
                            // A case counts as rework when any activity name occurs more than once
                            // in it. The share is scaled to a percentage: 3 reworked cases out of
                            // 4 give 75.
                            metricValue = group.Count(c =>
                                c.Events.GroupBy(e => e.Activity)
                                    .Any(g => g.Count() > 1)) / (double)group.Count() * 100;
                            break;
                        default:
                            return $"Error: Unknown metric '{metric}'. Use 'duration', 'event_count', or 'rework_rate'.";
                    }
                    // Count is the full group size, including cases that the duration branch left
                    // out of its average.
                    analysis.Add((group.Key, metricValue, group.Count()));
                }

                // Sort by metric descending
                analysis = analysis.OrderByDescending(x => x.Metric).ToList();

                // Any metric reaching this point is one of the three known names, so the fallback
                // label here is reached only for rework_rate.
                var metricLabel = metric.ToLower() == "duration" ? "Avg Duration" : (metric.ToLower() == "event_count" ? "Avg Events" : "Rework Rate");
                result.AppendLine($"{"Category",-30} {"Cases",10} {metricLabel,15}");
                result.AppendLine(new string('-', 60));

                // Only the 20 categories with the highest metric are printed, and nothing in the
                // output says how many were omitted.
                foreach (var row in analysis.Take(20))
                {
                    // Durations go through FormatHours, rework rates get one decimal and a percent
                    // sign, and event averages get one decimal.
                    var valueStr = metric.ToLower() == "duration" ? FormatHours(row.Metric)
                        : (metric.ToLower() == "rework_rate" ? $"{row.Metric:F1}%" : $"{row.Metric:F1}");
                    // Columns are padded to widths 30, 10 and 15. A longer category name is not
                    // cut, so it shifts the remaining columns of that row.
                    result.AppendLine($"{row.Category,-30} {row.Count,10:N0} {valueStr,15}");
                }

                return result.ToString();
            }
            catch (Exception ex)
            {
                return $"Error analyzing outcome by category: {ex.Message}";
            }
        }

        /// <summary>
        /// Gets active cases over time (work in progress trend).
        /// </summary>
        [KernelFunction("get_active_cases_trend")]
        [Description("Show work-in-progress (active cases) over time.")]
        public string GetActiveCasesTrend(
            [Description("Time period grouping: 'day', 'week', or 'month'")] string period = "month")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                var caseView = _context.ActiveCaseView;
                // Every event in the view is materialized only to find the earliest and latest
                // timestamps.
                var events = caseView.GetAllEvents().ToList();

                if (events.Count == 0)
                {
                    return "No events found in the log.";
                }

                var minTime = events.Min(e => e.Time);
                var maxTime = events.Max(e => e.Time);

                // Build time buckets
                var buckets = new List<(DateTime Start, DateTime End, string Label)>();
                // Buckets start at midnight of the earliest event's date and keep going until they
                // pass the latest event, so the last bucket always contains maxTime. Week buckets
                // run seven days from that date rather than aligning to a weekday. Month buckets
                // instead start on the first day of the earliest event's month, so each bucket
                // spans the calendar month named by its label.
                var current = minTime.Date;
                // The same lower-cased comparison as the switch below decides this, so "Month",
                // "year" or any unrecognised value all get month buckets aligned to the first of
                // the month.
                if (period.ToLower() != "day" && period.ToLower() != "week")
                    current = new DateTime(current.Year, current.Month, 1, 0, 0, 0, current.Kind);
                // Each bucket covers the half-open range [current, next). Comparing against
                // maxTime itself guarantees that the bucket holding the latest event is created.
                while (current <= maxTime)
                {
                    DateTime next;
                    string label;
                    switch (period.ToLower())
                    {
                        case "day":
                            next = current.AddDays(1);
                            label = current.ToString("yyyy-MM-dd");
                            break;
                        case "week":
                            next = current.AddDays(7);
                            label = $"Week of {current:yyyy-MM-dd}";
                            break;
                        default: // month
                            next = current.AddMonths(1);
                            label = current.ToString("yyyy-MM");
                            break;
                    }
                    // Buckets are appended in time order, and the later Take(24) relies on that
                    // order.
                    buckets.Add((current, next, label));
                    current = next;
                }

                var result = new StringBuilder();
                result.AppendLine($"=== ACTIVE CASES BY {period.ToUpper()} ===");
                result.AppendLine();
                result.AppendLine($"{"Period",-20} {"Active Cases",15} {"Started",10} {"Completed",10}");
                result.AppendLine(new string('-', 60));

                // Only the earliest 24 buckets are reported. For example, a day period over 100
                // days shows just the first 24 days, with no note of the rest.
                foreach (var bucket in buckets.Take(24))
                {
                    var casesActive = 0;
                    var casesStarted = 0;
                    var casesCompleted = 0;

                    // Every case is scanned for every bucket, so the cost grows with buckets times
                    // cases.
                    foreach (var caseRow in caseView.Rows)
                    {
                        // Cases without events have no start or end time and are left out of all
                        // three counts.
                        if (caseRow.Events.Length == 0) continue;

                        // Start and end are read from the first and last array elements, the same
                        // way the duration metric in GetOutcomeByCategory reads them.
                        var caseStart = caseRow.Events[0].Time;
                        var caseEnd = caseRow.Events[caseRow.Events.Length - 1].Time;

                        // Active: case started before bucket end and ended after bucket start
                        if (caseStart < bucket.End && caseEnd >= bucket.Start)
                            casesActive++;

                        // Because buckets do not overlap, a case is counted as started in at most
                        // one bucket. A case that starts and ends within one bucket counts there
                        // as active, started and completed.
                        if (caseStart >= bucket.Start && caseStart < bucket.End)
                            casesStarted++;

                        // Completion uses the same half-open test on the last event, so each case
                        // is counted as completed in at most one bucket.
                        if (caseEnd >= bucket.Start && caseEnd < bucket.End)
                            casesCompleted++;
                    }

                    // Counts use N0 formatting, so large values get thousands separators.
                    result.AppendLine($"{bucket.Label,-20} {casesActive,15:N0} {casesStarted,10:N0} {casesCompleted,10:N0}");
                }

                return result.ToString();
            }
            catch (Exception ex)
            {
                return $"Error calculating active cases trend: {ex.Message}";
            }
        }

        /// <summary>
        /// Gets the frequency distribution of activities.
        /// </summary>
        [KernelFunction("get_frequency_statistics")]
        [Description("Get detailed frequency statistics for activities using the valdetor engine calculator.")]
        public string GetFrequencyStatistics()
        {
            // The guard and the error text here are shorter than in the other functions, but they
            // play the same role.
            if (!_context.IsLogLoaded) return "Error: No data loaded.";
            try
            {
                // The result is serialized directly without going through RunCalculator. That
                // means there is no Result.IsOk check and no row limit, and the caller receives
                // the whole output object as indented JSON.
                var calculator = new CalculatorActivityFrequency();
                var result = calculator.Calculate(_context.ActiveCaseView);
                return Newtonsoft.Json.JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception ex) { return $"Error calculating frequency: {ex.Message}"; }
        }

        #region ValdeTor Engine Calculator Tools

        /// <summary>
        /// Helper method to run a calculator and format the output.
        /// </summary>
        private string RunCalculator<TOutput>(Func<TOutput> executeCalculator, string calculatorName, int maxRows = 50) where TOutput : CalculatorOutputBase
        {
            // Callers that validate a column run the same check before calling this helper, so it
            // can run twice. Callers that do not validate rely on this one.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // The delegate both builds and runs the calculator inside the try block, so
                // exceptions from construction or Calculate become error text. The variable holds
                // the calculator's output object.
                var calculator = executeCalculator();
                // Check for error in the Result
                if (calculator.Result != null && !calculator.Result.IsOk)
                {
                    // A null Result is treated as success. Only the first message is reported, and
                    // "Unknown error" replaces a null or empty message list.
                    var error = calculator.Result.MessageList?.FirstOrDefault() ?? "Unknown error";
                    return $"Error running {calculatorName}: {error}";
                }

                // The chat text comes from the output object itself, so formatting is decided by
                // each calculator.
                var output = calculator.GenerateChatText();

                // Empty or whitespace-only text becomes an explicit "No data returned" reply
                // instead of an empty string.
                if (string.IsNullOrWhiteSpace(output))
                {
                    return $"{calculatorName}: No data returned";
                }

                // Limit output rows if needed
                var lines = output.Split('\n');
                // With maxRows 50 and 120 lines, the first 50 lines are returned followed by
                // "(Showing 50 of 120 rows)". A maxRows of zero or less returns only that note.
                if (lines.Length > maxRows)
                {
                    var truncated = string.Join("\n", lines.Take(maxRows));
                    return $"{truncated}\n... (Showing {maxRows} of {lines.Length} rows)";
                }

                return output;
            }
            catch (Exception ex)
            {
                return $"Error running {calculatorName}: {ex.Message}";
            }
        }

        /// <summary>
        /// Calculates start activities (first events of cases) using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_start_activities")]
        [Description("Get start activities analysis using the valdetor engine calculator. Shows which activities cases begin with, including frequency counts and percentages.")]
        public string CalcStartActivities()
        {
            // Each wrapper builds a fresh calculator inside the lambda and runs it on whatever
            // view is active at call time. The default limit of 50 lines applies.
            return RunCalculator(() =>
            {
                var calc = new CalculatorCaseFrequencyByFirstEvent();
                return calc.Calculate(_context.ActiveCaseView);
            }, "Start Activities");
        }

        /// <summary>
        /// Calculates end activities (last events of cases) using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_end_activities")]
        [Description("Get end activities analysis using the valdetor engine calculator. Shows which activities cases end with, including frequency counts and percentages.")]
        public string CalcEndActivities()
        {
            return RunCalculator(() =>
            {
                // This calculator's namespace is not among the usings at the top, so its type name
                // is written in full.
                var calc = new valdetor.Engine.FilterAndCalculator.Calculators.Frequency.CalculatorCaseFrequencyByLastEvent();
                return calc.Calculate(_context.ActiveCaseView);
            }, "End Activities");
        }

        /// <summary>
        /// Calculates variant frequency using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_variant_frequency")]
        [Description("Get variant frequency analysis using the valdetor engine calculator. Shows process variants (unique paths) and their frequencies.")]
        public string CalcVariantFrequency([Description("Maximum number of variants to return (default 50)")] int maxVariants = 50)
        {
            // maxVariants is passed as RunCalculator's maxRows, so it caps output lines rather
            // than variants, and any header lines use part of that cap.
            return RunCalculator(() =>
            {
                var calc = new CalculatorCaseFrequencyByVariant();
                return calc.Calculate(_context.ActiveCaseView);
            }, "Variant Frequency", maxVariants);
        }

        /// <summary>
        /// Calculates detailed case duration statistics using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_case_durations")]
        [Description("Get detailed case duration statistics using the valdetor engine calculator. Returns percentiles, mean, median, max, std dev, and sum.")]
        public string CalcCaseDurations()
        {
            // Same pattern, with the engine's duration calculator and the default 50-line limit.
            return RunCalculator(() =>
            {
                var calc = new CalculatorCaseDurations();
                return calc.Calculate(_context.ActiveCaseView);
            }, "Case Durations");
        }

        /// <summary>
        /// Calculates rework statistics using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_rework")]
        [Description("Get rework (repeated activities) analysis using the valdetor engine calculator. Shows which activities are repeated within cases and the impact on duration.")]
        public string CalcRework()
        {
            // Same pattern, with the generic rework calculator over the active view.
            return RunCalculator(() =>
            {
                var calc = new CalculatorReworkGeneric();
                return calc.Calculate(_context.ActiveCaseView);
            }, "Rework Analysis");
        }

        /// <summary>
        /// Calculates timestamp quality analysis using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_timestamp_quality")]
        [Description("Analyze timestamp quality in the data. Detects future timestamps, default timestamps, and same-timestamp events within cases.")]
        public string CalcTimestampQuality()
        {
            // Same pattern, with the timestamp quality calculator over the active view.
            return RunCalculator(() =>
            {
                var calc = new CalculatorTimestampQuality();
                return calc.Calculate(_context.ActiveCaseView);
            }, "Timestamp Quality");
        }

        /// <summary>
        /// Gets comprehensive dataset information using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_dataset_info")]
        [Description("Get comprehensive dataset information using the valdetor engine calculator. Returns metadata about the loaded dataset including case/event counts, timespan, activities, and attributes.")]
        public string CalcDatasetInfo()
        {
            // Same pattern. The dataset information comes from the active view, not from the log
            // as a whole.
            return RunCalculator(() =>
            {
                var calc = new CalculatorDataInformation();
                return calc.Calculate(_context.ActiveCaseView);
            }, "Dataset Information");
        }

        /// <summary>
        /// Gets frequency distribution of an event-level column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_event_frequency_by_column")]
        [Description("Get frequency distribution for values in an event-level column. Shows count and percentage for each unique value.")]
        public string CalcEventFrequencyByColumn(
            [Description("The event-level column name to analyze")] string columnName)
        {
            // The loaded-log check comes before the column check because the check reads
            // _context.Log.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Validate column exists
            var eventTable = _context.Log?.EventTable;
            var columnList = eventTable?.ColumnList;
            // The column must exist in the event table under a case-insensitive match. The
            // calculator then receives columnName in the caller's casing, not the stored column
            // name.
            if (columnList == null || !columnList.Any(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"Error: Event column '{columnName}' not found. Use get_attributes() to see available columns.";
            }

            // The column name is also embedded in the calculator label, so it appears in any error
            // or truncation message.
            return RunCalculator(() =>
            {
                var calc = new CalculatorEventFrequencyByEventColumn
                {
                    EventColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Event Frequency by {columnName}");
        }

        /// <summary>
        /// Gets frequency distribution of a case-level column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_case_frequency_by_column")]
        [Description("Get frequency distribution for values in a case-level column. Shows count and percentage for each unique value.")]
        public string CalcCaseFrequencyByColumn(
            [Description("The case-level column name to analyze")] string columnName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Validate column exists
            var caseTable = _context.Log?.CaseTable;
            var caseColumnList = caseTable?.ColumnList;
            // This mirrors the event-column check but searches the case table's column list, again
            // case-insensitively.
            if (caseColumnList == null || !caseColumnList.Any(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"Error: Case column '{columnName}' not found. Use get_attributes() to see available columns.";
            }

            // The calculator receives the name as typed, through CaseColumnName instead of
            // EventColumnName.
            return RunCalculator(() =>
            {
                var calc = new CalculatorCaseFrequencyByCaseColumn
                {
                    CaseColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Case Frequency by {columnName}");
        }

        /// <summary>
        /// Calculates sum of a numeric event column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_attribute_sum")]
        [Description("Calculate the sum of a numeric column across all events.")]
        public string CalcAttributeSum(
            [Description("The numeric column name to sum")] string columnName)
        {
            // No column check is made here, so an unknown or non-numeric column shows up only
            // through the calculator's Result messages or an exception caught in RunCalculator.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            return RunCalculator(() =>
            {
                var calc = new CalculatorSumEventColumn
                {
                    EventColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Sum of {columnName}");
        }

        /// <summary>
        /// Calculates sum of a numeric event column for a specific activity using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_attribute_sum_for_activity")]
        [Description("Calculate the sum of a numeric column for events matching a specific activity.")]
        public string CalcAttributeSumForActivity(
            [Description("The numeric column name to sum")] string columnName,
            [Description("The activity name to filter events")] string activityName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Validate activity exists
            if (_context.Log?.ActivityNames == null || !_context.Log.ActivityNames.Contains(activityName))
            {
                return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
            }

            // Only the activity is validated beforehand, and the column name goes to the
            // calculator unchecked.
            return RunCalculator(() =>
            {
                // Both properties must be set before Calculate runs, which is why they are set in
                // the object initializer inside the lambda.
                var calc = new CalculatorSumEventColumnWithValue
                {
                    EventColumnName = columnName,
                    ActivityValue = activityName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Sum of {columnName} for {activityName}");
        }

        /// <summary>
        /// Calculates average of a numeric event column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_attribute_average")]
        [Description("Calculate the average value of a numeric column.")]
        public string CalcAttributeAverage(
            [Description("The numeric column name to average")] string columnName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // The average, minimum, maximum and median functions share this shape. They set
            // AttributeColumnName and do no column check of their own.
            return RunCalculator(() =>
            {
                var calc = new CalculatorAttributeAverage
                {
                    AttributeColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Average of {columnName}");
        }

        /// <summary>
        /// Calculates minimum of a numeric event column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_attribute_min")]
        [Description("Calculate the minimum value of a numeric column.")]
        public string CalcAttributeMin(
            [Description("The numeric column name")] string columnName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Minimum follows the same pattern as the average function above.
            return RunCalculator(() =>
            {
                var calc = new CalculatorAttributeMin
                {
                    AttributeColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Minimum of {columnName}");
        }

        /// <summary>
        /// Calculates maximum of a numeric event column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_attribute_max")]
        [Description("Calculate the maximum value of a numeric column.")]
        public string CalcAttributeMax(
            [Description("The numeric column name")] string columnName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Maximum follows the same pattern, with only the calculator type and the label
            // changed.
            return RunCalculator(() =>
            {
                var calc = new CalculatorAttributeMax
                {
                    AttributeColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Maximum of {columnName}");
        }

        /// <summary>
        /// Calculates median of a numeric event column using ValdeTor engine.
        /// </summary>
        [KernelFunction("calc_attribute_median")]
        [Description("Calculate the median value of a numeric column.")]
        public string CalcAttributeMedian(
            [Description("The numeric column name")] string columnName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Median follows the same pattern, and its output is cut at the default 50 lines.
            return RunCalculator(() =>
            {
                var calc = new CalculatorAttributeMedian
                {
                    AttributeColumnName = columnName
                };
                return calc.Calculate(_context.ActiveCaseView);
            }, $"Median of {columnName}");
        }

        #endregion
    }
}
