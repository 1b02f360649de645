using System.Reflection;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Appends and reads chat transcript messages, ordering each session by a per-session Seq
    /// starting at 1.
    /// </summary>
    public class CentralAgentChatMessageRepository
    {
        /// <summary>
        /// Retry cap for the MAX+1 seq allocation under contention. Two writers
        /// racing the same session previously PK-violated (a write-write
        /// race) and silently dropped their message. We now optimistically read
        /// MAX(seq), try the insert, and retry on unique-key conflict up to this
        /// many times with a tiny jittered backoff. 32 is plenty for the
        /// realistic concurrency on a single session (≤ 2–3 in-flight writers).
        /// </summary>
        private const int MaxAppendAttempts = 32;

        private const int SqlErrorDuplicateKey = 2601;
        private const int SqlErrorUniqueConstraint = 2627;

        protected readonly ValdetorContext Context;

        public CentralAgentChatMessageRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Append a message to a session's transcript. Allocates the next Seq under load
        /// by optimistically reading MAX(Seq) (regardless of whether the session currently
        /// has rows — uniform path replaces the Seq=1 fast path) and inserting; on unique-
        /// key violation (2601 / 2627, propagated via DbUpdateException.InnerException) we
        /// detach the failed row, sleep a small jittered backoff, and retry up to
        /// <see cref="MaxAppendAttempts"/> times. The unique index on (SessionId, Seq) is
        /// the safety net that prevents two writers from landing the same Seq.
        ///
        /// Returns null on failure (logged) or if the retry cap is exhausted under
        /// pathological contention.
        /// </summary>
        public async Task<TblCentralAgentChatMessage?> AppendAsync(
            Guid sessionId,
            string role,
            string content,
            string? toolCallsJson = null,
            string? modelId = null,
            int? inputTokens = null,
            int? outputTokens = null)
        {
            int attempt = 1;
            while (attempt <= MaxAppendAttempts)
            {
                TblCentralAgentChatMessage? msg = null;
                try
                {
                    {
                        // Casting to long? makes MAX return null for a session with no rows
                        // instead of throwing, which lets the first message get Seq 1 by the same
                        // path.
                        var maxSeq = await Context.TblCentralAgentChatMessages
                            .Where(tbl_central_agent_chat_message => tbl_central_agent_chat_message.SessionId == sessionId)
                            .Select(tbl_central_agent_chat_message => (long?)tbl_central_agent_chat_message.Seq)
                            .MaxAsync();

                        // This is a read-then-insert: the unique index on (SessionId, Seq) rejects
                        // a concurrent duplicate, and the catch below retries.
                        long nextSeq = (maxSeq ?? 0L) + 1L;

                        msg = new TblCentralAgentChatMessage
                        {
                            MessageId = Guid.NewGuid(),
                            SessionId = sessionId,
                            Seq = nextSeq,
                            Role = role,
                            Content = content,
                            ToolCallsJson = toolCallsJson,
                            ModelId = modelId,
                            InputTokens = inputTokens,
                            OutputTokens = outputTokens,
                            DateCreated = DateTime.UtcNow
                        };
                        Context.TblCentralAgentChatMessages.Add(msg);
                    }

                    // No token is passed here, so an append cannot be cancelled partway through a
                    // retry.
                    await Context.SaveChangesAsync();
                    return msg;
                }
                catch (DbUpdateException Ex) when (IsUniqueKeyViolation(Ex))
                {
                    // Seq collision — another writer landed our computed Seq first.
                    // Clear the change tracker so the retry starts from a clean
                    // state, then back off briefly with jitter before recomputing
                    // MAX(Seq) and trying again. EF marks the row as Added even
                    // after a failed save; leaving it tracked would cause the
                    // retry to trip on an already-pending entity.
                    foreach (var entry in Context.ChangeTracker.Entries<TblCentralAgentChatMessage>().ToList())
                    {
                        // All Added chat messages in the context are detached, including any that
                        // some other caller added but had not yet saved.
                        if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
                        {
                            entry.State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                        }
                    }

                    // Detaching happens before this check, so even the final failed attempt leaves
                    // the tracker clean.
                    if (attempt == MaxAppendAttempts)
                    {
                        Log.Error(Ex, $"{GetType().Name}::AppendAsync exhausted {MaxAppendAttempts} retries for session={sessionId}");
                        return null;
                    }

                    // Exponential-ish capped backoff with jitter; keeps the hot path
                    // cheap (sub-ms typical) while smoothing the retry storm when
                    // several writers arrive together.
                    var exponent = Math.Min(attempt, 5);
                    // Example: attempt 1 gives 2<<1 = 4 ms, so the delay is 2 to 4 ms; attempt 5
                    // and later give 2<<5 = 64, capped at 50, so the delay is 25 to 50 ms.
                    var baseDelayMs = Math.Min(50, 2 << exponent); // capped at 50ms
                    // The upper bound of Next is exclusive, hence the +1 so that baseDelayMs
                    // itself can be drawn.
                    var delayMs = Random.Shared.Next(baseDelayMs / 2, baseDelayMs + 1);
                    await Task.Delay(delayMs);
                }
                catch (Exception Ex)
                {
                    // Any error other than a Seq collision ends the append at once with no retry.
                    if (msg != null)
                    {
                        Context.Entry(msg).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    }
                    Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                    return null;
                }

                attempt++;
            }

            return null;
        }

        /// <summary>
        /// SQL Server 2627 = unique constraint violation; 2601 = duplicate-key violation.
        /// EF wraps these in DbUpdateException; the inner SqlException carries the number.
        /// </summary>
        private static bool IsUniqueKeyViolation(DbUpdateException ex)
        {
            // The whole inner-exception chain is walked, so the SqlException is found however
            // deeply EF wraps it.
            for (Exception? inner = ex; inner != null; inner = inner.InnerException)
            {
                if (inner is Microsoft.Data.SqlClient.SqlException Sql)
                {
                    if (Sql.Number == SqlErrorDuplicateKey || Sql.Number == SqlErrorUniqueConstraint)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task<List<TblCentralAgentChatMessage>> ListBySessionAsync(Guid sessionId)
        {
            try
            {
                // Rows are returned tracked, unlike the artifact listings.
                return await Context.TblCentralAgentChatMessages
                    .Where(tbl_central_agent_chat_message => tbl_central_agent_chat_message.SessionId == sessionId)
                    .OrderBy(tbl_central_agent_chat_message => tbl_central_agent_chat_message.Seq)
                    .ToListAsync();
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return new List<TblCentralAgentChatMessage>();
            }
        }

        public async Task<int> CountBySessionAsync(Guid sessionId)
        {
            try
            {
                return await Context.TblCentralAgentChatMessages
                    .CountAsync(tbl_central_agent_chat_message => tbl_central_agent_chat_message.SessionId == sessionId);
            }
            catch (Exception Ex)
            {
                // Returning 0 on error makes a failed count look like an empty session.
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return 0;
            }
        }
    }
}
