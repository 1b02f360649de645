/*
 * Builds an in-memory ZIP of troubleshooting files from a session's debug log entries, the
 * workflow configuration, and model and project details. CreateDebugPackageAsync opens one archive
 * over a MemoryStream and, in a fixed order, calls a private builder for each file and hands the
 * resulting string to AddTextEntryAsync, which writes it as a UTF-8 entry. The builders only read
 * their inputs: most filter the same entry list by its Category text (User, Agent, ToolCall,
 * ToolResult, Error, Phase, State) and, for tool entries, by the Action tool name. Each builder
 * handles a null or empty entry list by writing a placeholder, so every file is present even for
 * an empty session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.SemanticKernel.DataDesigner.Workflows;

namespace valdetor.SemanticKernel.DataDesigner.Services
{
    /// <summary>
    /// Exports session debug data to a ZIP package for troubleshooting.
    /// </summary>
    public class WorkflowDebugExporter
    {
        /// <summary>
        /// Shared by every JSON builder: output is indented for reading by hand, and any property
        /// whose value is null is left out entirely rather than written as null.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Creates a debug package ZIP containing all session data.
        /// </summary>
        /// <param name="sessionEntries">All debug log entries from the session.</param>
        /// <param name="workflow">The current workflow configuration.</param>
        /// <param name="conversationHistory">The full conversation history.</param>
        /// <param name="modelDisplayName">Display name of the LLM model.</param>
        /// <param name="providerName">Provider name (OpenAI, Azure, etc.).</param>
        /// <param name="projectPath">Path to the valdetor project.</param>
        /// <returns>A memory stream containing the ZIP data.</returns>
        public async Task<MemoryStream> CreateDebugPackageAsync(
            IReadOnlyList<DebugLogEntry> sessionEntries,
            WorkflowConfig workflow,
            ChatHistory conversationHistory,
            string modelDisplayName,
            string providerName,
            string projectPath)
        {
            // The stream is not disposed here; it is returned to the caller, who reads the
            // finished ZIP from it.
            var memoryStream = new MemoryStream();

            // leaveOpen keeps the MemoryStream usable after the archive is disposed, and disposing
            // the archive at the end of this block is what writes the ZIP central directory, so
            // the stream holds a complete ZIP only once the block exits.
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                // 1. README / Summary
                await AddTextEntryAsync(archive, "README.txt", BuildReadme());

                // 2. Conversation thread
                var conversationText = BuildConversationText(sessionEntries, conversationHistory);
                await AddTextEntryAsync(archive, "conversation.txt", conversationText);

                // 3. Schema summary (tables and columns accessed)
                var schemaSummary = BuildSchemaSummary(sessionEntries);
                await AddTextEntryAsync(archive, "schema_summary.txt", schemaSummary);

                // 4. Generated queries
                var queriesText = ExtractGeneratedQueries(sessionEntries);
                await AddTextEntryAsync(archive, "generated_queries.sql", queriesText);

                // 5. Tool calls log (JSON format for easy parsing)
                var toolCallsJson = BuildToolCallsJson(sessionEntries);
                await AddTextEntryAsync(archive, "tool_calls.json", toolCallsJson);

                // 6. Workflow state
                var workflowJson = BuildWorkflowStateJson(workflow);
                await AddTextEntryAsync(archive, "workflow_state.json", workflowJson);

                // 7. Errors (if any)
                var errorsText = BuildErrorsText(sessionEntries);
                await AddTextEntryAsync(archive, "errors.txt", errorsText);

                // 8. Session metadata
                var metadataJson = BuildMetadataJson(modelDisplayName, providerName, projectPath, sessionEntries);
                await AddTextEntryAsync(archive, "session_metadata.json", metadataJson);
            }

            // Rewinds after writing so a caller can read or copy the ZIP from the start without
            // seeking first.
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// The await using block closes the entry stream before the method returns, so each file is
        /// finished before the caller creates the next entry.
        /// </summary>
        private static async Task AddTextEntryAsync(ZipArchive archive, string entryName, string content)
        {
            var entry = archive.CreateEntry(entryName);
            await using (var entryStream = entry.Open())
            {
                // GetBytes emits only the encoded characters, so the entries carry no byte-order
                // mark.
                var bytes = Encoding.UTF8.GetBytes(content);
                await entryStream.WriteAsync(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Static text plus the export time; it reads no session data, so it is the same in every
        /// package apart from the timestamp.
        /// </summary>
        private static string BuildReadme()
        {
            var sb = new StringBuilder();
            sb.AppendLine("================================================================================");
            sb.AppendLine("AI EVENT LOG BUILDER - DEBUG PACKAGE");
            sb.AppendLine("================================================================================");
            sb.AppendLine();
            // DateTime.Now is local machine time, so the stamp carries no time-zone information.
            sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();
            sb.AppendLine("This debug package contains the complete session data from an AI Event Log");
            sb.AppendLine("Builder workflow. Use this to troubleshoot errors or understand what happened.");
            sb.AppendLine();
            sb.AppendLine("CONTENTS:");
            sb.AppendLine("---------");
            sb.AppendLine("conversation.txt     - Full conversation thread (user, AI, tool calls)");
            sb.AppendLine("schema_summary.txt   - Database tables and columns accessed");
            sb.AppendLine("generated_queries.sql- All SQL queries generated during the session");
            sb.AppendLine("tool_calls.json      - Detailed log of all tool invocations");
            sb.AppendLine("workflow_state.json  - Current workflow state (gates, collected data)");
            sb.AppendLine("errors.txt           - Any errors that occurred during the session");
            sb.AppendLine("session_metadata.json- Session timing, model info, project path");
            sb.AppendLine();
            sb.AppendLine("HOW TO USE:");
            sb.AppendLine("-----------");
            sb.AppendLine("1. Start with conversation.txt to understand the flow");
            sb.AppendLine("2. Check errors.txt for any failures");
            sb.AppendLine("3. Review generated_queries.sql for SQL syntax issues");
            sb.AppendLine("4. Check workflow_state.json to see collected requirements");
            sb.AppendLine();
            sb.AppendLine("For support, email this package to support@vendor.example");
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Renders the log entries in list order as a readable transcript, with each block headed
        /// by the entry's time of day.
        /// </summary>
        private static string BuildConversationText(IReadOnlyList<DebugLogEntry> entries, ChatHistory history)
        {
            var sb = new StringBuilder();
            sb.AppendLine("================================================================================");
            sb.AppendLine("AI EVENT LOG BUILDER - DEBUG CONVERSATION");
            sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine("================================================================================");
            sb.AppendLine();

            // A null or empty list still produces the header plus a placeholder line, so the ZIP
            // entry is never empty.
            if (entries == null || entries.Count == 0)
            {
                sb.AppendLine("(No conversation entries recorded)");
                return sb.ToString();
            }

            foreach (var entry in entries)
            {
                // Times use 24-hour HH:mm:ss with no date, so in a session that crosses midnight
                // the times restart at 00.
                var timestamp = entry.Timestamp.ToString("HH:mm:ss");

                // Category is matched exactly and case-sensitively; an entry whose category is not
                // one of these seven cases adds nothing to the transcript.
                switch (entry.Category)
                {
                    case "User":
                        sb.AppendLine($"[{timestamp}] USER:");
                        sb.AppendLine(entry.Data ?? "(empty)");
                        sb.AppendLine();
                        break;

                    case "Agent":
                        sb.AppendLine($"[{timestamp}] ASSISTANT:");
                        sb.AppendLine(entry.Data ?? "(empty)");
                        sb.AppendLine();
                        break;

                    // Tool calls show the tool name from Action and, when present, the full
                    // argument text from Data; only results are shortened below.
                    case "ToolCall":
                        sb.AppendLine($"[{timestamp}] TOOL CALL: {entry.Action}");
                        if (!string.IsNullOrEmpty(entry.Data))
                        {
                            sb.AppendLine($"Arguments: {entry.Data}");
                        }
                        sb.AppendLine();
                        break;

                    case "ToolResult":
                        sb.AppendLine($"[{timestamp}] TOOL RESULT: {entry.Action}");
                        // Example: a 1,200-character result keeps its first 500 characters
                        // followed by the truncation marker, while a result of exactly 500
                        // characters is written unchanged.
                        if (!string.IsNullOrEmpty(entry.Data))
                        {
                            // Truncate very long results
                            var resultText = entry.Data.Length > 500
                                ? entry.Data.Substring(0, 500) + "... [TRUNCATED]"
                                : entry.Data;
                            sb.AppendLine(resultText);
                        }
                        sb.AppendLine();
                        break;

                    case "Error":
                        sb.AppendLine($"[{timestamp}] ERROR: {entry.Action}");
                        sb.AppendLine(entry.Data ?? "(no details)");
                        sb.AppendLine();
                        break;

                    case "Phase":
                        sb.AppendLine($"[{timestamp}] PHASE CHANGE: {entry.Data}");
                        sb.AppendLine();
                        break;

                    case "State":
                        sb.AppendLine($"[{timestamp}] STATE UPDATE: {entry.Data}");
                        sb.AppendLine();
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pulls schema-related tool results out of the log: each list_tables result is printed in
        /// place under its own heading every time it occurs, while get_table_columns and
        /// get_table_sample results are gathered and written afterwards as one section.
        /// </summary>
        private static string BuildSchemaSummary(IReadOnlyList<DebugLogEntry> entries)
        {
            var sb = new StringBuilder();
            sb.AppendLine("================================================================================");
            sb.AppendLine("DATABASE SCHEMA SUMMARY");
            sb.AppendLine("================================================================================");
            sb.AppendLine();

            if (entries == null || entries.Count == 0)
            {
                sb.AppendLine("(No schema information recorded)");
                return sb.ToString();
            }

            var columnsAccessed = new List<string>();

            foreach (var entry in entries)
            {
                if (entry.Category == "ToolResult" && entry.Action == "list_tables")
                {
                    sb.AppendLine("TABLES IN DATABASE:");
                    sb.AppendLine("-------------------");
                    sb.AppendLine(entry.Data ?? "(none)");
                    sb.AppendLine();
                }
                else if (entry.Category == "ToolResult" && entry.Action == "get_table_columns")
                {
                    // The embedded \n plus AppendLine leaves a blank line between the gathered
                    // blocks.
                    columnsAccessed.Add($"COLUMNS FOR TABLE:\n{entry.Data ?? "(none)"}\n");
                }
                else if (entry.Category == "ToolResult" && entry.Action == "get_table_sample")
                {
                    columnsAccessed.Add($"SAMPLE DATA:\n{entry.Data ?? "(none)"}\n");
                }
            }

            // The section heading appears only when at least one column or sample result was
            // found, so a session with only list_tables results ends after those.
            if (columnsAccessed.Count > 0)
            {
                sb.AppendLine("TABLES ACCESSED DURING SESSION:");
                sb.AppendLine("-------------------------------");
                foreach (var col in columnsAccessed)
                {
                    sb.AppendLine(col);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces a .sql file of the text sent to query-executing tools, with headers and
        /// placeholders prefixed by -- so they read as SQL comments.
        /// </summary>
        private static string ExtractGeneratedQueries(IReadOnlyList<DebugLogEntry> entries)
        {
            var sb = new StringBuilder();
            sb.AppendLine("-- ================================================================================");
            sb.AppendLine("-- AI EVENT LOG BUILDER - GENERATED SQL QUERIES");
            sb.AppendLine($"-- Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine("-- ================================================================================");
            sb.AppendLine();

            if (entries == null || entries.Count == 0)
            {
                sb.AppendLine("-- (No queries recorded)");
                return sb.ToString();
            }

            int queryCount = 0;

            foreach (var entry in entries)
            {
                // Look for tool calls that contain SQL
                if (entry.Category == "ToolCall" &&
                    (entry.Action == "execute_query" || entry.Action == "execute_sql" || entry.Action == "run_query"))
                {
                    // Only calls, not results, are matched, and the tool name must be one of the
                    // three exact strings above; counting happens before the argument check, so a
                    // call with empty Data still gets a numbered header.
                    queryCount++;
                    sb.AppendLine($"-- Query #{queryCount} at {entry.Timestamp:HH:mm:ss}");
                    sb.AppendLine($"-- ---------------------");

                    // Parse the JSON to get the query
                    if (!string.IsNullOrEmpty(entry.Data))
                    {
                        try
                        {
                            var argsDoc = JsonDocument.Parse(entry.Data);
                            // A query property takes precedence over sql; if the matched property
                            // holds JSON null, GetString returns null and the raw argument text is
                            // written instead.
                            if (argsDoc.RootElement.TryGetProperty("query", out var queryProp))
                            {
                                sb.AppendLine(queryProp.GetString() ?? entry.Data);
                            }
                            else if (argsDoc.RootElement.TryGetProperty("sql", out var sqlProp))
                            {
                                sb.AppendLine(sqlProp.GetString() ?? entry.Data);
                            }
                            else
                            {
                                // Arguments that parse but hold neither property are written as
                                // the raw JSON text.
                                sb.AppendLine(entry.Data);
                            }
                        }
                        catch (JsonException)
                        {
                            // If not valid JSON, just output the raw data
                            sb.AppendLine(entry.Data);
                        }
                    }
                    sb.AppendLine();
                }
            }

            // queryCount also serves as the empty check, telling apart a session with entries but
            // no query calls from one with no entries at all.
            if (queryCount == 0)
            {
                sb.AppendLine("-- (No SQL queries were executed during this session)");
            }

            return sb.ToString();
        }

        private static string BuildToolCallsJson(IReadOnlyList<DebugLogEntry> entries)
        {
            // A null or empty list yields a literal empty JSON array rather than serializing null.
            if (entries == null || entries.Count == 0)
            {
                return "[]";
            }

            // Filter to just tool calls and results
            var toolEntries = entries
                .Where(e => e.Category == "ToolCall" || e.Category == "ToolResult")
                .Select(e => new
                {
                    timestamp = e.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"),
                    type = e.Category,
                    tool_name = e.Action,
                    arguments_or_result = e.Data
                })
                .ToList();

            // Items keep list order; because of JsonOptions, an entry whose Data is null is
            // written without its arguments_or_result property.
            return JsonSerializer.Serialize(toolEntries, JsonOptions);
        }

        /// <summary>
        /// Snapshot of gate progress: the gate list is split by IsComplete into completed and
        /// remaining, so each gate appears in exactly one list, and current_gate is left out of the
        /// output when CurrentGate is null.
        /// </summary>
        private static string BuildWorkflowStateJson(WorkflowConfig workflow)
        {
            if (workflow == null)
            {
                // A null workflow still produces a JSON object, so workflow_state.json always
                // holds valid JSON.
                return JsonSerializer.Serialize(new { error = "No workflow configuration" }, JsonOptions);
            }

            var state = new
            {
                current_gate_index = workflow.CurrentGateIndex,
                is_complete = workflow.IsComplete,
                current_gate = workflow.CurrentGate != null ? new
                {
                    id = workflow.CurrentGate.Id,
                    name = workflow.CurrentGate.Name,
                    short_name = workflow.CurrentGate.ShortName,
                    type = workflow.CurrentGate.Type.ToString(),
                    is_complete = workflow.CurrentGate.IsComplete
                } : null,
                completed_gates = workflow.Gates.Where(g => g.IsComplete).Select(g => new
                {
                    id = g.Id,
                    name = g.Name
                }).ToList(),
                remaining_gates = workflow.Gates.Where(g => !g.IsComplete).Select(g => new
                {
                    id = g.Id,
                    name = g.Name
                }).ToList(),
                collected_data = workflow.CollectedData
            };

            // collected_data is passed to the serializer as-is, so its shape in the file follows
            // the type of CollectedData.
            return JsonSerializer.Serialize(state, JsonOptions);
        }

        /// <summary>
        /// Two different placeholders tell apart a log with no entries from a log with entries but
        /// no Error category.
        /// </summary>
        private static string BuildErrorsText(IReadOnlyList<DebugLogEntry> entries)
        {
            var sb = new StringBuilder();
            sb.AppendLine("================================================================================");
            sb.AppendLine("ERRORS ENCOUNTERED");
            sb.AppendLine("================================================================================");
            sb.AppendLine();

            if (entries == null || entries.Count == 0)
            {
                sb.AppendLine("(No errors recorded)");
                return sb.ToString();
            }

            var errors = entries.Where(e => e.Category == "Error").ToList();

            if (errors.Count == 0)
            {
                sb.AppendLine("(No errors encountered during this session)");
                return sb.ToString();
            }

            foreach (var error in errors)
            {
                sb.AppendLine($"[{error.Timestamp:HH:mm:ss}] {error.Action}");
                sb.AppendLine("---");
                sb.AppendLine(error.Data ?? "(no details)");
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private static string BuildMetadataJson(string modelDisplayName, string providerName, string projectPath, IReadOnlyList<DebugLogEntry> entries)
        {
            // The session span comes from the smallest and largest timestamps rather than the
            // first and last, so the list need not be ordered. Example: entries stamped 10:00:00,
            // 10:02:30 and 10:01:00 give a start of 10:00:00, an end of 10:02:30 and a duration of
            // 150 seconds. With a null or empty list, start and end are null and so dropped by
            // JsonOptions, the duration is 0, and the ?. operators make the three totals 0.
            var metadata = new
            {
                export_timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                model_display_name = modelDisplayName ?? "unknown",
                provider_name = providerName ?? "unknown",
                project_path = projectPath ?? "unknown",
                session_start = entries?.Count > 0 ? entries.Min(e => e.Timestamp).ToString("yyyy-MM-dd HH:mm:ss") : null,
                session_end = entries?.Count > 0 ? entries.Max(e => e.Timestamp).ToString("yyyy-MM-dd HH:mm:ss") : null,
                session_duration_seconds = entries?.Count > 0
                    ? (entries.Max(e => e.Timestamp) - entries.Min(e => e.Timestamp)).TotalSeconds
                    : 0,
                total_log_entries = entries?.Count ?? 0,
                total_errors = entries?.Count(e => e.Category == "Error") ?? 0,
                total_tool_calls = entries?.Count(e => e.Category == "ToolCall") ?? 0
            };

            return JsonSerializer.Serialize(metadata, JsonOptions);
        }
    }

    /// <summary>
    /// A single entry in the debug log.
    /// </summary>
    public class DebugLogEntry
    {
        /// <summary>
        /// When the entry was created.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Category: User, Agent, ToolCall, ToolResult, Error, Phase, State
        /// </summary>
        public string Category { get; set; } = string.Empty;

        /// <summary>
        /// Action name (tool name, phase name, etc.)
        /// </summary>
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// Associated data (message content, tool args, error details).
        /// </summary>
        public string Data { get; set; }
    }
}
