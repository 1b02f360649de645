/*
 * Exposes HTTP endpoints that create and replace filter blocks inside a notebook, which is
 * addressed by tenant, project and notebook ids in the route. The kinds covered are deadline,
 * period, same-day activity removal, similar-time activity removal, case attribute and event
 * attribute. No action does work of its own. Each maps its request body with
 * FilterMappers.ToConfiguration and hands everything to one of two shared helpers:
 * CreateTypedFilter for POST and ReplaceFilterConfiguration for PUT. Create calls also pass the
 * body's InsertAfterBlockId, while replace calls pass the blockId from the route instead. Only the
 * PUT actions declare a 409 Conflict response.
 */
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Filters;

public partial class FiltersController : PublicApiControllerBase
{
    // ---- Deadline ----

    /// <summary>
    /// Create a new Deadline filter block.
    /// </summary>
    [HttpPost("deadline")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDeadlineDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterDeadlineDto>>> CreateDeadline(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterDeadlineDto dto)
    {
        // Arguments are evaluated left to right before the call, so
        // FilterMappers.ToConfiguration(dto) has already built the configuration by the time
        // CreateTypedFilter is entered. The literal "deadline" repeats the HttpPost route segment,
        // and "FilterDeadline" is the type name. UpdateDeadline passes the same pair, so renaming
        // a kind means editing both calls. A SearchType that formats as X produces the text
        // "Deadline (X)". A null SearchType is rendered by interpolation as an empty string,
        // giving "Deadline ()".
        return await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "deadline",
            "FilterDeadline",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Deadline ({dto.SearchType})",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an existing Deadline filter block.
    /// </summary>
    [HttpPut("deadline/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDeadlineDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterDeadlineDto>>> UpdateDeadline(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterDeadlineDto dto)
    {
        // The replace call takes its target from the {blockId:guid} route value and has no
        // position argument, so any InsertAfterBlockId in the body is not forwarded here. A path
        // segment that is not a GUID does not match this route template at all. The mapped
        // configuration, the raw DTO and the "Deadline (...)" text are built exactly as in
        // CreateDeadline. Equal DTO values therefore reach both helpers as equal strings.
        return await ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "deadline",
            "FilterDeadline",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Deadline ({dto.SearchType})",
            dto.BlockDescription);
    }

    // ---- Period ----

    /// <summary>
    /// Create a new Period filter block.
    /// </summary>
    [HttpPost("period")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterPeriodDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterPeriodDto>>> CreatePeriod(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterPeriodDto dto)
    {
        // The text is built from two DTO fields. For example, NumberOfPeriods = 3 with a
        // PeriodType that formats as Weeks gives "Last 3 Weeks". The count is inserted as given,
        // with no singular form, so 1 gives "Last 1 Weeks". The DTO travels to the helper twice:
        // once converted to a configuration and once unchanged. The BlockTitle and
        // BlockDescription from the caller are passed next to the built text rather than replaced
        // by it.
        return await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "period",
            "FilterPeriod",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Last {dto.NumberOfPeriods} {dto.PeriodType}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an existing Period filter block.
    /// </summary>
    [HttpPut("period/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterPeriodDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterPeriodDto>>> UpdatePeriod(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterPeriodDto dto)
    {
        // This builds the same "Last {NumberOfPeriods} {PeriodType}" text as CreatePeriod and the
        // same "period"/"FilterPeriod" pair. The only difference from creation is that blockId is
        // added and no insertion position is passed. A change to the text template or the mapper
        // call here should be mirrored in CreatePeriod so that both requests describe a period
        // block the same way.
        return await ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "period",
            "FilterPeriod",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Last {dto.NumberOfPeriods} {dto.PeriodType}",
            dto.BlockDescription);
    }

    // ---- RemoveActivityIfSameDay ----

    /// <summary>
    /// Create a new Remove Activity If Same Day filter block.
    /// </summary>
    [HttpPost("remove-activity-if-same-day")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveActivityIfSameDayDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveActivityIfSameDayDto>>> CreateRemoveActivityIfSameDay(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterRemoveActivityIfSameDayDto dto)
    {
        // Both activity names are wrapped in single quotes. With ActivityToRemove = A and
        // ActivityToCompareTo = B, the text is "Remove 'A' on same day as 'B'". If either name is
        // null, interpolation leaves empty quotes, as in "Remove '' on same day as 'B'". The route
        // segment "remove-activity-if-same-day" matches the HttpPost template above.
        return await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "remove-activity-if-same-day",
            "FilterRemoveActivityIfSameDay",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Remove '{dto.ActivityToRemove}' on same day as '{dto.ActivityToCompareTo}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an existing Remove Activity If Same Day filter block.
    /// </summary>
    [HttpPut("remove-activity-if-same-day/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveActivityIfSameDayDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveActivityIfSameDayDto>>> UpdateRemoveActivityIfSameDay(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterRemoveActivityIfSameDayDto dto)
    {
        // This passes the same quoted-activity text, segment and type name as
        // CreateRemoveActivityIfSameDay, plus the blockId from the route. Because
        // FilterMappers.ToConfiguration is chosen by overload on the DTO's static type, the
        // FilterRemoveActivityIfSameDayDto parameter decides which mapping runs here.
        return await ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "remove-activity-if-same-day",
            "FilterRemoveActivityIfSameDay",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Remove '{dto.ActivityToRemove}' on same day as '{dto.ActivityToCompareTo}'",
            dto.BlockDescription);
    }

    // ---- RemoveActivityIfSimilarTime ----

    /// <summary>
    /// Create a new Remove Activity If Similar Time filter block.
    /// </summary>
    [HttpPost("remove-activity-if-similar-time")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveActivityIfSimilarTimeDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveActivityIfSimilarTimeDto>>> CreateRemoveActivityIfSimilarTime(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterRemoveActivityIfSimilarTimeDto dto)
    {
        // The text combines four DTO fields. ThresholdValue = 5 with a ThresholdUnit that formats
        // as Minutes, together with activities A and B, gives "Remove 'A' within 5 Minutes of
        // 'B'". If ThresholdValue is a non-integer number, interpolation formats it with the
        // current culture, so 1.5 can appear as "1,5". The body's InsertAfterBlockId is passed
        // last, as in every create action.
        return await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "remove-activity-if-similar-time",
            "FilterRemoveActivityIfSimilarTime",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Remove '{dto.ActivityToRemove}' within {dto.ThresholdValue} {dto.ThresholdUnit} of '{dto.ActivityToCompareTo}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an existing Remove Activity If Similar Time filter block.
    /// </summary>
    [HttpPut("remove-activity-if-similar-time/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveActivityIfSimilarTimeDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveActivityIfSimilarTimeDto>>> UpdateRemoveActivityIfSimilarTime(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterRemoveActivityIfSimilarTimeDto dto)
    {
        // This text names only the two activities, for example "Remove 'A' within threshold of
        // 'B'". ThresholdValue and ThresholdUnit reach ReplaceFilterConfiguration only inside the
        // mapped configuration and the DTO itself. The "remove-activity-if-similar-time" segment
        // and the "FilterRemoveActivityIfSimilarTime" type name are the same as in
        // CreateRemoveActivityIfSimilarTime.
        return await ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "remove-activity-if-similar-time",
            "FilterRemoveActivityIfSimilarTime",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Remove '{dto.ActivityToRemove}' within threshold of '{dto.ActivityToCompareTo}'",
            dto.BlockDescription);
    }

    // ---- KeepCasesWithCaseAttribute ----

    /// <summary>
    /// Create a new Keep Cases With Case Attribute filter block.
    /// </summary>
    [HttpPost("case-attribute")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCaseAttributeDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterCaseAttributeDto>>> CreateCaseAttribute(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterCaseAttributeDto dto)
    {
        // The column name is quoted but the value is not. CaseColumnName = C with CaseValue = 10
        // gives "Case 'C' = 10". A null CaseValue leaves nothing after the equals sign, giving
        // "Case 'C' = ". The route segment "case-attribute" and the type name
        // "FilterCaseAttribute" are also used by UpdateCaseAttribute.
        return await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "case-attribute",
            "FilterCaseAttribute",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Case '{dto.CaseColumnName}' = {dto.CaseValue}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an existing Keep Cases With Case Attribute filter block.
    /// </summary>
    [HttpPut("case-attribute/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCaseAttributeDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterCaseAttributeDto>>> UpdateCaseAttribute(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterCaseAttributeDto dto)
    {
        // The "Case '...' = ..." text, segment and type name are the same as in
        // CreateCaseAttribute. Only blockId from the {blockId:guid} route value is added, and any
        // InsertAfterBlockId in the body is left out, as in every other replace action here.
        return await ReplaceFilterConfiguration(
            tenantId,
            projectId,
            notebookId,
            blockId,
            "case-attribute",
            "FilterCaseAttribute",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Case '{dto.CaseColumnName}' = {dto.CaseValue}",
            dto.BlockDescription);
    }

    // ---- KeepCasesWithEventAttribute ----

    /// <summary>
    /// Create a new Keep Cases With Event Attribute filter block.
    /// </summary>
    [HttpPost("event-attribute")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributeDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributeDto>>> CreateEventAttribute(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterEventAttributeDto dto)
    {
        // This follows the create pattern with event fields in place of case fields.
        // EventColumnName = E with EventValue = 7 gives "Event 'E' = 7", and a null value gives
        // "Event 'E' = ". "event-attribute" matches the HttpPost template, and InsertAfterBlockId
        // from the body decides where CreateTypedFilter is asked to place the new block.
        return await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "event-attribute",
            "FilterEventAttribute",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Event '{dto.EventColumnName}' = {dto.EventValue}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }
}
