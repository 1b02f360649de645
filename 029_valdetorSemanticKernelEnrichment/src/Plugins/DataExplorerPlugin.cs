/*
 * Exposes read-only Semantic Kernel functions that let a model inspect the loaded case/event log
 * and the enrichment block list, each returning plain text built with a StringBuilder. Every
 * function reads the injected context at call time and keeps no state of its own, so results
 * follow whatever the context currently holds. Each first checks IsDataLoaded and returns an
 * explanatory string instead of throwing, so the model receives a readable answer in every case.
 * Functions can be called in any order; the column-not-found message steers the model toward
 * get_available_columns.
 */
using valdetor.SemanticKernel.Enrichment.Context;
using Microsoft.SemanticKernel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace valdetor.SemanticKernel.Enrichment.Plugins
{
    /// <summary>
    /// Plugin for exploring loaded data and understanding column structures.
    /// Provides the AI with knowledge about what data is available.
    /// </summary>
    public class DataExplorerPlugin
    {
        /// <summary>
        /// The only state: the shared enrichment context, read afresh by every function rather than
        /// copied at construction.
        /// </summary>
        private readonly IEnrichmentContext _context;

        public DataExplorerPlugin(IEnrichmentContext context)
        {
            _context = context;
        }

        [KernelFunction("get_data_overview")]
        [Description("Get an overview of the loaded data including case/event counts and column summary.")]
        public string GetDataOverview()
        {
            // Guarding on IsDataLoaded keeps the later dereferences of Log, CaseTable and
            // EventTable from running on an empty context.
            if (!_context.IsDataLoaded)
            {
                return "No data loaded. Please ensure data is loaded first.";
            }

            var log = _context.Log;
            var sb = new StringBuilder();

            sb.AppendLine($"Dataset: {_context.DatasetName}");
            // The N0 format adds group separators with no decimals, so 12345 prints as "12,345" in
            // an English culture.
            sb.AppendLine($"Cases: {_context.CaseCount:N0}");
            sb.AppendLine($"Events: {_context.EventCount:N0}");
            // A null ActivityNames array is reported as zero activities rather than throwing.
            sb.AppendLine($"Unique activities: {log.ActivityNames?.Length ?? 0}");
            sb.AppendLine();

            sb.AppendLine("Case Columns:");
            foreach (var column in log.CaseTable.ColumnList)
            {
                // Hidden columns are skipped, but calculated columns are still listed here, unlike
                // in get_available_columns.
                if (!column.Hidden)
                {
                    sb.AppendLine($"  - {column.ColumnName} ({column.DataType})");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Event Columns:");
            foreach (var column in log.EventTable.ColumnList)
            {
                if (!column.Hidden)
                {
                    sb.AppendLine($"  - {column.ColumnName} ({column.DataType})");
                }
            }

            return sb.ToString();
        }

        [KernelFunction("get_available_columns")]
        [Description("Get all available columns in the loaded data with their types.")]
        public string GetAvailableColumns()
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded. Please ensure data is loaded first.";
            }

            var log = _context.Log;
            var sb = new StringBuilder();

            sb.AppendLine("CASE COLUMNS (apply to entire case):");
            foreach (var column in log.CaseTable.ColumnList)
            {
                // Both hidden and calculated columns are excluded, so this list can be shorter
                // than the one in the overview.
                if (!column.Hidden && !column.IsCalculated)
                {
                    sb.AppendLine($"  - {column.ColumnName} : {column.DataType}");
                }
            }

            sb.AppendLine();
            sb.AppendLine("EVENT COLUMNS (apply to each event):");
            foreach (var column in log.EventTable.ColumnList)
            {
                if (!column.Hidden && !column.IsCalculated)
                {
                    sb.AppendLine($"  - {column.ColumnName} : {column.DataType}");
                }
            }

            return sb.ToString();
        }

        [KernelFunction("get_available_activities")]
        [Description("Get all unique activity names in the loaded data with their frequencies.")]
        public string GetAvailableActivities()
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded. Please ensure data is loaded first.";
            }

            var log = _context.Log;
            // The header count comes from this activity list, while the listed rows and
            // frequencies come from the event tally below.
            var activities = log.CaseView?.GetAllActivities(false);

            if (activities == null || activities.Length == 0)
            {
                return "No activities found in the data.";
            }

            // Count occurrences
            var counts = new Dictionary<string, int>();
            var events = log.CaseView?.GetAllEvents();
            if (events != null)
            {
                // Occurrences are counted per event across all cases; events with a null or empty
                // activity are not counted.
                foreach (var evt in events)
                {
                    var activity = evt.Activity;
                    if (!string.IsNullOrEmpty(activity))
                    {
                        // TryGetValue leaves currentCount at 0 for a new key, so the first
                        // sighting stores 1 and later ones increment it.
                        counts.TryGetValue(activity, out var currentCount);
                        counts[activity] = currentCount + 1;
                    }
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Found {activities.Length} unique activities:");
            sb.AppendLine();

            // The most frequent activities come first; equal counts have no defined relative order
            // because dictionary enumeration order is not specified.
            foreach (var kvp in counts.OrderByDescending(kvp => kvp.Value))
            {
                sb.AppendLine($"  - \"{kvp.Key}\": {kvp.Value:N0} occurrences");
            }

            return sb.ToString();
        }

        [KernelFunction("get_column_statistics")]
        [Description("Get statistics for a specific column (min, max, avg for numeric; unique values for text).")]
        public string GetColumnStatistics(
            [Description("Name of the column to analyze")] string columnName)
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded. Please ensure data is loaded first.";
            }

            var log = _context.Log;
            // The name is resolved by the log itself, so either case or event columns can match; a
            // null result gives a hint instead of an exception.
            var column = log.GetColumn(columnName);

            if (column == null)
            {
                return $"Column '{columnName}' not found. Use get_available_columns() to see available columns.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Column: {columnName}");
            sb.AppendLine($"Type: {column.DataType}");
            sb.AppendLine($"Table: {column.Source}");
            sb.AppendLine();

            // Get sample values
            var values = new List<object>();
            // Case columns read one value per case row, while event columns read only the first
            // 1000 events, so event statistics are a sample.
            if (column.Source == Engine.Model.Super.SourceEnum.Case)
            {
                foreach (var caseRow in log.CaseView.Rows)
                {
                    values.Add(caseRow.GetValue(columnName));
                }
            }
            else
            {
                var events = log.CaseView.GetAllEvents().Take(1000);
                foreach (var evt in events)
                {
                    values.Add(evt.GetValue(columnName));
                }
            }

            // Distinct compares the boxed values with Equals, so the unique count ignores repeats
            // and nulls.
            var nonNullValues = values.Where(v => v != null).Distinct().ToArray();
            sb.AppendLine($"Unique values (sampled): {nonNullValues.Length}");

            // Numeric stats if applicable
            var numericValues = values.Where(v => v != null && IsNumeric(v)).Select(v => Convert.ToDouble(v)).ToArray();
            if (numericValues.Length > 0)
            {
                sb.AppendLine($"Min: {numericValues.Min():N2}");
                sb.AppendLine($"Max: {numericValues.Max():N2}");
                sb.AppendLine($"Avg: {numericValues.Average():N2}");
            }
            else if (nonNullValues.Length <= 20)
            {
                sb.AppendLine("Values:");
                foreach (var val in nonNullValues.Take(20))
                {
                    sb.AppendLine($"  - {val}");
                }
                if (nonNullValues.Length > 20)
                {
                    sb.AppendLine($"  ... and {nonNullValues.Length - 20} more");
                }
            }

            return sb.ToString();
        }

        [KernelFunction("get_activity_transitions")]
        [Description("Get common activity transitions (pairs) for duration calculations.")]
        public string GetActivityTransitions(
            [Description("Maximum number of transitions to return")] int maxResults = 20)
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded. Please ensure data is loaded first.";
            }

            var log = _context.Log;

            // Collect all transitions
            var transitions = new Dictionary<string, int>();

            // Transitions are counted within each case only; a case with fewer than two events
            // contributes nothing.
            foreach (var caseRow in log.CaseView.Rows)
            {
                var caseEvents = caseRow.Events;
                if (caseEvents != null && caseEvents.Length >= 2)
                {
                    // Each adjacent pair in the case's event array counts once: activities A, B,
                    // A, B yield "A -> B" twice and "B -> A" once.
                    for (int i = 0; i < caseEvents.Length - 1; i++)
                    {
                        var from = caseEvents[i].Activity;
                        var to = caseEvents[i + 1].Activity;

                        // A pair is skipped if either side has no activity name, so that gap
                        // breaks the chain at that point.
                        if (!string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to))
                        {
                            var key = $"{from} -> {to}";
                            transitions.TryGetValue(key, out var currentCount);
                            transitions[key] = currentCount + 1;
                        }
                    }
                }
            }

            if (transitions.Count == 0)
            {
                return "No activity transitions found in the data.";
            }

            var sb = new StringBuilder();
            sb.AppendLine("Top activity transitions (for duration calculations):");
            sb.AppendLine();

            // Sorted by count descending and cut to maxResults; a zero or negative maxResults
            // leaves only the header lines.
            var sorted = transitions.OrderByDescending(kvp => kvp.Value)
                                    .Take(maxResults);

            foreach (var kvp in sorted)
            {
                sb.AppendLine($"  {kvp.Key}: {kvp.Value:N0} occurrences");
            }

            return sb.ToString();
        }

        [KernelFunction("get_current_enrichment_state")]
        [Description("Get the current state of the enrichment notebook including all blocks.")]
        public string GetCurrentEnrichmentState()
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Dataset: {_context.DatasetName}");
            sb.AppendLine($"Cases: {_context.CaseCount:N0}, Events: {_context.EventCount:N0}");
            sb.AppendLine();

            if (_context.Blocks.Count == 0)
            {
                sb.AppendLine("No enrichment blocks added yet.");
            }
            else
            {
                sb.AppendLine($"Enrichment Blocks ({_context.Blocks.Count}):");

                for (int i = 0; i < _context.Blocks.Count; i++)
                {
                    var block = _context.Blocks[i];
                    // Blocks are numbered from 1; a null Title falls back to the operator name,
                    // but an empty Title does not.
                    sb.AppendLine($"  [{i + 1}] {block.Title ?? block.OperatorName}");
                    sb.AppendLine($"      Operator: {block.OperatorName}");
                }
            }

            return sb.ToString();
        }

        private static bool IsNumeric(object value)
        {
            // Only these seven boxed types count as numeric; strings holding digits, and types
            // such as uint or ulong, go down the text path.
            return value is int || value is long || value is float || value is double || value is decimal || value is short || value is byte;
        }
    }
}
