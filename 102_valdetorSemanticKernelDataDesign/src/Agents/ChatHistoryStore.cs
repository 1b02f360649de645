/*
 * Keeps chat sessions and their messages in a SQLite file inside a project folder, grouped by an
 * agent mode string. Callers construct the store, call InitializeAsync to open the connection and
 * create the tables, then use the session and message methods; all of those go through
 * EnsureNotDisposed, which throws both before initialization and after Dispose. Creating or
 * activating a session first clears the active flag on every session of that mode. AddMessageAsync
 * appends a row, moves the session's date_modified forward (this drives list ordering) and may
 * retitle the session from a user message. ImportFromJsonSessionAsync replays a JSON session
 * through CreateSessionAsync and AddMessageAsync, and ChatSessionInfo and ChatMessageInfo carry
 * rows back to callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.SemanticKernel.ChatCompletion;

namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// Persists chat sessions and messages in a per-project SQLite database.
/// One database file per project, stored in the project root.
/// </summary>
public class ChatHistoryStore : IDisposable
{
    /// <summary>
    /// Joined to the project path in the constructor, so each project folder gets its own database
    /// file.
    /// </summary>
    private const string DatabaseFileName = ".agent-chats.db";

    private readonly string _dbPath;
    private readonly ILogger<ChatHistoryStore> _logger;
    /// <summary>
    /// Null until InitializeAsync runs and set back to null by Dispose; EnsureNotDisposed treats
    /// null the same as disposed.
    /// </summary>
    private SqliteConnection? _connection;
    private bool _disposed;

    /// <summary>
    /// Creates a new store for the given project path.
    /// </summary>
    public ChatHistoryStore(string projectPath, ILogger<ChatHistoryStore>? logger = null)
    {
        // A null path throws here; an empty path makes Path.Combine return just the file name,
        // which resolves against the current working directory.
        ArgumentNullException.ThrowIfNull(projectPath);
        _dbPath = Path.Combine(projectPath, DatabaseFileName);
        _logger = logger ?? NullLogger<ChatHistoryStore>.Instance;
    }

    /// <summary>
    /// Opens the connection and ensures the database schema exists.
    /// </summary>
    public async Task InitializeAsync()
    {
        // With no mode option, Microsoft.Data.Sqlite opens read-write and creates the file if it
        // does not exist yet.
        var connectionString = $"Data Source={_dbPath}";
        _connection = new SqliteConnection(connectionString);
        await _connection.OpenAsync();

        // Must run after OpenAsync, because EnsureDatabaseAsync returns without doing anything
        // while the connection is null.
        await EnsureDatabaseAsync();

        _logger.LogInformation("ChatHistoryStore initialized at {DbPath}", _dbPath);
    }

    /// <summary>
    /// Creates the chat tables if they don't exist.
    /// </summary>
    private async Task EnsureDatabaseAsync()
    {
        if (_connection == null) return;

        // Every statement uses IF NOT EXISTS, so running this again on an existing file changes
        // nothing. Times are stored as text in the same round-trip format, so ORDER BY on the text
        // sorts them by time. The foreign key has no ON DELETE clause, which is why
        // DeleteSessionAsync removes messages itself.
        const string sql = @"
CREATE TABLE IF NOT EXISTS chat_session (
    session_id    TEXT PRIMARY KEY,
    agent_mode    TEXT NOT NULL,
    title         TEXT NOT NULL,
    date_created  TEXT NOT NULL,
    date_modified TEXT NOT NULL,
    model_id      TEXT,
    is_active     INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS chat_message (
    message_id        INTEGER PRIMARY KEY AUTOINCREMENT,
    session_id        TEXT NOT NULL,
    role              TEXT NOT NULL,
    content           TEXT NOT NULL,
    timestamp         TEXT NOT NULL,
    prompt_tokens     INTEGER DEFAULT 0,
    completion_tokens INTEGER DEFAULT 0,
    total_tokens      INTEGER DEFAULT 0,
    FOREIGN KEY (session_id) REFERENCES chat_session(session_id)
);

CREATE INDEX IF NOT EXISTS idx_chat_message_session ON chat_message(session_id);
CREATE INDEX IF NOT EXISTS idx_chat_session_mode ON chat_session(agent_mode);";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Creates a new chat session and returns its ID.
    /// Deactivates all other sessions for the same agent mode.
    /// </summary>
    public async Task<string> CreateSessionAsync(string agentMode, string? title = null, string? modelId = null)
    {
        EnsureNotDisposed();

        var sessionId = Guid.NewGuid().ToString();
        // The "o" round-trip format keeps UTC times sortable as text, and DateTime.Parse can read
        // them back in ReadSessionInfo and GetMessagesAsync.
        var now = DateTime.UtcNow.ToString("o");
        // "New Chat" is also one of the two titles that AutoTitleIfNeededAsync treats as
        // replaceable.
        var sessionTitle = title ?? "New Chat";

        // Deactivate all other sessions for this agent mode
        await DeactivateAllSessionsAsync(agentMode);

        // The row is inserted as active only after the mode-wide deactivation above, so the new
        // session is the mode's only flagged one at that moment.
        const string sql = @"
INSERT INTO chat_session (session_id, agent_mode, title, date_created, date_modified, model_id, is_active)
VALUES (@sessionId, @agentMode, @title, @dateCreated, @dateModified, @modelId, 1)";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);
        cmd.Parameters.AddWithValue("@agentMode", agentMode);
        cmd.Parameters.AddWithValue("@title", sessionTitle);
        cmd.Parameters.AddWithValue("@dateCreated", now);
        cmd.Parameters.AddWithValue("@dateModified", now);
        // Microsoft.Data.Sqlite does not accept a C# null as a parameter value, so DBNull.Value is
        // passed to store SQL NULL.
        cmd.Parameters.AddWithValue("@modelId", modelId ?? (object)DBNull.Value);

        await cmd.ExecuteNonQueryAsync();

        _logger.LogInformation("Created session {SessionId} for mode {AgentMode}", sessionId, agentMode);
        return sessionId;
    }

    /// <summary>
    /// Gets the single active session for a given agent mode.
    /// Returns null if no active session exists.
    /// </summary>
    public async Task<ChatSessionInfo?> GetActiveSessionAsync(string agentMode)
    {
        EnsureNotDisposed();

        // The correlated subquery adds each session's message count as the eighth column. ORDER BY
        // and LIMIT 1 pick the most recently modified session if more than one is flagged active.
        const string sql = @"
SELECT session_id, agent_mode, title, date_created, date_modified, model_id, is_active,
       (SELECT COUNT(*) FROM chat_message WHERE chat_message.session_id = chat_session.session_id) as message_count
FROM chat_session
WHERE agent_mode = @agentMode AND is_active = 1
ORDER BY date_modified DESC
LIMIT 1";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@agentMode", agentMode);

        using var reader = await cmd.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            // ReadSessionInfo reads by column position, so the SELECT column order must stay in
            // step with it.
            return ReadSessionInfo(reader);
        }

        return null;
    }

    /// <summary>
    /// Sets a specific session as the active one for its agent mode.
    /// Deactivates all other sessions for the same mode.
    /// </summary>
    public async Task SetActiveSessionAsync(string agentMode, string sessionId)
    {
        EnsureNotDisposed();

        // Deactivate all sessions for this mode
        await DeactivateAllSessionsAsync(agentMode);

        // Activate the requested session
        const string sql = "UPDATE chat_session SET is_active = 1 WHERE session_id = @sessionId";
        // The id is not checked against agentMode. If the id does not exist, this update touches
        // no rows and the mode is left with no active session.
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Lists all sessions for a given agent mode, newest first.
    /// </summary>
    public async Task<List<ChatSessionInfo>> ListSessionsAsync(string agentMode)
    {
        EnsureNotDisposed();

        var sessions = new List<ChatSessionInfo>();

        // Same column list as GetActiveSessionAsync, so ReadSessionInfo can be shared. Inactive
        // sessions are included here.
        const string sql = @"
SELECT session_id, agent_mode, title, date_created, date_modified, model_id, is_active,
       (SELECT COUNT(*) FROM chat_message WHERE chat_message.session_id = chat_session.session_id) as message_count
FROM chat_session
WHERE agent_mode = @agentMode
ORDER BY date_modified DESC";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@agentMode", agentMode);

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            sessions.Add(ReadSessionInfo(reader));
        }

        return sessions;
    }

    /// <summary>
    /// Renames a session (updates title and date_modified).
    /// </summary>
    public async Task RenameSessionAsync(string sessionId, string newTitle)
    {
        EnsureNotDisposed();

        // Touching date_modified moves the renamed session to the front of ListSessionsAsync
        // results.
        const string sql = @"UPDATE chat_session SET title = @title, date_modified = @dateModified
WHERE session_id = @sessionId";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);
        cmd.Parameters.AddWithValue("@title", newTitle);
        cmd.Parameters.AddWithValue("@dateModified", DateTime.UtcNow.ToString("o"));

        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Deletes a session and all its messages.
    /// </summary>
    public async Task DeleteSessionAsync(string sessionId)
    {
        EnsureNotDisposed();

        // Delete messages first (no cascade in SQLite by default)
        const string deleteMessages = "DELETE FROM chat_message WHERE session_id = @sessionId";
        // An unknown session id makes both deletes affect zero rows, and no error is raised.
        using var deleteMsgCmd = _connection.CreateCommand();
        deleteMsgCmd.CommandText = deleteMessages;
        deleteMsgCmd.Parameters.AddWithValue("@sessionId", sessionId);
        await deleteMsgCmd.ExecuteNonQueryAsync();

        // Delete session
        const string deleteSession = "DELETE FROM chat_session WHERE session_id = @sessionId";
        using var deleteSessCmd = _connection.CreateCommand();
        deleteSessCmd.CommandText = deleteSession;
        deleteSessCmd.Parameters.AddWithValue("@sessionId", sessionId);
        await deleteSessCmd.ExecuteNonQueryAsync();

        _logger.LogInformation("Deleted session {SessionId}", sessionId);
    }

    /// <summary>
    /// Appends a chat message to the specified session.
    /// Also updates the session's date_modified timestamp.
    /// </summary>
    public async Task AddMessageAsync(string sessionId, string role, string content,
        int promptTokens = 0, int completionTokens = 0, int totalTokens = 0)
    {
        EnsureNotDisposed();

        // One timestamp serves both the message row and the session's date_modified, so the two
        // always match for the latest message.
        var now = DateTime.UtcNow.ToString("o");

        const string insertSql = @"
INSERT INTO chat_message (session_id, role, content, timestamp, prompt_tokens, completion_tokens, total_tokens)
VALUES (@sessionId, @role, @content, @timestamp, @promptTokens, @completionTokens, @totalTokens)";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = insertSql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);
        cmd.Parameters.AddWithValue("@role", role);
        cmd.Parameters.AddWithValue("@content", content);
        cmd.Parameters.AddWithValue("@timestamp", now);
        cmd.Parameters.AddWithValue("@promptTokens", promptTokens);
        cmd.Parameters.AddWithValue("@completionTokens", completionTokens);
        cmd.Parameters.AddWithValue("@totalTokens", totalTokens);
        await cmd.ExecuteNonQueryAsync();

        // Update session modified timestamp
        const string updateSql = "UPDATE chat_session SET date_modified = @dateModified WHERE session_id = @sessionId";
        using var updateCmd = _connection.CreateCommand();
        updateCmd.CommandText = updateSql;
        updateCmd.Parameters.AddWithValue("@sessionId", sessionId);
        updateCmd.Parameters.AddWithValue("@dateModified", now);
        await updateCmd.ExecuteNonQueryAsync();

        // Auto-title: use first user message as session title if still default
        if (role == "user")
        {
            // The role comparison is case-sensitive: "User" would not trigger a retitle. The JSON
            // import lowercases roles before calling this method.
            await AutoTitleIfNeededAsync(sessionId, content);
        }
    }

    /// <summary>
    /// Gets all messages for a session, in chronological order.
    /// </summary>
    public async Task<List<ChatMessageInfo>> GetMessagesAsync(string sessionId)
    {
        EnsureNotDisposed();

        var messages = new List<ChatMessageInfo>();

        const string sql = @"
SELECT message_id, session_id, role, content, timestamp,
       prompt_tokens, completion_tokens, total_tokens
FROM chat_message
WHERE session_id = @sessionId
ORDER BY message_id ASC";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Column positions follow the SELECT list above. DateTime.Parse converts the stored
            // UTC string with its trailing Z into a local-time DateTime.
            messages.Add(new ChatMessageInfo
            {
                MessageId = reader.GetInt64(0),
                SessionId = reader.GetString(1),
                Role = reader.GetString(2),
                Content = reader.GetString(3),
                Timestamp = DateTime.Parse(reader.GetString(4)),
                PromptTokens = reader.GetInt32(5),
                CompletionTokens = reader.GetInt32(6),
                TotalTokens = reader.GetInt32(7)
            });
        }

        return messages;
    }

    /// <summary>
    /// Gets messages for a session as a SK ChatHistory object
    /// suitable for LLM context (includes only user and assistant roles).
    /// </summary>
    public async Task<ChatHistory> GetMessagesForLlmAsync(string sessionId)
    {
        EnsureNotDisposed();

        var history = new ChatHistory();

        // Filtering in SQL leaves out every other role, such as an empty role from import, and
        // ordering by the autoincrement id replays messages in insertion order.
        const string sql = @"SELECT role, content FROM chat_message
WHERE session_id = @sessionId AND role IN ('user', 'assistant')
ORDER BY message_id ASC";

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var role = reader.GetString(0);
            var content = reader.GetString(1);

            if (role == "user")
            {
                history.AddUserMessage(content);
            }
            else if (role == "assistant")
            {
                history.AddAssistantMessage(content);
            }
        }

        return history;
    }

    /// <summary>
    /// Imports a legacy JSON session (from agent-session.json) into the DB.
    /// Only imports if no sessions exist for the given mode yet.
    /// </summary>
    public async Task ImportFromJsonSessionAsync(string jsonPath, string agentMode)
    {
        EnsureNotDisposed();

        // A missing file is logged and ignored, so callers can run the import unconditionally.
        if (!File.Exists(jsonPath))
        {
            _logger.LogInformation("No legacy session file found at {JsonPath}", jsonPath);
            return;
        }

        // Check if we already have sessions for this mode
        var existing = await ListSessionsAsync(agentMode);
        // Any existing session for the mode, active or not, blocks the import, so repeated calls
        // import at most once per mode.
        if (existing.Count > 0)
        {
            _logger.LogInformation("Sessions already exist for {AgentMode}, skipping import", agentMode);
            return;
        }

        try
        {
            var json = await File.ReadAllTextAsync(jsonPath);
            // The camelCase policy maps camelCase JSON keys onto the C# property names. Only
            // Messages, Role and Content are read afterward.
            var session = JsonSerializer.Deserialize<AgentSession>(json, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            // A null result, a null message list or an empty list all end the import without
            // creating a session.
            if (session?.Messages == null || session.Messages.Count == 0)
            {
                _logger.LogInformation("Legacy session file is empty, skipping import");
                return;
            }

            // "Imported Session" is one of the titles AutoTitleIfNeededAsync replaces, so the
            // first imported user message with content becomes the title.
            var sessionId = await CreateSessionAsync(agentMode, "Imported Session");

            foreach (var msg in session.Messages)
            {
                // A null role becomes an empty string and is still stored, but
                // GetMessagesForLlmAsync will skip that message.
                var role = msg.Role?.ToLowerInvariant() ?? "";
                // Messages with blank content are skipped, yet the logged count below is the full
                // list length, skipped ones included.
                if (!string.IsNullOrWhiteSpace(msg.Content))
                {
                    await AddMessageAsync(sessionId, role, msg.Content);
                }
            }

            _logger.LogInformation("Imported {MessageCount} messages from legacy session into {AgentMode}",
                session.Messages.Count, agentMode);
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown. A session created before the failure stays in
            // the database with whatever messages were already added.
            _logger.LogError(ex, "Failed to import legacy session from {JsonPath}", jsonPath);
        }
    }

    // ---- Private helpers ----

    private async Task DeactivateAllSessionsAsync(string agentMode)
    {
        EnsureNotDisposed();

        // This clears every session of the mode, including one the caller is about to activate, so
        // callers must set the flag again afterward.
        const string sql = "UPDATE chat_session SET is_active = 0 WHERE agent_mode = @agentMode";
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@agentMode", agentMode);
        await cmd.ExecuteNonQueryAsync();
    }

    private async Task AutoTitleIfNeededAsync(string sessionId, string content)
    {
        EnsureNotDisposed();

        // Check if the session still has the default title
        const string sql = "SELECT title FROM chat_session WHERE session_id = @sessionId";
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@sessionId", sessionId);

        // ExecuteScalarAsync yields null when no row matches; the cast then gives null, and no
        // rename happens.
        var currentTitle = await cmd.ExecuteScalarAsync() as string;
        if (currentTitle == "New Chat" || currentTitle == "Imported Session")
        {
            // Truncation comes before newline cleanup. A 100-character message becomes its first
            // 80 characters plus "...", which is 83 characters. A CR removed afterward makes the
            // title shorter, and Trim can shorten it further.
            var newTitle = content.Length > 80
                ? content.Substring(0, 80) + "..."
                : content;
            newTitle = newTitle.Replace("\r", "").Replace("\n", " ").Trim();
            await RenameSessionAsync(sessionId, newTitle);
        }
    }

    /// <summary>
    /// Expects the eight columns in the order the two session SELECTs produce them, with
    /// message_count last.
    /// </summary>
    private static ChatSessionInfo ReadSessionInfo(SqliteDataReader reader)
    {
        return new ChatSessionInfo
        {
            SessionId = reader.GetString(0),
            AgentMode = reader.GetString(1),
            Title = reader.GetString(2),
            DateCreated = DateTime.Parse(reader.GetString(3)),
            DateModified = DateTime.Parse(reader.GetString(4)),
            ModelId = reader.IsDBNull(5) ? null : reader.GetString(5),
            IsActive = reader.GetInt32(6) == 1,
            MessageCount = reader.GetInt32(7)
        };
    }

    /// <summary>
    /// MemberNotNull tells the compiler that _connection is non-null after this call returns, so
    /// callers use it without null checks.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(_connection))]
    private void EnsureNotDisposed()
    {
        // The store also throws ObjectDisposedException before InitializeAsync has run, because
        // _connection is still null then.
        if (_disposed || _connection == null)
        {
            throw new ObjectDisposedException(nameof(ChatHistoryStore));
        }
    }

    /// <summary>
    /// Disposes the connection.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls return early, so disposing twice is harmless.
        if (_disposed) return;
        _disposed = true;
        _connection?.Dispose();
        _connection = null;
    }
}

/// <summary>
/// Metadata about a chat session.
/// </summary>
public class ChatSessionInfo
{
    public string SessionId { get; set; } = string.Empty;
    public string AgentMode { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }
    public DateTime DateModified { get; set; }
    public string? ModelId { get; set; }
    /// <summary>
    /// Filled as true only when the stored integer is exactly 1.
    /// </summary>
    public bool IsActive { get; set; }
    /// <summary>
    /// Comes from the correlated COUNT(*) subquery, not from a stored column.
    /// </summary>
    public int MessageCount { get; set; }
}

/// <summary>
/// A single chat message with metadata.
/// </summary>
public class ChatMessageInfo
{
    /// <summary>
    /// Assigned by AUTOINCREMENT, and used as the ordering key when reading a session's messages.
    /// </summary>
    public long MessageId { get; set; }
    public string SessionId { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    /// <summary>
    /// The three token counts are 0 unless the caller passes values to AddMessageAsync; imported
    /// messages always store 0.
    /// </summary>
    public int PromptTokens { get; set; }
    public int CompletionTokens { get; set; }
    public int TotalTokens { get; set; }
}
