/*
 * Exposes kernel functions that let an AI model build, inspect and edit a list of enrichment
 * blocks over a dataset held by a shared IEnrichmentContext. Each add_ function first checks
 * IsDataLoaded, then builds an operator object, sets its properties from the arguments, and passes
 * it to _context.AddOperator with a readable title. Exceptions thrown inside those try blocks are
 * turned into "Error:" strings, so the model always gets a text reply. get_enrichment_state,
 * remove_block and clear_all_blocks read or change the same block list through the context.
 * suggest_enrichments only reads columns and events and returns advice as text, without adding any
 * block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.Enrichment.Context;
using valdetor.Engine.Enrichment;
using System.Linq;
using System.Text;

namespace valdetor.SemanticKernel.Enrichment.Plugins
{
    /// <summary>
    /// Plugin that allows the AI to build enrichment operations on the loaded dataset.
    /// The AI can directly add, remove, or modify enrichment blocks based on user requests.
    /// </summary>
    public class EnrichmentBuilderPlugin
    {
        /// <summary>
        /// Shared context that every function reads and writes through; the plugin keeps no block
        /// list or dataset state of its own.
        /// </summary>
        private readonly IEnrichmentContext _context;

        public EnrichmentBuilderPlugin(IEnrichmentContext context)
        {
            _context = context;
        }

        [KernelFunction("add_rename_column")]
        [Description("Rename a column to a new name. Use this to fix column names with spaces or make them more descriptive.")]
        public string AddRenameColumn(
            [Description("Current name of the column to rename")] string columnName,
            [Description("New name for the column")] string newName,
            [Description("Optional display name (shown in UI)")] string? displayName = null)
        {
            // Each function starts with this guard and returns a message instead of throwing, so
            // the model can read why nothing happened and react.
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // Old and new names go to the constructor; the display name is set only when it is
                // non-null and non-empty, so an omitted or blank value leaves the operator's
                // default in place.
                var op = new OperatorRenameAtribute(columnName, newName);
                if (!string.IsNullOrEmpty(displayName))
                {
                    op.NewAttributeDisplayName = displayName;
                }

                // The second argument is the title that get_enrichment_state prints for this
                // block.
                _context.AddOperator(op, $"Rename '{columnName}' to '{newName}'");
                // The bracketed number is Blocks.Count read after AddOperator returns; if one
                // block is appended to two existing ones, the reply says [3], matching the 1-based
                // position that remove_block accepts.
                return $"Added block [{_context.Blocks.Count}]: Rename '{columnName}' to '{newName}'";
            }
            catch (Exception ex)
            {
                // Any exception from building the operator or from AddOperator ends up here, and
                // only its message is passed back to the model.
                return $"Error adding rename operator: {ex.Message}";
            }
        }

        [KernelFunction("add_hide_column")]
        [Description("Hide a column from view. The data is preserved but not shown in output.")]
        public string AddHideColumn(
            [Description("Name of the column to hide")] string columnName)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // Only AttributeName is set; this method does not check that the column exists, so
                // an unknown name reaches the operator unchanged.
                var op = new HideAttribute
                {
                    AttributeName = columnName
                };
                _context.AddOperator(op, $"Hide '{columnName}'");
                return $"Added block [{_context.Blocks.Count}]: Hide '{columnName}'";
            }
            catch (Exception ex)
            {
                return $"Error adding hide operator: {ex.Message}";
            }
        }

        [KernelFunction("add_replace_value")]
        [Description("Replace specific values in a column with a new value.")]
        public string AddReplaceValue(
            [Description("Name of the column to modify")] string columnName,
            [Description("Value to find and replace")] string oldValue,
            [Description("New value to use")] string newValue)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // All three strings are passed through unchanged, with no trimming or existence
                // check on the column or the value.
                var op = new ReplaceAttributeValue
                {
                    AttributeName = columnName,
                    OriginalValue = oldValue,
                    NewValue = newValue
                };
                _context.AddOperator(op, $"Replace '{oldValue}' with '{newValue}' in '{columnName}'");
                return $"Added block [{_context.Blocks.Count}]: Replace '{oldValue}' -> '{newValue}' in '{columnName}'";
            }
            catch (Exception ex)
            {
                return $"Error adding replace operator: {ex.Message}";
            }
        }

        [KernelFunction("add_remove_activities")]
        [Description("Remove specific activities from the event log by their name.")]
        public string AddRemoveActivities(
            [Description("Array of activity names to remove")] string[] activitiesToRemove)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            // A null or empty array is rejected before any operator is built, so no block is added
            // for an empty request.
            if (activitiesToRemove == null || activitiesToRemove.Length == 0)
            {
                return "Error: Please specify at least one activity to remove.";
            }

            try
            {
                var op = new OperatorRemoveActivities
                {
                    RemoveActivities = activitiesToRemove
                };
                // The title names the activity when there is one and otherwise only gives a count,
                // e.g. ["A","B","C"] gives "Remove 3 activities"; the reply below still lists
                // every name in quotes.
                var description = activitiesToRemove.Length == 1
                    ? $"Remove activity '{activitiesToRemove[0]}'"
                    : $"Remove {activitiesToRemove.Length} activities";
                _context.AddOperator(op, description);
                return $"Added block [{_context.Blocks.Count}]: {description}\n" +
                       $"Activities to remove: {string.Join(", ", activitiesToRemove.Select(a => $"'{a}'"))}";
            }
            catch (Exception ex)
            {
                return $"Error adding remove activities operator: {ex.Message}";
            }
        }

        [KernelFunction("add_fold_activities")]
        [Description("Fold consecutive identical activities into a single occurrence. Useful for removing stuttering/repeated activities.")]
        public string AddFoldActivities(
            [Description("Optional: specific activity name to fold. If empty, folds all consecutive duplicates.")] string? activityName = null)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                var op = new OperatorActivityFolding();
                // A null or empty name leaves ActivityName unset, and the title then says all
                // consecutive duplicates are folded.
                if (!string.IsNullOrEmpty(activityName))
                {
                    op.ActivityName = activityName;
                }

                var description = string.IsNullOrEmpty(activityName)
                    ? "Fold all consecutive duplicate activities"
                    : $"Fold consecutive '{activityName}' activities";
                _context.AddOperator(op, description);
                return $"Added block [{_context.Blocks.Count}]: {description}";
            }
            catch (Exception ex)
            {
                return $"Error adding activity folding operator: {ex.Message}";
            }
        }

        [KernelFunction("add_rename_activity")]
        [Description("Rename an activity to a new name.")]
        public string AddRenameActivity(
            [Description("Current activity name")] string oldActivityName,
            [Description("New activity name")] string newActivityName)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // The current name goes into ActivityName and the replacement into
                // NewActivityName.
                var op = new OperatorRenameActivity
                {
                    ActivityName = oldActivityName,
                    NewActivityName = newActivityName
                };
                _context.AddOperator(op, $"Rename activity '{oldActivityName}' to '{newActivityName}'");
                return $"Added block [{_context.Blocks.Count}]: Rename activity '{oldActivityName}' to '{newActivityName}'";
            }
            catch (Exception ex)
            {
                return $"Error adding rename activity operator: {ex.Message}";
            }
        }

        [KernelFunction("add_duration_between_activities")]
        [Description("Calculate the duration between two activities and store it as a new case attribute. Useful for measuring payment timeliness, SLA compliance, etc.")]
        public string AddDurationBetweenActivities(
            [Description("Name of the starting activity")] string fromActivity,
            [Description("Name of the ending activity")] string toActivity,
            [Description("Name for the new duration column")] string newColumnName)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // fromActivity maps to FirstActivityName and toActivity to SecondActivityName, so
                // swapping the arguments swaps the order of the two activities in the operator.
                var op = new OperatorDurationBetweenActivities
                {
                    FirstActivityName = fromActivity,
                    SecondActivityName = toActivity,
                    NewAttributeName = newColumnName
                };
                _context.AddOperator(op, $"Duration: {fromActivity} -> {toActivity}");
                return $"Added block [{_context.Blocks.Count}]: Calculate duration from '{fromActivity}' to '{toActivity}'\n" +
                       $"Result will be stored in column: '{newColumnName}'";
            }
            catch (Exception ex)
            {
                return $"Error adding duration operator: {ex.Message}";
            }
        }

        [KernelFunction("add_event_count")]
        [Description("Count the number of events per case and store it as a new attribute.")]
        public string AddEventCount(
            [Description("Name for the new count column")] string newColumnName = "EventCount")
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // When the model leaves the argument out, the default name "EventCount" is used
                // for the new column.
                var op = new OperatorEventCount
                {
                    NewAttributeName = newColumnName
                };
                _context.AddOperator(op, "Count events per case");
                return $"Added block [{_context.Blocks.Count}]: Count events per case\n" +
                       $"Result will be stored in column: '{newColumnName}'";
            }
            catch (Exception ex)
            {
                return $"Error adding event count operator: {ex.Message}";
            }
        }

        [KernelFunction("add_activity_count")]
        [Description("Count occurrences of a specific activity per case.")]
        public string AddActivityCount(
            [Description("Name of the activity to count")] string activityName,
            [Description("Name for the new count column")] string newColumnName)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded. Please ensure data is loaded first.";
            }

            try
            {
                // The single activity name is wrapped in a one-element array because the
                // operator's ActivityNames property takes several names.
                var op = new OperatorCountActivities
                {
                    ActivityNames = new[] { activityName },
                    NewAttributeName = newColumnName
                };
                _context.AddOperator(op, $"Count '{activityName}' occurrences");
                return $"Added block [{_context.Blocks.Count}]: Count occurrences of '{activityName}'\n" +
                       $"Result will be stored in column: '{newColumnName}'";
            }
            catch (Exception ex)
            {
                return $"Error adding count activities operator: {ex.Message}";
            }
        }

        [KernelFunction("get_enrichment_state")]
        [Description("Get the current state of the enrichment notebook including all blocks.")]
        public string GetEnrichmentState()
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded.";
            }

            // The report has a dataset header, case and event totals with thousands separators
            // (e.g. 12345 prints as 12,345), a blank line, then one entry per block.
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
                    // Positions are printed 1-based (i + 1) to match remove_block; the title falls
                    // back to OperatorName only when it is null, so an empty title prints as
                    // blank.
                    sb.AppendLine($"  [{i + 1}] {block.Title ?? block.OperatorName}");
                    sb.AppendLine($"      Operator: {block.OperatorName}");
                }
            }

            return sb.ToString();
        }

        [KernelFunction("remove_block")]
        [Description("Remove a block from the enrichment by position (1-based) or ID.")]
        public string RemoveBlock(
            [Description("Position (1, 2, 3...) or block ID to remove")] string blockIdOrPosition)
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded.";
            }

            if (_context.Blocks.Count == 0)
            {
                return "Error: No blocks to remove.";
            }

            // Integer parsing is tried first, so a numeric string is always treated as a position
            // and never as an ID; RemoveBlockByPosition returning false, e.g. for 0 or a number
            // above the block count, gives the range error.
            if (int.TryParse(blockIdOrPosition, out int position))
            {
                if (_context.RemoveBlockByPosition(position))
                {
                    return $"Removed block at position {position}. {_context.Blocks.Count} blocks remaining.";
                }
                return $"Error: Invalid position {position}. Valid range: 1 to {_context.Blocks.Count}";
            }

            // A GUID is only tried when the text is not an integer; a parse failure and an unknown
            // ID both fall through to the same not-found reply.
            if (Guid.TryParse(blockIdOrPosition, out Guid blockId) && _context.RemoveBlock(blockId))
            {
                return $"Removed block with ID {blockIdOrPosition}. {_context.Blocks.Count} blocks remaining.";
            }

            return $"Error: Block not found: {blockIdOrPosition}";
        }

        [KernelFunction("clear_all_blocks")]
        [Description("Remove all blocks from the enrichment notebook and start fresh.")]
        public string ClearAllBlocks()
        {
            if (!_context.IsDataLoaded)
            {
                return "Error: No data loaded.";
            }

            // The count is taken before clearing, because after ClearAllBlocks the list would
            // report zero.
            var count = _context.Blocks.Count;
            _context.ClearAllBlocks();
            return $"Cleared {count} blocks. Enrichment notebook is now empty.";
        }

        [KernelFunction("suggest_enrichments")]
        [Description("Analyze the loaded data and suggest potential enrichments based on process mining best practices.")]
        public string SuggestEnrichments()
        {
            if (!_context.IsDataLoaded)
            {
                return "No data loaded. Please ensure data is loaded first.";
            }

            // Builds a text report in fixed, numbered sections (1 to 5); a section whose condition
            // fails is left out, so the numbering can skip, e.g. 1, 4, 5.
            var sb = new StringBuilder();
            var log = _context.Log;

            sb.AppendLine("SUGGESTED ENRICHMENTS based on your data:");
            sb.AppendLine();

            // Analyze columns
            var columns = log.CaseTable.ColumnList.Where(c => !c.Hidden && !c.IsCalculated).ToList();

            // Check for columns with spaces that should be renamed
            var columnsWithSpaces = columns.Where(c => c.ColumnName != null && c.ColumnName.Contains(' ')).ToList();
            // This set matches any name with a character that is not a letter, digit or
            // underscore, and a space is such a character, so every non-null name in
            // columnsWithSpaces is also in this set.
            var columnsWithSlashes = columns.Where(c => c.ColumnName != null &&
                c.ColumnName.Any(ch => !char.IsLetterOrDigit(ch) && ch != '_')).ToList();

            if (columnsWithSpaces.Any() || columnsWithSlashes.Any())
            {
                sb.AppendLine("1. RENAME COLUMNS");
                sb.AppendLine("   Some columns have spaces or special characters:");
                // At most five columns are listed, taken from the visible, non-calculated columns
                // in their list order.
                foreach (var col in columns.Where(c => c.ColumnName != null &&
                    (c.ColumnName.Contains(' ') || c.ColumnName.Any(ch => !char.IsLetterOrDigit(ch) && ch != '_'))).Take(5))
                {
                    // Only spaces and hyphens become underscores, so other characters stay, e.g.
                    // "Order Date/Time" is suggested as "Order_Date/Time".
                    var suggestion = col.ColumnName!.Replace(' ', '_').Replace("-", "_");
                    sb.AppendLine($"   - \"{col.ColumnName}\" -> \"{suggestion}\"");
                }
                sb.AppendLine();
            }

            // Analyze activities
            var activityCounts = new Dictionary<string, int>();
            // When CaseView is null, no events are read, activityCounts stays empty, and sections
            // 2 to 4 are left out.
            var allEvents = log.CaseView?.GetAllEvents();
            if (allEvents != null)
            {
                foreach (var evt in allEvents)
                {
                    var activity = evt.Activity;
                    if (!string.IsNullOrEmpty(activity))
                    {
                        // TryGetValue sets count to 0 for an activity not seen yet, so its first
                        // occurrence stores 1; events with a null or empty activity are skipped
                        // above.
                        activityCounts.TryGetValue(activity, out int count);
                        activityCounts[activity] = count + 1;
                    }
                }
            }

            if (activityCounts.Count > 0)
            {
                // totalEvents is the full array length, including events whose activity was empty
                // and not counted.
                var totalEvents = allEvents?.Length ?? 0;

                // Find rare activities (< 1% of cases)
                var rareActivities = activityCounts.Where(kvp => kvp.Value < _context.CaseCount * 0.01).ToArray();
                // The test compares total occurrences with 1% of the case count, not the number of
                // cases that contain the activity; with 5,000 cases the limit is 50, so an
                // activity seen 49 times is listed, up to five, rarest first.
                if (rareActivities.Length > 0)
                {
                    sb.AppendLine("2. REMOVE RARE ACTIVITIES");
                    sb.AppendLine("   These activities occur in <1% of cases (potential noise):");
                    foreach (var kvp in rareActivities.OrderBy(x => x.Value).Take(5))
                    {
                        sb.AppendLine($"   - \"{kvp.Key}\" ({kvp.Value} occurrences)");
                    }
                    sb.AppendLine();
                }

                // Find frequently repeated activities (potential folding candidates)
                var frequentActivities = activityCounts.Where(kvp => kvp.Value > totalEvents * 0.1).ToArray();
                // An activity counts as frequent when its occurrences are more than 10% of all
                // events, e.g. above 2,000 of 20,000; up to three are listed, most frequent first.
                if (frequentActivities.Length > 0)
                {
                    sb.AppendLine("3. ACTIVITY FOLDING");
                    sb.AppendLine("   Consider folding these frequently repeated activities:");
                    foreach (var kvp in frequentActivities.OrderByDescending(x => x.Value).Take(3))
                    {
                        // Multiplying by 100.0 makes the division floating point, so 2,500 of
                        // 20,000 prints as 12.5% instead of being cut down by integer division.
                        sb.AppendLine($"   - \"{kvp.Key}\" ({kvp.Value:N0} occurrences, {100.0 * kvp.Value / totalEvents:F1}% of events)");
                    }
                    sb.AppendLine();
                }
            }

            // Suggest duration calculations
            if (activityCounts.Count >= 2)
            {
                // This section needs at least two distinct activity names; the hints below depend
                // on lower-case substring matches in those names.
                sb.AppendLine("4. CALCULATE DURATIONS");
                sb.AppendLine("   Consider calculating duration between key activities:");

                // Common patterns
                var activityList = activityCounts.Keys.ToList();
                var paymentActivities = activityList.Where(a =>
                    a.ToLower().Contains("payment") || a.ToLower().Contains("pay") ||
                    a.ToLower().Contains("invoice") || a.ToLower().Contains("receipt")).ToList();

                // The payment hint appears only when at least two distinct activity names match
                // one of the keywords, so a single invoice activity is not enough.
                if (paymentActivities.Count >= 2)
                {
                    sb.AppendLine($"   - Payment timeliness: Measure time from invoice to payment");
                }

                var orderActivities = activityList.Where(a =>
                    a.ToLower().Contains("order") || a.ToLower().Contains("ship") || a.ToLower().Contains("deliver")).ToList();

                // The order hint uses the same rule: at least two distinct names containing
                // "order", "ship" or "deliver".
                if (orderActivities.Count >= 2)
                {
                    sb.AppendLine($"   - Order-to-delivery: Measure fulfillment cycle time");
                }

                // This pointer is added whenever the section is shown, even when neither keyword
                // hint matched.
                sb.AppendLine($"   - Use get_activity_transitions() to see common activity pairs");
                sb.AppendLine();
            }

            // Check for case attributes that could use hiding
            var sensitivePatterns = new[] { "ssn", "social", "password", "secret", "key", "token", "credit", "card" };
            // Matching is a lower-case substring test over the visible, non-calculated columns
            // only; "== true" drops null names, since "?." gives null for them, and broad words
            // such as "key" also match names like "CustomerKey".
            var sensitiveColumns = columns.Where(c =>
                sensitivePatterns.Any(p => c.ColumnName?.ToLower().Contains(p) == true)).ToList();

            if (sensitiveColumns.Count > 0)
            {
                sb.AppendLine("5. HIDE SENSITIVE COLUMNS");
                sb.AppendLine("   Consider hiding these potentially sensitive columns:");
                foreach (var col in sensitiveColumns.Take(5))
                {
                    sb.AppendLine($"   - \"{col.ColumnName}\"");
                }
                sb.AppendLine();
            }

            // When no section applies, only the header and a blank line are returned.
            return sb.ToString();
        }
    }
}
