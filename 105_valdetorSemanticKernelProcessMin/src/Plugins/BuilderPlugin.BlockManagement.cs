/*
 * Exposes Semantic Kernel functions that let a model check calculator settings and manage the
 * block stack of a notebook held in the shared `_context`. Validation first looks up the requested
 * type in `CalculatorTypeMap` and builds a calculator through
 * `CalculatorBlock.GenerateCalculator`. It then has the calculator load the JSON and applies
 * per-type checks for required keys and, when a log is loaded, for column existence. Block tools
 * accept either a GUID or a 1-based position, resolve it to an ID, and route changes through
 * `_context.UpdateBlockAsync`, whose before and after case counts are reported back. Each tool
 * returns a plain text message and turns exceptions into error strings instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

public partial class BuilderPlugin
{
	/// <summary>
	/// Returns text that starts with "INVALID" or "VALID", so the model can branch on the prefix.
	/// The checks run in this order: unknown type, instance creation, settings load, then
	/// type-specific rules. Null, empty or "{}" settings skip the load step but still reach the
	/// specific checks, so a type that needs `ColumnName` is rejected. No log is required here;
	/// without one only the column-existence check is skipped.
	/// </summary>
	[KernelFunction("validate_calculator_settings")]
	[Description("Validate calculator settings BEFORE adding the block. " +
				"Returns validation result with suggestions. " +
				"Use this when you want to check if settings are correct before attempting to add a calculator.")]
	public string ValidateCalculatorSettings(
		[Description("Calculator type (e.g., 'histogram', 'time_between_activities')")] string calculatorType,
		[Description("Settings JSON to validate (e.g., '{\"ColumnName\":\"Amount\"}')")] string? settingsJson = null)
	{
		// Check if calculator type is valid
		if (!CalculatorTypeMap.TryGetValue(calculatorType, out var mapEntry))
		{
			// Keys are sorted so the list of valid types reads the same on every call.
			var validTypes = string.Join(", ", CalculatorTypeMap.Keys.OrderBy(k => k));
			return $"INVALID: Unknown calculator type '{calculatorType}'.\n" +
				   $"Available types: {validTypes}";
		}

		// The outer catch turns any exception from the factory or the specific checks into an
		// INVALID message. One example is `JObject.Parse` rejecting text that the calculator
		// itself accepted.
		try
		{
			// Create the calculator instance via factory
			dynamic calculator = CalculatorBlock.GenerateCalculator(mapEntry.Item3);
			// The calculator is `dynamic`, so a null from the factory must be caught here, before
			// `LoadSettingsFromText` is called on it.
			if (calculator == null)
			{
				return $"INVALID: Could not create calculator instance for '{calculatorType}'. " +
					   $"This may be an internal error.";
			}

			// Validate settings if provided
			if (!string.IsNullOrEmpty(settingsJson) && settingsJson != "{}")
			{
				// This inner catch gives settings that the calculator cannot load their own
				// message, separate from the generic failure message below.
				try
				{
					calculator.LoadSettingsFromText(settingsJson);
				}
				catch (Exception ex)
				{
					return $"INVALID: Settings JSON is malformed or incompatible.\r\n" +
						   $"Error: {ex.Message}\r\n" +
						   $"Suggestion: Use get_calculator_schema(\"{calculatorType}\") to see correct settings format.";
				}
			}

			// Check if required settings are provided
			var validationResult = ValidateCalculatorSpecificSettings(calculatorType, settingsJson, calculator);
			if (!string.IsNullOrEmpty(validationResult))
			{
				return validationResult;
			}

			// Echoes the settings, or "{}" when null, inside single quotes so the reply doubles as
			// a ready-to-call `add_calculator_block` example.
			return $"VALID: Settings are valid for '{calculatorType}'. " +
				   $"Ready to add with add_calculator_block(\"{calculatorType}\", '{settingsJson ?? "{}"}').";
		}
		catch (Exception ex)
		{
			return $"INVALID: Validation failed.\r\n" +
				   $"Error: {ex.Message}\r\n" +
				   $"Suggestion: Use get_calculator_schema(\"{calculatorType}\") to see required settings.";
		}
	}

	/// <summary>
	/// Validates calculator-specific requirements (e.g., ColumnName, FromActivity).
	/// Returns an error message if invalid, null if valid.
	/// </summary>
	private string? ValidateCalculatorSpecificSettings(string calculatorType, string? settingsJson, dynamic calculator)
	{
		// Parse settings to check for required properties
		var settings = string.IsNullOrEmpty(settingsJson) ? new Newtonsoft.Json.Linq.JObject() :
			Newtonsoft.Json.Linq.JObject.Parse(settingsJson);

		// Check ColumnName for calculators that require it
		if (calculatorType is "histogram" or "pivot_one" or "sum" or "min" or "max" or
			"sum_for_activity" or "average" or "median" or "pivot" or
			"case_frequency_by_column" or "event_frequency_by_column")
		{
			// A missing key, a JSON null and an empty string are all treated as absent. A
			// whitespace-only name passes this check.
			if (!settings.ContainsKey("ColumnName") || string.IsNullOrEmpty(settings["ColumnName"]?.ToString()))
			{
				return $"INVALID: '{calculatorType}' requires a ColumnName setting.\r\n" +
					   $"Suggestion: Use get_available_columns() to find valid column names, then add the ColumnName to settings.\r\n" +
					   $"Example: add_calculator_block(\"{calculatorType}\", '{{\"ColumnName\":\"~calc~CaseDuration\"}}')";
			}

			// Validate that the column exists in the log
			var columnName = settings["ColumnName"]?.ToString();
			// Column existence is checked only when a log is loaded. Without a log, any non-empty
			// `ColumnName` is accepted.
			if (_context.IsLogLoaded && _context.Log != null && !string.IsNullOrEmpty(columnName))
			{
				var log = _context.Log;
				// The case table is searched first and the event table second, ignoring letter
				// case. A null table or column list counts as no match rather than an error.
				var hasColumn = ((SuperTable)log.CaseTable)?.ColumnList?.Any(c =>
					string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)) == true ||
					((SuperTable)log.EventTable)?.ColumnList?.Any(c =>
					string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)) == true;

				if (!hasColumn)
				{
					// Get list of available columns for helpful error message
					var availableColumns = new List<string>();
					// Up to 5 names are taken from each table, so the hint holds at most 10. For
					// example, 8 case columns and 3 event columns give 5 + 3 = 8 names.
					if (((SuperTable)log.CaseTable)?.ColumnList != null)
					{
						availableColumns.AddRange(((SuperTable)log.CaseTable).ColumnList
							.Where(c => c.ColumnName != null).Take(5).Select(c => c.ColumnName!));
					}
					if (((SuperTable)log.EventTable)?.ColumnList != null)
					{
						availableColumns.AddRange(((SuperTable)log.EventTable).ColumnList
							.Where(c => c.ColumnName != null).Take(5).Select(c => c.ColumnName!));
					}

					// With at most 5 names per table, this `Take(10)` never drops any.
					var columnsHint = string.Join(", ", availableColumns.Take(10));
					return $"INVALID: Column '{columnName}' not found in data.\r\n" +
						   $"Available columns (first 10): {columnsHint}\r\n" +
						   $"Suggestion: Use get_available_columns() to see all available column names.";
				}
			}
		}

		// Check activity settings for time-based calculators
		if (calculatorType is "time_between_activities" or "pair_performance")
		{
			// `FromActivity` is checked before `ToActivity`, so when both are missing only the
			// first one is reported. Activity names are not compared against the log.
			if (!settings.ContainsKey("FromActivity") || string.IsNullOrEmpty(settings["FromActivity"]?.ToString()))
			{
				return $"INVALID: '{calculatorType}' requires a FromActivity setting.\r\n" +
					   $"Suggestion: Use get_available_activities() to find valid activity names.\r\n" +
					   $"Example: add_calculator_block(\"{calculatorType}\", '{{\"FromActivity\":\"Start\",\"ToActivity\":\"End\"}}')";
			}

			if (!settings.ContainsKey("ToActivity") || string.IsNullOrEmpty(settings["ToActivity"]?.ToString()))
			{
				return $"INVALID: '{calculatorType}' requires a ToActivity setting.\r\n" +
					   $"Suggestion: Use get_available_activities() to find valid activity names.\r\n" +
					   $"Example: add_calculator_block(\"{calculatorType}\", '{{\"FromActivity\":\"Start\",\"ToActivity\":\"End\"}}')";
			}
		}

		// Check ActivityName for time_to_activity
		if (calculatorType == "time_to_activity")
		{
			// Only `time_to_activity` requires `ActivityName`. Calculator types not listed in
			// these branches pass with any settings.
			if (!settings.ContainsKey("ActivityName") || string.IsNullOrEmpty(settings["ActivityName"]?.ToString()))
			{
				return $"INVALID: '{calculatorType}' requires an ActivityName setting.\r\n" +
					   $"Suggestion: Use get_available_activities() to find valid activity names.\r\n" +
					   $"Example: add_calculator_block(\"{calculatorType}\", '{{\"ActivityName\":\"Approval\"}}')";
			}
		}

		// The caller treats null or empty as success.
		return null; // Validation passed
	}

	#region Remove Block Tool

	/// <summary>
	/// Any input that `int.TryParse` accepts, including "0" or negative numbers, goes to
	/// `RemoveBlockByPosition`. Only non-numeric text is looked up as a block ID.
	/// </summary>
	[KernelFunction("remove_block")]
	[Description("Remove a block from the notebook by its ID or position number.")]
	public string RemoveBlock(
		[Description("Block ID (guid) or position number (1-based)")] string blockIdOrPosition)
	{
		if (!_context.IsLogLoaded)
		{
			return "Error: No data loaded.";
		}

		try
		{
			bool removed;

			// Try to parse as position number first
			if (int.TryParse(blockIdOrPosition, out var position))
			{
				removed = _context.RemoveBlockByPosition(position);
			}
			else
			{
				removed = _context.RemoveBlock(blockIdOrPosition);
			}

			if (removed)
			{
				// Reports `_context.CaseCount` as read after the removal call returns.
				return $"[-] Block removed. Current view: {_context.CaseCount:N0} cases.";
			}

			// A false result from either removal path produces this not-found message. Exceptions
			// are reported separately below.
			return $"Error: Block '{blockIdOrPosition}' not found. Use get_notebook_state() to see current blocks.";
		}
		catch (Exception ex)
		{
			return $"Error removing block: {ex.Message}";
		}
	}

	#endregion

	#region Clear Notebook Tool

	/// <summary>
	/// After `ClearAllBlocks`, the counts printed come from the context's current case and event
	/// properties, which the message presents as the original view.
	/// </summary>
	[KernelFunction("clear_notebook")]
	[Description("Clear all blocks from the notebook and reset to the original view.")]
	public string ClearNotebook()
	{
		if (!_context.IsLogLoaded)
		{
			return "Error: No data loaded.";
		}

		_context.ClearAllBlocks();

		return $"[!] Notebook cleared. Reset to original view:\n" +
			   $"    Cases: {_context.CaseCount:N0}\n" +
			   $"    Events: {_context.EventCount:N0}";
	}

	#endregion

	#region Get Notebook State Tool

	/// <summary>
	/// Prints the dataset, the current and original counts, and then each block. The numbers shown
	/// are the 1-based positions that the other tools accept.
	/// </summary>
	[KernelFunction("get_notebook_state")]
	[Description("Get the current state of the notebook including all applied blocks.")]
	public string GetNotebookState()
	{
		if (!_context.IsLogLoaded)
		{
			return "No data loaded.";
		}

		var sb = new System.Text.StringBuilder();
		sb.AppendLine("=== NOTEBOOK STATE ===");
		sb.AppendLine();
		sb.AppendLine($"Dataset: {_context.DatasetName}");
		sb.AppendLine($"Current View: {_context.CaseCount:N0} cases / {_context.EventCount:N0} events");
		sb.AppendLine($"Original: {_context.OriginalCaseCount:N0} cases / {_context.OriginalEventCount:N0} events");
		sb.AppendLine();

		if (_context.BlockStack.Count == 0)
		{
			sb.AppendLine("No blocks applied. Use add_filter_* or add_calculator to build your analysis.");
		}
		else
		{
			sb.AppendLine($"BLOCKS ({_context.BlockStack.Count}):");
			sb.AppendLine();

			// Blocks are listed in stack order. Disabled blocks stay in the list with a tag,
			// because disabling does not remove them from `BlockStack`.
			for (int i = 0; i < _context.BlockStack.Count; i++)
			{
				var block = _context.BlockStack[i];
				var disabledTag = block.IsDisabled ? " [DISABLED]" : "";
				sb.AppendLine($"  [{i + 1}] {block.Type}: {block.DisplayName}{disabledTag}");
				sb.AppendLine($"      {block.Summary}");
				sb.AppendLine($"      ID: {block.Id}");
				sb.AppendLine();
			}
		}

		return sb.ToString();
	}

	#endregion

	#region Reset View Tool

	/// <summary>
	/// Delegates to `ClearNotebook`, so both function names share the no-data check and the reply
	/// text.
	/// </summary>
	[KernelFunction("reset_view")]
	[Description("Reset the view to original data, removing all filters. Same as clear_notebook.")]
	public string ResetView()
	{
		return ClearNotebook();
	}

	#endregion

	#region Update/Disable/Enable Block Tools

	/// <summary>
	/// Numeric input is treated as a position and anything else as an ID. The method returns null
	/// when no block matches, and the callers check for that before calling `UpdateBlockAsync`.
	/// </summary>
	private string? ResolveBlockId(string blockIdOrPosition)
	{
		if (int.TryParse(blockIdOrPosition, out var position))
		{
			return _context.GetBlockByPosition(position)?.Id;
		}
		return _context.GetBlockById(blockIdOrPosition)?.Id;
	}

	/// <summary>
	/// Only the title is passed to `UpdateBlockAsync`; the other named arguments keep their
	/// defaults.
	/// </summary>
	[KernelFunction("update_block_title")]
	[Description("Change the display name of an existing block.")]
	public async Task<string> UpdateBlockTitle(
		[Description("Block ID (guid) or position number (1-based)")] string blockIdOrPosition,
		[Description("New display name for the block")] string newTitle)
	{
		if (!_context.IsLogLoaded)
		{
			return "Error: No data loaded.";
		}

		try
		{
			var blockId = ResolveBlockId(blockIdOrPosition);
			if (blockId == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found. Use get_notebook_state() to see current blocks.";
			}

			var result = await _context.UpdateBlockAsync(blockId, newTitle: newTitle);
			if (!result.Success)
			{
				return $"Error: {result.ErrorMessage}";
			}

			return $"[*] Block title updated to: {newTitle}";
		}
		catch (Exception ex)
		{
			return $"Error updating block title: {ex.Message}";
		}
	}

	/// <summary>
	/// Accepts a block only if its `Type` is exactly "Filter" and its `OperatorName` contains
	/// "Duration", a case-sensitive match. The old filter instance is replaced with a new
	/// `FilterCaseDuration` built from the given hours.
	/// </summary>
	[KernelFunction("update_filter_duration")]
	[Description("Update the parameters of an existing duration filter. Use this to change the min/max hours.")]
	public async Task<string> UpdateFilterDuration(
		[Description("Block ID (guid) or position number (1-based)")] string blockIdOrPosition,
		[Description("New minimum duration in hours (0 for no minimum)")] double minHours = 0,
		[Description("New maximum duration in hours (-1 for no maximum)")] double maxHours = -1)
	{
		if (!_context.IsLogLoaded)
		{
			return "Error: No data loaded.";
		}

		try
		{
			var blockId = ResolveBlockId(blockIdOrPosition);
			if (blockId == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found. Use get_notebook_state() to see current blocks.";
			}

			var block = _context.GetBlockById(blockId);
			if (block == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found.";
			}

			if (block.Type != "Filter" || !block.OperatorName.Contains("Duration"))
			{
				return $"Error: Block '{blockIdOrPosition}' is not a duration filter. It is a {block.Type} ({block.OperatorName}).";
			}

			// Create new filter
			var minDuration = TimeSpan.FromHours(minHours);
			// A negative `maxHours` means no upper bound and maps to `TimeSpan.MaxValue`. A value
			// of 0 is used as a literal zero-hour maximum.
			var maxDuration = maxHours < 0 ? TimeSpan.MaxValue : TimeSpan.FromHours(maxHours);
			var newFilter = new FilterCaseDuration(minDuration, maxDuration);

			// Update the filter instance
			block.FilterInstance = newFilter;

			// Build new display name and settings
			var rangeStr = maxHours < 0 ? "unlimited" : FormatHours(maxHours);
			// Traces: min 2, max 10 gives "Duration: FormatHours(2) to FormatHours(10)". Min 2,
			// max -1 gives "Duration > FormatHours(2)". Min 0, max 10 gives "Duration <
			// FormatHours(10)". Min 0, max -1 gives "Duration < unlimited".
			var newDisplayName = minHours > 0 && maxHours > 0
				? $"Duration: {FormatHours(minHours)} to {rangeStr}"
				: minHours > 0 ? $"Duration > {FormatHours(minHours)}" : $"Duration < {rangeStr}";

			// The raw hour values are stored, so the -1 "no maximum" marker stays in the saved
			// settings.
			var newSettings = JsonConvert.SerializeObject(new { MinHours = minHours, MaxHours = maxHours });

			// Update the block
			var result = await _context.UpdateBlockAsync(blockId, newTitle: newDisplayName, newSettings: newSettings);

			if (!result.Success)
			{
				return $"Error: {result.ErrorMessage}";
			}

			var sb = new System.Text.StringBuilder();
			sb.AppendLine($"[*] Duration filter updated: {newDisplayName}");
			// The format `+#;-#;0` prints a signed difference. For example, 120 to 95 cases shows
			// "(-25)", 95 to 120 shows "(+25)", and no change shows "(0)".
			sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error updating duration filter: {ex.Message}";
		}
	}

	/// <summary>
	/// If the block is already disabled, the method replies without calling `UpdateBlockAsync`, so
	/// the view is not recomputed. The block object fetched here supplies `IsDisabled` and
	/// `DisplayName`.
	/// </summary>
	[KernelFunction("disable_block")]
	[Description("Temporarily disable a block without removing it. The block will be skipped when calculating the view.")]
	public async Task<string> DisableBlock(
		[Description("Block ID (guid) or position number (1-based)")] string blockIdOrPosition)
	{
		if (!_context.IsLogLoaded)
		{
			return "Error: No data loaded.";
		}

		try
		{
			var blockId = ResolveBlockId(blockIdOrPosition);
			if (blockId == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found. Use get_notebook_state() to see current blocks.";
			}

			var block = _context.GetBlockById(blockId);
			if (block == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found.";
			}

			if (block.IsDisabled)
			{
				return $"Block '{block.DisplayName}' is already disabled.";
			}

			var result = await _context.UpdateBlockAsync(blockId, isDisabled: true);

			if (!result.Success)
			{
				return $"Error: {result.ErrorMessage}";
			}

			var sb = new System.Text.StringBuilder();
			// Uses the `DisplayName` of the block object fetched before the update.
			sb.AppendLine($"[!] Block disabled: {block.DisplayName}");
			sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error disabling block: {ex.Message}";
		}
	}

	/// <summary>
	/// Mirrors `DisableBlock`: if the block is already enabled, it returns early without calling
	/// the update. Otherwise it clears the disabled flag and reports the case count change.
	/// </summary>
	[KernelFunction("enable_block")]
	[Description("Re-enable a previously disabled block.")]
	public async Task<string> EnableBlock(
		[Description("Block ID (guid) or position number (1-based)")] string blockIdOrPosition)
	{
		if (!_context.IsLogLoaded)
		{
			return "Error: No data loaded.";
		}

		try
		{
			var blockId = ResolveBlockId(blockIdOrPosition);
			if (blockId == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found. Use get_notebook_state() to see current blocks.";
			}

			var block = _context.GetBlockById(blockId);
			if (block == null)
			{
				return $"Error: Block '{blockIdOrPosition}' not found.";
			}

			if (!block.IsDisabled)
			{
				return $"Block '{block.DisplayName}' is already enabled.";
			}

			var result = await _context.UpdateBlockAsync(blockId, isDisabled: false);

			if (!result.Success)
			{
				return $"Error: {result.ErrorMessage}";
			}

			var sb = new System.Text.StringBuilder();
			sb.AppendLine($"[+] Block enabled: {block.DisplayName}");
			sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");

			return sb.ToString();
		}
		catch (Exception ex)
		{
			return $"Error enabling block: {ex.Message}";
		}
	}

	#endregion
}
