/*
 * Mirrors the server's global notebook templates into the local database. One call fetches the
 * server's template summaries and compares them by template ID with local rows that have a null
 * tenant and are flagged global. It then deletes, inserts and updates rows to match, in that
 * order. Inserts and updates each go through a private helper that downloads the full template
 * body, and a thumbnail image when the rules call for it, before writing one row. The helpers
 * report success as a bool and catch their own exceptions, so one failed template is skipped
 * without stopping the rest. The public method returns how many rows it changed, or 0 when
 * fetching the list fails or an exception escapes.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using valdetor.Api.Client;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Service for synchronizing global templates from the server to the local database.
    /// Compares server templates with local templates and adds, updates, or deletes as needed.
    /// </summary>
    public class TemplateSyncService
    {
        /// <summary>
        /// Database access shared by the sync method and both helpers; every read and write goes
        /// through its NotebookTemplates repository.
        /// </summary>
        private readonly ValdetorDbService _dbService;

        public TemplateSyncService(ValdetorDbService dbService)
        {
            _dbService = dbService;
        }

        /// <summary>
        /// Synchronizes global templates from the server to the local database.
        /// Compares server templates with local templates and performs necessary operations:
        /// - Adds new templates that don't exist locally
        /// - Updates existing templates if server version is newer or metadata changed (category)
        /// - Deletes local templates that no longer exist on the server
        /// </summary>
        /// <returns>Number of templates synced (added, updated, or deleted)</returns>
        public async Task<int> SyncServerTemplates()
        {
            // Counts each deletion plus each insert or update whose helper returned true; a helper
            // that returns false adds nothing.
            int totalSyncedCount = 0;

            try
            {
                Log.Information("Starting template synchronization from server to database");

                // Fetch templates from server
                var serverTemplatesResult = GlobalTemplatesClient.GetGlobalTemplateInfos();

                // Any non-success result ends the sync before the local database is read or
                // changed.
                if (serverTemplatesResult.Result != ValdetorApiResult.Success)
                {
                    Log.Error("Failed to retrieve templates from server: {Error}", serverTemplatesResult.ErrorMessage);
                    return 0;
                }

                var serverTemplates = serverTemplatesResult.Value;
                Log.Information("Retrieved {Count} templates from server", serverTemplates.Length);

                // Get local templates (global only, TenantId = null)
                var allLocalTemplates = _dbService.Database.NotebookTemplates.GetTemplatesForTenant(null);
                // Rows from the null-tenant query are filtered again on IsGlobal, so a null-tenant
                // row without the flag is never deleted or updated here.
                var localGlobalTemplates = allLocalTemplates.Where(t => t.IsGlobal).ToList();

                Log.Information("Found {Count} local global templates in database", localGlobalTemplates.Count);

                // Create dictionaries for easier lookup
                var serverTemplateMap = serverTemplates.ToDictionary(t => t.NotebookTemplateId);
                // ToDictionary throws on a repeated NotebookTemplateId in either list. That lands
                // in the general catch and returns 0 before any row has changed, because both maps
                // are built ahead of the first write.
                var localTemplateMap = localGlobalTemplates.ToDictionary(t => t.NotebookTemplateId);

                // Get IDs for comparison
                var serverIds = serverTemplateMap.Keys.ToHashSet();
                var localIds = localTemplateMap.Keys.ToHashSet();

                // Handle deletions first (templates that exist locally but not on server)
                var templatesToDelete = localIds.Except(serverIds).ToList();
                // Example: local IDs {A,B,C} and server IDs {B,C,D} give delete {A}, add {D} and
                // check {B,C}. Each deletion is counted as soon as DeleteTemplate returns, with no
                // download involved.
                foreach (var templateId in templatesToDelete)
                {
                    var localTemplate = localTemplateMap[templateId];
                    _dbService.Database.NotebookTemplates.DeleteTemplate(templateId);
                    Log.Information("Deleted template not on server: {Name} ({Id}) Category: {Category}",
                        localTemplate.Name, templateId, localTemplate.Category);
                    totalSyncedCount++;
                }

                // Handle additions (templates that exist on server but not locally)
                var templatesToAdd = serverIds.Except(localIds).ToList();
                foreach (var templateId in templatesToAdd)
                {
                    var serverTemplate = serverTemplateMap[templateId];
                    // Each insert is awaited before the next one starts. A false result has
                    // already been logged by the helper, so only successes are logged and counted
                    // here.
                    if (await DownloadAndInsertTemplate(serverTemplate))
                    {
                        Log.Information("Inserted new template: {Name} ({Id}) Category: {Category}",
                            serverTemplate.Name, templateId, serverTemplate.Category);
                        totalSyncedCount++;
                    }
                }

                // Handle updates (templates that exist both locally and on server)
                var templatesToCheck = serverIds.Intersect(localIds).ToList();
                foreach (var templateId in templatesToCheck)
                {
                    var serverTemplate = serverTemplateMap[templateId];
                    var localTemplate = localTemplateMap[templateId];

                    // Only Category, AutoAddedDefaultSortOrder and DateModified decide whether a
                    // row is updated. A changed Name, Description or ProcessName alone leaves the
                    // row as it is, though an update triggered by these checks copies those fields
                    // over too.
                    bool needsUpdate = false;

                    // Check if category changed
                    if (serverTemplate.Category != localTemplate.Category)
                    {
                        Log.Information("Category changed for {Name} ({Id}): {OldCat} -> {NewCat}",
                            serverTemplate.Name, templateId, localTemplate.Category, serverTemplate.Category);
                        needsUpdate = true;
                    }

                    // Check if AutoAddedDefaultSortOrder changed
                    if (!needsUpdate && serverTemplate.AutoAddedDefaultSortOrder != localTemplate.AutoAddedDefaultSortOrder)
                    {
                        Log.Information("AutoAddedDefaultSortOrder changed for {Name} ({Id}): {OldOrder} -> {NewOrder}",
                            serverTemplate.Name, templateId, localTemplate.AutoAddedDefaultSortOrder, serverTemplate.AutoAddedDefaultSortOrder);
                        needsUpdate = true;
                    }

                    // Check if server version is newer
                    if (!needsUpdate && serverTemplate.DateModified.HasValue && localTemplate.DateModified.HasValue)
                    {
                        // Only a strictly later server date counts: server 10:05 against local
                        // 10:00 updates, but equal timestamps do not, and an older server date
                        // leaves the local row untouched. When the server has no DateModified, the
                        // date never triggers an update.
                        needsUpdate = serverTemplate.DateModified.Value > localTemplate.DateModified.Value;
                    }
                    else if (!needsUpdate && serverTemplate.DateModified.HasValue && !localTemplate.DateModified.HasValue)
                    {
                        // Local template has no modified date, server has one - update
                        needsUpdate = true;
                    }

                    if (needsUpdate)
                    {
                        // A failed update writes nothing, so the unchanged local row still differs
                        // from the server and is normally flagged again on the next sync.
                        if (await DownloadAndUpdateTemplate(serverTemplate))
                        {
                            Log.Information("Updated template: {Name} ({Id}) Category: {Category}",
                                serverTemplate.Name, templateId, serverTemplate.Category);
                            totalSyncedCount++;
                        }
                    }
                }

                Log.Information("Template synchronization complete. Synced {Count} templates total", totalSyncedCount);
                return totalSyncedCount;
            }
            catch (System.UnauthorizedAccessException authEx)
            {
                // These handlers cover errors raised outside the per-template helpers, such as
                // from the summary fetch or a delete. Rows already deleted or inserted before the
                // error stay changed, while the return value is still 0.
                Log.Error(authEx, "Authentication failed during template sync");
                return 0;
            }
            catch (HttpRequestException httpEx)
            {
                Log.Error(httpEx, "Network error during template sync - server may be unavailable");
                return 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error during template sync");
                return 0;
            }
        }

        /// <summary>
        /// Downloads a template from the server and inserts it into the local database
        /// </summary>
        private async Task<bool> DownloadAndInsertTemplate(ValdetorGlobalTemplateInfo serverTemplate)
        {
            // Any exception from the downloads or the insert is caught below and turned into
            // false, so the caller's loop goes on with the next template.
            try
            {
                // Download full template data
                var templateResult = await GlobalTemplatesClient.GetGlobalTemplate(serverTemplate.NotebookTemplateId);

                if (templateResult.Result != ValdetorApiResult.Success)
                {
                    Log.Warning("Failed to download template data for {Name} ({Id})",
                        serverTemplate.Name, serverTemplate.NotebookTemplateId);
                    return false;
                }

                // The body supplies MclText, DateCreated and OriginatingNotebookId; every other
                // field of the new row comes from the summary. A default DateCreated is replaced
                // by the current UTC time, a null OriginatingNotebookId becomes Guid.Empty, and a
                // null MclText or ProcessName becomes an empty string.
                var templateData = templateResult.Value;

                // Download thumbnail if available
                byte[]? thumbnailData = null;
                // The image is requested only when the summary reports one; a failed or empty
                // image fetch still inserts the template, with a null thumbnail.
                if (serverTemplate.HasThumbnail)
                {
                    var imageResult = await GlobalTemplatesClient.GetGlobalTemplateImage(serverTemplate.NotebookTemplateId);
                    if (imageResult.Result == ValdetorApiResult.Success && imageResult.Value != null)
                    {
                        thumbnailData = imageResult.Value;
                    }
                }

                // Create local template model from server data
                var localTemplate = new TblNotebookTemplate
                {
                    NotebookTemplateId = serverTemplate.NotebookTemplateId,
                    Name = serverTemplate.Name,
                    Description = serverTemplate.Description,
                    Category = serverTemplate.Category,
                    TenantId = null, // Global template
                    IsGlobal = true,
                    ProcessName = serverTemplate.ProcessName ?? string.Empty,
                    DateCreated = templateData.DateCreated == default ? DateTime.UtcNow : templateData.DateCreated,
                    DateModified = serverTemplate.DateModified,
                    CreatedByName = "Server", // Synced from server
                    MclText = templateData.MclText ?? string.Empty,
                    ThumbnailImage = thumbnailData,
                    ThumbnailLastModified = serverTemplate.ThumnailLastModified,
                    OriginatingNotebookId = templateData.OriginatingNotebookId ?? Guid.Empty,
                    AutoAddedDefaultSortOrder = serverTemplate.AutoAddedDefaultSortOrder
                };

                // Insert into local database
                _dbService.Database.NotebookTemplates.InsertTemplate(localTemplate);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error downloading and inserting template {Name} ({Id})",
                    serverTemplate.Name, serverTemplate.NotebookTemplateId);
                return false;
            }
        }

        /// <summary>
        /// Downloads an updated template from the server and updates the local database
        /// </summary>
        private async Task<bool> DownloadAndUpdateTemplate(ValdetorGlobalTemplateInfo serverTemplate)
        {
            // The body is fetched first, then the local row is reloaded by ID and its server-owned
            // fields are overwritten, so the instance used during the comparison is not the one
            // written.
            try
            {
                // Download full template data
                var templateResult = await GlobalTemplatesClient.GetGlobalTemplate(serverTemplate.NotebookTemplateId);

                if (templateResult.Result != ValdetorApiResult.Success)
                {
                    Log.Warning("Failed to download updated template data for {Name} ({Id})",
                        serverTemplate.Name, serverTemplate.NotebookTemplateId);
                    return false;
                }

                var templateData = templateResult.Value;

                // Get existing local template
                var localTemplate = _dbService.Database.NotebookTemplates.GetTemplateById(serverTemplate.NotebookTemplateId);

                // Unlike the insert path, this one needs the row to still exist; a missing row
                // yields false with no write.
                if (localTemplate == null)
                {
                    Log.Warning("Template not found in database for update: {Id}", serverTemplate.NotebookTemplateId);
                    return false;
                }

                // Update local template fields
                localTemplate.Name = serverTemplate.Name;
                localTemplate.Description = serverTemplate.Description;
                localTemplate.Category = serverTemplate.Category;
                localTemplate.DateModified = serverTemplate.DateModified;
                localTemplate.MclText = templateData.MclText ?? string.Empty;
                localTemplate.ProcessName = serverTemplate.ProcessName ?? string.Empty;
                // Only ModifiedByName is set here, while CreatedByName, DateCreated,
                // OriginatingNotebookId, TenantId and IsGlobal keep their stored values.
                localTemplate.ModifiedByName = "Server"; // Synced from server
                localTemplate.AutoAddedDefaultSortOrder = serverTemplate.AutoAddedDefaultSortOrder;

                // Update thumbnail if changed
                if (serverTemplate.HasThumbnail)
                {
                    // Check if thumbnail needs updating
                    if (serverTemplate.ThumnailLastModified.HasValue &&
                        (!localTemplate.ThumbnailLastModified.HasValue || serverTemplate.ThumnailLastModified > localTemplate.ThumbnailLastModified))
                    {
                        // The image is fetched only when the server has a thumbnail timestamp and
                        // the local row either has none or an older one. Without a server
                        // thumbnail, the stored image is kept, not cleared.
                        var imageResult = await GlobalTemplatesClient.GetGlobalTemplateImage(serverTemplate.NotebookTemplateId);

                        if (imageResult.Result == ValdetorApiResult.Success && imageResult.Value != null)
                        {
                            localTemplate.ThumbnailImage = imageResult.Value;
                            // The image and its timestamp change together, so a failed fetch keeps
                            // the old timestamp and the next update of this template tries the
                            // image again.
                            localTemplate.ThumbnailLastModified = serverTemplate.ThumnailLastModified;
                        }
                    }
                }

                // Update in database
                _dbService.Database.NotebookTemplates.Update(localTemplate);
                return true;
            }
            catch (Exception ex)
            {
                // A caught error becomes false, so the sync counts nothing for this template and
                // moves on.
                Log.Error(ex, "Error downloading and updating template {Name} ({Id})",
                    serverTemplate.Name, serverTemplate.NotebookTemplateId);
                return false;
            }
        }
    }
}
