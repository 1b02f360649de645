/*
 * Serves the read, delete and shared create path for filter blocks stored in a notebook, as part
 * of a partial API controller. Each entry point first checks that the caller may access the tenant
 * and project, then confirms the notebook belongs to that project, and for existing blocks that
 * the block belongs to that notebook. GetFilter turns a stored operator name and settings string
 * into a public slug and typed configuration through MapBlockToTypedConfig. CreateTypedFilter
 * validates the configuration against the notebook's dataset, persists the block, then updates the
 * cached project and title on a best-effort basis, collecting warnings for the response.
 * Unexpected exceptions inside the try blocks become 500 responses built by LogAndBuild500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.SolutionIO;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API.Filters;

public partial class FiltersController : PublicApiControllerBase
{
    /// <summary>
    /// Gets the filter block with the supplied ID, independent of which filter type it is.
    /// </summary>
    /// <param name="tenantId">The tenant identifier.</param>
    /// <param name="projectId">The project identifier.</param>
    /// <param name="notebookId">The notebook identifier.</param>
    /// <param name="blockId">The filter block identifier.</param>
    /// <returns>The filter block with its type slug and raw configuration as a <c>FilterBlockResponseDto&lt;object&gt;</c>.</returns>
    [HttpGet("{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<object>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status415UnsupportedMediaType)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public ActionResult<FilterBlockResponseDto<object>> GetFilter(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId)
    {
        // The authorization check sits outside the try, so a denied caller gets 401 before any
        // notebook or block lookup runs, and an exception thrown by the check itself is not turned
        // into a 500 here.
        var (authorized, failureReason) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authorized)
        {
            return Unauthorized(failureReason);
        }

        try
        {
            // A non-null result is a ready-made 404 for a missing notebook or one outside the
            // URL's project, and is returned unchanged.
            var notebookCheck = VerifyNotebookInProject(notebookId, projectId);
            if (notebookCheck != null)
            {
                return notebookCheck;
            }

            TblBlock? block = _blockService.GetBlockById(blockId);
            // A block that exists but lives in a different notebook gets the same 404 as a missing
            // block, so the route cannot read blocks outside the notebook it names.
            if (block == null || block.NotebookId != notebookId)
            {
                return NotFound(Build404("Block", blockId));
            }

            (string? filterType, object? config) = MapBlockToTypedConfig(block.BlockOperatorName, block.BlockSettings);
            // A null slug means the operator name was empty or has no arm in
            // MapBlockToTypedConfig; the block exists but is reported as 415, with "unknown"
            // standing in for a null operator name.
            if (filterType == null)
            {
                return StatusCode(StatusCodes.Status415UnsupportedMediaType,
                    Build415UnsupportedFilterType(blockId, block.BlockOperatorName ?? "unknown"));
            }

            // Only GET builds the response without EnglishText and Warnings; the create path fills
            // both.
            var dto = new FilterBlockResponseDto<object>
            {
                BlockId = block.BlockId,
                FilterType = filterType,
                Config = config,
                DateCreated = block.DateCreated,
                DateModified = block.DateModified
            };

            return Ok(dto);
        }
        catch (Exception ex)
        {
            // The method name passed in identifies this endpoint in the logged 500.
            return StatusCode(StatusCodes.Status500InternalServerError,
                LogAndBuild500(ex, MethodBase.GetCurrentMethod()?.Name ?? "Unknown"));
        }
    }

    /// <summary>
    /// Deletes the filter block with the supplied ID. Works for any filter type because
    /// deletion is state-blind.
    /// </summary>
    /// <param name="tenantId">The tenant identifier.</param>
    /// <param name="projectId">The project identifier.</param>
    /// <param name="notebookId">The notebook identifier.</param>
    /// <param name="blockId">The filter block identifier.</param>
    /// <returns>No content on success; a 404 if the block does not exist or does not belong to the notebook.</returns>
    [HttpDelete("{blockId:guid}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public ActionResult DeleteFilter(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId)
    {
        // Same authorization gate as GetFilter, checked before any database lookup.
        var (authorized, failureReason) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authorized)
        {
            return Unauthorized(failureReason);
        }

        try
        {
            // Notebook-to-project check runs before the block lookup so a block can only be
            // reached through its own project's URL.
            var notebookCheck = VerifyNotebookInProject(notebookId, projectId);
            if (notebookCheck != null)
            {
                return notebookCheck;
            }

            TblBlock? block = _blockService.GetBlockById(blockId);
            // The ownership check must precede DeleteBlock; without it a caller could delete a
            // block in another notebook by putting its ID in this route.
            if (block == null || block.NotebookId != notebookId)
            {
                return NotFound(Build404("Block", blockId));
            }

            // A false return means the block was found above but DeleteBlock did not remove it, so
            // the response is 400 with code DELETE_FAILED rather than 404.
            bool removed = _blockService.DeleteBlock(blockId);
            if (!removed)
            {
                return BadRequest(Build400("Delete failed",
                    $"Block {blockId} exists but could not be deleted.",
                    "DELETE_FAILED"));
            }

            // Logged only after a successful delete; failed attempts return before reaching this
            // line.
            Log.Information("Typed filter API: deleted block {BlockId} from notebook {NotebookId}", blockId, notebookId);
            return NoContent();
        }
        catch (Exception ex)
        {
            return StatusCode(StatusCodes.Status500InternalServerError,
                LogAndBuild500(ex, MethodBase.GetCurrentMethod()?.Name ?? "Unknown"));
        }
    }

    /// <summary>
    /// Maps a raw block operator name and serialized configuration JSON to a (filterTypeSlug, typedConfigObject)
    /// pair. Returns (null, null) for any operator not on the wire-contract–supported list.
    /// </summary>
    private static (string? filterTypeSlug, object? config) MapBlockToTypedConfig(string? operatorName, string? configuration)
    {
        // Null or empty operator names short-circuit to (null, null), which GetFilter reports as
        // 415.
        if (string.IsNullOrEmpty(operatorName))
        {
            return (null, null);
        }

        // A null settings string is replaced with an empty string so every mapper receives a
        // non-null argument.
        configuration ??= string.Empty;

        // Matching is exact and case-sensitive on the stored operator name, and slugs are not
        // always derived from it: "FilterSuperText" yields "text-search" and "FilterDateRange"
        // yields "event-date-range". An operator with no arm here, including a differently cased
        // name, falls to the default and makes GetFilter return 415, so a new filter type needs
        // its own arm.
        return operatorName switch
        {
            "FilterActivityMoreThan"
                => ("activity-more-than", FilterMappers.FromActivityMoreThanConfiguration(configuration)),
            "FilterFollows"
                => ("follows", FilterMappers.FromFollowsConfiguration(configuration)),
            "FilterTimeBetweenActivities"
                => ("time-between-activities", FilterMappers.FromTimeBetweenActivitiesConfiguration(configuration)),
            "FilterAttribute"
                => ("attribute", FilterMappers.FromAttributeConfiguration(configuration)),
            "FilterAttributeEvents"
                => ("attribute-events", FilterMappers.FromAttributeEventsConfiguration(configuration)),
            "FilterDate"
                => ("date", FilterMappers.FromDateConfiguration(configuration)),
            "FilterActivityNotPresent"
                => ("activity-not-present", FilterMappers.FromActivityNotPresentConfiguration(configuration)),
            "FilterActivityOnce"
                => ("activity-once", FilterMappers.FromActivityOnceConfiguration(configuration)),
            "FilterFirstCases"
                => ("first-cases", FilterMappers.FromFirstCasesConfiguration(configuration)),
            "FilterMaxEndTime"
                => ("max-end-time", FilterMappers.FromMaxEndTimeConfiguration(configuration)),
            "FilterMinStartTime"
                => ("min-start-time", FilterMappers.FromMinStartTimeConfiguration(configuration)),
            "FilterRemoveZeroDurationCases"
                => ("remove-zero-duration", FilterMappers.FromRemoveZeroDurationCasesConfiguration(configuration)),
            "FilterRemoveSingleEventCases"
                => ("remove-single-event-cases", FilterMappers.FromRemoveSingleEventCasesConfiguration(configuration)),
            "FilterSelectedVariant"
                => ("selected-variant", FilterMappers.FromSelectedVariantConfiguration(configuration)),
            "FilterActivityLoops"
                => ("activity-loops", FilterMappers.FromActivityLoopsConfiguration(configuration)),
            "FilterEventAttributeContain"
                => ("event-attribute-contain", FilterMappers.FromEventAttributeContainConfiguration(configuration)),
            "FilterCaseAttributeContain"
                => ("case-attribute-contain", FilterMappers.FromCaseAttributeContainConfiguration(configuration)),
            "FilterEventAttributesMustAllBeTheSame"
                => ("event-attrs-all-same", FilterMappers.FromEventAttributesMustAllBeTheSameConfiguration(configuration)),
            "FilterEventAttributesNotAllTheSame"
                => ("event-attrs-not-all-same", FilterMappers.FromEventAttributesNotAllTheSameConfiguration(configuration)),
            "FilterActivityFrequency"
                => ("activity-frequency", FilterMappers.FromActivityFrequencyConfiguration(configuration)),
            "FilterVariantFrequency"
                => ("variant-frequency", FilterMappers.FromVariantFrequencyConfiguration(configuration)),
            "FilterSmallEnds"
                => ("small-ends", FilterMappers.FromSmallEndsConfiguration(configuration)),
            "FilterSameDayActivities"
                => ("same-day-activities", FilterMappers.FromSameDayActivitiesConfiguration(configuration)),
            "FilterSameTimeActivities"
                => ("same-time-activities", FilterMappers.FromSameTimeActivitiesConfiguration(configuration)),
            "FilterEventAttributeSameAsCaseAttribute"
                => ("event-attr-same-as-case-attr", FilterMappers.FromEventAttributeSameAsCaseAttributeConfiguration(configuration)),
            "FilterValueFrequency"
                => ("value-frequency", FilterMappers.FromValueFrequencyConfiguration(configuration)),
            "FilterRemoveDateOutliers"
                => ("remove-date-outliers", FilterMappers.FromRemoveDateOutliersConfiguration(configuration)),
            "FilterSuperText"
                => ("text-search", FilterMappers.FromSuperTextConfiguration(configuration)),
            "FilterDebug"
                => ("debug", FilterMappers.FromDebugConfiguration(configuration)),
            "FilterDuplicates"
                => ("duplicates", FilterMappers.FromDuplicatesConfiguration(configuration)),
            "FilterRanges"
                => ("ranges", FilterMappers.FromRangesConfiguration(configuration)),
            "FilterCasesNotMatchingEventAttributes"
                => ("case-attr-not-matching-event-attr", FilterMappers.FromCasesNotMatchingEventAttributesConfiguration(configuration)),
            "FilterDateRange"
                => ("event-date-range", FilterMappers.FromEventDateRangeConfiguration(configuration)),
            "FilterEndsWith"
                => ("ends-with", FilterMappers.FromEndsWithConfiguration(configuration)),
            "FilterStartsWith"
                => ("starts-with", FilterMappers.FromStartsWithConfiguration(configuration)),
            "FilterSelectedVariants"
                => ("selected-variants", FilterMappers.FromSelectedVariantsConfiguration(configuration)),
            "FilterEventCountPerCase"
                => ("event-count-per-case", FilterMappers.FromEventCountPerCaseConfiguration(configuration)),
            "FilterEventsBeforeOrAfterActivity"
                => ("events-before-or-after-activity", FilterMappers.FromEventsBeforeOrAfterActivityConfiguration(configuration)),
            "FilterCaseDuration"
                => ("case-duration", FilterMappers.FromCaseDurationConfiguration(configuration)),
            "FilterTopVariants"
                => ("top-variants", FilterMappers.FromTopVariantsConfiguration(configuration)),
            "FilterDeadline"
                => ("deadline", FilterMappers.FromDeadlineConfiguration(configuration)),
            "FilterPeriod"
                => ("period", FilterMappers.FromPeriodConfiguration(configuration)),
            "FilterRemoveActivityIfSameDay"
                => ("remove-activity-if-same-day", FilterMappers.FromRemoveActivityIfSameDayConfiguration(configuration)),
            "FilterRemoveActivityIfSimilarTime"
                => ("remove-activity-if-similar-time", FilterMappers.FromRemoveActivityIfSimilarTimeConfiguration(configuration)),
            "FilterCaseAttribute"
                => ("case-attribute", FilterMappers.FromCaseAttributeConfiguration(configuration)),
            "FilterEventAttribute"
                => ("event-attribute", FilterMappers.FromEventAttributeConfiguration(configuration)),
            "FilterDiscountDate"
                => ("discount-date", FilterMappers.FromDiscountDateConfiguration(configuration)),
            "FilterDueDate"
                => ("due-date", FilterMappers.FromDueDateConfiguration(configuration)),
            "FilterPastMonths"
                => ("past-months", FilterMappers.FromPastMonthsConfiguration(configuration)),
            "FilterAnd"
                => ("and", FilterMappers.FromAndConfiguration(configuration)),
            "FilterOr"
                => ("or", FilterMappers.FromOrConfiguration(configuration)),
            _ => (null, null)
        };
    }

    /// <summary>
    /// Generic create-filter helper. Each per-filter POST endpoint forwards through here
    /// with the operator name, dto, filter-type slug, and fallback title pre-resolved.
    /// </summary>
    private async Task<ActionResult<FilterBlockResponseDto<TDto>>> CreateTypedFilter<TDto>(
        Guid tenantId,
        Guid projectId,
        Guid notebookId,
        string filterTypeSlug,
        string operatorName,
        string configuration,
        TDto dto,
        string? callerTitle,
        string fallbackTitle,
        string? description,
        Guid? insertAfterBlockId) where TDto : class
    {
        // Authorization happens before the notebook check and before anything is persisted.
        var (authorized, failureReason) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authorized)
        {
            return Unauthorized(failureReason);
        }

        try
        {
            // Reuses the same notebook-to-project check as the read and delete endpoints.
            var notebookCheck = VerifyNotebookInProject(notebookId, projectId);
            if (notebookCheck != null)
            {
                return notebookCheck;
            }

            // The cached project is loaded up front; if it is null, creation still succeeds but
            // the cache update and English title steps below are skipped without adding a warning.
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);

            // Server-side validation of the filter semantics against the notebook's dataset;
            // the validator may also return a corrected configuration and warnings.
            var semanticWarnings = Array.Empty<string>();
            {
                // The lookup walks notebook, then investigation, then dataset ID; if any link is
                // missing, semantic validation is skipped entirely and semanticWarnings stays
                // empty.
                var dataset = _notebookService.FindNotebookById(notebookId);
                var notebookInvestigation = dataset == null
                    ? null
                    : _dbService.Database.Investigations.Find(dataset.InvestigationId);
                var notebookDatasetId = notebookInvestigation?.DatasetId;
                if (notebookDatasetId.HasValue)
                {
                    // The validator receives the operator name, the raw configuration, the dataset
                    // ID and the slug, and returns validity, a problem object, an optional
                    // replacement configuration and warnings.
                    var (valid, validationProblem, replacementConfig, warnings) =
                        await ValidateFilterSemanticsAsync(operatorName, configuration, notebookDatasetId.Value, filterTypeSlug);
                    if (!valid)
                    {
                        // An invalid configuration ends the request with 422 before any block is
                        // created; the problem object is treated as non-null in this case.
                        return UnprocessableEntity(validationProblem!);
                    }
                    // A null, empty or whitespace replacement leaves the caller's configuration in
                    // place.
                    if (!string.IsNullOrWhiteSpace(replacementConfig))
                    {
                        // The validator rewrote the configuration; the persistence calls
                        // below must use the corrected value.
                        configuration = replacementConfig;
                    }
                    // Warnings from the validator replace the empty default and later appear first
                    // in the response's Warnings.
                    semanticWarnings = warnings;
                }
            }

            // The auto-title decision is computed from the caller's title as supplied, before a
            // blank title is swapped for the fallback on the next line.
            bool autoTitle = ShouldAutoTitle(operatorName, callerTitle);
            // A null, empty or whitespace title from the caller is replaced by the fallback title
            // passed in by the per-filter endpoint.
            string createdTitle = string.IsNullOrWhiteSpace(callerTitle) ? fallbackTitle : callerTitle;

            // The block is persisted with the possibly validator-corrected configuration, placed
            // relative to insertAfterBlockId, and tagged with the current user's GUID, which may
            // be null.
            var createdBlock = _notebookService.CreateBlock(
                notebookId,
                1,
                operatorName,
                createdTitle,
                description,
                configuration,
                insertAfterBlockId,
                GetCurrentUserGuid());

            // A null result means nothing was persisted, reported as 400 with code CREATE_FAILED.
            if (createdBlock == null)
            {
                return BadRequest(Build400("Create failed",
                    "The block could not be persisted. Please verify input parameters.",
                    "CREATE_FAILED"));
            }

            // CreateBlock takes no auto-title argument, so the flag is set on the returned record
            // afterwards and written back through Blocks.Update.
            if (autoTitle)
            {
                createdBlock.AutoTitle = true;
                _dbService.Database.Blocks.Update(createdBlock);
            }

            // Stays null when there is no cached project, no cached notebook, or English title
            // computation throws.
            string? englishTextForResponse = null;
            // Accumulator for non-fatal cache-update warnings, concatenated with the
            // semanticWarnings when building the response.
            var cacheWarnings = new List<string>();

            // Everything in this block runs after the database insert, so no failure here removes
            // the block or changes the 201 status.
            if (project != null)
            {
                // The block is already persisted; a failure to update the in-memory cache is
                // logged and reported as a warning instead of failing the request.
                try
                {
                    // Searches every investigation's notebook list in the cached project and takes
                    // the first notebook with a matching ID.
                    ValdetorNotebook? notebook = project.Investigations
                        .SelectMany(i => i.NotebookList)
                        .FirstOrDefault(n => n.NotebookId == notebookId);

                    if (notebook != null)
                    {
                        // The database row is converted to an engine block and given the same
                        // AutoTitle value as the persisted record before being added to the cached
                        // notebook.
                        BaseBlock newBlock = BlockIO.CreateValdetorBlockFromDatabaseBlock(createdBlock);
                        newBlock.AutoTitle = autoTitle;
                        notebook.AddBlock(newBlock, false);

                        try
                        {
                            englishTextForResponse = await ComputeEnglishTitleAsync(newBlock, notebook);
                            if (autoTitle && !string.IsNullOrWhiteSpace(englishTextForResponse))
                            {
                                // Reflect the English title into Title, capped at 300 chars.
                                string titleToSet = englishTextForResponse.Length > 300
                                    ? englishTextForResponse.Substring(0, 300)
                                    : englishTextForResponse;
                                // The cached block and the database row receive the same truncated
                                // title so the two stay in step.
                                newBlock.Title = titleToSet;
                                // Mirror to the persisted table so the next cache load reads the
                                // English title rather than the fallback.
                                createdBlock.BlockTitle = titleToSet;
                                // Second write to the same record in this request when
                                // auto-titling applies; the first one only set the AutoTitle flag.
                                _dbService.Database.Blocks.Update(createdBlock);
                            }
                        }
                        catch (Exception computeEx)
                        {
                            // English-text computation is best-effort; the fallback title is already set.
                            Log.Warning(computeEx, "Filter API: ComputeEnglishTitleAsync failed on create; keeping fallback title. NotebookId={NotebookId} BlockId={BlockId}", notebookId, createdBlock.BlockId);
                        }
                    }
                    else
                    {
                        // No cached notebook matched, so the response carries a warning instead of
                        // an English title.
                        Log.Warning("Filter API: cached notebook not found after create; UI may need refresh. NotebookId={NotebookId} ProjectId={ProjectId}", notebookId, projectId);
                        cacheWarnings.Add("Block persisted to database, but the in-memory cache was not updated; the UI may need a refresh to see the block.");
                    }
                }
                catch (Exception cacheEx)
                {
                    // Non-fatal: the block is in the database, which is the source of truth.
                    Log.Warning(cacheEx, "Filter API: cache update failed on create; block exists in DB. NotebookId={NotebookId} BlockId={BlockId}", notebookId, createdBlock.BlockId);
                    // A failure anywhere in the cache update, including conversion or AddBlock,
                    // adds this warning; a failure inside the English title step does not, because
                    // its own catch handles it.
                    cacheWarnings.Add("Block persisted to database, but the in-memory cache update failed; the UI may need a refresh.");
                }
            }

            // Config is the dto supplied by the caller, so a configuration rewritten by the
            // validator is what gets persisted but not what is echoed here.
            var response = new FilterBlockResponseDto<TDto>
            {
                BlockId = createdBlock.BlockId,
                FilterType = filterTypeSlug,
                Config = dto,
                EnglishText = englishTextForResponse,
                Warnings = semanticWarnings.Concat(cacheWarnings).ToArray(),
                DateCreated = createdBlock.DateCreated,
                DateModified = createdBlock.DateModified
            };
            // Responds 201 with a Location path built from the route IDs and the new block ID,
            // matching the route GetFilter and DeleteFilter use.
            return Created(
                $"/api/{tenantId}/{projectId}/notebooks/{notebookId}/filters/{createdBlock.BlockId}",
                response);
        }
        catch (Exception ex)
        {
            // Exceptions thrown before or during persistence reach here; cache-update exceptions
            // never do, because the inner catch absorbs them.
            return StatusCode(StatusCodes.Status500InternalServerError,
                LogAndBuild500(ex, MethodBase.GetCurrentMethod()?.Name ?? "Unknown"));
        }
    }

    /// <summary>
    /// Verifies that <paramref name="notebookId"/> belongs to a notebook inside
    /// the URL's project. Returns a NotFound result carrying problem details
    /// when the chain is broken; returns null when it is intact.
    /// </summary>
    private ActionResult? VerifyNotebookInProject(Guid notebookId, Guid projectId)
    {
        // A missing notebook and a notebook in another project produce identical 404 bodies.
        TblNotebook? notebook = _notebookService.FindNotebookById(notebookId);
        if (notebook == null)
        {
            return NotFound(Build404("Notebook", notebookId));
        }

        // The notebook's investigation is looked up to compare its ProjectId with the project in
        // the URL; a missing investigation is treated the same as a mismatch.
        TblInvestigation? investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
        if (investigation == null || investigation.ProjectId != projectId)
        {
            // Same generic message as a missing notebook so notebooks in other projects
            // are not enumerable via this endpoint.
            return NotFound(Build404("Notebook", notebookId));
        }

        // Null tells callers the notebook-to-project chain is intact and they should continue.
        return null;
    }

    /// <summary>
    /// Returns the current authenticated user's GUID from the user claims, or null if absent.
    /// </summary>
    private Guid? GetCurrentUserGuid()
    {
        // Reads the "user_id" claim; a missing claim or a value that is not a valid GUID yields
        // null, which CreateTypedFilter passes to CreateBlock as the creating user.
        string? userIdString = User.FindFirst("user_id")?.Value;
        if (userIdString != null && Guid.TryParse(userIdString, out Guid userIdGuid))
        {
            return userIdGuid;
        }
        return null;
    }
}
