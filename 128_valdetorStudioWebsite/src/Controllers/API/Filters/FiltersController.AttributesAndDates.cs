using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Controllers.API.Filters;

public partial class FiltersController : PublicApiControllerBase
{
    #region Time Between Activities Filter

    /// <summary>
    /// Replace the configuration of a Time Between Activities filter block identified by block ID in the notebook with ID notebook ID, with the filter configuration data supplied as JSON in the body using the supplied tenant ID and project ID.
    /// </summary>
    /// <returns>The updated filter block DTO wrapped in an envelope.</returns>
    [HttpPut("time-between-activities/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterTimeBetweenActivitiesDto>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterTimeBetweenActivitiesDto>>> UpdateTimeBetweenActivities(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterTimeBetweenActivitiesDto dto)
    {
        // The description joins DurationValue and DurationUnit with no space between them. For
        // example, a value of 5 with a unit of h reads "5h". Null activity names are written
        // inside the quotes as empty.
        return await ReplaceFilterConfiguration<FilterTimeBetweenActivitiesDto>(
            tenantId, projectId, notebookId, blockId,
            "time-between-activities",
            "FilterTimeBetweenActivities",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Time between '{dto.ActivityName1}' and '{dto.ActivityName2}' {dto.CompareMethod} {dto.DurationValue}{dto.DurationUnit}",
            dto.BlockDescription);
    }

    #endregion

    #region Attribute Filter

    /// <summary>
    /// Create a new Attribute filter block at the end of the notebook with ID notebook ID, using the tenant ID and project ID as provided.
    /// </summary>
    /// <returns>The created filter block DTO wrapped in an envelope.</returns>
    [HttpPost("attribute")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterAttributeDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterAttributeDto>>> CreateAttribute(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterAttributeDto dto)
    {
        // The urlSegment must match this action's route segment, and blockDefinitionName must
        // match the update action below. Both actions must use the same name, or an attribute
        // block created here would be of a different kind than the one replaced. Placement comes
        // from dto.InsertAfterBlockId, which is handed to the helper. The response returns the
        // request DTO as received, not re-read after saving.
        return await CreateTypedFilter<FilterAttributeDto>(
            tenantId, projectId, notebookId,
            "attribute",
            "FilterAttribute",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"'{dto.ColumnName}' {dto.CompareMethod}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an Attribute filter block identified by block ID in the notebook with ID notebook ID, with the filter configuration data supplied as JSON in the body using the supplied tenant ID and project ID.
    /// </summary>
    /// <returns>The updated filter block DTO wrapped in an envelope.</returns>
    [HttpPut("attribute/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterAttributeDto>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterAttributeDto>>> UpdateAttribute(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterAttributeDto dto)
    {
        // No insert position is passed when replacing, so the block is updated in place. The
        // description template must match CreateAttribute's, so a block's text reads the same
        // after create and after update. A null ColumnName or CompareMethod is written into the
        // text as empty.
        return await ReplaceFilterConfiguration<FilterAttributeDto>(
            tenantId, projectId, notebookId, blockId,
            "attribute",
            "FilterAttribute",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"'{dto.ColumnName}' {dto.CompareMethod}",
            dto.BlockDescription);
    }

    #endregion

    #region Attribute Events Filter

    /// <summary>
    /// Create a new Attribute Events filter block at the end of the notebook with ID notebook ID, using the tenant ID and project ID as provided.
    /// </summary>
    /// <returns>The created filter block DTO wrapped in an envelope.</returns>
    [HttpPost("attribute-events")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterAttributeEventsDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterAttributeEventsDto>>> CreateAttributeEvents(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterAttributeEventsDto dto)
    {
        // The "Event" prefix in the description is the only text that tells this block apart from
        // a plain attribute filter with the same column. Its definition name must stay paired with
        // UpdateAttributeEvents.
        return await CreateTypedFilter<FilterAttributeEventsDto>(
            tenantId, projectId, notebookId,
            "attribute-events",
            "FilterAttributeEvents",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Event '{dto.ColumnName}' {dto.CompareMethod}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an Attribute Events filter block identified by block ID in the notebook with ID notebook ID, with the filter configuration data supplied as JSON in the body using the supplied tenant ID and project ID.
    /// </summary>
    /// <returns>The updated filter block DTO wrapped in an envelope.</returns>
    [HttpPut("attribute-events/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterAttributeEventsDto>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterAttributeEventsDto>>> UpdateAttributeEvents(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterAttributeEventsDto dto)
    {
        // This must keep the same definition name and description template as
        // CreateAttributeEvents. Otherwise a replaced block would change kind or wording.
        return await ReplaceFilterConfiguration<FilterAttributeEventsDto>(
            tenantId, projectId, notebookId, blockId,
            "attribute-events",
            "FilterAttributeEvents",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Event '{dto.ColumnName}' {dto.CompareMethod}",
            dto.BlockDescription);
    }

    #endregion

    #region Date Filter

    /// <summary>
    /// Create a new Date filter block at the end of the notebook with ID notebook ID, using the tenant ID and project ID as provided. At least one of startDateSelection or endDateSelection must be supplied in the body.
    /// </summary>
    /// <returns>The created filter block DTO wrapped in an envelope.</returns>
    [HttpPost("date")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDateDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterDateDto>>> CreateDate(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterDateDto dto)
    {
        // Both selections may not be null together, but either one alone is accepted as an
        // open-ended range. This check comes before ToConfiguration so an empty range is rejected
        // with 400 and never mapped or stored.
        if (dto.StartDateSelection == null && dto.EndDateSelection == null)
        {
            // The response is built by Build400 with the code INVALID_CONFIGURATION, and nothing
            // is written to the notebook.
            return BadRequest(Build400("Invalid configuration",
                "At least one of startDateSelection or endDateSelection must be supplied.",
                "INVALID_CONFIGURATION"));
        }

        // The date guard above runs first, so the mapper and this helper never receive a date
        // filter with both selections null. The description is built with the "d" format, which
        // uses the current culture's short date. A null selection adds nothing to the string.
        // TrimEnd only strips trailing whitespace: with only a start date the text still ends in a
        // bare dash, and with only an end date a double space stays before the dash.
        return await CreateTypedFilter<FilterDateDto>(
            tenantId, projectId, notebookId,
            "date",
            "FilterDate",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Date filter ({dto.FilterType}) {dto.StartDateSelection?.Time:d} - {dto.EndDateSelection?.Time:d}".TrimEnd(),
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of a Date filter block identified by block ID in the notebook with ID notebook ID, with the filter configuration data supplied as JSON in the body using the supplied tenant ID and project ID.
    /// </summary>
    /// <returns>The updated filter block DTO wrapped in an envelope.</returns>
    [HttpPut("date/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDateDto>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterDateDto>>> UpdateDate(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterDateDto dto)
    {
        // Same rule as in CreateDate: a replacement cannot clear both ends of the range. Keep the
        // two checks identical, because create and replace share one mapper and one description
        // format.
        if (dto.StartDateSelection == null && dto.EndDateSelection == null)
        {
            // Same response as the create path, so clients can handle one error code for both
            // verbs.
            return BadRequest(Build400("Invalid configuration",
                "At least one of startDateSelection or endDateSelection must be supplied.",
                "INVALID_CONFIGURATION"));
        }

        // Same rules as in CreateDate: the date guard above has already run, and the description
        // is formatted and trimmed the same way. Only the stored configuration and texts are
        // replaced, and no insert position is passed.
        return await ReplaceFilterConfiguration<FilterDateDto>(
            tenantId, projectId, notebookId, blockId,
            "date",
            "FilterDate",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Date filter ({dto.FilterType}) {dto.StartDateSelection?.Time:d} - {dto.EndDateSelection?.Time:d}".TrimEnd(),
            dto.BlockDescription);
    }

    #endregion

    #region Activity Not Present Filter

    /// <summary>
    /// Create a new Activity Not Present filter block at the end of the notebook with ID notebook ID, using the tenant ID and project ID as provided.
    /// </summary>
    /// <returns>The created filter block DTO wrapped in an envelope.</returns>
    [HttpPost("activity-not-present")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityNotPresentDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterActivityNotPresentDto>>> CreateActivityNotPresent(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterActivityNotPresentDto dto)
    {
        // This uses the same segment, definition name and description template as
        // UpdateActivityNotPresent. Change them together.
        return await CreateTypedFilter<FilterActivityNotPresentDto>(
            tenantId, projectId, notebookId,
            "activity-not-present",
            "FilterActivityNotPresent",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Activity '{dto.ActivityValue}' not present",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    /// <summary>
    /// Replace the configuration of an Activity Not Present filter block identified by block ID in the notebook with ID notebook ID, with the filter configuration data supplied as JSON in the body using the supplied tenant ID and project ID.
    /// </summary>
    /// <returns>The updated filter block DTO wrapped in an envelope.</returns>
    [HttpPut("activity-not-present/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityNotPresentDto>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterActivityNotPresentDto>>> UpdateActivityNotPresent(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterActivityNotPresentDto dto)
    {
        // Replacing keeps the block in its place, because no insert position is given. The
        // description is rebuilt from the new ActivityValue.
        return await ReplaceFilterConfiguration<FilterActivityNotPresentDto>(
            tenantId, projectId, notebookId, blockId,
            "activity-not-present",
            "FilterActivityNotPresent",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Activity '{dto.ActivityValue}' not present",
            dto.BlockDescription);
    }

    #endregion

    #region Activity Once Filter

    /// <summary>
    /// Create a new Activity Once filter block at the end of the notebook with ID notebook ID, using the tenant ID and project ID as provided.
    /// </summary>
    /// <returns>The created filter block DTO wrapped in an envelope.</returns>
    [HttpPost("activity-once")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityOnceDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), 422)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterActivityOnceDto>>> CreateActivityOnce(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterActivityOnceDto dto)
    {
        // This creates the block, and placement follows dto.InsertAfterBlockId like the other
        // create actions. The response echoes the request DTO.
        return await CreateTypedFilter<FilterActivityOnceDto>(
            tenantId, projectId, notebookId,
            "activity-once",
            "FilterActivityOnce",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Activity '{dto.ActivityValue}' occurs once",
            dto.BlockDescription,
            dto.InsertAfterBlockId);
    }

    #endregion
}
