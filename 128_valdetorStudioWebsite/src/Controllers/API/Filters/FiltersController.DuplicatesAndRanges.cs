/*
 * Exposes HTTP endpoints that add filter blocks to a notebook or replace the settings of existing
 * ones, with a create and a replace action per filter kind; StartsWith has only a create here.
 * Each action reads tenant, project and notebook ids from the route, plus a block id for replaces,
 * and a typed JSON body. It turns the body into a configuration with FilterMappers.ToConfiguration
 * and passes that to one of two shared helpers, CreateTypedFilter for new blocks or
 * ReplaceFilterConfiguration for existing ones. Alongside it go the body itself, a route slug, a
 * block type name, the title, a generated summary and the description. Only the range actions
 * check input themselves, answering 400 for an inverted percentage range before any helper runs.
 */
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Filters;

/// <summary>
/// Endpoints for creating and updating filter notebook blocks.
/// </summary>
public partial class FiltersController : PublicApiControllerBase
{
    /// <summary>
    /// Create a Remove Duplicates filter block on a notebook.
    /// </summary>
    /// <remarks>
    /// Adds a "Duplicates" filter block that removes duplicate cases based on the specified column-name key.
    ///
    /// This operation mutates the project's notebook.
    /// </remarks>
    /// <param name="tenantId">Tenant id.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="notebookId">Notebook id.</param>
    /// <param name="dto">Duplicates filter payload.</param>
    /// <returns>Duplicates filter block envelope.</returns>
    [HttpPost("duplicates")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDuplicatesDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterDuplicatesDto>>> CreateDuplicates(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterDuplicatesDto dto)
    {
        // The slug "duplicates" must match this action's route segment and "FilterDuplicates"
        // names the block type. The argument order is fixed: configuration, raw body, title,
        // summary, description and then the insert-after id, which only create calls pass. The
        // summary counts the key columns, so three names give "Duplicates on 3 column(s)".
        // ColumnNames must be non-null, because its Length is read while the arguments are built.
        // A null array throws before the helper is reached.
        var actionResult = await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "duplicates",
            "FilterDuplicates",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Duplicates on {dto.ColumnNames.Length} column(s)",
            dto.BlockDescription,
            dto.InsertAfterBlockId);

        // The helper's result is returned unchanged, so the status code and body come from it. The
        // attributes above only document the 201, 400, 401, 404 and 500 shapes.
        return actionResult;
    }

    /// <summary>
    /// Replace the configuration of an existing Remove Duplicates filter block.
    /// </summary>
    /// <param name="tenantId">Tenant id.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="notebookId">Notebook id.</param>
    /// <param name="blockId">Filter block id.</param>
    /// <param name="dto">Duplicates filter payload.</param>
    /// <returns>Updated Duplicates filter block envelope.</returns>
    [HttpPut("duplicates/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDuplicatesDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterDuplicatesDto>>> UpdateDuplicates(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterDuplicatesDto dto)
    {
        // Replace calls take the block id from the route and have no insert-after id, so the block
        // keeps its place. The type name and summary text match the create action, so a replaced
        // block reads the same as a new one with the same body. An empty column list yields
        // "Duplicates on 0 column(s)"; nothing here rejects it.
        var actionResult = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "duplicates", "FilterDuplicates",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Duplicates on {dto.ColumnNames.Length} column(s)",
            dto.BlockDescription);

        // The update declares 409 in addition to the create's codes, and any such result would
        // arrive here through the helper.
        return actionResult;
    }

    // ----- Range -----

    /// <summary>
    /// Create a Range filter block on a notebook.
    /// </summary>
    /// <remarks>
    /// <para><strong>Validation:</strong> <c>lowerRangePercent</c> must be strictly less than
    /// <c>upperRangePercent</c>. Inverted ranges are rejected with a 400 ProblemDetails response.</para>
    ///
    /// This operation mutates the project's notebook.
    /// </remarks>
    /// <param name="tenantId">Tenant id.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="notebookId">Notebook id.</param>
    /// <param name="dto">Range filter payload (<c>lowerRangePercent</c> &lt; <c>upperRangePercent</c>).</param>
    /// <returns>Range filter block envelope.</returns>
    [HttpPost("ranges")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRangesDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterRangesDto>>> CreateRanges(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterRangesDto dto)
    {
        // The comparison uses >=, so equal bounds are rejected as well as inverted ones. For
        // example, 50 and 50 fail, and 10 and 90 pass. The check runs before
        // FilterMappers.ToConfiguration, so the mapper and the helper never see a range with no
        // width.
        if (dto.LowerRangePercent >= dto.UpperRangePercent)
        {
            // BadRequest wraps what Build400 returns in a 400 result. The three arguments are a
            // title, a detail naming both submitted values, and the code "INVERTED_RANGE". For
            // lower 80 and upper 20 the detail reads "lowerRangePercent (80) must be <
            // upperRangePercent (20)."
            return BadRequest(Build400(
                "Invalid percentage range",
                $"lowerRangePercent ({dto.LowerRangePercent}) must be < upperRangePercent ({dto.UpperRangePercent}).",
                "INVERTED_RANGE"));
        }

        // Reaching this call means lower is strictly below upper. The summary adds the range type
        // in parentheses: bounds 10 and 90 with a RangeType of X give "Range 10..90% (X)". The
        // range type is formatted with its ToString.
        var actionResult = await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "ranges",
            "FilterRanges",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Range {dto.LowerRangePercent}..{dto.UpperRangePercent}% ({dto.RangeType})",
            dto.BlockDescription,
            dto.InsertAfterBlockId);

        // No other outcome is produced here, so every result other than the inverted-range 400
        // comes from CreateTypedFilter.
        return actionResult;
    }

    /// <summary>
    /// Replace the configuration of an existing Range filter block.
    /// </summary>
    [HttpPut("ranges/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRangesDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterRangesDto>>> UpdateRanges(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterRangesDto dto)
    {
        // The update repeats the create's check word for word. A replaced block therefore obeys
        // the same lower < upper rule, and the stored block never gets settings the create would
        // refuse.
        if (dto.LowerRangePercent >= dto.UpperRangePercent)
        {
            // This 400 carries the same title, detail and code as the create path, so clients can
            // handle "INVERTED_RANGE" the same way for both calls.
            return BadRequest(Build400(
                "Invalid percentage range",
                $"lowerRangePercent ({dto.LowerRangePercent}) must be < upperRangePercent ({dto.UpperRangePercent}).",
                "INVERTED_RANGE"));
        }

        // Unlike the create, this summary leaves out the range type. Bounds 10 and 90 give "Range
        // 10..90%" whatever RangeType is sent, even though the mapped configuration still comes
        // from the whole body.
        var actionResult = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "ranges", "FilterRanges",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Range {dto.LowerRangePercent}..{dto.UpperRangePercent}%",
            dto.BlockDescription);

        // The replace helper's result passes straight through, including any 404 or 409 it
        // produces.
        return actionResult;
    }

    // ----- Cases NOT Matching Event Attributes -----

    /// <summary>
    /// Create a Cases-Not-Matching-Event-Attributes filter block on a notebook.
    /// </summary>
    /// <remarks>
    /// Adds a "CasesNotMatchingEventAttributes" filter block comparing the value of
    /// <c>eventColumnName</c> between activity1 and activity2.
    ///
    /// This operation mutates the project's notebook.
    /// </remarks>
    /// <param name="tenantId">Tenant id.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="notebookId">Notebook id.</param>
    /// <param name="dto">Cases-Not-Matching filter payload.</param>
    /// <returns>Cases-Not-Matching filter block envelope.</returns>
    [HttpPost("case-attr-not-matching-event-attr")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCasesNotMatchingEventAttributesDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterCasesNotMatchingEventAttributesDto>>>
        CreateCasesNotMatchingEventAttrs(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterCasesNotMatchingEventAttributesDto dto)
    {
        // The summary quotes the event column and both activity names, so column C with activities
        // A and B gives "'C' matches between 'A' and 'B'". A null value appears as an empty string
        // between the quotes, because string interpolation formats null as empty. This action does
        // no checking of its own; the 422 listed above is documented only and, if it happens,
        // comes from the helper.
        var actionResult = await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "case-attr-not-matching-event-attr",
            "FilterCasesNotMatchingEventAttributes",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"'{dto.EventColumnName}' matches between '{dto.Activity1}' and '{dto.Activity2}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);

        // The helper's result is returned as is.
        return actionResult;
    }

    /// <summary>
    /// Replace the configuration of an existing Cases-Not-Matching filter block.
    /// </summary>
    [HttpPut("case-attr-not-matching-event-attr/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCasesNotMatchingEventAttributesDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterCasesNotMatchingEventAttributesDto>>>
        UpdateCasesNotMatchingEventAttrs(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterCasesNotMatchingEventAttributesDto dto)
    {
        // This replace passes a fixed summary, "Match across two activities", rather than
        // rebuilding the quoted text used on create. The summary does not change when the column
        // or activities change; only the mapped configuration does.
        var actionResult = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "case-attr-not-matching-event-attr", "FilterCasesNotMatchingEventAttributes",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            "Match across two activities",
            dto.BlockDescription);

        // Any 422, 409 or 404 the helper returns goes back unchanged.
        return actionResult;
    }

    // ----- Event Date Range -----

    /// <summary>
    /// Create an Event Date Range filter block on a notebook.
    /// </summary>
    /// <remarks>
    /// Adds an event date range filter block bounded by <c>startDate</c> and <c>endDate</c>.
    ///
    /// This operation mutates the project's notebook.
    /// </remarks>
    /// <param name="tenantId">Tenant id.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="notebookId">Notebook id.</param>
    /// <param name="dto">Event Date Range filter payload.</param>
    /// <returns>Event Date Range filter block envelope.</returns>
    [HttpPost("event-date-range")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventDateRangeDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventDateRangeDto>>> CreateEventDateRange(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterEventDateRangeDto dto)
    {
        // The block type name is "FilterDateRange", while the slug is "event-date-range". Each of
        // the two strings has to stay as written even though they differ. The :d format gives the
        // short date pattern of the server's current culture, so the summary can differ between
        // hosts. No check that StartDate comes before EndDate is made here, unlike the percentage
        // range.
        var actionResult = await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "event-date-range",
            "FilterDateRange",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Events {dto.StartDate:d} to {dto.EndDate:d}",
            dto.BlockDescription,
            dto.InsertAfterBlockId);

        // The result from CreateTypedFilter is returned untouched.
        return actionResult;
    }

    /// <summary>
    /// Replace the configuration of an existing Event Date Range filter block.
    /// </summary>
    [HttpPut("event-date-range/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventDateRangeDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEventDateRangeDto>>> UpdateEventDateRange(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterEventDateRangeDto dto)
    {
        // The summary is built the same way as on create, so it follows the new dates after a
        // replace and uses the same culture-dependent short date format.
        var actionResult = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "event-date-range", "FilterDateRange",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Events {dto.StartDate:d} to {dto.EndDate:d}",
            dto.BlockDescription);

        // Whatever ReplaceFilterConfiguration returns is passed on as is.
        return actionResult;
    }

    // ----- EndsWith -----

    /// <summary>
    /// Create an EndsWith filter block on a notebook.
    /// </summary>
    [HttpPost("ends-with")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEndsWithDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEndsWithDto>>> CreateEndsWith(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterEndsWithDto dto)
    {
        // The summary quotes ColumnName only, for example "Ends with 'Name'" for column Name.
        // Other fields of the body reach the block only through the mapped configuration and the
        // raw body. Any 422 comes from the helper, since this action checks nothing itself.
        var actionResult = await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "ends-with",
            "FilterEndsWith",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Ends with '{dto.ColumnName}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);

        // The result goes back as CreateTypedFilter produced it.
        return actionResult;
    }

    /// <summary>
    /// Replace the configuration of an existing EndsWith filter block.
    /// </summary>
    [HttpPut("ends-with/{blockId:guid}")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEndsWithDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterEndsWithDto>>> UpdateEndsWith(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FilterEndsWithDto dto)
    {
        // The replace rebuilds the same "Ends with '…'" summary from the new body, so renaming the
        // column updates the summary too.
        var actionResult = await ReplaceFilterConfiguration(
            tenantId, projectId, notebookId, blockId,
            "ends-with", "FilterEndsWith",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Ends with '{dto.ColumnName}'",
            dto.BlockDescription);

        // The replace helper's result is returned unchanged.
        return actionResult;
    }

    // ----- StartsWith -----

    /// <summary>
    /// Create a StartsWith filter block on a notebook.
    /// </summary>
    [HttpPost("starts-with")]
    [ProducesResponseType(typeof(FilterBlockResponseDto<FilterStartsWithDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<FilterBlockResponseDto<FilterStartsWithDto>>> CreateStartsWith(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FilterStartsWithDto dto)
    {
        // This mirrors the EndsWith create with slug "starts-with" and type "FilterStartsWith",
        // for example "Starts with 'Name'". The placement rule is the same: the insert-after id
        // from the body is forwarded and is used only when creating.
        var actionResult = await CreateTypedFilter(
            tenantId,
            projectId,
            notebookId,
            "starts-with",
            "FilterStartsWith",
            FilterMappers.ToConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Starts with '{dto.ColumnName}'",
            dto.BlockDescription,
            dto.InsertAfterBlockId);

        // The created block's result is returned as is, with any 201, 404 or 422 coming from the
        // helper.
        return actionResult;
    }
}
