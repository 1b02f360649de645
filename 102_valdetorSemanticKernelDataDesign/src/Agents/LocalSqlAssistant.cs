using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.SemanticKernel.DataDesigner.Context;
using valdetor.SemanticKernel.ProcessMining.Agents;

namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// Local SQL assistant agent for connected database SQL query generation.
/// Uses streaming LLM responses and reads schema directly from the database connector.
/// Does not use tool calling — generates SQL only, never executes it.
/// </summary>
public class LocalSqlAssistant : IDisposable
{
    private readonly IDataDesignerContext _context;
    private readonly IChatCompletionService _chatService;
    private readonly Action<AgentLogEntry>? _onLogEntry;
    private bool _disposed;
    private string? _cachedSchema;
    private const int MaxTablesInContext = 30;

    /// <summary>
    /// Creates a new LocalSqlAssistant with streaming chat completion.
    /// </summary>
    /// <param name="context">The data context containing the database connection.</param>
    /// <param name="chatService">The chat completion service for LLM calls.</param>
    /// <param name="onLogEntry">Optional callback for log entries.</param>
    public LocalSqlAssistant(
        IDataDesignerContext context,
        IChatCompletionService chatService,
        Action<AgentLogEntry>? onLogEntry = null)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(chatService);
        _context = context;
        _chatService = chatService;
        _onLogEntry = onLogEntry;
    }

    /// <summary>
    /// Run the assistant with a user message. Streams events back as the LLM generates a response.
    /// </summary>
    /// <param name="userMessage">The user's question about the database.</param>
    /// <param name="history">Conversation history (will be updated with new messages).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>An async stream of agent events (thinking, text chunks, completion).</returns>
    public async IAsyncEnumerable<AgentEvent> RunAsync(
        string userMessage,
        ChatHistory history,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The prompt is rebuilt on every run, but the schema part comes from the cache after the
        // first call.
        var systemPrompt = BuildSystemPrompt();

        // Set system prompt
        if (history.Count == 0 || history[0].Role != AuthorRole.System)
        {
            // Inserting at index 0 keeps the system prompt ahead of any earlier messages that lack
            // one.
            history.Insert(0, new ChatMessageContent(AuthorRole.System, systemPrompt));
        }
        else
        {
            // The system message is replaced rather than kept, so a rebuilt schema reaches the
            // model after invalidation. It always stays at index 0.
            history[0] = new ChatMessageContent(AuthorRole.System, systemPrompt);
        }

        // The caller's history is changed before streaming starts. If the run is cancelled or
        // fails, the user message remains with no assistant reply after it.
        history.AddUserMessage(userMessage);

        yield return new ThinkingEvent("Generating SQL...");

        Log("LocalSQL", $"Query: {TruncateForLog(userMessage, 80)}");

        var startTime = DateTime.UtcNow;
        var responseBuilder = new StringBuilder();

        // Stream tokens from the LLM — single pass, no tool calling
        await foreach (var chunk in _chatService.GetStreamingChatMessageContentsAsync(history, cancellationToken: ct))
        {
            // Chunks with no text are skipped so callers never receive empty TextChunkEvents.
            if (string.IsNullOrEmpty(chunk.Content))
                continue;

            responseBuilder.Append(chunk.Content);
            yield return new TextChunkEvent(chunk.Content);
        }

        // The text is stored in history only when non-empty, so a blank reply adds no assistant
        // turn.
        var fullResponse = responseBuilder.ToString();

        // Add assistant response to history
        if (!string.IsNullOrEmpty(fullResponse))
            history.AddAssistantMessage(fullResponse);

        var duration = DateTime.UtcNow - startTime;
        Log("LocalSQL", $"Response generated in {duration.TotalSeconds:F1}s");

        // One streaming pass with no tools always reports 1 iteration and 0 tool calls.
        yield return new ResponseCompleteEvent(fullResponse)
        {
            TotalIterations = 1,
            TotalToolCalls = 0
        };
    }

    /// <summary>
    /// Clears the cached schema so the next request rebuilds it from the database.
    /// </summary>
    public void InvalidateSchemaCache()
    {
        _cachedSchema = null;
    }

    /// <summary>
    /// Builds the system prompt for SQL generation with connected database schema.
    /// </summary>
    private string BuildSystemPrompt()
    {
        var schemaContext = GetSchemaContext();
        return "You are a SQL query assistant. Your job is to write SQL queries based on the user's questions\r\n" +
               "and the database schema provided below.\r\n" +
               "\r\n" +
               "RULES:\r\n" +
               "- Write only valid SQL for the connected database\r\n" +
               "- Use full table names, never use table aliases\r\n" +
               "- Always use INNER JOIN with explicit ON clauses, never implicit joins\r\n" +
               "- When the user asks a question, respond with the SQL query\r\n" +
               "- Explain the query briefly after providing it\r\n" +
               "- If the schema does not contain the tables or columns needed, say so clearly\r\n" +
               "- Do NOT make up table or column names that are not in the schema\r\n" +
               "\r\n" +
               "DATABASE SCHEMA:\r\n" + schemaContext;
    }

    /// <summary>
    /// Gets the schema context for the connected database by querying the connector directly.
    /// Uses Copilot-optimized schema format with full details and semantic annotations.
    /// Caches the result since schema doesn't change during a connected session.
    /// </summary>
    private string GetSchemaContext()
    {
        if (_cachedSchema != null)
            return _cachedSchema;

        // This message is cached like a real schema, so connecting later has no effect until
        // InvalidateSchemaCache is called.
        if (!_context.HasDatabaseConnection || _context.Connector == null)
        {
            _cachedSchema = "No database connection available. Ask the user to connect to a database first.";
            return _cachedSchema;
        }

        var sb = new StringBuilder();

        try
        {
            var allTableNames = _context.Connector.ListTableNames();
            if (allTableNames.Count == 0)
            {
                // An empty database is cached too and stays that way until the cache is
                // invalidated.
                _cachedSchema = "Database has no tables.";
                return _cachedSchema;
            }

            // Bound by the project's specific tables when available
            var projectTableNames = _context.ProjectHelper?.GetTableNames();
            // A non-empty project table list takes priority. A null or empty list falls back to
            // all tables. Either list is capped at MaxTablesInContext, so the prompt never
            // describes more than 30 tables.
            var tablesToInclude = projectTableNames != null && projectTableNames.Count > 0
                ? projectTableNames.Take(MaxTablesInContext).ToList()
                : allTableNames.Take(MaxTablesInContext).ToList();

            sb.AppendLine($"Database has {allTableNames.Count} tables total. Showing schema for {tablesToInclude.Count} tables:");
            sb.AppendLine();

            foreach (var tableName in tablesToInclude)
            {
                try
                {
                    var tableSchema = _context.Connector.CreateCopilotSchemaForTable(tableName);
                    sb.AppendLine(tableSchema);
                    sb.AppendLine();
                }
                catch (Exception ex)
                {
                    // A table that fails to load is noted inside the prompt and the loop moves on,
                    // so one bad table does not drop the rest of the schema.
                    sb.AppendLine($"-- Could not read schema for {tableName}: {ex.Message}");
                    sb.AppendLine();
                }
            }

            // The overflow count is based on the full table list. For example, 45 tables gives "15
            // additional tables not shown".
            if (allTableNames.Count > MaxTablesInContext)
            {
                sb.AppendLine($"-- {allTableNames.Count - MaxTablesInContext} additional tables not shown.");
                sb.AppendLine("-- If the user asks about a table not listed, let them know to add it to the project tables.");
            }
        }
        catch (Exception ex)
        {
            // A failure while listing tables leaves this error text in the cache. Later runs reuse
            // it instead of retrying until the cache is invalidated.
            sb.AppendLine($"Error reading database schema: {ex.Message}");
        }

        _cachedSchema = sb.ToString();
        Log("LocalSQL", $"Schema context built: {_cachedSchema.Length} characters");
        return _cachedSchema;
    }

    private void Log(string category, string message)
    {
        var entry = AgentLogEntry.Create(category, message, "LocalSqlAssistant");
        _onLogEntry?.Invoke(entry);
    }

    private static string? TruncateForLog(string? text, int maxLength = 100)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        // The maxLength characters are kept and "..." is appended. For example, a 120-character
        // message logged with a limit of 80 becomes 83 characters.
        return text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
    }

    /// <summary>
    /// Disposes resources used by the assistant.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing, and the instance holds no other resource to release.
        if (_disposed)
            return;

        _disposed = true;
    }
}
