using System.Collections.Concurrent;
using valdetor.Engine.Llm.Models;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Bot
{
    /// <summary>
    /// In-memory store for Teams bot conversation states.
    /// Keyed by Teams conversation ID.
    /// </summary>
    public class BotConversationStore
    {
        private readonly ConcurrentDictionary<string, BotConversationState> _conversations = new();
        private DateTime _lastCleanup = DateTime.UtcNow;
        private static readonly TimeSpan StaleTimeout = TimeSpan.FromHours(2);
        private const int MaxMessages = 50;

        /// <summary>
        /// Gets or creates a conversation state for the given Teams conversation.
        /// </summary>
        public BotConversationState GetOrCreate(string teamsConversationId, Guid tenantId)
        {
            CleanupStaleConversations();

            // If the ID already exists, the stored state is returned and tenantId is ignored.
            return _conversations.GetOrAdd(teamsConversationId, _ => new BotConversationState
            {
                TeamsConversationId = teamsConversationId,
                TenantId = tenantId
            });
        }

        /// <summary>
        /// Gets an existing conversation state, or null if not found.
        /// </summary>
        public BotConversationState? Get(string teamsConversationId)
        {
            _conversations.TryGetValue(teamsConversationId, out var state);
            return state;
        }

        /// <summary>
        /// Adds a message to the conversation history, trimming old messages if over limit.
        /// </summary>
        public void AddMessage(string teamsConversationId, LLMMessage message)
        {
            // Unknown conversation IDs are ignored, so the conversation must be created first.
            if (!_conversations.TryGetValue(teamsConversationId, out var state))
                return;

            state.MessageHistory.Add(message);
            state.LastActivity = DateTime.UtcNow;

            TrimHistory(state);
        }

        /// <summary>
        /// Gets the message history for a conversation (LLM messages only).
        /// </summary>
        public List<LLMMessage> GetHistory(string teamsConversationId)
        {
            if (!_conversations.TryGetValue(teamsConversationId, out var state))
                return new List<LLMMessage>();

            // Returns a copy, so changes by the caller do not alter the stored history.
            return new List<LLMMessage>(state.MessageHistory);
        }

        /// <summary>
        /// Clears the conversation history and project state (for /clear command).
        /// </summary>
        public void ClearHistory(string teamsConversationId)
        {
            if (_conversations.TryGetValue(teamsConversationId, out var state))
            {
                state.ClearProjectState();
                state.MessageHistory.Clear();
                state.LastActivity = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Removes a conversation state.
        /// </summary>
        public void Remove(string teamsConversationId)
        {
            if (_conversations.TryRemove(teamsConversationId, out var state))
            {
                state.Dispose();
            }
        }

        private void CleanupStaleConversations()
        {
            // Cleanup runs at most once per 30 minutes, and only from GetOrCreate.
            if (DateTime.UtcNow - _lastCleanup < TimeSpan.FromMinutes(30))
                return;

            _lastCleanup = DateTime.UtcNow;
            var cutoff = DateTime.UtcNow - StaleTimeout;

            foreach (var kvp in _conversations)
            {
                // A conversation is stale once it has been idle over 2 hours. LastActivity is
                // refreshed by AddMessage and ClearHistory.
                if (kvp.Value.LastActivity < cutoff)
                {
                    // Removing during enumeration is allowed on ConcurrentDictionary. Disposing
                    // only on a successful TryRemove keeps a state from being disposed twice.
                    if (_conversations.TryRemove(kvp.Key, out var removed))
                    {
                        removed.Dispose();
                        Log.Information("Teams bot: Cleaned up stale conversation " + kvp.Key);
                    }
                }
            }
        }

        private static void TrimHistory(BotConversationState state)
        {
            if (state.MessageHistory.Count <= MaxMessages)
                return;

            // Keep system messages, trim from the beginning
            var systemMessages = state.MessageHistory.Where(m => m.Role == LLMMessageRole.System).ToList();
            var recent = state.MessageHistory.Where(m => m.Role != LLMMessageRole.System).TakeLast(MaxMessages - 1).ToList();

            state.MessageHistory.Clear();
            if (systemMessages.Count > 0)
                state.MessageHistory.Add(systemMessages[0]);
            state.MessageHistory.AddRange(recent);
        }
    }
}
