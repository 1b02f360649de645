using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Storage;
using Newtonsoft.Json.Linq;
using Serilog;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Server-side helpers for the enrichment-block model artifact: writing the uploaded zip to the
    /// project folder, unzipping it into a per-model directory, and stamping the resulting
    /// EnrichmentModelId into the block's OperatorSettings.
    /// </summary>
    public class EnrichmentModelService
    {
        private readonly ValdetorDbService _dbService;

        public EnrichmentModelService(ValdetorDbService dbService)
        {
            ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
            _dbService = dbService;
        }

        /// <summary>
        /// Accepts a model zip from a user, writes it into the block's per-model folder under the
        /// project directory, and (when the block had no prior model) creates the
        /// TblEnrichmentModel row and stamps EnrichmentModelId into the block's OperatorSettings.
        /// </summary>
        public async Task<UploadEnrichmentModelResult> UploadModelAsync(
            Guid tenantId,
            Guid projectId,
            Guid enrichmentNotebookId,
            Guid enrichmentBlockId,
            Stream zipStream,
            string zipFileName,
            Guid? createdBy,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(zipStream, nameof(zipStream));
            ArgumentException.ThrowIfNullOrEmpty(zipFileName, nameof(zipFileName));

            // The check looks only at the file name's extension, not the archive's content; a bad
            // archive fails later when it is opened.
            var extension = Path.GetExtension(zipFileName).ToLowerInvariant();
            if (!AllowedZipExtensions.Contains(extension))
            {
                return UploadEnrichmentModelResult.Fail("Only .zip files are accepted for model upload.");
            }

            // Resolve the block so we know which notebook it belongs to (defends against a block from
            // another notebook being used to upload a model the block won't be able to find later).
            var tblBlock = _dbService.Database.EnrichmentBlocks.Get(enrichmentBlockId);
            if (tblBlock == null)
            {
                return UploadEnrichmentModelResult.Fail($"Enrichment block {enrichmentBlockId} not found.");
            }
            // The block must belong to the notebook named in the request, otherwise nothing is
            // written.
            if (tblBlock.EnrichmentNotebookId != enrichmentNotebookId)
            {
                return UploadEnrichmentModelResult.Fail(
                    $"Block {enrichmentBlockId} does not belong to notebook {enrichmentNotebookId}.");
            }

            var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
            if (tenant == null)
            {
                return UploadEnrichmentModelResult.Fail($"Tenant {tenantId} not found.");
            }

            // Read the prediction type from the block settings and check whether the block already
            // has a model.
            var settings = ParseSettings(tblBlock.OperatorSettings);
            // A missing, null or non-GUID EnrichmentModelId counts as having no model, so a new
            // model row is created.
            var existingModelId = ReadExistingModelId(settings);
            var predictionType = ReadPredictionType(settings);

            var projectDir = TenantStorageDirectory.GetProjectDirectory(tenant.Name, projectId);

            // If the block already had a model, set its folder aside and reuse the existing model row.
            string? previousDir = null;
            if (existingModelId.HasValue)
            {
                var oldDir = EnrichmentExecutionSettings.GetEnrichmentModelDirectory(projectDir, existingModelId.Value);
                if (Directory.Exists(oldDir))
                {
                    // On re-upload the previous model files are moved aside until the new zip is
                    // extracted, and put back if the copy or extraction fails.
                    previousDir = oldDir + ".previous";
                    if (Directory.Exists(previousDir))
                    {
                        Directory.Delete(previousDir, recursive: true);
                    }
                    Directory.Move(oldDir, previousDir);
                }
            }

            Guid newModelId;
            if (!existingModelId.HasValue)
            {
                // First-time upload: create the TblEnrichmentModel row and stamp its id into the block
                // settings.
                var created = await _dbService.Database.EnrichmentModels.AddNewModel(
                    enrichmentBlockId,
                    Guid.NewGuid(),
                    predictionType,
                    "V1",
                    createdBy);
                // The block settings are saved before any file is written, so a failed copy or
                // extraction still leaves the block pointing at the new model.
                newModelId = created.EnrichmentModelId;

                // Other keys in OperatorSettings are kept; only EnrichmentModelId is added or
                // replaced.
                settings["EnrichmentModelId"] = newModelId.ToString();
                tblBlock.OperatorSettings = settings.ToString(Newtonsoft.Json.Formatting.None);
                _dbService.Database.EnrichmentBlocks.Update(tblBlock);
            }
            else
            {
                // Re-upload reuses the existing model row and id; the old folder was set aside.
                newModelId = existingModelId.Value;
            }

            var modelDir = EnrichmentExecutionSettings.GetEnrichmentModelDirectory(projectDir, newModelId);
            Directory.CreateDirectory(modelDir);

            int fileCount;
            try
            {
                // Persist the raw zip first, then unzip into the same directory.
                var zipPath = Path.Combine(modelDir, "model.zip");
                // The upload is written to disk before extraction because ZipFile.OpenRead needs a
                // file path.
                await using (var diskStream = File.Create(zipPath))
                {
                    await zipStream.CopyToAsync(diskStream, cancellationToken);
                }

                // The archive file itself stays in the folder next to the extracted files.
                fileCount = ExtractAndCount(zipPath, modelDir);
            }
            catch when (previousDir != null)
            {
                // The partial new folder is dropped and the previous model goes back in its place.
                Directory.Delete(modelDir, recursive: true);
                Directory.Move(previousDir, modelDir);
                throw;
            }
            if (previousDir != null)
            {
                Directory.Delete(previousDir, recursive: true);
            }

            // Remove leftover input/output files from the model folder.
            RemoveStrayInputFiles(modelDir);

            Log.Information(
                "Uploaded enrichment model {ModelId} for block {BlockId} in project {ProjectId}; extracted {Count} files",
                newModelId,
                enrichmentBlockId,
                projectId,
                fileCount);

            return UploadEnrichmentModelResult.Ok(newModelId, fileCount);
        }

        // ---- helpers ---------------------------------------------------------------

        private static JObject ParseSettings(string operatorSettings)
        {
            // Empty or whitespace settings become an empty object; JSON that is not an object
            // throws and aborts the upload.
            if (string.IsNullOrWhiteSpace(operatorSettings))
            {
                return new JObject();
            }
            return JObject.Parse(operatorSettings);
        }

        private static Guid? ReadExistingModelId(JObject settings)
        {
            var token = settings["EnrichmentModelId"];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return Guid.TryParse(token.ToString(), out var id) ? id : (Guid?)null;
        }

        private static int ReadPredictionType(JObject settings)
        {
            // Falls back to 0 when the setting is missing or cannot be read as an integer.
            var token = settings["PredictionType"];
            if (token == null)
            {
                return 0;
            }
            if (token.Type == JTokenType.Integer)
            {
                // An integer too large for int throws here rather than falling back to 0.
                return token.Value<int>();
            }
            if (token.Type == JTokenType.String && int.TryParse(token.ToString(), out var parsed))
            {
                return parsed;
            }
            return 0;
        }

        private static int ExtractAndCount(string zipPath, string destinationDir)
        {
            using var archive = ZipFile.OpenRead(zipPath);
            var destinationRoot = Path.GetFullPath(destinationDir);
            // The trailing separator keeps a sibling folder whose name starts with the same text,
            // such as "model1" next to "model", from passing the prefix check.
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }
            int count = 0;
            foreach (var entry in archive.Entries)
            {
                // Skip directory entries; directories are created implicitly when extracting files.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    continue;
                }

                // Defend against zip-slip: refuse entries that try to escape destinationDir.
                var destinationPath = Path.GetFullPath(Path.Combine(destinationDir, entry.FullName));
                // The comparison ignores case, so on a case-sensitive file system a path that
                // differs only in case from the model folder is still let through.
                if (!destinationPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                {
                    // Extraction stops at the first bad entry and the upload fails with an
                    // exception; a first upload leaves the files from earlier entries on disk.
                    throw new InvalidOperationException(
                        $"Zip entry escapes the model directory: {entry.FullName}");
                }

                var destinationParent = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrEmpty(destinationParent))
                {
                    Directory.CreateDirectory(destinationParent);
                }
                // Overwriting lets a later entry replace an earlier one with the same path, and
                // each such entry is still counted.
                entry.ExtractToFile(destinationPath, overwrite: true);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Paths are relative to the model folder and built with Path.Combine so separators match
        /// the host platform.
        /// </summary>
        private static readonly string[] StrayInputFiles =
        {
            Path.Combine("in", "training.csv"),
            Path.Combine("in", "training.schema"),
            Path.Combine("in", "prediction.csv"),
            Path.Combine("in", "prediction.schema"),
            Path.Combine("out", "prediction.csv"),
        };

        /// <summary>
        /// Deletes leftover files in the per-model folder (in/training.csv, in/prediction.csv,
        /// schemas, out/prediction.csv). Missing files are skipped.
        /// </summary>
        private static void RemoveStrayInputFiles(string modelDir)
        {
            foreach (var relative in StrayInputFiles)
            {
                var path = Path.Combine(modelDir, relative);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        private static readonly string[] AllowedZipExtensions = { ".zip" };
    }
}
