using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.SolutionIO;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Types;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
    public partial class CalculatorsController : PublicApiControllerBase
    {
        /// <summary>
        /// Shared create path of the typed POST endpoints: authorizes, checks the notebook is in the project,
        /// validates the columns the calculator reads against the notebook's dataset (422), persists the block,
        /// adds it to the cached notebook and, unless <paramref name="skipExecute"/>, runs the notebook and
        /// reports the block's output state. Column constraints are (request field, column name, required).
        /// </summary>
        private async Task<ActionResult<CalculatorBlockResponseDto<TDto>>> CreateTypedCalculator<TDto>(
            Guid tenantId,
            Guid projectId,
            Guid notebookId,
            string calculatorTypeSlug,
            string calculatorTypeName,
            string configuration,
            TDto dto,
            string blockTitle,
            string defaultTitle,
            string blockDescription,
            Guid? insertAfterBlockId,
            bool skipExecute = false,
            (string parameterName, string columnName, bool isTargetColumn)[] columnConstraints = null)
            where TDto : class
        {
            var (authorized, failureReason) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
            {
                return Unauthorized(failureReason);
            }

            try
            {
                var notebookCheck = VerifyNotebookInProject(notebookId, projectId);
                if (notebookCheck != null) return notebookCheck;

                var project = await ValdetorCache.LoadProjectForApi(projectId, User, false);

                var apiWarnings = Array.Empty<string>();
                var notebookRow = _notebookService.FindNotebookById(notebookId);
                var investigation = notebookRow == null ? null : _dbService.Database.Investigations.Find(notebookRow.InvestigationId);
                if (investigation?.DatasetId is Guid datasetId)
                {
                    var (isOk, problemDto, semanticWarnings) = await ValidateCalculatorSemanticsAsync(calculatorTypeSlug, datasetId, columnConstraints ?? Array.Empty<(string, string, bool)>());
                    if (!isOk)
                    {
                        return UnprocessableEntity(problemDto);
                    }
                    apiWarnings = semanticWarnings;
                }

                var title = string.IsNullOrWhiteSpace(blockTitle) ? defaultTitle : blockTitle;
                var created = _notebookService.CreateBlock(notebookId, (int)EBlockType.CalculatorBlockType, calculatorTypeName,
                    title, blockDescription, configuration, insertAfterBlockId, GetCurrentUserGuid());
                if (created == null)
                {
                    return BadRequest(Build400("Create failed", "The block could not be persisted. Please verify input parameters.", "CREATE_FAILED"));
                }

                var warnings = new List<string>();
                var cachedNotebook = FindCachedNotebook(project, notebookId);
                BaseBlock cachedBlock = null;
                if (cachedNotebook != null)
                {
                    try
                    {
                        cachedBlock = BlockIO.CreateValdetorBlockFromDatabaseBlock(created);
                        cachedNotebook.AddBlock(cachedBlock, false);
                    }
                    catch (Exception cacheEx)
                    {
                        cachedBlock = null;
                        Log.Warning(cacheEx, "Calculator API: cache update failed on create; block exists in DB. NotebookId={NotebookId} BlockId={BlockId}", notebookId, created.BlockId);
                        warnings.Add("Block persisted to database, but the in-memory cache update failed; the UI may need a refresh.");
                    }
                }
                else
                {
                    warnings.Add("Block persisted to database, but the in-memory cache was not updated; the UI may need a refresh to see the block.");
                }

                string englishText = null;
                var outputAvailable = false;
                DateTime? lastExecutedUtc = null;
                var hasError = false;
                string errorMessage = null;
                var hasWarning = false;
                string warningMessage = null;
                if (!skipExecute && cachedBlock != null)
                {
                    try
                    {
                        await ExecuteNotebookAndWaitAsync(cachedNotebook, TimeSpan.FromSeconds(120));
                        outputAvailable = cachedBlock.HasExecuted;
                        lastExecutedUtc = outputAvailable ? (cachedBlock.TimeExecuted ?? DateTime.UtcNow) : null;
                        englishText = cachedBlock.OperatorToEnglish();
                        hasError = cachedBlock.HasError;
                        errorMessage = hasError ? cachedBlock.ErrorMessage : null;
                        hasWarning = cachedBlock.HasWarning;
                        warningMessage = hasWarning ? cachedBlock.WarningMessage : null;
                    }
                    catch (Exception execEx)
                    {
                        Log.Warning(execEx, "Calculator API: auto-execute failed after create. NotebookId={NotebookId} BlockId={BlockId}", notebookId, created.BlockId);
                        warnings.Add($"Auto-execute failed: {execEx.Message}. Call POST /execute to retry.");
                    }
                }

                var response = new CalculatorBlockResponseDto<TDto>
                {
                    BlockId = created.BlockId,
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
                    DateCreated = created.DateCreated,
                    DateModified = created.DateModified
                };
                return Created($"/api/{tenantId}/{projectId}/notebooks/{notebookId}/calculators/{created.BlockId}", response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, MethodBase.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId, notebookId, null, calculatorTypeSlug));
            }
        }

        /// <summary>
        /// The typed PUT endpoints' replace path, in the argument order of CreateTypedCalculator: the shared
        /// update path (<see cref="UpdateCalculatorConfig{TDto}"/>) for the block of that calculator type.
        /// </summary>
        private Task<ActionResult<CalculatorBlockResponseDto<TDto>>> ReplaceCalculatorConfiguration<TDto>(
            Guid tenantId,
            Guid projectId,
            Guid notebookId,
            Guid blockId,
            string calculatorTypeSlug,
            string expectedCalculator,
            string configuration,
            TDto dto,
            string blockTitle,
            string defaultTitle,
            string blockDescription,
            bool skipExecute = false,
            (string parameterName, string columnName, bool isTargetColumn)[] columnConstraints = null)
            where TDto : class
            => UpdateCalculatorConfig(tenantId, projectId, notebookId, blockId, expectedCalculator, calculatorTypeSlug,
                columnConstraints, blockTitle, defaultTitle, blockDescription, configuration, skipExecute, dto);

        /// <summary>
        /// Checks the columns a calculator reads against the dataset's log: a required one left blank, or a
        /// named one the log lacks (with the nearest column name as a hint), is an issue, and any issue makes
        /// the request a 422. Best-effort like the filter API: when the log cannot be loaded the check is
        /// skipped with a warning.
        /// </summary>
        private async Task<(bool IsOk, CalculatorValidationProblemDto Problem, string[] Warnings)> ValidateCalculatorSemanticsAsync(
            string calculatorTypeSlug,
            Guid datasetId,
            (string parameterName, string columnName, bool required)[] columns)
        {
            SuperLog log;
            try
            {
                log = await ValdetorCache.GetOrLoadLogAsync(datasetId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Calculator API: semantic validation skipped, dataset log load failed. DatasetId={DatasetId} CalculatorType={CalculatorType}", datasetId, calculatorTypeSlug);
                log = null;
            }
            if (log == null)
            {
                return (true, null, new[] { "The dataset could not be loaded, so the calculator's columns were not checked." });
            }

            var issues = new List<CalculatorValidationIssue>();
            foreach (var (parameterName, columnName, required) in columns)
            {
                if (string.IsNullOrWhiteSpace(columnName))
                {
                    if (required)
                    {
                        issues.Add(new CalculatorValidationIssue { Field = parameterName, Code = "COLUMN_REQUIRED", Message = $"'{parameterName}' is required." });
                    }
                }
                else if (!log.HasColumn(columnName))
                {
                    var nearest = log.GetAllColumns().Select(c => c.ColumnName).Where(n => !string.IsNullOrEmpty(n))
                        .OrderBy(n => LevenshteinDistance(columnName, n)).FirstOrDefault();
                    issues.Add(new CalculatorValidationIssue
                    {
                        Field = parameterName,
                        Code = "COLUMN_NOT_FOUND",
                        Message = $"Column '{columnName}' does not exist in the dataset." + (nearest == null ? "" : $" Did you mean '{nearest}'?")
                    });
                }
            }

            return issues.Count == 0
                ? (true, null, Array.Empty<string>())
                : (false, new CalculatorValidationProblemDto { CalculatorType = calculatorTypeSlug, Issues = issues.ToArray() }, Array.Empty<string>());
        }
    }
}
