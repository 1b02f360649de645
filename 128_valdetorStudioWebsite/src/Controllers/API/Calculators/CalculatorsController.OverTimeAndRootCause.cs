/*
 * Provides HTTP create and update endpoints for several notebook calculator blocks: time between
 * activity pairs, rate over time, cases by category over time, root cause (decision tree) and
 * causal analysis. Each endpoint maps its request DTO into a stored configuration through
 * CalculatorMappers, builds a title string from the DTO, gathers the column references the DTO
 * names, and hands all of it to the shared CreateTypedCalculator or ReplaceCalculatorConfiguration
 * helpers together with a route segment and a block type string. Rate-over-time and
 * cases-by-category requests pass through local validators first and are rejected with a 400
 * before any mapping runs. Root cause and causal analysis treat an omitted skipExecute as true,
 * while the other endpoints default it to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
    public partial class CalculatorsController : PublicApiControllerBase
    {
        /// <summary>
        /// Update an existing Time Between Pairs of Activities calculator block.
        /// Changing the structured config marks the block stale; execute still needs to be called
        /// to populate a fresh rendered output unless <c>skipExecute=true</c> was passed (in which
        /// case the block is re-rendered before this call returns).
        /// </summary>
        /// <param name="tenantId">The tenant ID</param>
        /// <param name="projectId">The project ID</param>
        /// <param name="notebookId">The notebook ID</param>
        /// <param name="blockId">The calculator block ID to update</param>
        /// <param name="dto">Updated calculator configuration</param>
        /// <param name="skipExecute">When true, the block is executed immediately and returned with rendered HTML populated.</param>
        [HttpPut("time-between-pairs/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<MainDurationPairsDto>), 200)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<MainDurationPairsDto>>> UpdateTimeBetweenPairs(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] MainDurationPairsDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // The DTO is passed twice, once converted by the mapper into the stored configuration
            // and once as-is, matching the helper's DTO type parameter. Unlike the other endpoints
            // here, there is no local validation and no column list, and the title argument is a
            // fixed string rather than one built from the DTO.
            return ReplaceCalculatorConfiguration<MainDurationPairsDto>(
                tenantId, projectId, notebookId, blockId,
                "time-between-pairs", "CalculatorMainDurationPairs",
                CalculatorMappers.ToMainDurationPairsConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Time Between All Activity Pairs",
                dto.BlockDescription,
                skipExecute);
        }

        /// <summary>
        /// Create a Rate Over Time (daily/weekly/monthly) calculator block.
        /// By default the block is created in an execution-pending state so a fresh <c>execute</c>
        /// call is needed to populate the rendered output. Pass <c>skipExecute=true</c> to execute
        /// at creation time and populate the initial preview (several additional seconds).
        /// </summary>
        [HttpPost("rate-over-time")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<RateOverTimeDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<RateOverTimeDto>>> CreateRateOverTime(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] RateOverTimeDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Validation comes first because the mapper and column collector are evaluated as
            // arguments to CreateTypedCalculator. Returning early means neither of them ever sees
            // a request with a blank date column or a missing filter.
            var inputError = ValidateRateOverTimeDateFields(dto);
            if (inputError != null)
            {
                // The method is not async, so the 400 is wrapped in an already-completed task to
                // fit the Task<ActionResult<...>> return type. BadRequest sends the validator's
                // ProblemDetails as the response body.
                return Task.FromResult<ActionResult<CalculatorBlockResponseDto<RateOverTimeDto>>>(BadRequest(inputError));
            }

            // The title interpolates OverTimePeriod using its default string form, so a period
            // that formats as Week gives "Rate over Week". The column collector passes each
            // referenced column along with the request path it came from.
            return CreateTypedCalculator<RateOverTimeDto>(
                tenantId, projectId, notebookId,
                "rate-over-time", "CalculatorRateOverTime",
                CalculatorMappers.ToRateOverTimeConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Rate over {dto.OverTimePeriod}",
                dto.BlockDescription,
                dto.InsertAfterBlockId,
                skipExecute,
                CollectRateOverTimeColumns(dto));
        }

        /// <summary>
        /// Update an existing Rate Over Time calculator block.
        /// By default the block is returned in an execution-pending state; call
        /// <c>/blocks/{blockId}/execute</c> to refresh the rendered output. Pass
        /// <c>skipExecute=true</c> to re-render before this call returns.
        /// </summary>
        [HttpPut("rate-over-time/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<RateOverTimeDto>), 200)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<RateOverTimeDto>>> UpdateRateOverTime(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] RateOverTimeDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // This runs the same check as creation, so an update cannot store a configuration that
            // creation would have rejected.
            var inputError = ValidateRateOverTimeDateFields(dto);
            if (inputError != null)
            {
                return Task.FromResult<ActionResult<CalculatorBlockResponseDto<RateOverTimeDto>>>(BadRequest(inputError));
            }

            // Uses the same mapper, title and column collector as CreateRateOverTime, so a
            // replaced block is stored the same way as a new one. No InsertAfterBlockId is passed,
            // because the block already exists and is addressed by blockId.
            return ReplaceCalculatorConfiguration<RateOverTimeDto>(
                tenantId, projectId, notebookId, blockId,
                "rate-over-time", "CalculatorRateOverTime",
                CalculatorMappers.ToRateOverTimeConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Rate over {dto.OverTimePeriod}",
                dto.BlockDescription,
                skipExecute,
                CollectRateOverTimeColumns(dto));
        }

        /// <summary>
        /// Returns the first problem found, or null when the request may proceed. The checks run in
        /// order, so a request missing both the date column and the filter reports only the date
        /// error.
        /// </summary>
        private ProblemDetails? ValidateRateOverTimeDateFields(RateOverTimeDto dto)
        {
            // Whitespace-only names count as missing, the same way the column collectors treat
            // them.
            var hasDate = !string.IsNullOrWhiteSpace(dto.DateAttributeName);
            if (!hasDate)
            {
                return Build400(
                    "Invalid configuration",
                    "dateAttributeName is required. Supply a case-level DateTime column, or the event-time column name (typically 'ActivityTime') together with dateActivityName to identify which activity's timestamp to use.",
                    "INVALID_CONFIGURATION");
            }

            // A null AttributeFilter and a filter whose ColumnName is blank fail in the same way.
            // Testing for null first ensures ColumnName is never read from a null filter.
            if (dto.AttributeFilter == null || string.IsNullOrWhiteSpace(dto.AttributeFilter.ColumnName))
            {
                return Build400(
                    "Invalid configuration",
                    "attributeFilter.columnName is required. Rate Over Time needs a sub-population definition (a filter that selects the 'numerator' cases).",
                    "INVALID_CONFIGURATION");
            }

            // Null tells the caller to continue on to mapping and the shared helper.
            return null;
        }

        /// <summary>
        /// Lists each column reference as a tuple of request path, column name and whether it is a
        /// case attribute, skipping blank names. The date and filter columns are flagged as case
        /// attributes and the value column is not. Example: DateAttributeName "OrderDate", a blank
        /// ValueColumnName and filter column "Region" give two entries, ("dateAttributeName",
        /// "OrderDate", true) and ("attributeFilter.columnName", "Region", true). Once validation
        /// has passed, the date and filter entries are always present, so the array holds two or
        /// three entries.
        /// </summary>
        private static (string paramName, string identifier, bool isCaseAttribute)[] CollectRateOverTimeColumns(RateOverTimeDto dto)
        {
            var refs = new List<(string, string, bool)>();
            if (!string.IsNullOrWhiteSpace(dto.DateAttributeName))
                refs.Add(("dateAttributeName", dto.DateAttributeName!, true));
            if (!string.IsNullOrWhiteSpace(dto.ValueColumnName))
                refs.Add(("valueColumnName", dto.ValueColumnName!, false));
            // The filter is checked for null before its ColumnName is read. Validation has already
            // enforced this, but the collector does not rely on that.
            if (dto.AttributeFilter != null && !string.IsNullOrWhiteSpace(dto.AttributeFilter.ColumnName))
                refs.Add(("attributeFilter.columnName", dto.AttributeFilter.ColumnName, true));
            // Entries come out in a fixed order: date, then value, then filter.
            return refs.ToArray();
        }

        /// <summary>
        /// Create a Cases By Top Category Value over time (daily/weekly/monthly) calculator block.
        /// By default the block is created in an execution-pending state so a fresh <c>execute</c>
        /// call is needed to populate the rendered output. Pass <c>skipExecute=true</c> to
        /// execute at creation time and populate the initial preview (several additional seconds).
        /// </summary>
        [HttpPost("cases-by-category")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CasesByCategoryOverTimeDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<CasesByCategoryOverTimeDto>>> CreateCasesByCategory(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] CasesByCategoryOverTimeDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Only the date column is required for this calculator. As with rate over time,
            // rejecting the request here keeps the mapper from seeing it.
            var inputError = ValidateCasesByCategoryDateFields(dto);
            if (inputError != null)
            {
                // The same completed-task wrapping is used as in the rate-over-time endpoints,
                // because this method is not async either.
                return Task.FromResult<ActionResult<CalculatorBlockResponseDto<CasesByCategoryOverTimeDto>>>(BadRequest(inputError));
            }

            // The title combines the category column and the period. For example,
            // CategoryColumnName "Region" with a period that formats as Month gives "Region over
            // Month".
            return CreateTypedCalculator<CasesByCategoryOverTimeDto>(
                tenantId, projectId, notebookId,
                "cases-by-category", "CalculatorCasesByCategoryOverTime",
                CalculatorMappers.ToCasesByCategoryOverTimeConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"{dto.CategoryColumnName} over {dto.OverTimePeriod}",
                dto.BlockDescription,
                dto.InsertAfterBlockId,
                skipExecute,
                CollectCasesByCategoryColumns(dto));
        }

        /// <summary>
        /// Update an existing Cases By Top Category Value over time calculator block.
        /// By default the block is returned in an execution-pending state; call
        /// <c>/blocks/{blockId}/execute</c> to refresh the rendered output. Pass
        /// <c>skipExecute=true</c> to re-render before this call returns.
        /// </summary>
        [HttpPut("cases-by-category/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CasesByCategoryOverTimeDto>), 200)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<CasesByCategoryOverTimeDto>>> UpdateCasesByCategory(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] CasesByCategoryOverTimeDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Updates go through the same date check as creation.
            var inputError = ValidateCasesByCategoryDateFields(dto);
            if (inputError != null)
            {
                return Task.FromResult<ActionResult<CalculatorBlockResponseDto<CasesByCategoryOverTimeDto>>>(BadRequest(inputError));
            }

            // Shares its mapper, title and column collector with CreateCasesByCategory, so
            // creating and replacing store the same form.
            return ReplaceCalculatorConfiguration<CasesByCategoryOverTimeDto>(
                tenantId, projectId, notebookId, blockId,
                "cases-by-category", "CalculatorCasesByCategoryOverTime",
                CalculatorMappers.ToCasesByCategoryOverTimeConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"{dto.CategoryColumnName} over {dto.OverTimePeriod}",
                dto.BlockDescription,
                skipExecute,
                CollectCasesByCategoryColumns(dto));
        }

        /// <summary>
        /// Requires only a non-blank DateAttributeName. Unlike the rate-over-time check, it asks
        /// for no filter and does not check CategoryColumnName.
        /// </summary>
        private ProblemDetails? ValidateCasesByCategoryDateFields(CasesByCategoryOverTimeDto dto)
        {
            var hasDate = !string.IsNullOrWhiteSpace(dto.DateAttributeName);
            if (!hasDate)
            {
                // The message mentions dateActivityName, but this method checks only
                // DateAttributeName.
                return Build400(
                    "Invalid configuration",
                    "dateAttributeName is required. Supply a case-level DateTime column, or the event-time column name together with dateActivityName.",
                    "INVALID_CONFIGURATION");
            }

            return null;
        }

        /// <summary>
        /// CategoryColumnName is added first with no blank check, so it appears in every result,
        /// followed by the date column and then the value column when each is set. Category and
        /// date are flagged as case attributes, and value is not. Example: category "Region", date
        /// "OrderDate" and a blank value column give two entries. Setting ValueColumnName "Amount"
        /// adds a third entry, ("valueColumnName", "Amount", false).
        /// </summary>
        private static (string paramName, string identifier, bool isCaseAttribute)[] CollectCasesByCategoryColumns(CasesByCategoryOverTimeDto dto)
        {
            var refs = new List<(string, string, bool)>
            {
                ("categoryColumnName", dto.CategoryColumnName, true),
            };
            // After validation this entry is always present, so the result has two or three
            // entries.
            if (!string.IsNullOrWhiteSpace(dto.DateAttributeName))
                refs.Add(("dateAttributeName", dto.DateAttributeName!, true));
            if (!string.IsNullOrWhiteSpace(dto.ValueColumnName))
                refs.Add(("valueColumnName", dto.ValueColumnName!, false));
            return refs.ToArray();
        }

        /// <summary>
        /// Create a Root Cause (Decision Tree) calculator block.
        /// Default <c>skipExecute=true</c> — unlike most creation calls, the block is rendered
        /// before this call returns. Override with <c>skipExecute=false</c> if the caller wants
        /// the asynchronous path for uniformity with the other create endpoints.
        /// </summary>
        [HttpPost("root-cause")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<DecisionTreeDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<DecisionTreeDto>>> CreateRootCause(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] DecisionTreeDto dto,
            [FromQuery] bool? skipExecute = null)
        {
            // An omitted query parameter becomes true, so this endpoint renders before returning
            // by default. An explicit skipExecute=false still selects the pending path, which is
            // why the parameter is nullable rather than a plain bool.
            var shouldSkipExecute = skipExecute ?? true;
            // The title quotes the outcome name, so "Late delivery" gives "Root cause of 'Late
            // delivery'". A null OutcomeName concatenates as empty and gives "Root cause of ''".
            // No local validation runs before mapping for this calculator.
            return CreateTypedCalculator<DecisionTreeDto>(
                tenantId, projectId, notebookId,
                "root-cause", "CalculatorDecisionTree",
                CalculatorMappers.ToDecisionTreeConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Root cause of '" + dto.OutcomeName + "'",
                dto.BlockDescription,
                dto.InsertAfterBlockId,
                shouldSkipExecute,
                CollectDecisionTreeColumns(dto));
        }

        /// <summary>
        /// Update an existing Root Cause (Decision Tree) calculator block.
        /// </summary>
        [HttpPut("root-cause/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<DecisionTreeDto>), 200)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<DecisionTreeDto>>> UpdateRootCause(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] DecisionTreeDto dto,
            [FromQuery] bool? skipExecute = null)
        {
            // The same default of true applies on update. The rate-over-time and cases-by-category
            // updates default to false instead.
            var shouldSkipExecute = skipExecute ?? true;
            // Reuses the creation title and column collector, so a replaced decision tree is
            // stored the same way as a new one.
            return ReplaceCalculatorConfiguration<DecisionTreeDto>(
                tenantId, projectId, notebookId, blockId,
                "root-cause", "CalculatorDecisionTree",
                CalculatorMappers.ToDecisionTreeConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Root cause of '" + dto.OutcomeName + "'",
                dto.BlockDescription,
                shouldSkipExecute,
                CollectDecisionTreeColumns(dto));
        }

        /// <summary>
        /// Produces one entry for each InputColumnNames element, with the request path built from
        /// its index. When AutoInput is on or the array is null, the result is empty. Example:
        /// AutoInput false with ["Region", "Priority"] gives ("inputColumnNames[0]", "Region",
        /// false) and ("inputColumnNames[1]", "Priority", false).
        /// </summary>
        private static (string paramName, string identifier, bool isCaseAttribute)[] CollectDecisionTreeColumns(DecisionTreeDto dto)
        {
            // Only validate the per-column entries in inputColumnNames when the caller
            // supplied them and AutoInput is off.
            var refs = new List<(string, string, bool)>();
            if (!dto.AutoInput && dto.InputColumnNames != null)
            {
                for (var i = 0; i < dto.InputColumnNames.Length; i++)
                {
                    // Every input column is flagged as not a case attribute. Elements are added
                    // without a blank check, and the indexed path keeps repeated names distinct.
                    refs.Add(($"inputColumnNames[{i}]", dto.InputColumnNames[i], false));
                }
            }
            // An empty array is returned rather than null, so the helper always receives a list
            // even when nothing needs checking.
            return refs.ToArray();
        }

        /// <summary>
        /// Create a Causal Analysis calculator block.
        /// Default <c>skipExecute=true</c> so the block is immediately rendered; pass
        /// <c>skipExecute=false</c> to get the async executionPending path.
        /// </summary>
        [HttpPost("causal-analysis")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CausalAnalysisDto>), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<CausalAnalysisDto>>> CreateCausalAnalysis(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] CausalAnalysisDto dto,
            [FromQuery] bool? skipExecute = null)
        {
            // As with root cause, a missing skipExecute means render before returning, and an
            // explicit false selects the pending path.
            var shouldSkipExecute = skipExecute ?? true;
            // The title quotes OutcomeName in the same way as root cause, for example "Causal
            // analysis of 'Late delivery'". No local validation runs before mapping.
            return CreateTypedCalculator<CausalAnalysisDto>(
                tenantId, projectId, notebookId,
                "causal-analysis", "CalculatorCausalAnalysis",
                CalculatorMappers.ToCausalAnalysisConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Causal analysis of '" + dto.OutcomeName + "'",
                dto.BlockDescription,
                dto.InsertAfterBlockId,
                shouldSkipExecute,
                CollectCausalAnalysisColumns(dto));
        }

        /// <summary>
        /// Update an existing Causal Analysis calculator block.
        /// </summary>
        [HttpPut("causal-analysis/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CausalAnalysisDto>), 200)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public Task<ActionResult<CalculatorBlockResponseDto<CausalAnalysisDto>>> UpdateCausalAnalysis(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] CausalAnalysisDto dto,
            [FromQuery] bool? skipExecute = null)
        {
            // Update keeps the same default of true that creation uses for this calculator.
            var shouldSkipExecute = skipExecute ?? true;
            // The same mapper, title and column collector as creation keep the stored
            // configuration consistent between creating and replacing.
            return ReplaceCalculatorConfiguration<CausalAnalysisDto>(
                tenantId, projectId, notebookId, blockId,
                "causal-analysis", "CalculatorCausalAnalysis",
                CalculatorMappers.ToCausalAnalysisConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Causal analysis of '" + dto.OutcomeName + "'",
                dto.BlockDescription,
                shouldSkipExecute,
                CollectCausalAnalysisColumns(dto));
        }
    }
}
