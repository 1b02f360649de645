using System.Reflection;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Persistence boundary for generated central-agent artifacts (CLAUDE.md, .ignition/docs/*,
    /// outputs/*, etc.). Stores metadata in tbl_central_agent_artifact and either inlines small
    /// payloads in the ContentBytes column or writes larger ones through an
    /// <see cref="ICentralArtifactBlobStore"/>.
    /// </summary>
    public class CentralAgentArtifactRepository
    {
        /// <summary>
        /// Payloads at or below this size live in the SQL ContentBytes column; anything larger
        /// goes through the blob store. Default ~4 MiB.
        /// </summary>
        public const long DefaultInlineMaxBytes = 4L * 1024 * 1024;

        protected readonly ValdetorContext Context;
        private readonly ICentralArtifactBlobStore? _blobStore;
        private readonly long _inlineMaxBytes;

        /// <summary>
        /// Test-friendly constructor — no blob store, inline-only.
        /// Any artifact payload bigger than <see cref="DefaultInlineMaxBytes"/> goes into the
        /// SQL column. Unit tests that care about blob storage use the three-arg form.
        /// </summary>
        public CentralAgentArtifactRepository(ValdetorContext context)
            : this(context, blobStore: null, inlineMaxBytes: DefaultInlineMaxBytes)
        {
        }

        public CentralAgentArtifactRepository(ValdetorContext context, ICentralArtifactBlobStore? blobStore, long inlineMaxBytes = DefaultInlineMaxBytes)
        {
            Context = context;
            _blobStore = blobStore;
            _inlineMaxBytes = inlineMaxBytes;
        }

        /// <summary>
        /// Upsert by (sessionId, relativePath). New rows decide inline-vs-blob by payload size
        /// against <see cref="_inlineMaxBytes"/>. Updates rewrite the row's storage on each put.
        ///
        /// Returns <c>null</c> on failure.
        /// </summary>
        public async Task<TblCentralAgentArtifact?> UpsertAsync(
            Guid sessionId,
            string relativePath,
            string artifactKind,
            string? mimeType,
            byte[] bytes,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The hash is computed before any database access so it can be compared with the
                // existing row to detect unchanged content.
                var sha = ComputeSha256(bytes);

                var existing = await Context.TblCentralAgentArtifacts
                    .FirstOrDefaultAsync(tbl_central_agent_artifact =>
                        tbl_central_agent_artifact.SessionId == sessionId &&
                        tbl_central_agent_artifact.RelativePath == relativePath,
                    cancellationToken);

                var now = DateTime.UtcNow;

                // Lookup then insert is not atomic, so two concurrent first puts for the same path
                // can both reach this branch.
                if (existing == null)
                {
                    var row = new TblCentralAgentArtifact
                    {
                        ArtifactId = Guid.NewGuid(),
                        SessionId = sessionId,
                        RelativePath = relativePath,
                        ArtifactKind = artifactKind,
                        MimeType = mimeType,
                        StorageKind = "inline",
                        ContentBytes = null,
                        Sha256 = sha,
                        SizeBytes = bytes.Length,
                        DateCreated = now,
                        DateModified = now
                    };

                    // Storage is decided before Add so the row enters the tracker with its final
                    // StorageKind and ContentBytes already set.
                    await StoreBytesAsync(row, bytes, cancellationToken);
                    Context.TblCentralAgentArtifacts.Add(row);
                    await Context.SaveChangesAsync(cancellationToken);
                    return row;
                }

                // Unchanged content (same hash and length) skips the storage write entirely, so a
                // repeated put only bumps DateModified and, when given, the MIME type;
                // ArtifactKind is not updated on this path.
                if (existing.Sha256 == sha && existing.SizeBytes == bytes.Length)
                {
                    existing.DateModified = now;
                    if (mimeType != null) existing.MimeType = mimeType;
                    await Context.SaveChangesAsync(cancellationToken);
                    return existing;
                }

                // A null MIME type keeps the stored one rather than clearing it; ArtifactKind, in
                // contrast, is always overwritten.
                existing.MimeType = mimeType ?? existing.MimeType;
                existing.ArtifactKind = artifactKind;
                existing.Sha256 = sha;
                existing.SizeBytes = bytes.Length;
                existing.DateModified = now;

                // Swapping between inline and blob storage follows the new size, and ContentBytes
                // is cleared when the payload moves to the blob store.
                await StoreBytesAsync(existing, bytes, cancellationToken);
                await Context.SaveChangesAsync(cancellationToken);
                return existing;
            }
            catch (Exception Ex)
            {
                // Any failure, including a cancelled token, is logged and turned into null rather
                // than rethrown.
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Fetch the metadata-only row (bytes never streamed). Used by the UI when listing files.
        /// </summary>
        public async Task<TblCentralAgentArtifact?> GetMetadataAsync(Guid artifactId)
        {
            try
            {
                // The projection leaves ContentBytes null so the payload column is never selected;
                // the returned object is a detached copy, not a tracked entity.
                return await Context.TblCentralAgentArtifacts
                    .AsNoTracking()
                    .Select(tbl_central_agent_artifact => new TblCentralAgentArtifact
                    {
                        ArtifactId = tbl_central_agent_artifact.ArtifactId,
                        SessionId = tbl_central_agent_artifact.SessionId,
                        RelativePath = tbl_central_agent_artifact.RelativePath,
                        ArtifactKind = tbl_central_agent_artifact.ArtifactKind,
                        MimeType = tbl_central_agent_artifact.MimeType,
                        StorageKind = tbl_central_agent_artifact.StorageKind,
                        Sha256 = tbl_central_agent_artifact.Sha256,
                        SizeBytes = tbl_central_agent_artifact.SizeBytes,
                        DateCreated = tbl_central_agent_artifact.DateCreated,
                        DateModified = tbl_central_agent_artifact.DateModified,
                        ContentBytes = null
                    })
                    .FirstOrDefaultAsync(tbl_central_agent_artifact => tbl_central_agent_artifact.ArtifactId == artifactId);
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Read the full artifact payload, following the storage pointer.
        ///
        /// <para><b>Inline</b> rows return the SQL column directly.</para>
        ///
        /// <para><b>Blob</b> rows (<c>docker_server</c> / <c>s3</c> / <c>kubernetes_pvc</c>) are
        /// delegated to the injected <see cref="ICentralArtifactBlobStore"/>. If no store is
        /// configured, returns null and logs an explicit error so ops can't miss the wiring gap.</para>
        /// </summary>
        public async Task<byte[]?> ReadBytesAsync(
            Guid artifactId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var row = await Context.TblCentralAgentArtifacts
                    .FirstOrDefaultAsync(tbl_central_agent_artifact => tbl_central_agent_artifact.ArtifactId == artifactId, cancellationToken);

                if (row == null) return null;

                // Only the exact string "inline" is served from the column; every other
                // StorageKind is treated as a blob pointer.
                if (row.StorageKind == "inline")
                {
                    // This can be null if an inline row was stored with no bytes.
                    return row.ContentBytes;
                }

                if (_blobStore != null)
                {
                    return await _blobStore.ReadAsync(row, cancellationToken);
                }

                // A blob-backed row with no configured store yields null, the same result as a
                // missing artifact, so callers can only tell the two apart through this log.
                Log.Error($"CentralAgentArtifactRepository::ReadBytesAsync artifact {artifactId} uses storage_kind='{row.StorageKind}' but no blob store is configured.");
                return null;
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// List artifact metadata for a session, ordered by relative path. Bytes not loaded.
        /// </summary>
        public async Task<List<TblCentralAgentArtifact>> ListBySessionAsync(Guid sessionId)
        {
            try
            {
                // Ordering is applied after the projection, and it still translates to SQL ORDER
                // BY on RelativePath.
                return await Context.TblCentralAgentArtifacts
                    .AsNoTracking()
                    .Where(tbl_central_agent_artifact => tbl_central_agent_artifact.SessionId == sessionId)
                    .Select(tbl_central_agent_artifact => new TblCentralAgentArtifact
                    {
                        ArtifactId = tbl_central_agent_artifact.ArtifactId,
                        SessionId = tbl_central_agent_artifact.SessionId,
                        RelativePath = tbl_central_agent_artifact.RelativePath,
                        ArtifactKind = tbl_central_agent_artifact.ArtifactKind,
                        MimeType = tbl_central_agent_artifact.MimeType,
                        StorageKind = tbl_central_agent_artifact.StorageKind,
                        Sha256 = tbl_central_agent_artifact.Sha256,
                        SizeBytes = tbl_central_agent_artifact.SizeBytes,
                        DateCreated = tbl_central_agent_artifact.DateCreated,
                        DateModified = tbl_central_agent_artifact.DateModified,
                        ContentBytes = null
                    })
                    .OrderBy(tbl_central_agent_artifact => tbl_central_agent_artifact.RelativePath)
                    .ToListAsync();
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                // An empty list is returned on error, so callers cannot tell a failed query from a
                // session with no artifacts.
                return new List<TblCentralAgentArtifact>();
            }
        }

        /// <summary>
        /// Persist <paramref name="bytes"/> into the row using whichever storage location the
        /// current size/config demands. Updates the row's <c>storage_kind</c> +
        /// <c>content_bytes</c> fields; callers are responsible for
        /// <c>SaveChangesAsync</c>. Any previous blob at the row's prior path is left behind.
        /// </summary>
        private async Task StoreBytesAsync(
            TblCentralAgentArtifact row,
            byte[] bytes,
            CancellationToken cancellationToken)
        {
            // Without a blob store, every payload stays inline regardless of size, so the size
            // threshold only matters when a store is configured. Example: with the 4 MiB default,
            // a 4,194,304-byte payload stays inline and a 4,194,305-byte one goes to the blob
            // store.
            if (bytes.Length <= _inlineMaxBytes || _blobStore == null)
            {
                row.StorageKind = "inline";
                row.ContentBytes = bytes;
                return;
            }

            // Blob-bound rows are always tagged "docker_server" here, so the other blob kinds
            // readers handle are never written by this method.
            row.StorageKind = "docker_server";
            row.ContentBytes = null;

            // The store write happens before the caller's SaveChangesAsync, so a failed save can
            // leave a written blob with no row pointing at it.
            await _blobStore.WriteAsync(row, bytes, cancellationToken);
        }

        private static string ComputeSha256(byte[] bytes)
        {
            using var sha = SHA256.Create();
            // The hex digest is lowercased so that string comparisons against stored Sha256 values
            // match.
            return Convert.ToHexString(sha.ComputeHash(bytes)).ToLowerInvariant();
        }
    }
}
