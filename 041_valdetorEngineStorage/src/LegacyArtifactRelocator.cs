/*
 * Moves a dataset's two flat-layout artifacts, the v1 .mz6 file and the _original.gze file, into
 * the per-project dataset folder within one tenant's storage. RelocateAsync runs the .mz6 move and
 * then the original move. Each move checks that the source exists, reads it, rejects an empty
 * read, writes the target, reads the target back, compares lengths, and only then deletes the
 * source. Each move catches and logs its own exceptions, so a failure in the first does not stop
 * the second and callers see no storage error. A missing source ends a move silently, so running
 * it again after a completed relocation does nothing.
 */
using valdetor.SuperLogging;
using System;
using System.Threading.Tasks;

namespace valdetor.Engine.Storage
{
    /// <summary>
    /// Per-dataset relocation of legacy dataset artifacts from the flat
    /// datasets/ directory into the canonical
    /// StudioProjects/{ProjectId}/datasets/{DatasetId}/ nesting. Stateless.
    /// </summary>
    public static class LegacyArtifactRelocator
    {
        /// <summary>
        /// Relocates a dataset's two legacy artifacts from datasets/{DatasetId}
        /// (legacy) to StudioProjects/{ProjectId}/datasets/{DatasetId} (canonical).
        /// The target is overwritten, then the legacy source is deleted only after
        /// re-reading the target bytes to confirm the copy landed. Skips a
        /// 0-length legacy read so the only known copy is never destroyed.
        /// </summary>
        public static async Task RelocateAsync(string tenantName, Guid projectId, Guid datasetId)
        {
            // Only tenantName needs checking, since the Guid arguments cannot be null; this is the
            // only exception RelocateAsync lets reach the caller.
            ArgumentException.ThrowIfNullOrEmpty(tenantName, nameof(tenantName));

            await RelocateLegacyMz6Async(tenantName, projectId, datasetId);
            await RelocateLegacyOriginalAsync(tenantName, projectId, datasetId);
        }

        private static async Task RelocateLegacyMz6Async(string tenantName, Guid projectId, Guid datasetId)
        {
            try
            {
                var storage = ValdetorStorageHelper.GetTenantStorage();
                var sourcePath = DatasetStoragePathHelper.GetLegacyDatasetPath(datasetId);
                var targetPath = DatasetStoragePathHelper.GetEncryptedDatasetLegacyMz6Path(projectId, datasetId);

                // Checking first keeps a missing source a quiet no-op; the Azure reader would
                // otherwise throw ArgumentException, which the catch below would log as a warning.
                if (!storage.FileExists(tenantName, sourcePath))
                {
                    return;
                }

                var sourceBytes = await storage.ReadAllBytesAsync(tenantName, sourcePath);

                if (sourceBytes == null || sourceBytes.Length == 0)
                {
                    Log.Warning($"LegacyArtifactRelocator: legacy .mz6 source {sourcePath} is empty for dataset {datasetId} - skipping relocation");
                    return;
                }

                // Written straight through the storage backend to legacy.mz6; the Azure backend
                // uploads with overwrite, so a retry after a failed verification replaces the
                // earlier copy.
                await storage.SaveBytesAsync(tenantName, targetPath, sourceBytes);

                var verify = await storage.ReadAllBytesAsync(tenantName, targetPath);

                // Verification compares lengths only: a 4,096-byte source with a 4,096-byte
                // read-back deletes the source, while a null or 4,000-byte read-back leaves both
                // copies in place for a later retry.
                if (verify == null || verify.Length != sourceBytes.Length)
                {
                    Log.Warning($"LegacyArtifactRelocator: legacy .mz6 verification failed for dataset {datasetId} (target {targetPath} length mismatch) - source NOT deleted");
                    return;
                }

                // The delete runs only after the target is confirmed, so at each point at least
                // one full copy exists.
                storage.DeleteIfExists(tenantName, sourcePath);

                Log.Information($"LegacyArtifactRelocator: relocated legacy .mz6 for dataset {datasetId} -> {targetPath} ({verify.Length} bytes)");
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "LegacyArtifactRelocator: legacy .mz6 source cleanup failed for dataset {DatasetId}; event-log migration to .mzp already completed successfully", datasetId);
            }
        }

        private static async Task RelocateLegacyOriginalAsync(string tenantName, Guid projectId, Guid datasetId)
        {
            try
            {
                var storage = ValdetorStorageHelper.GetTenantStorage();
                var sourcePath = DatasetStoragePathHelper.GetOriginalFilenameEncrypted(datasetId);
                var targetPath = DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(projectId, datasetId);

                if (!storage.FileExists(tenantName, sourcePath))
                {
                    return;
                }

                var sourceBytes = await storage.ReadAllBytesAsync(tenantName, sourcePath);

                if (sourceBytes == null || sourceBytes.Length == 0)
                {
                    Log.Warning($"LegacyArtifactRelocator: legacy original.gze source {sourcePath} is empty for dataset {datasetId} - skipping relocation");
                    return;
                }

                // Goes through SaveDatasetOriginalAsync, which writes to the same path as
                // targetPath, so the read-back below checks the file just written.
                await ValdetorStorageHelper.SaveDatasetOriginalAsync(tenantName, projectId, datasetId, sourceBytes);

                var verify = await storage.ReadAllBytesAsync(tenantName, targetPath);

                if (verify == null || verify.Length != sourceBytes.Length)
                {
                    Log.Warning($"LegacyArtifactRelocator: original.gze verification failed for dataset {datasetId} (target {targetPath} length mismatch) - source NOT deleted");
                    return;
                }

                storage.DeleteIfExists(tenantName, sourcePath);

                Log.Information($"LegacyArtifactRelocator: relocated original.gze for dataset {datasetId} -> {targetPath} ({verify.Length} bytes)");
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "LegacyArtifactRelocator: original.gze source cleanup failed for dataset {DatasetId}; event-log migration to .mzp already completed successfully", datasetId);
            }
        }
    }
}
