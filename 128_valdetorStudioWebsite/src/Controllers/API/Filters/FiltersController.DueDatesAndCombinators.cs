/*
 * Provides HTTP endpoints that add and replace typed filter blocks in a notebook. There are six
 * kinds: event attribute (replace only), discount date, due date, past months, and the AND and OR
 * composites. Each action turns its request DTO into a configuration with
 * FilterMappers.ToConfiguration. It then passes that configuration, the DTO, the route ids, a
 * route segment, a type name, a generated label and the caller's title and description to
 * CreateTypedFilter (POST) or ReplaceFilterConfiguration (PUT), and returns that helper's result
 * unchanged. The actions hold no state and add no checks of their own, so a behaviour shared by
 * all of them has to be changed in those two helpers.
 */
using System.Net.Mime;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Filters
{
    public partial class FiltersController : PublicApiControllerBase
    {
        // === FilterEventAttribute ===

        /// <summary>
        /// Replaces the FilterEventAttribute block at <paramref name="blockId"/> with
        /// the supplied typed configuration. The block id is preserved; only the
        /// input values, title, and description are replaced. Returns 200 OK.
        /// </summary>
        [HttpPut("event-attribute/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributeDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributeDto>>> UpdateEventAttribute(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromRoute] System.Guid blockId,
            [FromBody] FilterEventAttributeDto dto)
        {
            // The ToConfiguration overload is chosen at compile time from the DTO's static type.
            // Mapping runs before the await, so an exception thrown by the mapper propagates
            // before ReplaceFilterConfiguration is called.
            var config = FilterMappers.ToConfiguration(dto);
            // "event-attribute" repeats this action's route segment and "FilterEventAttribute"
            // names the block kind, so renaming the route template alone leaves these out of step.
            // For example, EventColumnName "status" and EventValue "paid" give the label "Event
            // 'status' = paid". The column is quoted but the value is not, and a null in either
            // leaves that slot empty, because interpolation writes null as an empty string.
            var result = await ReplaceFilterConfiguration(
                tenantId, projectId, notebookId, blockId,
                "event-attribute",
                "FilterEventAttribute",
                config,
                dto,
                dto.BlockTitle,
                $"Event '{dto.EventColumnName}' = {dto.EventValue}",
                dto.BlockDescription);
            // The status code and body come from the helper's result. The ProducesResponseType
            // list above only describes responses for API metadata and does not enforce them;
            // UpdateEventAttribute is the only action in this class that lists 422.
            return result;
        }

        // === FilterDiscountDate ===

        /// <summary>
        /// Adds a FilterDiscountDate block to the notebook.
        /// </summary>
        [HttpPost("discount-date")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDiscountDateDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterDiscountDateDto>>> CreateDiscountDate(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromBody] FilterDiscountDateDto dto)
        {
            // The DTO's type selects the mapper overload, so each filter kind gets its own
            // conversion from the same method name. The mapped configuration and the original DTO
            // are both forwarded, so the helper receives the request in both forms.
            var config = FilterMappers.ToConfiguration(dto);
            // Unlike the replace calls, creation passes dto.InsertAfterBlockId as the last
            // argument, and it is the only positioning input these actions forward. The label puts
            // SearchType in brackets using its ToString text; a value that prints as "Before"
            // gives "Discount date (Before)".
            var result = await CreateTypedFilter(
                tenantId, projectId, notebookId,
                "discount-date",
                "FilterDiscountDate",
                config,
                dto,
                dto.BlockTitle,
                $"Discount date ({dto.SearchType})",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
            // The result is returned directly; 201 is the success status these create actions
            // advertise, compared with 200 for the replace actions.
            return result;
        }

        /// <summary>
        /// Replaces the FilterDiscountDate block at <paramref name="blockId"/> with a
        /// filter of the supplied search mode and value.
        /// </summary>
        /// <remarks>See <see cref="UpdateEventAttribute"/> for the full contract.</remarks>
        [HttpPut("discount-date/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDiscountDateDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterDiscountDateDto>>> UpdateDiscountDate(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromRoute] System.Guid blockId,
            [FromBody] FilterDiscountDateDto dto)
        {
            // Because blockId is constrained to guid in the template, a request whose segment is
            // not a GUID does not match this action, so it never reaches the mapper.
            var config = FilterMappers.ToConfiguration(dto);
            // The label is built exactly as in CreateDiscountDate, so replacing a block with the
            // same SearchType yields the same generated text. No insert position is passed here,
            // only blockId to identify the target.
            var result = await ReplaceFilterConfiguration(
                tenantId, projectId, notebookId, blockId,
                "discount-date",
                "FilterDiscountDate",
                config,
                dto,
                dto.BlockTitle,
                $"Discount date ({dto.SearchType})",
                dto.BlockDescription);
            // Whatever ReplaceFilterConfiguration produces, including its error results, reaches
            // the client without further handling here.
            return result;
        }

        // === FilterDueDate ===

        /// <summary>
        /// Adds a FilterDueDate block.
        /// </summary>
        [HttpPost("due-date")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDueDateDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterDueDateDto>>> CreateDueDate(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromBody] FilterDueDateDto dto)
        {
            // The mapping step is the same as for the other kinds. Only the overload chosen for
            // FilterDueDateDto differs, so any due-date-specific conversion lives in the mapper,
            // not in this action.
            var config = FilterMappers.ToConfiguration(dto);
            // "due-date" and "FilterDueDate" must stay matched to this action's route and block
            // kind, as for every pair in this class. The label format mirrors discount date, so a
            // SearchType printing as "After" gives "Due date (After)".
            var result = await CreateTypedFilter(
                tenantId, projectId, notebookId,
                "due-date",
                "FilterDueDate",
                config,
                dto,
                dto.BlockTitle,
                $"Due date ({dto.SearchType})",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
            // Returned untouched, so the 201 response and the shape of
            // FilterBlockResponseDto<FilterDueDateDto> are decided inside CreateTypedFilter.
            return result;
        }

        /// <summary>
        /// Replaces the FilterDueDate block at <paramref name="blockId"/> with a filter of
        /// the supplied search mode and value.
        /// </summary>
        /// <remarks>See <see cref="UpdateEventAttribute"/> for the full contract.</remarks>
        [HttpPut("due-date/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDueDateDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterDueDateDto>>> UpdateDueDate(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromRoute] System.Guid blockId,
            [FromBody] FilterDueDateDto dto)
        {
            // Converting the DTO before replacing keeps the PUT body the same shape as the POST
            // body for this kind. The same mapper therefore serves both routes.
            var config = FilterMappers.ToConfiguration(dto);
            // The arguments are the ones CreateDueDate passes, except that blockId is added after
            // the three route ids and InsertAfterBlockId is left out.
            var result = await ReplaceFilterConfiguration(
                tenantId, projectId, notebookId, blockId,
                "due-date",
                "FilterDueDate",
                config,
                dto,
                dto.BlockTitle,
                $"Due date ({dto.SearchType})",
                dto.BlockDescription);
            // No extra work happens after the replace. Any change to the response for due-date
            // updates therefore has to be made in the shared helper.
            return result;
        }

        // === FilterPastMonths ===

        /// <summary>
        /// Adds a FilterPastMonths block.
        /// </summary>
        [HttpPost("past-months")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterPastMonthsDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterPastMonthsDto>>> CreatePastMonths(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromBody] FilterPastMonthsDto dto)
        {
            // The mapper sees the raw NumberOfMonths value. This action does not check its range,
            // so zero or negative counts get only whatever handling the mapper or the helper
            // applies.
            var config = FilterMappers.ToConfiguration(dto);
            // The label inserts NumberOfMonths as written, so 6 gives "Past 6 months" and 1 gives
            // "Past 1 months", because the wording does not change for singular values.
            var result = await CreateTypedFilter(
                tenantId, projectId, notebookId,
                "past-months",
                "FilterPastMonths",
                config,
                dto,
                dto.BlockTitle,
                $"Past {dto.NumberOfMonths} months",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
            // The helper's result is passed straight back, so the 201 declared above holds only if
            // CreateTypedFilter produces it.
            return result;
        }

        /// <summary>
        /// Replaces the FilterPastMonths block at <paramref name="blockId"/>.
        /// </summary>
        /// <remarks>See <see cref="UpdateEventAttribute"/> for the full contract.</remarks>
        [HttpPut("past-months/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterPastMonthsDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterPastMonthsDto>>> UpdatePastMonths(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromRoute] System.Guid blockId,
            [FromBody] FilterPastMonthsDto dto)
        {
            // Same conversion as CreatePastMonths, so a body accepted on POST maps identically
            // when sent to this PUT route.
            var config = FilterMappers.ToConfiguration(dto);
            // The label is recomputed from the new NumberOfMonths on every replace. Changing 6 to
            // 12 therefore changes the generated text from "Past 6 months" to "Past 12 months".
            var result = await ReplaceFilterConfiguration(
                tenantId, projectId, notebookId, blockId,
                "past-months",
                "FilterPastMonths",
                config,
                dto,
                dto.BlockTitle,
                $"Past {dto.NumberOfMonths} months",
                dto.BlockDescription);
            // Returned as is. Like every replace action here, success is documented as 200 and a
            // 409 conflict is listed as a possible outcome.
            return result;
        }

        // === FilterAnd ===

        /// <summary>
        /// Adds a FilterAnd composite block.
        /// </summary>
        [HttpPost("and")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterAndDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterAndDto>>> CreateAnd(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromBody] FilterAndDto dto)
        {
            // For the composite, any child filters or other structure in FilterAndDto are
            // converted by the mapper. This action only forwards the result.
            var config = FilterMappers.ToConfiguration(dto);
            // No DTO field goes into the label, so every AND block gets the fixed text "AND
            // composite" whatever its contents, and only BlockTitle and BlockDescription tell two
            // such blocks apart.
            var result = await CreateTypedFilter(
                tenantId, projectId, notebookId,
                "and",
                "FilterAnd",
                config,
                dto,
                dto.BlockTitle,
                "AND composite",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
            // Returned directly, like the other create actions, with InsertAfterBlockId already
            // forwarded for positioning.
            return result;
        }

        /// <summary>
        /// Replaces the FilterAnd block at <paramref name="blockId"/>. The block id is
        /// preserved; only the configuration, title, and description are replaced.
        /// </summary>
        /// <remarks>See <see cref="UpdateEventAttribute"/> for the full contract.</remarks>
        [HttpPut("and/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterAndDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterAndDto>>> UpdateAnd(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromRoute] System.Guid blockId,
            [FromBody] FilterAndDto dto)
        {
            // The PUT body is mapped with the same overload as CreateAnd, so both routes accept
            // one composite shape.
            var config = FilterMappers.ToConfiguration(dto);
            // The fixed label means a replace never changes the generated text of an AND block.
            // Only the configuration, title and description passed here can differ.
            var result = await ReplaceFilterConfiguration(
                tenantId, projectId, notebookId, blockId,
                "and",
                "FilterAnd",
                config,
                dto,
                dto.BlockTitle,
                "AND composite",
                dto.BlockDescription);
            // The helper's outcome is returned unchanged, including any not-found or conflict
            // result it produces for blockId.
            return result;
        }

        // === FilterOr ===

        /// <summary>
        /// Adds a FilterOr composite block.
        /// </summary>
        [HttpPost("or")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterOrDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterOrDto>>> CreateOr(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromBody] FilterOrDto dto)
        {
            // FilterOrDto has its own overload, so the OR composite is converted separately from
            // AND even though both actions are otherwise identical.
            var config = FilterMappers.ToConfiguration(dto);
            // "or" and "FilterOr" distinguish this call from CreateAnd; swapping these literals
            // between the two actions would store the wrong kind under the other's route. The
            // label is the fixed text "OR composite".
            var result = await CreateTypedFilter(
                tenantId, projectId, notebookId,
                "or",
                "FilterOr",
                config,
                dto,
                dto.BlockTitle,
                "OR composite",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
            // Returned directly; positioning again comes only from dto.InsertAfterBlockId.
            return result;
        }

        /// <summary>
        /// Replaces the FilterOr block at <paramref name="blockId"/>. The block id is
        /// preserved; only the configuration, title, and description are replaced.
        /// </summary>
        /// <remarks>See <see cref="UpdateEventAttribute"/> for the full contract.</remarks>
        [HttpPut("or/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterOrDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterOrDto>>> UpdateOr(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid notebookId,
            [FromRoute] System.Guid blockId,
            [FromBody] FilterOrDto dto)
        {
            // Mapping the DTO before the await means a body the mapper rejects fails before
            // ReplaceFilterConfiguration is called.
            var config = FilterMappers.ToConfiguration(dto);
            // The arguments match UpdateAnd apart from the segment, type name and label, which
            // keeps the AND and OR replace paths in step.
            var result = await ReplaceFilterConfiguration(
                tenantId, projectId, notebookId, blockId,
                "or",
                "FilterOr",
                config,
                dto,
                dto.BlockTitle,
                "OR composite",
                dto.BlockDescription);
            // The result from the replace helper is the response, with no further handling in this
            // class.
            return result;
        }
    }
}
