/*
 * Exposes typed HTTP endpoints under a notebook route, whose tenant, project and notebook ids must
 * each be GUIDs or the route does not match, to create or replace calculator blocks of a few fixed
 * kinds. Each action maps its request DTO to a calculator configuration through an extension
 * method. It then fixes a route slug, a calculator type name and a default title, and hands all of
 * it to CreateTypedCalculator or ReplaceCalculatorConfiguration. The histogram actions reject an
 * incomplete manual range before that hand-off. The private Build helpers shape ProblemDetails
 * bodies that share a traceId, the request path and machine-readable extensions, and the 500
 * helper also logs the exception through Serilog.
 */
using System;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;
using Serilog;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
    /// <summary>
    /// Typed API endpoints that wrap calculator blocks.
    /// Each calculator type exposes POST (create) and PUT (update) methods.
    /// </summary>
    [Route("api/{tenantId:guid}/{projectId:guid}/notebooks/{notebookId:guid}/calculators")]
    public partial class CalculatorsController : PublicApiControllerBase
    {
        /// <summary>
        /// Database service used by this controller instance; InitFullPermissions(null) is applied
        /// to it once, in the constructor, before any action can run.
        /// </summary>
        private readonly ValdetorDbService _dbService;
        private readonly NotebookService _notebookService;
        private readonly BlockService _blockService;

        public CalculatorsController(
            ValdetorDbService dbService,
            NotebookService notebookService,
            BlockService blockService)
        {
            // The guards run before any field is assigned, so a missing dependency fails
            // construction with an ArgumentNullException naming the parameter, instead of a
            // NullReferenceException later inside an action.
            ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
            ArgumentNullException.ThrowIfNull(notebookService, nameof(notebookService));
            ArgumentNullException.ThrowIfNull(blockService, nameof(blockService));

            _dbService = dbService;
            // The field must be assigned before this call, since the call goes through it; doing
            // it here means every action below sees the service already set up.
            _dbService.InitFullPermissions(null);
            _notebookService = notebookService;
            _blockService = blockService;
        }

        // ----------------------------------------------------------
        // Problem-details helpers.
        // ----------------------------------------------------------

        /// <summary>
        /// Build a 500 ProblemDetails with a traceId (a new GUID when the request has none).
        /// Always logs the root exception server-side via Serilog at Error level with the traceId.
        /// </summary>
        private ProblemDetails LogAndBuild500(
            Exception ex,
            string operation,
            Guid? tenantId = null,
            Guid? projectId = null,
            Guid? notebookId = null,
            Guid? blockId = null,
            string calculatorTypeSlug = null)
        {
            // Falls back to a fresh GUID when there is no HttpContext, so the log entry and the
            // 500 body always carry the same non-empty id; the other builders fall back to an
            // empty string instead.
            var traceId = HttpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();
            // The ids are logged as structured properties rather than only as text, so one traceId
            // search finds the operation and every route id; ids the caller leaves null are logged
            // as null.
            Log.Error(
                ex,
                "Calculator API 500. Operation={Operation} TraceId={TraceId} TenantId={TenantId} ProjectId={ProjectId} NotebookId={NotebookId} BlockId={BlockId} CalculatorType={CalculatorType}",
                operation,
                traceId,
                tenantId,
                projectId,
                notebookId,
                blockId,
                calculatorTypeSlug);

            // Detail carries only the traceId, never ex.Message, so the exception text stays in
            // the server log and the client gets an id to quote; Instance is null when there is no
            // HttpContext.
            var problem = new ProblemDetails
            {
                Status = StatusCodes.Status500InternalServerError,
                Title = "Internal server error",
                Detail = $"See server logs. traceId={traceId}",
                Instance = HttpContext?.Request.Path.ToString()
            };
            // traceId and operation are repeated as extensions so clients can read them as fields
            // without parsing the Detail string.
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["operation"] = operation;
            return problem;
        }

        /// <summary>
        /// Builds a 404 for any entity kind; one message covers both an id that does not exist and
        /// one not accessible under the project, so the body does not say which case applied.
        /// </summary>
        private ProblemDetails Build404(string entity, Guid id)
        {
            // Empty traceId when there is no HttpContext, unlike the 500 path, which creates one.
            var traceId = HttpContext?.TraceIdentifier ?? String.Empty;
            var problem = new ProblemDetails
            {
                Status = StatusCodes.Status404NotFound,
                Title = $"{entity} not found",
                Detail = $"{entity} with id {id} does not exist or is not accessible under this project.",
                Instance = HttpContext?.Request.Path.ToString()
            };
            // entity and id are repeated as extensions so clients need not parse the Title or
            // Detail text.
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["entity"] = entity;
            problem.Extensions["id"] = id;
            return problem;
        }

        /// <summary>
        /// Builds the 409 for a block that exists but holds another calculator type. Example:
        /// expected CalculatorHistogram, actual CalculatorPivotTwoColumns and slug histogram give
        /// the Detail "Block … is a 'CalculatorPivotTwoColumns' calculator; it cannot be updated
        /// via the 'histogram' endpoint".
        /// </summary>
        private ProblemDetails Build409CalculatorTypeMismatch(
            Guid blockId,
            string expected,
            string actual,
            string calculatorTypeSlug)
        {
            var traceId = HttpContext?.TraceIdentifier ?? String.Empty;
            var problem = new ProblemDetails
            {
                Status = StatusCodes.Status409Conflict,
                Title = "Calculator type mismatch",
                Detail = $"Block {blockId} is a '{actual}' calculator; it cannot be updated via the '{calculatorTypeSlug}' endpoint.",
                Instance = HttpContext?.Request.Path.ToString()
            };
            problem.Extensions["traceId"] = traceId;
            // A stable code lets clients tell this conflict apart from CALCULATOR_NOT_EXECUTED,
            // which shares status 409; the expected type appears only in the extensions, not in
            // Detail.
            problem.Extensions["code"] = "CALCULATOR_TYPE_MISMATCH";
            problem.Extensions["expected"] = expected;
            problem.Extensions["actual"] = actual;
            problem.Extensions["blockId"] = blockId;
            return problem;
        }

        /// <summary>
        /// Builds the 409 for a block whose configuration is stored but which has no output yet;
        /// the Detail points the client at the execute endpoint.
        /// </summary>
        private ProblemDetails Build409CalculatorNotExecuted(Guid blockId)
        {
            var traceId = HttpContext?.TraceIdentifier ?? String.Empty;
            var problem = new ProblemDetails
            {
                Status = StatusCodes.Status409Conflict,
                Title = "Calculator not executed",
                Detail = "Config is persisted but no output exists. POST /execute to run the calculator.",
                Instance = HttpContext?.Request.Path.ToString()
            };
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["code"] = "CALCULATOR_NOT_EXECUTED";
            problem.Extensions["blockId"] = blockId;
            return problem;
        }

        /// <summary>
        /// General 400 builder. The code extension is added only when a code is given. Example: the
        /// histogram checks pass INVALID_CONFIGURATION, so the body gains
        /// code=INVALID_CONFIGURATION, while a null code leaves no code key at all.
        /// </summary>
        private ProblemDetails Build400(string title, string detail, string code = null)
        {
            var traceId = HttpContext?.TraceIdentifier ?? String.Empty;
            var problem = new ProblemDetails
            {
                Status = StatusCodes.Status400BadRequest,
                Title = title,
                Detail = detail,
                Instance = HttpContext?.Request.Path.ToString()
            };
            problem.Extensions["traceId"] = traceId;
            // Skipping a null code keeps the extension absent rather than serialised as null.
            if (code != null)
                problem.Extensions["code"] = code;
            return problem;
        }

        /// <summary>
        /// Builds a 415 for a block whose operator has no typed endpoint here; both the block id
        /// and the operator name go into the extensions.
        /// </summary>
        private ProblemDetails Build415UnsupportedCalculatorType(Guid blockId, string operatorName)
        {
            var traceId = HttpContext?.TraceIdentifier ?? String.Empty;
            // The doubled braces in Detail are C# escapes, so the message shows the literal
            // template /api/{tenantId}/{projectId}/block/{blockId} rather than this request's
            // values.
            var problem = new ProblemDetails
            {
                Status = StatusCodes.Status415UnsupportedMediaType,
                Title = "Unsupported calculator type",
                Detail = $"Block '{blockId}' is a '{operatorName}' calculator, which does not yet have a typed endpoint. Use GET /api/{{tenantId}}/{{projectId}}/block/{{blockId}} for the untyped view.",
                Instance = HttpContext?.Request.Path.ToString()
            };
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["code"] = "UNSUPPORTED_CALCULATOR_TYPE";
            problem.Extensions["blockId"] = blockId;
            problem.Extensions["operatorName"] = operatorName;
            return problem;
        }

        // ============================================================
        // RepeatedActivitiesReworkGeneric
        // ============================================================

        /// <summary>
        /// Create a RepeatedActivitiesReworkGeneric calculator block and, by default,
        /// execute it immediately. Set <paramref name="skipExecute"/> to true to leave
        /// the block unexecuted; the response will then carry
        /// <c>executionStatus="not-executed"</c> until the caller invokes the execute
        /// endpoint separately.
        /// </summary>
        [HttpPost("repeated-activities")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<ReworkGenericDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<ReworkGenericDto>>> CreateRepeatedActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] ReworkGenericDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // A body that binds to null becomes a default DTO, so the configuration mapping and
            // the reads of title, description and insert-after id below never dereference null.
            var payload = dto ?? new ReworkGenericDto();

            // The slug matches this action's route segment, and the type name and default title
            // are fixed per endpoint. UpdateRepeatedActivities passes the same type name as
            // expectedCalculator, so keep the two strings in step when renaming.
            return CreateTypedCalculator(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                calculatorTypeSlug: "repeated-activities",
                calculatorTypeName: "CalculatorReworkGeneric",
                configuration: payload.ToReworkGenericConfiguration(),
                dto: payload,
                blockTitle: payload.BlockTitle,
                defaultTitle: "Repeated Activities",
                blockDescription: payload.BlockDescription,
                insertAfterBlockId: payload.InsertAfterBlockId,
                skipExecute: skipExecute);
        }

        // ============================================================
        // RepeatedActivitiesReworkGenericUpdate (config update,
        // re-execute)
        // ============================================================

        /// <summary>
        /// Replace the configuration of a previously-created RepeatedActivitiesReworkGeneric
        /// calculator block and re-execute it (unless <paramref name="skipExecute"/> is true).
        /// </summary>
        [HttpPut("repeated-activities/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<ReworkGenericDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<ReworkGenericDto>>> UpdateRepeatedActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] ReworkGenericDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Same null-body fallback as the create action, so an empty PUT body maps to the
            // default configuration and default title.
            var payload = dto ?? new ReworkGenericDto();

            // Unlike the create call, no insertAfterBlockId argument is passed. expectedCalculator
            // repeats the calculatorTypeName that CreateRepeatedActivities uses.
            return ReplaceCalculatorConfiguration(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                blockId: blockId,
                calculatorTypeSlug: "repeated-activities",
                expectedCalculator: "CalculatorReworkGeneric",
                configuration: payload.ToReworkGenericConfiguration(),
                dto: payload,
                blockTitle: payload.BlockTitle,
                defaultTitle: "Repeated Activities",
                blockDescription: payload.BlockDescription,
                skipExecute: skipExecute);
        }

        // ============================================================
        // PivotTwoColumns
        // ============================================================

        /// <summary>
        /// Create a PivotTwoColumns calculator block (breakdown by column) and,
        /// by default, execute it. See
        /// <see cref="CreateRepeatedActivities"/> for the execute/skipExecute semantics.
        /// </summary>
        [HttpPost("breakdown")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<FrequencyByAttributeDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<FrequencyByAttributeDto>>> CreateBreakdown(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FrequencyByAttributeDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // The default title embeds the column. Example: ColumnName Region gives "Breakdown by
            // 'Region'", and a null ColumnName interpolates as empty, giving "Breakdown by ''".
            // The single column constraint flags columnName as the target column.
            return CreateTypedCalculator(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                calculatorTypeSlug: "breakdown",
                calculatorTypeName: "CalculatorPivotTwoColumns",
                configuration: dto.ToFrequencyByAttributeConfiguration(),
                dto: dto,
                blockTitle: dto.BlockTitle,
                defaultTitle: $"Breakdown by '{dto.ColumnName}'",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId,
                skipExecute: skipExecute,
                columnConstraints: new[]
                {
                    ("columnName", dto.ColumnName, true),
                });
        }

        /// <summary>
        /// Replace the configuration of a previously-created PivotTwoColumns block
        /// and re-execute. See
        /// <see cref="UpdateRepeatedActivities"/> for the execute/skipExecute semantics.
        /// </summary>
        [HttpPut("breakdown/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<FrequencyByAttributeDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<FrequencyByAttributeDto>>> UpdateBreakdown(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FrequencyByAttributeDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Mirrors CreateBreakdown's slug, default title and column constraint;
            // expectedCalculator equals the calculatorTypeName used there.
            return ReplaceCalculatorConfiguration(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                blockId: blockId,
                calculatorTypeSlug: "breakdown",
                expectedCalculator: "CalculatorPivotTwoColumns",
                configuration: dto.ToFrequencyByAttributeConfiguration(),
                dto: dto,
                blockTitle: dto.BlockTitle,
                defaultTitle: $"Breakdown by '{dto.ColumnName}'",
                blockDescription: dto.BlockDescription,
                skipExecute: skipExecute,
                columnConstraints: new[]
                {
                    ("columnName", dto.ColumnName, true),
                });
        }

        // ============================================================
        // Histogram
        // ============================================================

        /// <summary>
        /// Create a Histogram calculator block and, by default, execute it. See
        /// <see cref="CreateRepeatedActivities"/> for the execute/skipExecute semantics.
        /// </summary>
        [HttpPost("histogram")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<HistogramDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<HistogramDto>>> CreateHistogram(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] HistogramDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Checked before any mapping or hand-off: Manual mode needs both bounds. Example:
            // Manual with MinValue 0 and no MaxValue returns 400 INVALID_CONFIGURATION, while any
            // other mode skips the check even when no bounds are set.
            if (dto.CalculationMode == valdetor.Engine.SuperMath.CalculationModeEnum.Manual
                && (!dto.MinValue.HasValue || !dto.MaxValue.HasValue))
            {
                // The action is not async, so the early 400 is wrapped in a completed Task to
                // match the declared return type.
                return Task.FromResult<ActionResult<CalculatorBlockResponseDto<HistogramDto>>>(
                    BadRequest(Build400(
                        title: "Invalid configuration",
                        detail: "Manual calculation mode requires both minValue and maxValue.",
                        code: "INVALID_CONFIGURATION")));
            }

            // Column constraints come from CollectHistogramColumns, so the optional value column
            // is listed only when it is set.
            return CreateTypedCalculator(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                calculatorTypeSlug: "histogram",
                calculatorTypeName: "CalculatorHistogram",
                configuration: dto.ToHistogramConfiguration(),
                dto: dto,
                blockTitle: dto.BlockTitle,
                defaultTitle: $"Histogram of '{dto.ColumnName}'",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId,
                skipExecute: skipExecute,
                columnConstraints: CollectHistogramColumns(dto));
        }

        /// <summary>
        /// Replace the configuration of a previously-created Histogram block and
        /// re-execute. See
        /// <see cref="UpdateRepeatedActivities"/> for the execute/skipExecute semantics.
        /// </summary>
        [HttpPut("histogram/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<HistogramDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<HistogramDto>>> UpdateHistogram(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] HistogramDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // Same manual-range rule as CreateHistogram, returning before
            // ReplaceCalculatorConfiguration is called.
            if (dto.CalculationMode == valdetor.Engine.SuperMath.CalculationModeEnum.Manual
                && (!dto.MinValue.HasValue || !dto.MaxValue.HasValue))
            {
                // Completed-Task wrapper, for the same reason as in CreateHistogram.
                return Task.FromResult<ActionResult<CalculatorBlockResponseDto<HistogramDto>>>(
                    BadRequest(Build400(
                        title: "Invalid configuration",
                        detail: "Manual calculation mode requires both minValue and maxValue.",
                        code: "INVALID_CONFIGURATION")));
            }

            // Same slug, type name, title format and column constraints as CreateHistogram, with
            // blockId in place of the insert position.
            return ReplaceCalculatorConfiguration(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                blockId: blockId,
                calculatorTypeSlug: "histogram",
                expectedCalculator: "CalculatorHistogram",
                configuration: dto.ToHistogramConfiguration(),
                dto: dto,
                blockTitle: dto.BlockTitle,
                defaultTitle: $"Histogram of '{dto.ColumnName}'",
                blockDescription: dto.BlockDescription,
                skipExecute: skipExecute,
                columnConstraints: CollectHistogramColumns(dto));
        }

        /// <summary>
        /// Lists the histogram's column parameters as (parameter name, column, is target) tuples.
        /// Example: ColumnName Duration with a blank ValueColumnName gives one entry, (columnName,
        /// Duration, true); with ValueColumnName Cost it gives two, the second being
        /// (valueColumnName, Cost, false).
        /// </summary>
        private static (string parameterName, string columnName, bool isTargetColumn)[] CollectHistogramColumns(
            HistogramDto dto)
        {
            // columnName is always listed and flagged as the target, even when its value is null
            // or blank.
            var constraints = new System.Collections.Generic.List<(string, string, bool)>
            {
                ("columnName", dto.ColumnName, true)
            };

            // A null, empty or whitespace-only value column name counts as absent, so only a real
            // name adds the second, non-target entry.
            if (!String.IsNullOrWhiteSpace(dto.ValueColumnName))
            {
                constraints.Add(("valueColumnName", dto.ValueColumnName, false));
            }

            // Returned as an array to fit the columnConstraints parameter, which the breakdown
            // actions fill with array literals.
            return constraints.ToArray();
        }

        // ============================================================
        // MainDurationPairs
        // ============================================================

        /// <summary>
        /// Create a MainDurationPairs calculator block and, by default, execute it.
        /// This calculator takes no additional parameters beyond the shared block
        /// lifecycle fields on the DTO.
        /// </summary>
        [HttpPost("time-between-pairs")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<MainDurationPairsDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<MainDurationPairsDto>>> CreateTimeBetweenPairs(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] MainDurationPairsDto dto,
            [FromQuery] bool skipExecute = false)
        {
            // A null body becomes a default DTO, so an empty request body still maps to a
            // configuration and falls back to the default title.
            var payload = dto ?? new MainDurationPairsDto();

            // No columnConstraints argument is passed here, unlike the breakdown and histogram
            // creates.
            return CreateTypedCalculator(
                tenantId: tenantId,
                projectId: projectId,
                notebookId: notebookId,
                calculatorTypeSlug: "time-between-pairs",
                calculatorTypeName: "CalculatorMainDurationPairs",
                configuration: payload.ToMainDurationPairsConfiguration(),
                dto: payload,
                blockTitle: payload.BlockTitle,
                defaultTitle: "Time Between All Activity Pairs",
                blockDescription: payload.BlockDescription,
                insertAfterBlockId: payload.InsertAfterBlockId,
                skipExecute: skipExecute);
        }
    }
}
