/*
 * Exposes create and replace HTTP endpoints for six kinds of notebook calculator blocks: two that
 * measure time relative to activities and four process analyses. Each action only assembles
 * arguments and awaits one of two shared controller helpers: CreateTypedCalculator for POST and
 * ReplaceCalculatorConfiguration for PUT. A create action and its matching replace action pass the
 * same route slug, the same block type name and the same CalculatorMappers conversion. Both also
 * pass the body DTO, its title, a label, its description and the skipExecute query flag. Create
 * actions add InsertAfterBlockId, while replace actions pass the blockId route value instead.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Calculators;

/// <summary>
/// Provides dedicated CRUD endpoints for notebook calculator blocks.
/// </summary>
public partial class CalculatorsController : PublicApiControllerBase
{
    #region TimeFromActivityToActivity

    /// <summary>
    /// Creates a time-from-activity-to-activity calculator block.
    /// </summary>
    /// <param name="tenantId">Tenant identifier.</param>
    /// <param name="projectId">Project identifier.</param>
    /// <param name="notebookId">Notebook identifier.</param>
    /// <param name="dto">Calculator payload.</param>
    /// <param name="skipExecute">When <c>true</c>, skips immediate execution.</param>
    [HttpPost("time-from-activity-to-activity")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<TimeFromActivityToActivityDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<TimeFromActivityToActivityDto>>> CreateTimeFromActivityToActivity(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] TimeFromActivityToActivityDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Hands creation to the shared helper in a fixed positional order: route ids, slug, block
        // type name, the mapped configuration, the raw dto, the caller's title, a label built from
        // the two event values, the description, the insertion anchor and skipExecute. For
        // example, FromEventValue "Order placed" and ToEventValue "Shipped" give "Time from Order
        // placed to Shipped". The trailing collection holds one triple of "columnName",
        // dto.ColumnName and true. None of the process endpoints passes such a collection.
        return await CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "time-from-activity-to-activity",
            "CalculatorTimeFromActivityToActivity",
            CalculatorMappers.ToTimeFromActivityToActivityConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Time from {dto.FromEventValue} to {dto.ToEventValue}",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute,
            [("columnName", dto.ColumnName, true)]);
    }

    /// <summary>
    /// Replaces the configuration of a time-from-activity-to-activity calculator block.
    /// </summary>
    [HttpPut("time-from-activity-to-activity/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<TimeFromActivityToActivityDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<TimeFromActivityToActivityDto>>> UpdateTimeFromActivityToActivity(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] TimeFromActivityToActivityDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Mirrors the create call with the same slug, type name, mapper and label template, but
        // addresses the existing block through the blockId route value. It passes no
        // InsertAfterBlockId, which only the create actions supply. The label is interpolated
        // again from the incoming dto, so it follows the new event values rather than the stored
        // ones.
        return await ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "time-from-activity-to-activity",
            "CalculatorTimeFromActivityToActivity",
            CalculatorMappers.ToTimeFromActivityToActivityConfiguration(dto),
            dto, dto.BlockTitle,
            $"Time from {dto.FromEventValue} to {dto.ToEventValue}",
            dto.BlockDescription, skipExecute,
            [("columnName", dto.ColumnName, true)]);
    }

    #endregion TimeFromActivityToActivity

    #region TimeToActivity

    /// <summary>
    /// Creates a time-to-activity calculator block.
    /// </summary>
    [HttpPost("time-to-activity")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<TimeToActivityDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<TimeToActivityDto>>> CreateTimeToActivity(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] TimeToActivityDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Same argument order as the time-from-to create call, but the label uses the single
        // EventValue, so an EventValue of "Shipped" gives "Time to Shipped". The columnName triple
        // again carries dto.ColumnName with true, exactly as the matching update action does.
        return await CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "time-to-activity",
            "CalculatorTimeToActivity",
            CalculatorMappers.ToTimeToActivityConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Time to {dto.EventValue}",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute,
            [("columnName", dto.ColumnName, true)]);
    }

    /// <summary>
    /// Replaces the configuration of a time-to-activity calculator block.
    /// </summary>
    [HttpPut("time-to-activity/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<TimeToActivityDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<TimeToActivityDto>>> UpdateTimeToActivity(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] TimeToActivityDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Replace counterpart of CreateTimeToActivity. It keeps the same slug, type name, label
        // template and columnName triple, and swaps the insertion anchor for the blockId of the
        // block being replaced.
        return await ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "time-to-activity",
            "CalculatorTimeToActivity",
            CalculatorMappers.ToTimeToActivityConfiguration(dto),
            dto, dto.BlockTitle,
            $"Time to {dto.EventValue}",
            dto.BlockDescription, skipExecute,
            [("columnName", dto.ColumnName, true)]);
    }

    #endregion TimeToActivity

    #region ProcessFollows

    /// <summary>
    /// Creates a process-follows calculator block.
    /// </summary>
    [HttpPost("process-follows")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ProcessFollowsDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ProcessFollowsDto>>> CreateProcessFollows(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] ProcessFollowsDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // If dto arrives null, it is replaced with a default ProcessFollowsDto, so the mapper and
        // the BlockTitle, BlockDescription and InsertAfterBlockId reads below work on default
        // values. This step must come first because every argument, the mapper call included, is
        // evaluated before the helper is awaited.
        dto ??= new ProcessFollowsDto();
        // Unlike the time calculators, the label is the fixed text "Process Follows", and the
        // trailing collection argument is omitted entirely. The dto is passed both as the source
        // of the mapped configuration and as itself, which lets the helper echo it in the typed
        // response.
        return await CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "process-follows",
            "CalculatorProcessFollows",
            CalculatorMappers.ToProcessFollowsConfiguration(dto),
            dto,
            dto.BlockTitle,
            "Process Follows",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>
    /// Replaces the configuration of a process-follows calculator block.
    /// </summary>
    [HttpPut("process-follows/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ProcessFollowsDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ProcessFollowsDto>>> UpdateProcessFollows(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] ProcessFollowsDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Same null fallback as the create action, and for the same reason: the mapper call and
        // the dto property reads in the call below are evaluated before the helper runs.
        dto ??= new ProcessFollowsDto();
        // Replaces the block identified by blockId, using the same slug, type name and fixed label
        // as CreateProcessFollows. The response attributes above add 409 Conflict, which the
        // create action does not list.
        return await ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "process-follows",
            "CalculatorProcessFollows",
            CalculatorMappers.ToProcessFollowsConfiguration(dto),
            dto, dto.BlockTitle, "Process Follows",
            dto.BlockDescription, skipExecute);
    }

    #endregion ProcessFollows

    #region ProcessMap

    /// <summary>
    /// Creates a process-map calculator block.
    /// </summary>
    [HttpPost("process-map")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ProcessMapDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ProcessMapDto>>> CreateProcessMap(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] ProcessMapDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Defaults a missing body to a new ProcessMapDto before any argument is evaluated, so
        // ToProcessMapConfiguration and the property reads never receive null.
        dto ??= new ProcessMapDto();
        // The slug "process-map" matches the POST route template, and "CalculatorProcessMap" is
        // the block type name, which the replace action repeats exactly. The label is the constant
        // "Process Map", whatever the body contains. The attributes list no 422
        // CalculatorValidationProblemDto response here, unlike the two time calculators.
        return await CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "process-map",
            "CalculatorProcessMap",
            CalculatorMappers.ToProcessMapConfiguration(dto),
            dto,
            dto.BlockTitle,
            "Process Map",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>
    /// Replaces the configuration of a process-map calculator block.
    /// </summary>
    [HttpPut("process-map/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ProcessMapDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ProcessMapDto>>> UpdateProcessMap(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] ProcessMapDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Null fallback for the replace path. Without it, the mapper argument and dto.BlockTitle
        // would be evaluated against a null reference before the helper is reached.
        dto ??= new ProcessMapDto();
        // Passes the blockId route value in place of an insertion anchor. Otherwise the slug, type
        // name, mapper and label match CreateProcessMap, so both endpoints describe the same kind
        // of block.
        return await ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "process-map",
            "CalculatorProcessMap",
            CalculatorMappers.ToProcessMapConfiguration(dto),
            dto, dto.BlockTitle, "Process Map",
            dto.BlockDescription, skipExecute);
    }

    #endregion ProcessMap

    #region ProcessPerformanceMatrix

    /// <summary>
    /// Creates a process-performance-matrix calculator block.
    /// </summary>
    [HttpPost("process-performance-matrix")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ProcessPerformanceMatrixDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ProcessPerformanceMatrixDto>>> CreateProcessPerformanceMatrix(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] ProcessPerformanceMatrixDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Defaults a missing body to a new ProcessPerformanceMatrixDto, so the configuration
        // mapper and the title, description and anchor reads below run on default values.
        dto ??= new ProcessPerformanceMatrixDto();
        // Creates a block whose type name "CalculatorProcessPerformanceMatrix" and slug match the
        // replace action below. The label is the constant "Process Performance Matrix", and
        // skipExecute is forwarded unchanged from the query string, where it defaults to false
        // when absent.
        return await CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "process-performance-matrix",
            "CalculatorProcessPerformanceMatrix",
            CalculatorMappers.ToProcessPerformanceMatrixConfiguration(dto),
            dto,
            dto.BlockTitle,
            "Process Performance Matrix",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>
    /// Replaces the configuration of a process-performance-matrix calculator block.
    /// </summary>
    [HttpPut("process-performance-matrix/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ProcessPerformanceMatrixDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ProcessPerformanceMatrixDto>>> UpdateProcessPerformanceMatrix(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] ProcessPerformanceMatrixDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Same fallback as the create action. It has to precede the call because the mapper and
        // the dto property reads are evaluated as arguments before anything is awaited.
        dto ??= new ProcessPerformanceMatrixDto();
        // Replace path for the performance matrix. It carries the blockId from the route and
        // passes no InsertAfterBlockId, keeping the slug, type name and fixed label identical to
        // the create action.
        return await ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "process-performance-matrix",
            "CalculatorProcessPerformanceMatrix",
            CalculatorMappers.ToProcessPerformanceMatrixConfiguration(dto),
            dto, dto.BlockTitle, "Process Performance Matrix",
            dto.BlockDescription, skipExecute);
    }

    #endregion ProcessPerformanceMatrix

    #region ConcurrentActivities

    /// <summary>
    /// Creates a concurrent-activities calculator block.
    /// </summary>
    [HttpPost("concurrent-activities")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ConcurrentActivitiesDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ConcurrentActivitiesDto>>> CreateConcurrentActivities(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] ConcurrentActivitiesDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Defaults a missing body to a new ConcurrentActivitiesDto, so the mapper and property
        // reads below never see null, which matches the other process calculators.
        dto ??= new ConcurrentActivitiesDto();
        // Builds the configuration with ToConcurrentActivitiesConfiguration before the helper
        // runs, and passes the fixed label "Concurrent Activities". Like the other process
        // calculators, it sends no column triple.
        return await CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "concurrent-activities",
            "CalculatorConcurrentActivities",
            CalculatorMappers.ToConcurrentActivitiesConfiguration(dto),
            dto,
            dto.BlockTitle,
            "Concurrent Activities",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>
    /// Replaces the configuration of a concurrent-activities calculator block.
    /// </summary>
    [HttpPut("concurrent-activities/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ConcurrentActivitiesDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<CalculatorBlockResponseDto<ConcurrentActivitiesDto>>> UpdateConcurrentActivities(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] ConcurrentActivitiesDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // Null fallback for the replace path, which keeps the update action's behaviour on an
        // empty body the same as the create action's.
        dto ??= new ConcurrentActivitiesDto();
        // Final replace action, with the same slug, type name, mapper and label as
        // CreateConcurrentActivities. Any change to one of these strings has to be made in both
        // actions, because the two calls are the only places they appear for this calculator.
        return await ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "concurrent-activities",
            "CalculatorConcurrentActivities",
            CalculatorMappers.ToConcurrentActivitiesConfiguration(dto),
            dto, dto.BlockTitle, "Concurrent Activities",
            dto.BlockDescription, skipExecute);
    }

    #endregion ConcurrentActivities
}
