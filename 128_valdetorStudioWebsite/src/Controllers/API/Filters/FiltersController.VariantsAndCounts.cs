using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;
using valdetor.Studio.Api.Controllers;

namespace valdetor.Studio.Website.Controllers.API.Filters;

/// <summary>
/// REST controller for managing filter blocks in notebooks.
/// </summary>
public partial class FiltersController : PublicApiControllerBase
{
    #region Implemented operations

    /// <summary>
    /// Update the configuration of a FilterStartsWith block.
    /// </summary>
    [HttpPut("starts-with/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterStartsWithDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterStartsWithDto>>> UpdateStartsWith(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterStartsWithDto dto)
    {
        // The DTO is mapped before any notebook lookup, so a request the mapper rejects never
        // reaches the stored block.
        var config = FilterMappers.ToConfiguration(dto);
        // The route suffix and filter name must stay equal to this action's route template and to
        // the filter type this action builds. The shared helper receives them as the block it is
        // expected to replace, so renaming one without the other breaks updates of existing
        // starts-with blocks.
        var result = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "starts-with",
            "FilterStartsWith",
            config,
            dto,
            dto.BlockTitle,
            "Starts with '" + dto.ColumnName + "'",
            dto.BlockDescription);
        // The result is returned exactly as the helper built it, including any non-success
        // outcome.
        return result;
    }

    /// <summary>
    /// Create a filter that selects cases based on variant names
    /// </summary>
    /// <remarks>
    /// Creates a new FilterSelectedVariants block that selects cases where their
    /// variant (sequence of activity names) is in a user-specified list. Useful
    /// for focused analysis on particular process paths.
    /// </remarks>
    /// <param name="tenantId">The unique identifier of the tenant</param>
    /// <param name="projectId">The unique identifier of the project</param>
    /// <param name="notebookId">The unique identifier of the notebook</param>
    /// <param name="dto">The filter configuration containing variant names to include</param>
    /// <returns>The created filter block</returns>
    [HttpPost("selected-variants")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSelectedVariantsDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterSelectedVariantsDto>>> CreateSelectedVariants(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterSelectedVariantsDto dto)
    {
        // The configuration is built before the create call, so mapping runs before anything is
        // inserted into the notebook.
        var config = FilterMappers.ToConfiguration(dto);
        // Only create actions pass insertAfterBlockId. The matching update never takes a position,
        // so moving a block is not part of replacing its configuration.
        var result = await CreateTypedFilter(
            tenantId, projectId, notebookId,
            "selected-variants",
            "FilterSelectedVariants",
            config,
            dto,
            dto.BlockTitle,
            $"{dto.VariantNames.Length} selected variants",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
        // The response type declares 201 Created for success, while the update actions declare 200
        // OK.
        return result;
    }

    /// <summary>
    /// Update the configuration of a FilterSelectedVariants block.
    /// </summary>
    [HttpPut("selected-variants/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSelectedVariantsDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterSelectedVariantsDto>>> UpdateSelectedVariants(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterSelectedVariantsDto dto)
    {
        // As with create, the mapping is done up front from the same DTO type, so create and
        // update accept identical bodies.
        var config = FilterMappers.ToConfiguration(dto);
        // The generated summary counts only the entries in VariantNames and never lists them. For
        // three names it reads "3 selected variants". Reading Length means a null list fails while
        // the summary is built, where an empty array yields "0 selected variants".
        var result = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "selected-variants",
            "FilterSelectedVariants",
            config,
            dto,
            dto.BlockTitle,
            $"{dto.VariantNames.Length} selected variants",
            dto.BlockDescription);
        // The update result echoes the submitted body back to the caller, not a re-read of the
        // stored block.
        return result;
    }

    /// <summary>
    /// Create a filter that selects cases by the number of events they contain
    /// </summary>
    /// <remarks>
    /// Creates a new FilterEventCountPerCase block that selects cases with an
    /// event count between the configured minimum and maximum (inclusive).
    /// Useful for removing short cases (e.g. exclude those with fewer than 3
    /// events) or long cases (e.g. exclude those with more than 50 events).
    /// </remarks>
    /// <param name="tenantId">The unique identifier of the tenant</param>
    /// <param name="projectId">The unique identifier of the project</param>
    /// <param name="notebookId">The unique identifier of the notebook</param>
    /// <param name="dto">The filter configuration containing min and max event counts</param>
    /// <returns>The created filter block</returns>
    [HttpPost("event-count-per-case")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventCountPerCaseDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventCountPerCaseDto>>> CreateEventCountPerCase(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterEventCountPerCaseDto dto)
    {
        // Any check that the min and max bounds are usable lies in the mapper or the helper. This
        // action passes both bounds through unchanged.
        var config = FilterMappers.ToConfiguration(dto);
        // The summary prints both bounds as sent. MinCount 3 and MaxCount 50 give "Event count
        // 3..50", matching the inclusive range described above.
        var result = await CreateTypedFilter(
            tenantId, projectId, notebookId,
            "event-count-per-case",
            "FilterEventCountPerCase",
            config,
            dto,
            dto.BlockTitle,
            $"Event count {dto.MinCount}..{dto.MaxCount}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
        // No 422 response is declared for this filter type, unlike starts-with, selected-variants
        // and before/after-activity.
        return result;
    }

    /// <summary>
    /// Update the configuration of a FilterEventCountPerCase block.
    /// </summary>
    [HttpPut("event-count-per-case/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventCountPerCaseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventCountPerCaseDto>>> UpdateEventCountPerCase(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterEventCountPerCaseDto dto)
    {
        // Update maps the same DTO type as create, so both paths share one mapping rule for the
        // count bounds.
        var config = FilterMappers.ToConfiguration(dto);
        // The update summary must keep the same format string as CreateEventCountPerCase.
        // Otherwise one block shows a different summary depending on whether it was last created
        // or last edited.
        var result = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "event-count-per-case",
            "FilterEventCountPerCase",
            config,
            dto,
            dto.BlockTitle,
            $"Event count {dto.MinCount}..{dto.MaxCount}",
            dto.BlockDescription);
        // The helper's result is passed through unchanged.
        return result;
    }

    /// <summary>
    /// Create a filter that selects cases by whether they have events before/after a named activity
    /// </summary>
    /// <remarks>
    /// Creates a new FilterEventsBeforeOrAfterActivity block that keeps only
    /// cases with at least one event before and/or after an activity of the
    /// configured name. For example, selecting "cases with events before
    /// Dispatch" keeps cases where Dispatch happened AND there were earlier
    /// events.
    /// </remarks>
    [HttpPost("events-before-or-after-activity")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventsBeforeOrAfterActivityDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventsBeforeOrAfterActivityDto>>> CreateEventsBeforeOrAfterActivity(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterEventsBeforeOrAfterActivityDto dto)
    {
        // Mapping happens before any store access. An unmapped BeforeOrAfterSelection value is
        // rejected before the block is touched.
        var config = FilterMappers.ToConfiguration(dto);
        // BeforeOrAfterSelection is printed through its default string form, so the summary reads
        // like "Events Before 'Dispatch'". Renaming a member of that type changes the summary text
        // of every block created afterwards.
        var result = await CreateTypedFilter(
            tenantId, projectId, notebookId,
            "events-before-or-after-activity",
            "FilterEventsBeforeOrAfterActivity",
            config,
            dto,
            dto.BlockTitle,
            $"Events {dto.BeforeOrAfterSelection} '{dto.ActivityName}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
        // The created block is returned along with the echoed request body.
        return result;
    }

    /// <summary>
    /// Update the configuration of a FilterEventsBeforeOrAfterActivity block.
    /// </summary>
    [HttpPut("events-before-or-after-activity/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventsBeforeOrAfterActivityDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventsBeforeOrAfterActivityDto>>> UpdateEventsBeforeOrAfterActivity(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterEventsBeforeOrAfterActivityDto dto)
    {
        // The configuration is rebuilt in full from the new body. Fields left out of the request
        // fall back to the DTO defaults, not to the values already stored.
        var config = FilterMappers.ToConfiguration(dto);
        // The summary text here must match the create action so both paths describe a block the
        // same way.
        var result = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "events-before-or-after-activity",
            "FilterEventsBeforeOrAfterActivity",
            config,
            dto,
            dto.BlockTitle,
            $"Events {dto.BeforeOrAfterSelection} '{dto.ActivityName}'",
            dto.BlockDescription);
        // The helper's result is passed through unchanged.
        return result;
    }

    /// <summary>
    /// Create a filter that selects cases by total duration
    /// </summary>
    /// <remarks>
    /// Creates a new FilterCaseDuration block. Computes each case's duration as
    /// <c>EndTime - StartTime</c> and keeps cases whose duration falls inside
    /// the configured <c>[MinDuration, MaxDuration]</c> range. Use to focus
    /// analysis on cases that took longer than X or shorter than Y.
    /// </remarks>
    [HttpPost("case-duration")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCaseDurationDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterCaseDurationDto>>> CreateCaseDuration(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterCaseDurationDto dto)
    {
        // The DTO's duration fields and their unit travel together into the configuration. The
        // summary below shows the raw numbers with the unit, not a normalised duration.
        var config = FilterMappers.ToConfiguration(dto);
        // MinDuration 1, MaxDuration 5 and unit Days print as "Case duration 1..5 Days". The unit
        // is printed through its default string form.
        var result = await CreateTypedFilter(
            tenantId, projectId, notebookId,
            "case-duration",
            "FilterCaseDuration",
            config,
            dto,
            dto.BlockTitle,
            $"Case duration {dto.MinDuration}..{dto.MaxDuration} {dto.DurationUnit}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
        // No 422 response is declared for case-duration filters.
        return result;
    }

    /// <summary>
    /// Update the configuration of a FilterCaseDuration block.
    /// </summary>
    [HttpPut("case-duration/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCaseDurationDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterCaseDurationDto>>> UpdateCaseDuration(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterCaseDurationDto dto)
    {
        // Update accepts the same duration DTO as create, so both endpoints share one unit
        // convention.
        var config = FilterMappers.ToConfiguration(dto);
        // The summary format string is duplicated from CreateCaseDuration and must be changed in
        // both places together.
        var result = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "case-duration",
            "FilterCaseDuration",
            config,
            dto,
            dto.BlockTitle,
            $"Case duration {dto.MinDuration}..{dto.MaxDuration} {dto.DurationUnit}",
            dto.BlockDescription);
        // The helper's result is passed through unchanged.
        return result;
    }

    /// <summary>
    /// Create a filter that keeps only the top N variants by frequency or percent
    /// </summary>
    /// <remarks>
    /// Creates a new FilterTopVariants block that keeps cases whose variant is
    /// among the top variants according to the configured mode and threshold.
    /// </remarks>
    [HttpPost("top-variants")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterTopVariantsDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterTopVariantsDto>>> CreateTopVariants(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterTopVariantsDto dto)
    {
        // The mapper receives both the mode and the threshold. Whether the threshold counts
        // variants or a percentage depends on FilterMode.
        var config = FilterMappers.ToConfiguration(dto);
        // The summary shows the mode and the threshold side by side, for example threshold 10
        // alongside the mode's default string form. Without the mode, the number alone would not
        // say what it counts.
        var result = await CreateTypedFilter(
            tenantId, projectId, notebookId,
            "top-variants",
            "FilterTopVariants",
            config,
            dto,
            dto.BlockTitle,
            $"Top variants ({dto.FilterMode}, threshold {dto.ThresholdValue})",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
        // The created block is returned along with the echoed request body.
        return result;
    }

    /// <summary>
    /// Update the configuration of a FilterTopVariants block.
    /// </summary>
    [HttpPut("top-variants/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterTopVariantsDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterTopVariantsDto>>> UpdateTopVariants(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterTopVariantsDto dto)
    {
        // As with create, the full configuration is rebuilt from the body on every update.
        var config = FilterMappers.ToConfiguration(dto);
        // In every action the user's BlockDescription is passed as blockTypeDescription, while
        // blockDescription always receives the generated summary. Swapping the two named arguments
        // would overwrite the summary with free text.
        var result = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "top-variants",
            "FilterTopVariants",
            config,
            dto,
            dto.BlockTitle,
            $"Top variants ({dto.FilterMode}, threshold {dto.ThresholdValue})",
            dto.BlockDescription);
        // The helper's result is passed through unchanged.
        return result;
    }

    #endregion
}
