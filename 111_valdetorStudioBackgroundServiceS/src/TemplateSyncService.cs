using valdetor.Api.Client;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Serilog;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace valdetor.Studio.BackgroundService.Services
{
	/// <summary>
	/// Service for synchronizing notebook templates from the valdetor server to the local database.
	/// </summary>
	public class TemplateSyncService
	{
		private readonly ValdetorDbService _dbService;

		public TemplateSyncService(ValdetorDbService dbService)
		{
			_dbService = dbService;
		}

		/// <summary>
		/// Synchronizes server templates with local database.
		///
		/// Sync logic:
		/// 1. If template exists on server but not in local: download w/ MCL + thumbnail, insert globally
		/// 2. If template exists locally but not on server: delete from local
		/// 3. If template exists both places: sync category, description, and thumbnail based on modification dates
		/// </summary>
		/// <returns>Count of templates synced</returns>
		public async Task<int> SyncServerTemplates()
		{
			// Counts deletions, successful inserts and successful updates together; the catch
			// blocks below return 0 even if some changes were already written.
			int totalSyncedCount = 0;

			try
			{
				Log.Information("Starting template synchronization from server to database");

				// Step 1: Get server template list
				var templatesResult = GlobalTemplatesClient.GetGlobalTemplateInfos();

				if (templatesResult.Result != ValdetorApiResult.Ok)
				{
					Log.Error("Failed to retrieve templates from server: {Error}", templatesResult.ErrorMessage);
					return 0; // No templates synced
				}

				var serverTemplates = templatesResult.Value;
				// A null list returns before the deletion step, so local templates stay in place
				// when the server sends no list.
				if (serverTemplates == null)
				{
					Log.Error("Server returned null templates");
					return 0; // No templates synced
				}

				Log.Information("Retrieved {Count} templates from server", serverTemplates.Length);

				// Step 2: Get local template list (all tenants = global only)
				var localTemplates = _dbService.Database.NotebookTemplates
					.GetTemplatesForTenant(null)  // null = global templates only
					.Where(t => t.IsGlobal)
					.ToList();

				Log.Information("Found {Count} local global templates in database", localTemplates.Count);

				// Step 3: Create lookup dictionaries for efficient processing
				var serverTemplateMap = serverTemplates.ToDictionary(t => t.NotebookTemplateId);
				// ToDictionary throws on a duplicate NotebookTemplateId, which ends the whole sync
				// in the general catch before any row is deleted.
				var localTemplateMap = localTemplates.ToDictionary(t => t.NotebookTemplateId);

				// Step 4: Find templates that need to be DELETED (exist locally but not on server)
				var serverIds = serverTemplateMap.Keys.ToHashSet();
				var localIds = localTemplateMap.Keys.ToHashSet();

				// Delete templates that exist locally but not on server
				var templatesToDelete = localIds.Except(serverIds).ToList();
				// Deletions run first and are not undone if a later insert or update fails, so the
				// local set can shrink even when the run fails partway.
				foreach (var localId in templatesToDelete)
				{
					var localTemplate = localTemplateMap[localId];

					// Delete the template from local database
					_dbService.Database.NotebookTemplates.DeleteTemplate(localId);

					Log.Information("Deleted template not on server: {Name} ({Id}) Category: {Category}",
						localTemplate.Name, localId, localTemplate.Category);

					totalSyncedCount++;
				}

				// Step 5: Find templates that need to be INSERTED (exist on server but not locally)

				var templatesToInsert = serverIds.Except(localIds).ToList();

// A template whose download fails is not inserted and not counted; it stays missing locally and is
// tried again on the next run.
for (int index = 0; index < templatesToInsert.Count; index++)
{
    var serverId = templatesToInsert[index];
					var serverTemplate = serverTemplateMap[serverId];

					// Download full template data and insert locally
					if (await DownloadAndInsertTemplate(serverTemplate))
					{
						Log.Information("Inserted new template: {Name} ({Id}) Category: {Category}",
							serverTemplate.Name, serverId, serverTemplate.Category);

						totalSyncedCount++;
					}
				}

				// Step 6: Find templates that need to be UPDATED (exist both places)
				// Check category, description, and thumbnail for differences
				var templatesInBothLocations = serverIds.Intersect(localIds).ToList();

				for (int index = 0; index < templatesInBothLocations.Count; index++)
{
    var serverId = templatesInBothLocations[index];
					var serverTemplate = serverTemplateMap[serverId];
					var localTemplate = localTemplateMap[serverId];

					// The checks below short-circuit: once one difference is found, later ones are
					// skipped and only the first is logged.
					bool needsUpdate = false;

					// Check if category changed
					if (serverTemplate.Category != localTemplate.Category)
					{
						Log.Information("Category changed for {Name} ({Id}): {OldCat} -> {NewCat}",
							serverTemplate.Name, serverId, localTemplate.Category, serverTemplate.Category);
						needsUpdate = true;
					}

				// Check if AutoAddedDefaultSortOrder changed
				if (!needsUpdate && serverTemplate.AutoAddedDefaultSortOrder != localTemplate.AutoAddedDefaultSortOrder)
				{
					// Sort order is compared directly, so a change on either side causes the
					// server value to be written back.
					Log.Information("AutoAddedDefaultSortOrder changed for {Name} ({Id}): {OldOrder} -> {NewOrder}",
						serverTemplate.Name, serverId, localTemplate.AutoAddedDefaultSortOrder, serverTemplate.AutoAddedDefaultSortOrder);
					needsUpdate = true;
				}

				// Check if modification date changed (indicates content updates)
				if (!needsUpdate && serverTemplate.DateModified.HasValue && localTemplate.DateModified.HasValue)
					{
						// Only a newer server date triggers an update; a local date equal to or
						// later than the server's leaves content alone. If the server has no date,
						// no content update is made for that reason.
						needsUpdate = serverTemplate.DateModified.Value > localTemplate.DateModified.Value;
					}
					else if (!needsUpdate && serverTemplate.DateModified.HasValue && !localTemplate.DateModified.HasValue)
					{
						// Server has date but local doesn't - update
						needsUpdate = true;
					}

					// When this is false, no download happens and the local row is left unchanged,
					// including any thumbnail difference.
					if (needsUpdate)
					{
						// Download and update the template (includes thumbnail)
						if (await DownloadAndUpdateTemplate(serverTemplate))
						{
							Log.Information("Updated template: {Name} ({Id}) Category: {Category}",
								serverTemplate.Name, serverId, serverTemplate.Category);

							totalSyncedCount++;
						}
					}
				}

				Log.Information("Template synchronization complete. Synced {Count} templates total", totalSyncedCount);
				return totalSyncedCount;
			}
			catch (UnauthorizedAccessException authEx)
			{
				Log.Error(authEx, "Authentication failed during template sync");
				return 0; // No templates synced
			}
			catch (HttpRequestException networkEx)
			{
				Log.Error(networkEx, "Network error during template sync - server may be unavailable");
				return 0; // No templates synced
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unexpected error during template sync");
				return 0; // No templates synced
			}
		}

		/// <summary>
		/// Downloads a complete template from the server and inserts it into the local database.
		/// </summary>
		private async Task<bool> DownloadAndInsertTemplate(valdetor.Api.Dto.ValdetorGlobalTemplateInfo serverTemplate)
		{
			// Failures return false rather than throwing, so one bad template does not stop the
			// caller's loop.
			try
			{
				// Download the full template data (includes MCL text)
				var templateResult = await GlobalTemplatesClient.GetGlobalTemplate(serverTemplate.NotebookTemplateId);

				if (templateResult.Result != ValdetorApiResult.Ok)
				{
					Log.Warning("Failed to download template data for {Name} ({Id})",
						serverTemplate.Name, serverTemplate.NotebookTemplateId);
					return false;
				}

				var templateData = templateResult.Value;
				if (templateData == null)
				{
					Log.Warning("Template data was null for {Name} ({Id})",
						serverTemplate.Name, serverTemplate.NotebookTemplateId);
					return false;
				}

				// Download thumbnail if available
				byte[] thumbnailData = null;
				// A failed or empty image download is not an error: the template is still inserted
				// with no thumbnail.
				if (serverTemplate.HasThumbnail)
				{
					var imageResult = await GlobalTemplatesClient.GetGlobalTemplateImage(serverTemplate.NotebookTemplateId);
					if (imageResult.Result == ValdetorApiResult.Ok && imageResult.Value != null)
					{
						thumbnailData = imageResult.Value;
					}
				}

				// Create the database template model
				var localTemplate = new TblNotebookTemplate
				{
					NotebookTemplateId = serverTemplate.NotebookTemplateId,
					Name = serverTemplate.Name,
					Description = serverTemplate.Description,
					Category = serverTemplate.Category,
					TenantId = null,  // Global templates have no tenant
					IsGlobal = true,   // Marked as global
					ProcessName = serverTemplate.ProcessName ?? string.Empty,
					DateCreated = templateData.DateCreated == default ? DateTime.UtcNow : templateData.DateCreated,
					DateModified = serverTemplate.DateModified,
					CreatedByName = "Server",
					MclText = templateData.MclText ?? string.Empty,
					ThumbnailImage = thumbnailData,
					ThumbnailLastModified = serverTemplate.ThumnailLastModified,
					OriginatingNotebookId = templateData.OriginatingNotebookId ?? Guid.Empty,
					AutoAddedDefaultSortOrder = serverTemplate.AutoAddedDefaultSortOrder
				};

				// Insert into local database
				_dbService.Database.NotebookTemplates.InsertTemplate(localTemplate);

				// DateCreated falls back to the current UTC time when the server sends the default
				// DateTime value.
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
		/// Downloads and updates an existing local template with server data.
		/// </summary>
		private async Task<bool> DownloadAndUpdateTemplate(valdetor.Api.Dto.ValdetorGlobalTemplateInfo serverTemplate)
		{
			try
			{
				// Download the full template data (includes MCL text)
				var templateResult = await GlobalTemplatesClient.GetGlobalTemplate(serverTemplate.NotebookTemplateId);

				if (templateResult.Result != ValdetorApiResult.Ok)
				{
					Log.Warning("Failed to download updated template data for {Name} ({Id})",
						serverTemplate.Name, serverTemplate.NotebookTemplateId);
					return false;
				}

				var templateData = templateResult.Value;
				if (templateData == null)
				{
					Log.Warning("Template data was null for {Name} ({Id})",
						serverTemplate.Name, serverTemplate.NotebookTemplateId);
					return false;
				}

				// Get the existing local template
				var localTemplate = _dbService.Database.NotebookTemplates.GetTemplateById(serverTemplate.NotebookTemplateId);
				// The row may have been deleted between the listing step and this call; returning
				// false keeps the caller from counting it.
				if (localTemplate == null)
				{
					Log.Warning("Template not found in database for update: {Id}",
						serverTemplate.NotebookTemplateId);
					return false;
				}

				// Update the template fields
				localTemplate.Name = serverTemplate.Name;
				localTemplate.Description = serverTemplate.Description;
				localTemplate.Category = serverTemplate.Category;
				localTemplate.DateModified = serverTemplate.DateModified;
				localTemplate.MclText = templateData.MclText ?? string.Empty;
				localTemplate.ProcessName = serverTemplate.ProcessName ?? string.Empty;
				// Only ModifiedByName is set here; CreatedByName and DateCreated keep their local
				// values.
				localTemplate.ModifiedByName = "Server";
				localTemplate.AutoAddedDefaultSortOrder = serverTemplate.AutoAddedDefaultSortOrder;

				// Update thumbnail if changed
				if (serverTemplate.HasThumbnail)
				{
					// The thumbnail is fetched only when the server has a date that is newer than
					// the local one, or the local row has no date; equal dates skip the download.
					var shouldUpdateThumbnail = serverTemplate.ThumnailLastModified.HasValue &&
						(!localTemplate.ThumbnailLastModified.HasValue ||
						 serverTemplate.ThumnailLastModified > localTemplate.ThumbnailLastModified);

					// If the server no longer reports a thumbnail, the local image is kept, not
					// cleared.
					if (shouldUpdateThumbnail)
					{
						var imageResult = await GlobalTemplatesClient.GetGlobalTemplateImage(serverTemplate.NotebookTemplateId);
						if (imageResult.Result == ValdetorApiResult.Ok && imageResult.Value != null)
						{
							// Image and date are set together, so a failed download leaves the old
							// date in place and the next run tries again.
							localTemplate.ThumbnailImage = imageResult.Value;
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
				Log.Error(ex, "Error downloading and updating template {Name} ({Id})",
					serverTemplate.Name, serverTemplate.NotebookTemplateId);
				return false;
			}
		}
	}
}
