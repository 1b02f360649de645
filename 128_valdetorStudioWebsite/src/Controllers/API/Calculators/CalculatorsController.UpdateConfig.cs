using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Shared;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
    public partial class CalculatorsController : PublicApiControllerBase
    {
        /// <summary>
        /// Update a Calculator block's configuration.
        /// </summary>
        /// <typeparam name="TDto">The calculator-specific config DTO type.</typeparam>
        /// <param name="tenantId">Tenant identifier.</param>
        /// <param name="projectId">Project identifier.</param>
        /// <param name="notebookId">Notebook identifier.</param>
        /// <param name="blockId">Block identifier.</param>
        /// <param name="expectedOperatorName">The calculator operator's BlockName (e.g. "Count").</param>
        /// <param name="calculatorTypeSlug">The kebab-case calculator type (e.g. "count").</param>
        /// <param name="columnsToValidate">Columns to validate; entries are <c>(columnName, role, canBeEmpty)</c>.</param>
        /// <param name="callerTitle">Caller-supplied title. If null or blank, falls back to <paramref name="fallbackTitle"/>.</param>
        /// <param name="fallbackTitle">Fallback title used when no caller title is supplied.</param>
        /// <param name="description">Caller-supplied description. If null, the in-memory block description is preserved.</param>
        /// <param name="configuration">Serialized calculator configuration to persist on the block.</param>
        /// <param name="dto">The (already-validated) DTO for echoing back in the response.</param>
        /// <param name="skipExecute">When <c>true</c>, skip the auto-execute step entirely.</param>
        protected async Task<ActionResult<CalculatorBlockResponseDto<TDto>>> UpdateCalculatorConfig<TDto>(
            Guid tenantId,
            Guid projectId,
            Guid notebookId,
            Guid blockId,
            string expectedOperatorName,
            string calculatorTypeSlug,
            (string ColumnName, string Role, bool CanBeEmpty)[] columnsToValidate,
            string callerTitle,
            string fallbackTitle,
            string description,
            string configuration,
            bool skipExecute,
            TDto dto)
            where TDto : class
        {
            // Authorization runs before the try block, so a failure here is not converted to a
            // 500; only the boolean and message of the returned tuple are used.
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Every exception after authorization becomes a 500 with the route identifiers logged;
            // the expected failures below return their own 404, 409, 422 or 400 first.
            try
            {
                var notebookNotFound = VerifyNotebookInProject(notebookId, projectId);
                if (notebookNotFound is not null) return notebookNotFound;

                // Verify block belongs to this notebook and is the right operator type.
                var existing = _blockService.GetBlockById(blockId);
                // A block from another notebook is reported as not found rather than forbidden, so
                // a caller cannot tell whether the id exists elsewhere.
                if (existing is null || existing.NotebookId != notebookId)
                {
                    return NotFound(Build404("Block", blockId));
                }

                // Ordinal comparison: an operator name differing only in case is treated as a
                // different calculator type and yields 409.
                if (!string.Equals(existing.BlockOperatorName, expectedOperatorName, StringComparison.Ordinal))
                {
                    return Conflict(Build409CalculatorTypeMismatch(
                        blockId,
                        expectedOperatorName,
                        existing.BlockOperatorName,
                        calculatorTypeSlug));
                }

                // Load the cached project. We deliberately use readOnly: false because the
                // auto-execute step at the end mutates the cached notebook's state.
                var project = await ValdetorCache.LoadProjectForApi(projectId, User, false);

                // ---- server-side semantic validation (BEFORE any DB write) ----
                var apiWarnings = Array.Empty<string>();
                var invDto = _notebookService.FindNotebookById(notebookId);
                // Semantic validation only runs when the notebook's investigation has a dataset;
                // with no notebook, no investigation or a null DatasetId, the update proceeds
                // without column checks and with no API warnings.
                var inv = invDto is null ? null : _dbService.Database.Investigations.Find(invDto.InvestigationId);
                if (inv?.DatasetId is Guid projectDatasetId)
                {
                    // A null column list is validated as empty rather than skipped, so the
                    // calculator's own rules still decide whether no columns is acceptable.
                    var (isOk, problemDto, semanticWarnings) = await ValidateCalculatorSemanticsAsync(calculatorTypeSlug, projectDatasetId, columnsToValidate ?? Array.Empty<(string, string, bool)>());
                    if (!isOk)
                    {
                        return UnprocessableEntity(problemDto);
                    }
                    apiWarnings = semanticWarnings;
                }
                // ---- end semantic validation ----

                var title = string.IsNullOrWhiteSpace(callerTitle) ? fallbackTitle : callerTitle;

                // Description is passed through even when null; the in-memory copy below only
                // overwrites its description when one was supplied.
                var block = _blockService.UpdateBlock(blockId, title, description, blockOrder: null, isDisabled: null, modifiedBy: GetCurrentUserGuid(), blockSettings: configuration);
                if (block is null)
                {
                    return BadRequest(Build400("Update failed", $"Block {blockId} could not be updated.", "UPDATE_FAILED"));
                }

                var warnings = new List<string>();

                // Degrade cache failure to a warning. The DB-persisted state
                // (BlockConfiguration + Title + Description) is the source of truth on reload.
                var cachedNotebook = FindCachedNotebook(project, notebookId);
                // If the notebook or block is not in the cache, the database update still stands
                // and no warning is added; auto-execute is then skipped too because cachedNotebook
                // is null.
                var updated = cachedNotebook?.Blocks.FirstOrDefault(b => b.BlockId == blockId);
                if (updated is not null)
                {
                    try
                    {
                        // Settings are loaded before title and description, so if parsing throws,
                        // the cached title and description stay at their old values alongside the
                        // old settings.
                        updated.LoadOperatorSettingsFromString(configuration);
                        if (description is not null)
                        {
                            updated.Description = description;
                        }
                        updated.Title = title;
                    }
                    catch (Exception cacheEx)
                    {
                        Log.Warning(cacheEx, "Calculator API: cache update failed on PUT; DB is correct. NotebookId={NotebookId} BlockId={BlockId}", notebookId, blockId);
                        warnings.Add("Block updated in database, but the in-memory cache update failed; the UI may need a refresh.");
                    }
                }

                // ---- auto-execute on update -----------------------
                string? englishText = null;
                var outputAvailable = false;
                DateTime? lastExecutedUtc = null;
                var hasError = false;
                string? errorMessage = null;
                var hasWarning = false;
                string? warningMessage = null;
                // Execution runs against the cached notebook, so a failed cache update above can
                // mean executing the previous settings.
                if (!skipExecute && cachedNotebook is not null)
                {
                    try
                    {
                        // On timeout or failure the outputs stay at their defaults (no output, no
                        // error), and the reason appears only in Warnings.
                        await ExecuteNotebookAndWaitAsync(cachedNotebook, TimeSpan.FromSeconds(120));

                        // If the block was not found in the cache, these all fall back to "not
                        // executed, no error" even though the notebook ran.
                        outputAvailable = updated?.HasExecuted ?? false;
                        // A block that executed but has no TimeExecuted reports the current time
                        // instead of null.
                        lastExecutedUtc = outputAvailable ? (updated?.TimeExecuted ?? DateTime.UtcNow) : null;
                        englishText = updated?.OperatorToEnglish();
                        hasError = updated?.HasError ?? false;
                        errorMessage = hasError ? updated?.ErrorMessage : null;
                        hasWarning = updated?.HasWarning ?? false;
                        warningMessage = hasWarning ? updated?.WarningMessage : null;
                    }
                    catch (Exception execEx)
                    {
                        Log.Warning(execEx, "Calculator API: auto-execute failed after update. NotebookId={NotebookId} BlockId={BlockId}", notebookId, blockId);
                        // The exception message is returned to the caller verbatim inside the
                        // warning text.
                        warnings.Add($"Auto-execute failed: {execEx.Message}. Call POST /execute to retry.");
                    }
                }
                // ---- end auto-execute ------------------------------------------

                var response = new CalculatorBlockResponseDto<TDto>
                {
                    BlockId = block.BlockId,
                    CalculatorType = calculatorTypeSlug,
                    Config = dto,
                    EnglishText = englishText,
                    Warnings = apiWarnings.Concat(warnings).ToArray(),
                    OutputAvailable = outputAvailable && !hasError,
                    LastExecutedUtc = lastExecutedUtc,
                    HasError = hasError,
                    ErrorMessage = errorMessage,
                    HasWarning = hasWarning,
                    EngineWarningMessage = warningMessage,
                    DateCreated = block.DateCreated,
                    DateModified = block.DateModified
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, MethodBase.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId, notebookId, blockId, calculatorTypeSlug));
            }
        }
    }
}
