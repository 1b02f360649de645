using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for <see cref="TblAgentArtifact"/> rows. Every operation logs and returns an
    /// empty or null result on error rather than throwing.
    /// </summary>
    public class AgentArtifactRepository
    {
        /// <summary><see cref="ValdetorContext"/> instance to use for accessing the database.</summary>
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Unique index over the feature-path natural key. The concurrent-write race in
        /// <see cref="CreateAsync"/> is recognised by this name (see
        /// <see cref="IsDuplicateKeyViolationForIndex"/>) rather than by just any unique violation.
        /// </summary>
        internal const string FeaturePathUniqueIndexName = "UX_tbl_agent_artifact_feature_path";

        /// <summary>SQL Server error number raised for a duplicate key under a unique index.</summary>
        private const int SqlErrorDuplicateKeyRow = 2601;

        /// <summary>SQL Server error number raised for a unique-constraint violation.</summary>
        private const int SqlErrorUniqueConstraintViolation = 2627;

        /// <summary>
        /// This constructor takes in a ValdetorContext used to access the Database to perform various operations.
        /// </summary>
        /// <param name="context">Instance of ValdetorContext used to access the database.</param>
        public AgentArtifactRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>Retrieves one artifact by id, with its content bytes loaded.</summary>
        public async Task<TblAgentArtifact> GetAsync(Guid artifactId)
        {
            try
            {
                // Returns null both for an unknown id and for a query failure. Callers cannot tell
                // these apart from the result alone.
                return await Context.TblAgentArtifacts.FirstOrDefaultAsync(tbl_agent_artifact => tbl_agent_artifact.ArtifactId == artifactId);
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Returns summaries (no content bytes) for every artifact on a feature, ordered by relative path.
        /// Content is scoped by <c>(FeatureKind, FeatureId)</c>.
        /// </summary>
        public async Task<List<AgentArtifactSummary>> ListSummariesByFeatureAsync(string featureKind, Guid featureId)
        {
            try
            {
                return await Context.TblAgentArtifacts
                    .Where(tbl_agent_artifact => tbl_agent_artifact.FeatureKind == featureKind && tbl_agent_artifact.FeatureId == featureId)
                    .OrderBy(tbl_agent_artifact => tbl_agent_artifact.RelativePath)
                    .Select(tbl_agent_artifact => new AgentArtifactSummary(
                        tbl_agent_artifact.ArtifactId,
                        tbl_agent_artifact.RelativePath,
                        tbl_agent_artifact.ArtifactKind,
                        tbl_agent_artifact.SizeBytes,
                        tbl_agent_artifact.PromotionStatus,
                        tbl_agent_artifact.PromotionError,
                        tbl_agent_artifact.ContentBytes != null))
                    .ToListAsync();
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                // An empty list is also returned on error, so "no artifacts" and "query failed"
                // look the same to callers.
                return new List<AgentArtifactSummary>();
            }
        }

        /// <summary>
        /// Sync-state projection: one row per artifact on the feature with path, sha, promotion
        /// status and a content-present flag, but no content bytes.
        /// </summary>
        public virtual async Task<List<AgentArtifactSyncState>> ListSyncStateByFeatureAsync(string featureKind, Guid featureId)
        {
            try
            {
                // Not ordered, unlike the other list methods. Callers should not rely on row order
                // here.
                return await Context.TblAgentArtifacts
                    .Where(tbl_agent_artifact => tbl_agent_artifact.FeatureKind == featureKind && tbl_agent_artifact.FeatureId == featureId)
                    .Select(tbl_agent_artifact => new AgentArtifactSyncState(
                        tbl_agent_artifact.RelativePath,
                        tbl_agent_artifact.Sha256,
                        tbl_agent_artifact.PromotionStatus,
                        tbl_agent_artifact.ContentBytes != null))
                    .ToListAsync();
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return new List<AgentArtifactSyncState>();
            }
        }

        /// <summary>
        /// Lists every artifact on one feature with its content bytes, ordered by relative path.
        /// Scoped by <c>(FeatureKind, FeatureId)</c> and never across features.
        /// </summary>
        public async Task<List<TblAgentArtifact>> ListByFeatureAsync(string featureKind, Guid featureId)
        {
            try
            {
                return await Context.TblAgentArtifacts
                    .Where(tbl_agent_artifact => tbl_agent_artifact.FeatureKind == featureKind && tbl_agent_artifact.FeatureId == featureId)
                    .OrderBy(tbl_agent_artifact => tbl_agent_artifact.RelativePath)
                    .ToListAsync();
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return new List<TblAgentArtifact>();
            }
        }

        /// <summary>
        /// Looks up an artifact by its feature-scoped natural key
        /// <c>(FeatureKind, FeatureId, RelativePath)</c>.
        /// </summary>
        public virtual async Task<TblAgentArtifact> FindByRelativePathAsync(string featureKind, Guid featureId, string relativePath)
        {
            try
            {
                return await Context.TblAgentArtifacts.FirstOrDefaultAsync(tbl_agent_artifact =>
                    tbl_agent_artifact.FeatureKind == featureKind
                    && tbl_agent_artifact.FeatureId == featureId
                    && tbl_agent_artifact.RelativePath == relativePath);
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// True when the exception - or any inner exception - is a SQL Server unique-index /
        /// unique-constraint violation (error 2601 or 2627) <b>on the named index</b>, recognised by
        /// the index name in the error message. A violation on any other index is rejected here, so
        /// the caller cannot mistake an unrelated constraint violation for a lost check-then-insert race.
        /// </summary>
        internal static bool IsDuplicateKeyViolationForIndex(Exception exception, string indexName)
        {
            // Walks the InnerException chain because EF Core wraps the SqlException inside
            // DbUpdateException. Checking only the outer exception would never match.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is SqlException sqlException)
                {
                    foreach (SqlError error in sqlException.Errors)
                    {
                        if (error.Number == SqlErrorDuplicateKeyRow || error.Number == SqlErrorUniqueConstraintViolation)
                        {
                            // Both error numbers alone also fire for unrelated unique indexes.
                            // Only a message naming the given index counts, so a violation
                            // elsewhere is still logged as an error by the caller. The match
                            // ignores case.
                            if (error.Message != null
                                && error.Message.Contains(indexName, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a new artifact row and saves. An empty id is replaced by a new one, an unset
        /// creation date by the current time, and the modification date is always set.
        /// Returns null on error.
        ///
        /// This never rethrows <see cref="DbUpdateException"/>; a lost race on the feature-path
        /// index and any other failure both return null.
        /// </summary>
        public async Task<TblAgentArtifact> CreateAsync(TblAgentArtifact artifact)
        {
            // A null artifact throws before the try block, so it is the one input that does not
            // end in a logged null.
            ArgumentNullException.ThrowIfNull(artifact, nameof(artifact));
            try
            {
                // An empty Guid is treated as unset. Any other id is inserted as given, so a
                // duplicate id fails the save and returns null.
                if (artifact.ArtifactId == Guid.Empty)
                {
                    artifact.ArtifactId = Guid.NewGuid();
                }
                var now = DateTime.UtcNow;
                // A caller-supplied creation date is kept. Only the default value
                // (DateTime.MinValue) is replaced. Creation and modification share one timestamp
                // on insert, so a new row has DateCreated equal to DateModified unless a date was
                // supplied.
                if (artifact.DateCreated == default)
                {
                    artifact.DateCreated = now;
                }
                artifact.DateModified = now;
                Context.TblAgentArtifacts.Add(artifact);
                await Context.SaveChangesAsync();
                return artifact;
            }
            catch (DbUpdateException updateEx)
            {
                Context.Entry(artifact).State = EntityState.Detached;
                // A concurrent writer beat us to the feature-path natural key. Only that specific index
                // is an expected race; a violation on any other index is logged as an error. The race
                // is logged at Debug because the concurrent writer's row is the resolved outcome.
                if (IsDuplicateKeyViolationForIndex(updateEx, FeaturePathUniqueIndexName))
                {
                    // Returns null just like a real failure. Callers must look the row up again by
                    // natural key to tell the two apart, as UpsertAsync does.
                    Log.Debug(updateEx, "Lost a check-then-insert race for agent artifact {FeatureKind}/{FeatureId} {RelativePath}; the concurrent writer's row won and the caller will use it.",
                        artifact.FeatureKind, artifact.FeatureId, artifact.RelativePath);
                    return null;
                }
                // Any other DbUpdateException, including a unique violation on a different index,
                // is logged as an error and ends in the same null.
                Log.Error(updateEx, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
            catch (Exception exc)
            {
                Context.Entry(artifact).State = EntityState.Detached;
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Inserts or replaces an artifact, keyed by <c>(FeatureKind, FeatureId, RelativePath)</c>.
        /// When the SHA is unchanged the row is left as-is except for filling empty fields. When the
        /// SHA changes, content, sha256, size, mime type, kinds are replaced and
        /// <c>PromotionStatus</c> is reset to <c>none</c>.
        /// </summary>
        public virtual async Task<TblAgentArtifact> UpsertAsync(TblAgentArtifact artifact)
        {
            try
            {
                // Check-then-insert is not atomic. Another writer can insert the same key between
                // this read and the create, and the unique index then rejects this insert.
                var existing = await Context.TblAgentArtifacts.FirstOrDefaultAsync(tbl_agent_artifact =>
                    tbl_agent_artifact.FeatureKind == artifact.FeatureKind
                    && tbl_agent_artifact.FeatureId == artifact.FeatureId
                    && tbl_agent_artifact.RelativePath == artifact.RelativePath);
                if (existing == null)
                {
                    // Goes through CreateAsync so a new row gets the id, date defaults and race
                    // detection. A null here can mean either a lost race or a real failure.
                    var created = await CreateAsync(artifact);
                    if (created != null)
                    {
                        return created;
                    }

                    // CreateAsync signals both a failed insert and a raced duplicate with null.
                    // Detach the attempted row so a later save cannot re-insert it, then re-check:
                    // for a race the other writer's row now exists; otherwise the caller sees null.
                    Context.Entry(artifact).State = EntityState.Detached;
                    // The re-read uses the same natural key as the first lookup. If this finds a
                    // row after a failed create, the method carries on as if it had been found
                    // first. The incoming values are then applied to that row by the equal-SHA or
                    // replace branch, and the caller's own entity is not returned.
                    existing = await Context.TblAgentArtifacts.FirstOrDefaultAsync(tbl_agent_artifact =>
                        tbl_agent_artifact.FeatureKind == artifact.FeatureKind
                        && tbl_agent_artifact.FeatureId == artifact.FeatureId
                        && tbl_agent_artifact.RelativePath == artifact.RelativePath);
                    // Still no row, so the create failed for a reason other than the race. The
                    // failure was already logged inside CreateAsync.
                    if (existing == null)
                    {
                        return null;
                    }
                }
                // Hashes compare case-insensitively, so the same digest in upper and lower case
                // counts as unchanged and leaves promotion status alone. Any other difference,
                // including a null on one side only, takes the replace path below and resets
                // promotion.
                if (string.Equals(existing.Sha256, artifact.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    // Bytes unchanged. Fill `CentralSessionId` from null, never overwriting it, and
                    // fill the bytes and storage kind of a content-less row.
                    var dirty = false;
                    if (!existing.CentralSessionId.HasValue && artifact.CentralSessionId.HasValue)
                    {
                        existing.CentralSessionId = artifact.CentralSessionId;
                        dirty = true;
                    }
                    // Only a row with no bytes is filled. Existing bytes are never overwritten
                    // here because the hash already says they are the same. The modification date
                    // moves only when content arrives, not for a session-id fill alone.
                    if (existing.ContentBytes == null && artifact.ContentBytes != null)
                    {
                        existing.ContentBytes = artifact.ContentBytes;
                        existing.StorageKind = artifact.StorageKind;
                        existing.DateModified = DateTime.UtcNow;
                        dirty = true;
                    }
                    // Saving only when a field changed means an unchanged upsert makes no database
                    // write.
                    if (dirty)
                    {
                        await Context.SaveChangesAsync();
                    }
                    return existing;
                }
                // The SHA differs, so everything derived from the bytes is replaced together.
                // Mixing new content with an old size, mime type or kind would leave the row
                // inconsistent.
                existing.ContentBytes = artifact.ContentBytes;
                existing.Sha256 = artifact.Sha256;
                existing.SizeBytes = artifact.SizeBytes;
                existing.MimeType = artifact.MimeType;
                existing.ArtifactKind = artifact.ArtifactKind;
                existing.StorageKind = artifact.StorageKind;
                // Same fill-only-from-null rule as the equal-SHA branch: an incoming session id
                // may complete a row without one, but never overwrites a recorded one.
                if (!existing.CentralSessionId.HasValue && artifact.CentralSessionId.HasValue)
                {
                    existing.CentralSessionId = artifact.CentralSessionId;
                }
                // New content has not been promoted yet. The status and error are cleared in the
                // same save as the content, so a reader never sees the new bytes with the old
                // promotion outcome.
                existing.PromotionStatus = "none";
                existing.PromotionError = null;
                existing.DateModified = DateTime.UtcNow;
                await Context.SaveChangesAsync();
                return existing;
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Records the outcome of a promotion attempt on an existing row.
        /// </summary>
        public virtual async Task<bool> SetPromotionAsync(Guid artifactId, string promotionStatus, string promotionError)
        {
            try
            {
                // An unknown id returns false without writing. False also comes back on a save
                // error, so the caller cannot tell a missing row from a failure.
                var row = await Context.TblAgentArtifacts.FirstOrDefaultAsync(tbl_agent_artifact => tbl_agent_artifact.ArtifactId == artifactId);
                if (row == null)
                {
                    return false;
                }
                // Status and error are stored exactly as given with no validation. A null error
                // clears any earlier one.
                row.PromotionStatus = promotionStatus;
                row.PromotionError = promotionError;
                await Context.SaveChangesAsync();
                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                return false;
            }
        }

        /// <summary>
        /// Compact row projection. Content bytes are intentionally not carried.
        /// </summary>
        public sealed record AgentArtifactSummary(
            Guid ArtifactId,
            string RelativePath,
            string ArtifactKind,
            long SizeBytes,
            string PromotionStatus,
            string PromotionError,
            bool HasContent);

        /// <summary>
        /// Content-free projection for a sync check: path, sha, promotion status and whether the
        /// row carries content bytes.
        /// </summary>
        public sealed record AgentArtifactSyncState(
            string RelativePath,
            string Sha256,
            string PromotionStatus,
            bool HasContent);
    }
}
