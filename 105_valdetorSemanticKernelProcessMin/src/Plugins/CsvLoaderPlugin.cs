/*
 * Exposes two kernel functions that turn a CSV event log into analysis state shared through the
 * injected context. load_csv builds a log from three caller-named columns, hands it to the
 * context, and reports the counts the context then holds. peek_headers reads only the first line
 * so the caller can pick column names before loading. Both functions catch every exception and
 * return error text instead of throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.SemanticKernel;
using valdetor.Engine.IO.Csv;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for loading CSV event log files.
/// </summary>
public class CsvLoaderPlugin
{
    private readonly IProcessMiningContext _context;
    /// <summary>
    /// Created once per plugin instance and reused by every LoadCsv call.
    /// </summary>
    private readonly CsvHelper _csvHelper;

    public CsvLoaderPlugin(IProcessMiningContext context)
    {
        _context = context;
        _csvHelper = new CsvHelper();
    }

    /// <summary>
    /// Get the headers from a CSV file without loading it.
    /// </summary>
    public string[] PeekCsvHeaders(string filePath)
    {
        // A missing file surfaces here as an exception, which PeekHeaders turns into error text.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("File not found", filePath);
        }

        using (var reader = new StreamReader(filePath))
        {
            // Only the first line is read, split on every comma, with quotes and spaces trimmed
            // from each piece, so "Case ID", Activity gives Case ID and Activity.
            var firstLine = reader.ReadLine();
            // An empty file or a blank first line yields no headers rather than one empty column
            // name.
            if (string.IsNullOrWhiteSpace(firstLine))
            {
                return Array.Empty<string>();
            }

            // Basic CSV parsing for header
            return firstLine.Split(',')
                .Select(h => h.Trim('"', ' '))
                .ToArray();
        }
    }

    /// <summary>
    /// Load a CSV file and create an event log.
    /// </summary>
    [KernelFunction("load_csv")]
    [Description("Load a CSV file as an event log for process mining analysis. Must be called before other analysis functions.")]
    public string LoadCsv(
        [Description("Full path to the CSV file")] string filePath,
        [Description("Column name containing the Case ID (unique identifier for each process instance)")] string caseIdColumn,
        [Description("Column name containing the Activity name")] string activityColumn,
        [Description("Column name containing the Timestamp")] string timestampColumn)
    {
        try
        {
            // Checked first so a missing file gets its own message before the loader runs.
            if (!File.Exists(filePath))
            {
                return $"Error: File not found at path: {filePath}";
            }

            // Only the case, activity and timestamp columns come from the caller; the three empty
            // strings and false are passed to the loader as fixed values.
            var log = _csvHelper.LoadCsvFileAsLog(
                filePath,
                caseIdColumn,
                activityColumn,
                timestampColumn,
                string.Empty,
                string.Empty,
                string.Empty,
                false);

            var fileName = Path.GetFileName(filePath);
            // If loading throws, Initialize is never reached and the context keeps whatever it
            // held before.
            _context.Initialize(log, fileName);

            // Counts are read back from the context after Initialize, with N0 formatting, so 1200
            // cases prints as 1,200; unique activities fall back to 0 when the log has no activity
            // names.
            return $"Successfully loaded CSV file.\n" +
                   $"- Cases: {_context.CaseCount:N0}\n" +
                   $"- Events: {_context.EventCount:N0}\n" +
                   $"- Unique activities: {log.ActivityNames?.Length ?? 0}";
        }
        catch (Exception ex)
        {
            // Any failure, including one inside Initialize, comes back as text.
            return $"Error loading CSV: {ex.Message}";
        }
    }

    /// <summary>
    /// Preview CSV headers without full load.
    /// </summary>
    [KernelFunction("peek_headers")]
    [Description("Preview the column headers in a CSV file without loading it.")]
    public string PeekHeaders(
        [Description("Full path to the CSV file")] string filePath)
    {
        try
        {
            var headers = PeekCsvHeaders(filePath);
            if (headers.Length == 0)
            {
                return "No headers found in the file.";
            }
            // Columns are numbered from 1, so headers Case and Activity give the lines "  1. Case"
            // and "  2. Activity".
            return $"Found {headers.Length} columns:\n" +
                   string.Join("\n", headers.Select((h, i) => $"  {i + 1}. {h}"));
        }
        catch (Exception ex)
        {
            return $"Error reading headers: {ex.Message}";
        }
    }
}
