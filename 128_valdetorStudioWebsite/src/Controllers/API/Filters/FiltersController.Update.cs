/*
 * Adds to the filters API controller the shared update routine behind the typed filter endpoints,
 * plus a 501 reply for typed endpoints that have no implementation. An update runs in this order:
 * authorize the caller, confirm that the notebook belongs to the project and the block to the
 * notebook, check the block's operator, validate the configuration against the dataset when one
 * exists, persist it, then copy the result into the cached project so the UI sees it. The cache
 * step can only add warnings and never fails the request. The response combines validation and
 * cache warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API.Filters
{
	public partial class FiltersController : PublicApiControllerBase
	{
		/// <summary>
		/// 501 response for typed filter endpoints that are scaffolded but not yet implemented.
		/// </summary>
		private ActionResult NotImplementedStub(string filterTypeSlug)
		{
			// The body names the requested filter type and points callers to the generic blocks
			// endpoint with a freeform configuration.
			return StatusCode(501, new
			{
				error = "NotImplemented",
				filterType = filterTypeSlug,
				message = "The typed '" + filterTypeSlug + "' filter endpoint is scaffolded but not yet implemented. Use POST /api/{tenantId}/{projectId}/notebook/{notebookId}/blocks with a freeform Configuration for now.",
			});
		}

		/// <summary>
		/// Shared update path for the typed filter endpoints: authorizes the caller,
		/// checks the block belongs to the notebook and holds the expected operator,
		/// validates the configuration, persists it and refreshes the cached block.
		/// </summary>
		private async Task<ActionResult<FilterBlockResponseDto<TDto>>> UpdateTypedFilterAsync<TDto>(
			Guid tenantId,
			Guid projectId,
			Guid notebookId,
			Guid blockId,
			string expectedOperatorName,
			string filterTypeSlug,
			TDto dto,
			string configuration,
			string callerTitle,
			string fallbackTitle,
			string description)
			where TDto : class
		{
			// Authorization sits outside the try block, so a 401 comes back before any notebook or
			// block lookup runs.
			var (isAuthorized, authError) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
			if (!isAuthorized)
			{
				return Unauthorized(authError);
			}

			try
			{
				var notebookProblem = VerifyNotebookInProject(notebookId, projectId);
				if (notebookProblem != null)
				{
					return notebookProblem;
				}

				var tblBlock = _blockService.GetBlockById(blockId);
				// A block that exists but belongs to another notebook gets the same 404 as a
				// missing block.
				if (tblBlock == null || tblBlock.NotebookId != notebookId)
				{
					return NotFound(Build404("Block", blockId));
				}

				// The comparison is ordinal and case-sensitive. The 409 reports both the expected
				// operator and the block's actual operator.
				if (!string.Equals(tblBlock.BlockOperatorName, expectedOperatorName, StringComparison.Ordinal))
				{
					return Conflict(Build409FilterTypeMismatch(blockId, expectedOperatorName, tblBlock.BlockOperatorName, filterTypeSlug));
				}

				// The cached project is loaded before the update. When it is null, the cache
				// refresh further down is skipped without any warning.
				var project = await ValdetorCache.LoadProjectForApi(projectId, User, false);
				var validationWarnings = Array.Empty<string>();

				// Semantic validation needs the dataset behind the notebook's investigation.
				var tblNotebook = _notebookService.FindNotebookById(notebookId);
				// If the notebook, its investigation or the dataset id is missing, semantic
				// validation is skipped and the configuration is stored exactly as sent.
				var investigation = tblNotebook == null ? null : _dbService.Database.Investigations.Find(tblNotebook.InvestigationId);
				var datasetId = investigation?.DatasetId;
				if (datasetId.HasValue)
				{
					var (isValid, problem, normalizedConfiguration, warnings) =
						await ValidateFilterSemanticsAsync(expectedOperatorName, configuration, datasetId.Value, filterTypeSlug);
					if (!isValid)
					{
						return UnprocessableEntity(problem);
					}
					// A blank normalized result keeps the caller's configuration rather than
					// overwriting it with nothing.
					if (!string.IsNullOrWhiteSpace(normalizedConfiguration))
					{
						configuration = normalizedConfiguration;
					}
					validationWarnings = warnings;
				}

				var autoTitle = ShouldAutoTitle(expectedOperatorName, callerTitle);
				// A blank or whitespace caller title falls back to the endpoint's default title.
				// The auto-title flag is worked out from the original caller title.
				var title = string.IsNullOrWhiteSpace(callerTitle) ? fallbackTitle : callerTitle;
				var updatedBlock = _blockService.UpdateBlock(blockId, title, description, null, null, GetCurrentUserGuid(), configuration);
				if (updatedBlock == null)
				{
					return BadRequest(Build400("Update failed", $"Block {blockId} could not be updated.", "UPDATE_FAILED"));
				}

				// The AutoTitle flag is only touched when it differs from the value UpdateBlock
				// returned.
				if (updatedBlock.AutoTitle != autoTitle)
				{
					updatedBlock.AutoTitle = autoTitle;
					_dbService.Database.Blocks.Update(updatedBlock);
				}

				string englishText = null;
				var cacheWarnings = new List<string>();
				if (project != null)
				{
					try
					{
						// The notebook is looked up across every investigation in the cached
						// project, and the first match wins.
						var cachedNotebook = project.Investigations
							.SelectMany(i => i.NotebookList)
							.FirstOrDefault(n => n.NotebookId == notebookId);
						var cachedBlock = cachedNotebook?.Blocks.FirstOrDefault(b => b.BlockId == blockId);
						if (cachedBlock != null)
						{
							// This uses the possibly normalized configuration, so the cache
							// matches what was written to the database.
							cachedBlock.LoadOperatorSettingsFromString(configuration);
							cachedBlock.AutoTitle = autoTitle;
							// A null description leaves the cached description unchanged.
							if (description != null)
							{
								cachedBlock.Description = description;
							}

							var cachedTitle = title;
							try
							{
								// The English text is built from the already-updated cached block
								// and is returned even when auto-titling is off. For example, with
								// auto-titling on, a 450-character text becomes a title of its
								// first 300 characters.
								englishText = await ComputeEnglishTitleAsync(cachedBlock, cachedNotebook);
								if (autoTitle && !string.IsNullOrWhiteSpace(englishText))
								{
									cachedTitle = englishText.Length > 300 ? englishText.Substring(0, 300) : englishText;
								}
							}
							catch (Exception titleEx)
							{
								Log.Warning(titleEx, "Filter API: ComputeEnglishTitleAsync failed on update; keeping fallback title. NotebookId={NotebookId} BlockId={BlockId}",
									notebookId, blockId);
							}

							cachedBlock.Title = cachedTitle;
							// The stored title is changed only when the cached title differs,
							// which happens when auto-titling replaced the title.
							if (!string.Equals(updatedBlock.BlockTitle, cachedTitle, StringComparison.Ordinal))
							{
								updatedBlock.BlockTitle = cachedTitle;
								_dbService.Database.Blocks.Update(updatedBlock);
							}
						}
						else
						{
							Log.Warning("Filter API: cached block not found after PUT; UI may show stale state. NotebookId={NotebookId} BlockId={BlockId}",
								notebookId, blockId);
							cacheWarnings.Add("Block updated in database, but the in-memory cache entry was not found; the UI may need a refresh to show the new configuration.");
						}
					}
					catch (Exception cacheEx)
					{
						// Any failure in the cache step becomes a response warning. The request
						// still returns 200 because the database write already succeeded.
						Log.Warning(cacheEx, "Filter API: cache update failed on PUT; DB is correct. NotebookId={NotebookId} BlockId={BlockId}",
							notebookId, blockId);
						cacheWarnings.Add("Block updated in database, but the in-memory cache update failed; the UI may need a refresh to see the new configuration.");
					}
				}

				// Config echoes the caller's DTO, not the normalized configuration. Validation
				// warnings come before cache warnings.
				var response = new FilterBlockResponseDto<TDto>
				{
					BlockId = updatedBlock.BlockId,
					FilterType = filterTypeSlug,
					Config = dto,
					EnglishText = englishText,
					Warnings = validationWarnings.Concat(cacheWarnings).ToArray(),
					DateCreated = updatedBlock.DateCreated,
					DateModified = updatedBlock.DateModified,
				};
				return Ok(response);
			}
			catch (Exception ex)
			{
				// Unexpected errors become a 500. The method name falls back to "Unknown" when
				// reflection returns null.
				return StatusCode(500, LogAndBuild500(ex, MethodBase.GetCurrentMethod()?.Name ?? "Unknown", null, null, null, null, null));
			}
		}
	}
}
