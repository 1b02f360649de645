using valdetor.DatabaseRepository;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Installer
{
    /// <summary>
    /// Imports copilot assistants from offline installation package.
    /// Handles proper inserts, updates, and deletions to keep the system area synchronized with the offline package.
    /// Mirrors the architecture of OfflineTemplateImporter but uses valdetor-controlled assistants.
    /// </summary>
    public class OfflineAssistantImporter
    {
        /// <summary>
        /// Imports assistants from the offline package assistants folder.
        /// Performs proper sync: insert new, update existing, delete removed.
        /// </summary>
        /// <param name="dbService">Database service</param>
        /// <param name="offlinePackagePath">Path to extracted offline package</param>
        /// <param name="progress">Progress reporter for UI updates</param>
        /// <returns>Import statistics</returns>
        public static ImportResult Import(ValdetorDbService dbService, string offlinePackagePath, IProgress<string>? progress = null)
        {
            // The result is returned in every path except the two argument checks below, which
            // throw; callers must check Success rather than rely on an exception.
            var result = new ImportResult();

            // These two checks sit outside the try block on purpose: a missing database is thrown
            // to the caller instead of being counted as an import error.
            if (dbService == null)
            {
                var errorMsg = "CRITICAL ERROR: dbService parameter is null. Cannot import offline assistants without a database connection.";
                Log.Error(errorMsg);
                throw new ArgumentNullException(nameof(dbService), errorMsg);
            }

            if (dbService.Database == null)
            {
                var errorMsg = "CRITICAL ERROR: dbService.Database is null. The database service was not properly initialized. Cannot import offline assistants.";
                Log.Error(errorMsg);
                throw new InvalidOperationException(errorMsg);
            }

            try
            {
                progress?.Report("Starting offline assistant import...");
                Log.Information($"Starting offline assistant import from: {offlinePackagePath}");

                // Look for assistants folder in offline package
                var assistantsPath = Path.Combine(offlinePackagePath, "assistants");
                // Only this one file is read; any other file in the assistants folder is ignored.
                var assistantsFile = Path.Combine(assistantsPath, "assistants.json");

                // Assistants folder and file are optional - gracefully handle their absence
                if (!Directory.Exists(assistantsPath))
                {
                    progress?.Report("No assistants folder found in offline package - skipping assistant import");
                    Log.Information($"No assistants folder found at {assistantsPath} - skipping assistant import");
                    // Returning early here leaves every database assistant untouched, so an absent
                    // folder never deletes anything.
                    return result;
                }

                if (!File.Exists(assistantsFile))
                {
                    progress?.Report("No assistants.json file found in offline package - skipping assistant import");
                    Log.Information($"No assistants.json file found at {assistantsFile} - skipping assistant import");
                    // A missing file is treated like a missing folder: nothing is inserted,
                    // updated or deleted.
                    return result;
                }

                // Load all offline assistants
                var offlineAssistants = LoadOfflineAssistants(assistantsFile, progress);

                progress?.Report($"Found {offlineAssistants.Count} assistants in offline package");
                Log.Information($"Found {offlineAssistants.Count} assistants in offline package at {assistantsPath}");

                // An empty or unreadable file also returns here before the delete step, so a bad
                // file never wipes the assistants already in the database.
                if (offlineAssistants.Count == 0)
                {
                    progress?.Report("No assistants to import");
                    Log.Warning($"No assistants found in {assistantsFile} - nothing to import");
                    return result;
                }

                // Get all existing valdetor-controlled assistants from database
                var localAssistants = dbService.Database.CopilotAssistants.GetAll()!
                    .Where(a => a.ValdetorControlled == true)
                    .ToList();

                // Only rows with ValdetorControlled set take part in the sync; assistants without
                // that flag are never deleted or updated here.
                progress?.Report($"Found {localAssistants.Count} existing valdetor-controlled assistants in database");
                Log.Information($"Found {localAssistants.Count} existing valdetor-controlled assistants in database");

                // Create lookup dictionaries
                var offlineByGuid = offlineAssistants.ToDictionary(a => a.CopilotAssistantId);
                // ToDictionary throws on a duplicate id, in the package or in the database; that
                // exception reaches the outer catch and aborts the whole sync with one error
                // before any change is made.
                var localByGuid = localAssistants.ToDictionary(a => a.CopilotAssistantId);

                // The three steps are set operations on these ids, so every id lands in exactly
                // one of delete, insert or update.
                var offlineGuids = offlineByGuid.Keys.ToHashSet();
                var localGuids = localByGuid.Keys.ToHashSet();

                // STEP 1: Delete local assistants that don't exist in offline package
                var toDelete = localGuids.Except(offlineGuids).ToList();
                // Each delete is isolated: one failure is counted and the loop goes on with the
                // next id.
                foreach (var guid in toDelete)
                {
                    try
                    {
                        // The entry is read before the delete so its name can still be logged
                        // afterwards.
                        var localAssistant = localByGuid[guid];
                        dbService.Database.CopilotAssistants.Delete(guid);

                        progress?.Report($"  Deleted: {localAssistant.AssistantName}");
                        Log.Information($"Deleted assistant: {localAssistant.AssistantName} ({guid})");
                        result.Deleted++;
                    }
                    catch (Exception deleteEx)
                    {
                        result.Errors++;
                        var errorMsg = $"Failed to delete assistant {guid}: {deleteEx.Message}";
                        result.ErrorMessages.Add(errorMsg);
                        progress?.Report($"  ERROR deleting {guid}: {deleteEx.Message}");
                        Log.Error(deleteEx, $"Failed to delete assistant {guid}");
                    }
                }

                // STEP 2: Insert new assistants from offline package
                var toInsert = offlineGuids.Except(localGuids).ToList();
                // Inserted rows get ValdetorControlled set, so the next import sees them as local
                // and updates them instead of inserting again.
                foreach (var guid in toInsert)
                {
                    try
                    {
                        var offlineAssistant = offlineByGuid[guid];

                        InsertAssistant(dbService, offlineAssistant);

                        progress?.Report($"  Inserted: {offlineAssistant.AssistantName}");
                        Log.Information($"Inserted assistant: {offlineAssistant.AssistantName} ({guid})");
                        result.Inserted++;
                    }
                    catch (Exception insertEx)
                    {
                        result.Errors++;
                        var errorMsg = $"Failed to insert assistant {guid}: {insertEx.Message}";
                        result.ErrorMessages.Add(errorMsg);
                        progress?.Report($"  ERROR inserting {guid}: {insertEx.Message}");
                        Log.Error(insertEx, $"Failed to insert assistant {guid}");
                    }
                }

                // STEP 3: Update existing assistants (valdetor package wins)
                var commonGuids = offlineGuids.Intersect(localGuids).ToList();
                // Unlike the template import, every common assistant is rewritten, with no change
                // check, so Updated always equals the number of shared ids minus failures.
                foreach (var guid in commonGuids)
                {
                    try
                    {
                        var offlineAssistant = offlineByGuid[guid];
                        var localAssistant = localByGuid[guid];

                        UpdateAssistant(dbService, offlineAssistant, localAssistant);

                        progress?.Report($"  Updated: {offlineAssistant.AssistantName}");
                        Log.Information($"Updated assistant: {offlineAssistant.AssistantName} ({guid})");
                        result.Updated++;
                    }
                    catch (Exception updateEx)
                    {
                        result.Errors++;
                        var errorMsg = $"Failed to update assistant {guid}: {updateEx.Message}";
                        result.ErrorMessages.Add(errorMsg);
                        progress?.Report($"  ERROR updating {guid}: {updateEx.Message}");
                        Log.Error(updateEx, $"Failed to update assistant {guid}");
                    }
                }

                progress?.Report($"Assistant import complete: {result.Inserted} inserted, {result.Updated} updated, {result.Deleted} deleted, {result.Errors} errors");
                Log.Information($"Assistant import complete: {result.Inserted} inserted, {result.Updated} updated, {result.Deleted} deleted, {result.Errors} errors");
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the per-item catches, such as duplicate ids;
                // changes made before the failure stay in place.
                result.Errors++;
                var errorMsg = $"Assistant import failed: {ex.Message}";
                result.ErrorMessages.Add(errorMsg);
                progress?.Report($"ERROR: Assistant import failed: {ex.Message}");
                Log.Error(ex, "Offline assistant import failed catastrophically");
            }

            return result;
        }

        /// <summary>
        /// Loads offline assistants from JSON file.
        /// </summary>
        private static List<OfflineAssistant> LoadOfflineAssistants(string assistantsFile, IProgress<string>? progress)
        {
            // Any read or parse failure yields this empty list, which the caller treats as nothing
            // to import.
            var assistants = new List<OfflineAssistant>();

            try
            {
                var jsonContent = File.ReadAllText(assistantsFile);
                var loaded = JsonConvert.DeserializeObject<List<OfflineAssistant>>(jsonContent);
                // The file content "null" deserializes to null and is also treated as an empty
                // list.
                if (loaded != null)
                {
                    assistants = loaded;
                }
            }
            catch (Exception ex)
            {
                progress?.Report($"  WARNING: Could not read assistants.json: {ex.Message}");
                Log.Warning($"Could not read assistants.json file: {ex.Message}");
            }

            return assistants;
        }

        /// <summary>
        /// Inserts a new assistant into the database.
        /// </summary>
        private static void InsertAssistant(ValdetorDbService dbService, OfflineAssistant offlineAssistant)
        {
            // The async create is waited on synchronously so that its exception is raised inside
            // the caller's per-item try block and counted there.
            dbService.Database.CopilotAssistants.CreateAsync(
                copilotAssistantId: offlineAssistant.CopilotAssistantId,
                projectId: null,  // valdetor-controlled assistants are not tenant-specific
                assistantName: offlineAssistant.AssistantName,
                description: offlineAssistant.Description,
                model: offlineAssistant.Model,
                temperature: offlineAssistant.Temperature,
                systemMessage: offlineAssistant.SystemMessage,
                isGlobal: true,
                createdBy: "Offline Import",
                valdetorControlled: true,
                assistantTypename: offlineAssistant.AssistantTypename,
                parentId: offlineAssistant.ParentId
            ).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Updates an existing assistant in the database.
        /// </summary>
        private static void UpdateAssistant(ValdetorDbService dbService, OfflineAssistant offlineAssistant, DatabaseRepository.Models.TblCopilotAssistant localAssistant)
        {
            // DateCreated and DateModified from the package are not passed on; only content, model
            // settings and the parent link are overwritten.
            dbService.Database.CopilotAssistants.Edit(
                copilotAssistantId: offlineAssistant.CopilotAssistantId,
                assistantName: offlineAssistant.AssistantName,
                description: offlineAssistant.Description,
                model: offlineAssistant.Model,
                temperature: offlineAssistant.Temperature,
                systemMessage: offlineAssistant.SystemMessage,
                isGlobal: true,
                valdetorControlled: true,
                assistantTypename: offlineAssistant.AssistantTypename,
                parentId: offlineAssistant.ParentId
            );
        }

        /// <summary>
        /// Represents the result of an assistant import operation.
        /// </summary>
        public class ImportResult
        {
            /// <summary>
            /// Number of new assistants inserted.
            /// </summary>
            public int Inserted { get; set; }

            /// <summary>
            /// Number of existing assistants updated.
            /// </summary>
            public int Updated { get; set; }

            /// <summary>
            /// Number of local assistants deleted (not in offline package).
            /// </summary>
            public int Deleted { get; set; }

            /// <summary>
            /// Number of errors encountered.
            /// </summary>
            public int Errors { get; set; }

            /// <summary>
            /// Error messages collected during import.
            /// </summary>
            public List<string> ErrorMessages { get; set; } = new List<string>();

            /// <summary>
            /// Total assistants processed (inserted + updated + deleted).
            /// </summary>
            public int TotalProcessed => Inserted + Updated + Deleted;

            /// <summary>
            /// True if no errors occurred during import.
            /// </summary>
            public bool Success => Errors == 0;
        }

        /// <summary>
        /// Internal model for deserializing the assistants.json file
        /// </summary>
        private class OfflineAssistant
        {
            /// <summary>
            /// A missing id in the JSON leaves Guid.Empty; two such entries collide in the lookup
            /// dictionary and abort the sync.
            /// </summary>
            public Guid CopilotAssistantId { get; set; }
            public string AssistantName { get; set; } = string.Empty;
            public string AssistantTypename { get; set; } = string.Empty;
            public string? SystemMessage { get; set; }
            public string? Description { get; set; }
            public string? Model { get; set; }
            public double? Temperature { get; set; }
            public DateTime DateCreated { get; set; }
            public DateTime? DateModified { get; set; }
            public Guid? ParentId { get; set; }
        }
    }
}
