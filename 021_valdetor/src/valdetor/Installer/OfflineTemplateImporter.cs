/*
 * Brings the global notebook templates in the database into line with the per-template JSON files
 * in an offline package's "templates" folder. Import loads every top-level *.json file through
 * LoadOfflineTemplates and reads the global templates stored for a null tenant. It matches the two
 * sets by NotebookTemplateId: local-only templates are deleted, package-only ones go through
 * InsertTemplate, and shared ones go through UpdateTemplate only when a change test passes.
 * Thumbnails are read from a "<NotebookTemplateId>.png" file beside the JSON files. A failure on
 * one template is counted in ImportResult and the loop moves on to the next one.
 */
using valdetor.DatabaseRepository;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Installer
{
    /// <summary>
    /// Imports notebook templates from offline installation package.
    /// Handles proper inserts, updates, and deletions to keep the system area synchronized with the offline package.
    /// </summary>
    public class OfflineTemplateImporter
    {
        /// <summary>
        /// Imports templates from the offline package templates folder.
        /// Performs proper sync: insert new, update existing (if changed), delete removed.
        /// </summary>
        /// <param name="dbService">Database service</param>
        /// <param name="offlinePackagePath">Path to extracted offline package</param>
        /// <param name="progress">Progress reporter for UI updates</param>
        /// <returns>Import statistics</returns>
        public static ImportResult Import(ValdetorDbService dbService, string offlinePackagePath, IProgress<string>? progress = null)
        {
            // Every path that does not throw returns this object; the early returns leave all
            // counters at zero, so Success is true and TotalProcessed is 0.
            var result = new ImportResult();

            // Both null checks sit outside the try block, so they throw to the caller instead of
            // being recorded as errors in the result.
            if (dbService == null)
            {
                var errorMsg = "CRITICAL ERROR: dbService parameter is null. Cannot import offline templates without a database connection.";
                Log.Error(errorMsg);
                throw new ArgumentNullException(nameof(dbService), errorMsg);
            }

            if (dbService.Database == null)
            {
                var errorMsg = "CRITICAL ERROR: dbService.Database is null. The database service was not properly initialized. Cannot import offline templates.";
                Log.Error(errorMsg);
                throw new InvalidOperationException(errorMsg);
            }

            // Any exception in here that no inner catch handles, for example from listing local
            // templates, keeps whatever counters were already incremented and adds exactly one
            // more error.
            try
            {
                progress?.Report("Starting offline template import...");
                Log.Information($"Starting offline template import from: {offlinePackagePath}");

                // Look for templates folder in offline package
                var templatesPath = Path.Combine(offlinePackagePath, "templates");

                // Templates folder is optional - gracefully handle its absence
                if (!Directory.Exists(templatesPath))
                {
                    progress?.Report("No templates folder found in offline package - skipping template import");
                    Log.Information($"No templates folder found at {templatesPath} - skipping template import");
                    return result;
                }

                // Load all offline templates from folder structure
                var offlineTemplates = LoadOfflineTemplates(templatesPath, progress);

                progress?.Report($"Found {offlineTemplates.Count} templates in offline package");
                Log.Information($"Found {offlineTemplates.Count} templates in offline package at {templatesPath}");

                // An empty list also comes back when every JSON file failed to parse, because
                // LoadOfflineTemplates swallows those errors; returning here means no local
                // template is deleted when the package yields nothing usable.
                if (offlineTemplates.Count == 0)
                {
                    progress?.Report("No templates to import");
                    Log.Warning($"No template JSON files found in {templatesPath} - nothing to import");
                    return result;
                }

                // Get all existing global templates from database
                var localTemplates = dbService.Database.NotebookTemplates.GetTemplatesForTenant(null)
                    .Where(t => t.IsGlobal)
                    .ToList();

                progress?.Report($"Found {localTemplates.Count} existing global templates in database");
                Log.Information($"Found {localTemplates.Count} existing global templates in database");

                // Detect stale offline package: if no offline template has an AutoAddedDefaultSortOrder set
                // and no local template has one either, force a full re-sync.
                var offlineHasSortOrders = offlineTemplates.Any(t => t.AutoAddedDefaultSortOrder > 0);
                // A sort order counts as present only when it is greater than zero, so 0, which is
                // also the int default when a JSON file lacks the field, counts as missing.
                var localHasSortOrders = localTemplates.Any(t => t.AutoAddedDefaultSortOrder > 0);
                var forceUpdate = false;
                // Example: three package templates and two global database templates, all with
                // sort order 0, give forceUpdate true, and both shared templates are rewritten
                // even if Category and DateModified match. With an empty database the flag stays
                // false.
                if (!offlineHasSortOrders && localTemplates.Count > 0 && !localHasSortOrders)
                {
                    // Offline package is missing sort order data - force full re-sync to set values
                    progress?.Report("WARNING: Offline package missing AutoAddedDefaultSortOrder values - forcing full re-sync");
                    Log.Warning("Offline package is stale (missing AutoAddedDefaultSortOrder values). Forcing full template re-sync.");
                    forceUpdate = true;
                }

                // Create lookup dictionaries for efficient comparison (using NotebookTemplateId as key)
                var offlineByGuid = offlineTemplates.ToDictionary(t => t.NotebookTemplateId);
                // ToDictionary throws on a repeated key, for example two JSON files with the same
                // NotebookTemplateId; the outer catch then records one error before any row has
                // been changed.
                var localByGuid = localTemplates.ToDictionary(t => t.NotebookTemplateId);

                // With hash sets, Except and Intersect split the ids into three disjoint groups
                // (local-only, package-only, shared), so each template is handled by exactly one
                // of the three steps.
                var offlineGuids = offlineByGuid.Keys.ToHashSet();
                var localGuids = localByGuid.Keys.ToHashSet();

                // STEP 1: Delete local templates that don't exist in offline package
                var toDelete = localGuids.Except(offlineGuids).ToList();
                // A failed delete leaves the row in place; it is counted as an error and is not
                // retried, and the later steps still run.
                foreach (var guid in toDelete)
                {
                    try
                    {
                        var localTemplate = localByGuid[guid];
                        dbService.Database.NotebookTemplates.DeleteTemplate(guid);

                        progress?.Report($"  Deleted: {localTemplate.Name}");
                        Log.Information($"Deleted template: {localTemplate.Name} ({guid})");
                        result.Deleted++;
                    }
                    catch (Exception deleteEx)
                    {
                        result.Errors++;
                        var errorMsg = $"Failed to delete template {guid}: {deleteEx.Message}";
                        result.ErrorMessages.Add(errorMsg);
                        progress?.Report($"  ERROR deleting {guid}: {deleteEx.Message}");
                        Log.Error(deleteEx, $"Failed to delete template {guid}");
                    }
                }

                // STEP 2: Insert new templates from offline package
                var toInsert = offlineGuids.Except(localGuids).ToList();
                // Thumbnail reading happens inside InsertTemplate, so an unreadable png file fails
                // that insert and is counted as an error like a database failure.
                foreach (var guid in toInsert)
                {
                    try
                    {
                        var offlineTemplate = offlineByGuid[guid];

                        // Load thumbnail if it exists
                        InsertTemplate(dbService, offlineTemplate, templatesPath);

                        progress?.Report($"  Inserted: {offlineTemplate.Name}");
                        Log.Information($"Inserted template: {offlineTemplate.Name} ({guid})");
                        result.Inserted++;
                    }
                    catch (Exception insertEx)
                    {
                        result.Errors++;
                        var errorMsg = $"Failed to insert template {guid}: {insertEx.Message}";
                        result.ErrorMessages.Add(errorMsg);
                        progress?.Report($"  ERROR inserting {guid}: {insertEx.Message}");
                        Log.Error(insertEx, $"Failed to insert template {guid}");
                    }
                }

                // STEP 3: Update existing templates only if Category, sort order or DateModified changed
                var commonGuids = offlineGuids.Intersect(localGuids).ToList();
                // A shared template is written only when one of the tests below sets needsUpdate;
                // otherwise it stays as it is.
                foreach (var guid in commonGuids)
                {
                    try
                    {
                        var offlineTemplate = offlineByGuid[guid];
                        var localTemplate = localByGuid[guid];

                        // Only update if forceUpdate is set (stale package without sort orders),
                        // or if Category, AutoAddedDefaultSortOrder or DateModified has changed
                        var needsUpdate = forceUpdate;

                        // Each test is guarded by !needsUpdate, so the first one that passes
                        // settles the result. The string comparison is ordinal and case-sensitive,
                        // and null differs from an empty string.
                        if (!needsUpdate && offlineTemplate.Category != localTemplate.Category)
                        {
                            needsUpdate = true;
                        }

                        // Example: offline sort order 5 against local 0 triggers an update, and so
                        // does offline 0 against local 5.
                        if (!needsUpdate && offlineTemplate.AutoAddedDefaultSortOrder != localTemplate.AutoAddedDefaultSortOrder)
                        {
                            needsUpdate = true;
                        }

                        // Only a strictly later offline date counts; an equal or earlier date
                        // leaves needsUpdate false.
                        if (!needsUpdate && offlineTemplate.DateModified.HasValue && localTemplate.DateModified.HasValue)
                        {
                            needsUpdate = offlineTemplate.DateModified.Value > localTemplate.DateModified.Value;
                        }

                        // When only the local date is set, or neither date is, the dates never
                        // cause an update.
                        if (!needsUpdate && offlineTemplate.DateModified.HasValue && !localTemplate.DateModified.HasValue)
                        {
                            needsUpdate = true;
                        }

                        // Skipped templates are not counted in any counter, so Inserted + Updated
                        // + Deleted can be smaller than the number of templates in the package.
                        if (needsUpdate)
                        {
                            UpdateTemplate(dbService, offlineTemplate, localTemplate, templatesPath);

                            progress?.Report($"  Updated: {offlineTemplate.Name}");
                            Log.Information($"Updated template: {offlineTemplate.Name} ({guid})");
                            result.Updated++;
                        }
                    }
                    catch (Exception updateEx)
                    {
                        result.Errors++;
                        var errorMsg = $"Failed to update template {guid}: {updateEx.Message}";
                        result.ErrorMessages.Add(errorMsg);
                        progress?.Report($"  ERROR updating {guid}: {updateEx.Message}");
                        Log.Error(updateEx, $"Failed to update template {guid}");
                    }
                }

                progress?.Report($"Template import complete: {result.Inserted} inserted, {result.Updated} updated, {result.Deleted} deleted, {result.Errors} errors");
                Log.Information($"Template import complete: {result.Inserted} inserted, {result.Updated} updated, {result.Deleted} deleted, {result.Errors} errors");
            }
            catch (Exception ex)
            {
                result.Errors++;
                var errorMsg = $"Template import failed: {ex.Message}";
                result.ErrorMessages.Add(errorMsg);
                progress?.Report($"ERROR: Template import failed: {ex.Message}");
                Log.Error(ex, "Offline template import failed catastrophically");
            }

            return result;
        }

        /// <summary>
        /// Loads offline templates from JSON files.
        /// </summary>
        private static List<OfflineTemplate> LoadOfflineTemplates(string templatesPath, IProgress<string>? progress)
        {
            var templates = new List<OfflineTemplate>();
            // Only files directly in the folder are read and subfolders are ignored; file order
            // does not matter because templates are matched by id afterwards.
            var jsonFiles = Directory.GetFiles(templatesPath, "*.json");

            foreach (var jsonFile in jsonFiles)
            {
                // Each file has its own try block, so a bad file is reported and skipped. If that
                // file described an existing global template, the template then counts as
                // local-only and is deleted in step 1.
                try
                {
                    var jsonContent = File.ReadAllText(jsonFile);
                    var offlineTemplate = JsonConvert.DeserializeObject<OfflineTemplate>(jsonContent);
                    // Newtonsoft returns null for content such as the JSON literal null, and such
                    // a file is skipped without a warning.
                    if (offlineTemplate != null)
                    {
                        templates.Add(offlineTemplate);
                    }
                }
                catch (Exception ex)
                {
                    progress?.Report($"  WARNING: Could not read template file {Path.GetFileName(jsonFile)}: {ex.Message}");
                    Log.Warning($"Could not read template file {Path.GetFileName(jsonFile)}: {ex.Message}");
                }
            }

            return templates;
        }

        /// <summary>
        /// Inserts a new template into the database.
        /// </summary>
        private static void InsertTemplate(ValdetorDbService dbService, OfflineTemplate offlineTemplate, string templatesPath)
        {
            // The image stays null when HasThumbnail is false or the png file is missing, so the
            // new row is inserted without a thumbnail.
            byte[]? thumbnailImage = null;
            if (offlineTemplate.HasThumbnail)
            {
                var thumbnailPath = Path.Combine(templatesPath, $"{offlineTemplate.NotebookTemplateId}.png");
                if (File.Exists(thumbnailPath))
                {
                    thumbnailImage = File.ReadAllBytes(thumbnailPath);
                }
            }

            // Missing JSON values get fallbacks here: an empty ProcessName, the current UTC time
            // for DateCreated, "Offline Import" as CreatedByName and Guid.Empty for
            // OriginatingNotebookId.
            var newTemplate = new DatabaseRepository.Models.TblNotebookTemplate
            {
                NotebookTemplateId = offlineTemplate.NotebookTemplateId,
                Name = offlineTemplate.Name,
                Description = offlineTemplate.Description,
                Category = offlineTemplate.Category,
                TenantId = null, // Global template (not tenant-specific)
                IsGlobal = true,
                ProcessName = offlineTemplate.ProcessName ?? string.Empty,
                DateCreated = offlineTemplate.DateCreated ?? DateTime.UtcNow,
                DateModified = offlineTemplate.DateModified,
                CreatedByName = offlineTemplate.CreatedByName ?? "Offline Import",
                MclText = offlineTemplate.MclText,
                ThumbnailImage = thumbnailImage,
                OriginatingNotebookId = offlineTemplate.OriginatingNotebookId ?? Guid.Empty,
                AutoAddedDefaultSortOrder = offlineTemplate.AutoAddedDefaultSortOrder
            };

            dbService.Database.NotebookTemplates.InsertTemplate(newTemplate);
        }

        /// <summary>
        /// Updates an existing template in the database.
        /// </summary>
        private static void UpdateTemplate(ValdetorDbService dbService, OfflineTemplate offlineTemplate, DatabaseRepository.Models.TblNotebookTemplate localTemplate, string templatesPath)
        {
            // Update template properties from offline package
            localTemplate.Name = offlineTemplate.Name;
            // The local row object is changed in place and then passed to Update; the fields not
            // set here, such as TenantId, IsGlobal, DateCreated, CreatedByName and
            // OriginatingNotebookId, keep their database values.
            localTemplate.Description = offlineTemplate.Description;
            localTemplate.Category = offlineTemplate.Category;
            // The value is copied even when it is null, so a package template without a date
            // clears the stored DateModified.
            localTemplate.DateModified = offlineTemplate.DateModified;
            localTemplate.MclText = offlineTemplate.MclText;
            localTemplate.ProcessName = offlineTemplate.ProcessName ?? string.Empty;
            // Updates record "Offline Import" as the modifier but leave CreatedByName as it was.
            localTemplate.ModifiedByName = "Offline Import";
            localTemplate.AutoAddedDefaultSortOrder = offlineTemplate.AutoAddedDefaultSortOrder;

            // Update thumbnail if available
            if (offlineTemplate.HasThumbnail)
            {
                var thumbnailPath = Path.Combine(templatesPath, $"{offlineTemplate.NotebookTemplateId}.png");
                // Unlike an insert, an update with no usable png keeps the existing ThumbnailImage
                // instead of clearing it.
                if (File.Exists(thumbnailPath))
                {
                    localTemplate.ThumbnailImage = File.ReadAllBytes(thumbnailPath);
                }
            }

            // Name, Description and MclText are overwritten here even though none of them is part
            // of the change test, so edits to only those fields in the package are not applied.
            dbService.Database.NotebookTemplates.Update(localTemplate);
        }

        /// <summary>
        /// Represents the result of a template import operation.
        /// </summary>
        public class ImportResult
        {
            /// <summary>
            /// Number of new templates inserted.
            /// </summary>
            public int Inserted { get; set; }

            /// <summary>
            /// Number of existing templates updated.
            /// </summary>
            public int Updated { get; set; }

            /// <summary>
            /// Number of local templates deleted (not in offline package).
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
            /// Total templates processed (inserted + updated + deleted).
            /// </summary>
            public int TotalProcessed => Inserted + Updated + Deleted;

            /// <summary>
            /// True if no errors occurred during import.
            /// </summary>
            public bool Success => Errors == 0;
        }

        /// <summary>
        /// Internal model for deserializing template JSON files
        /// </summary>
        private class OfflineTemplate
        {
            /// <summary>
            /// This id is the sync key; a JSON file that omits it deserializes to Guid.Empty, and
            /// that value is then matched like any other id.
            /// </summary>
            public Guid NotebookTemplateId { get; set; }
            public string Name { get; set; } = string.Empty;
            public string? Description { get; set; }
            public string? Category { get; set; }
            public string? ProcessName { get; set; }
            public DateTime? DateCreated { get; set; }
            /// <summary>
            /// Drives the date tests in step 3 and is copied onto both inserted and updated rows.
            /// </summary>
            public DateTime? DateModified { get; set; }
            public string? CreatedByName { get; set; }
            /// <summary>
            /// Defaults to an empty string, so a file without this field still yields a template
            /// with empty text.
            /// </summary>
            public string MclText { get; set; } = string.Empty;
            public Guid? OriginatingNotebookId { get; set; }
            /// <summary>
            /// Gates every thumbnail read; when it is true but the png file is absent, the flag has
            /// no effect.
            /// </summary>
            public bool HasThumbnail { get; set; }
            /// <summary>
            /// Defaults to 0 when absent, which the stale-package check treats as "no sort order".
            /// </summary>
            public int AutoAddedDefaultSortOrder { get; set; }
        }
    }
}
