/*
 * Serves HTTP endpoints for six kinds of filter block: a PUT for activity-once, and a POST and PUT
 * pair each for first-cases, max-end-time, min-start-time, remove-zero-duration and
 * remove-single-event-cases. Each action converts its DTO with FilterMappers.ToConfiguration,
 * builds a text from the DTO's values, and passes these with the route ids to CreateTypedFilter
 * (POST) or ReplaceFilterConfiguration (PUT), returning that helper's result as is. POST actions
 * also pass the DTO's InsertAfterBlockId, while PUT actions pass the blockId from the route. A
 * filter kind uses the same route segment and type name strings in its POST and PUT.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Filters
{
	public partial class FiltersController : PublicApiControllerBase
	{
		/// <summary>
		/// The guid constraint on blockId means a segment that does not parse as a Guid does not
		/// match this route at all. The attributes list 409 Conflict for every PUT here but for no
		/// POST, and they only describe the responses for API metadata.
		/// </summary>
		[HttpPut("activity-once/{blockId:guid}")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityOnceDto>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterActivityOnceDto>>> UpdateActivityOnce(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromRoute] Guid blockId,
			[FromBody] FilterActivityOnceDto dto)
		{
			// The argument order is route ids, blockId, route segment, type name, mapped
			// configuration, raw DTO, title, generated text, description, and every PUT below
			// keeps it. The generated text quotes ActivityValue; for ActivityValue "Approve" it is
			// "Activity 'Approve' occurs once", and a null value leaves the quotes empty because
			// interpolation writes null as an empty string.
			return await ReplaceFilterConfiguration(
				tenantId,
				projectId,
				notebookId,
				blockId,
				"activity-once",
				"FilterActivityOnce",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"Activity '{dto.ActivityValue}' occurs once",
				dto.BlockDescription);
		}

		/// <summary>
		/// Creates a first-cases block; the attributes give 201 Created for success, where the PUT
		/// actions give 200 OK.
		/// </summary>
		[HttpPost("first-cases")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterFirstCasesDto>), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterFirstCasesDto>>> CreateFirstCases(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromBody] FilterFirstCasesDto dto)
		{
			// The argument order is route ids, route segment, type name, mapped configuration, raw
			// DTO, title, generated text, description, InsertAfterBlockId, and every POST below
			// keeps it. With NumberOfCases set to 10, the generated text is "First 10 cases".
			return await CreateTypedFilter(
				tenantId,
				projectId,
				notebookId,
				"first-cases",
				"FilterFirstCases",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"First {dto.NumberOfCases} cases",
				dto.BlockDescription,
				dto.InsertAfterBlockId);
		}

		/// <summary>
		/// Replaces the configuration of the first-cases block named by blockId; there is no insert
		/// position, because the block already exists.
		/// </summary>
		[HttpPut("first-cases/{blockId:guid}")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterFirstCasesDto>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterFirstCasesDto>>> UpdateFirstCases(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromRoute] Guid blockId,
			[FromBody] FilterFirstCasesDto dto)
		{
			// Builds the same "First N cases" text as the POST action, so a block gets the same
			// generated text whether it is created or replaced with equal values.
			return await ReplaceFilterConfiguration(
				tenantId,
				projectId,
				notebookId,
				blockId,
				"first-cases",
				"FilterFirstCases",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"First {dto.NumberOfCases} cases",
				dto.BlockDescription);
		}

		/// <summary>
		/// Creates a max-end-time block from a FilterMaxEndTimeDto.
		/// </summary>
		[HttpPost("max-end-time")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterMaxEndTimeDto>), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterMaxEndTimeDto>>> CreateMaxEndTime(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromBody] FilterMaxEndTimeDto dto)
		{
			// The "u" format specifier renders EndTime in the universal sortable pattern
			// yyyy-MM-dd HH:mm:ssZ, which gives text such as "Events before" followed by that
			// timestamp. The format does not depend on culture, so every server builds the same
			// text for the same value.
			return await CreateTypedFilter(
				tenantId,
				projectId,
				notebookId,
				"max-end-time",
				"FilterMaxEndTime",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"Events before {dto.EndTime:u}",
				dto.BlockDescription,
				dto.InsertAfterBlockId);
		}

		/// <summary>
		/// Replaces the settings of an existing max-end-time block; it uses the same route segment
		/// and type name as CreateMaxEndTime.
		/// </summary>
		[HttpPut("max-end-time/{blockId:guid}")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterMaxEndTimeDto>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterMaxEndTimeDto>>> UpdateMaxEndTime(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromRoute] Guid blockId,
			[FromBody] FilterMaxEndTimeDto dto)
		{
			// Uses the same "u" formatting of EndTime as the POST action, so the generated text
			// matches for equal values.
			return await ReplaceFilterConfiguration(
				tenantId,
				projectId,
				notebookId,
				blockId,
				"max-end-time",
				"FilterMaxEndTime",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"Events before {dto.EndTime:u}",
				dto.BlockDescription);
		}

		/// <summary>
		/// Creates a min-start-time block; this is the mirror of max-end-time, but it reads
		/// StartTime rather than EndTime.
		/// </summary>
		[HttpPost("min-start-time")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterMinStartTimeDto>), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterMinStartTimeDto>>> CreateMinStartTime(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromBody] FilterMinStartTimeDto dto)
		{
			// StartTime goes through the same "u" pattern as EndTime above, which gives "Events
			// after" followed by a yyyy-MM-dd HH:mm:ssZ timestamp.
			return await CreateTypedFilter(
				tenantId,
				projectId,
				notebookId,
				"min-start-time",
				"FilterMinStartTime",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"Events after {dto.StartTime:u}",
				dto.BlockDescription,
				dto.InsertAfterBlockId);
		}

		/// <summary>
		/// Replaces the settings of an existing min-start-time block named by the route's blockId.
		/// </summary>
		[HttpPut("min-start-time/{blockId:guid}")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterMinStartTimeDto>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterMinStartTimeDto>>> UpdateMinStartTime(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromRoute] Guid blockId,
			[FromBody] FilterMinStartTimeDto dto)
		{
			// Same generated text as CreateMinStartTime for the same StartTime.
			return await ReplaceFilterConfiguration(
				tenantId,
				projectId,
				notebookId,
				blockId,
				"min-start-time",
				"FilterMinStartTime",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				$"Events after {dto.StartTime:u}",
				dto.BlockDescription);
		}

		/// <summary>
		/// Unlike the value-carrying filters above, the remove-zero-duration endpoints list no 422
		/// response in their attributes.
		/// </summary>
		[HttpPost("remove-zero-duration")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveZeroDurationCasesDto>), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveZeroDurationCasesDto>>> CreateRemoveZeroDuration(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromBody] FilterRemoveZeroDurationCasesDto dto)
		{
			// A null body is replaced by a default instance, so the reads of BlockTitle,
			// BlockDescription and InsertAfterBlockId below do not throw NullReferenceException.
			// The default instance carries whatever those properties hold by default.
			dto ??= new FilterRemoveZeroDurationCasesDto();
			// The generated text is a fixed literal, because this filter has no value that can be
			// shown in it.
			return await CreateTypedFilter(
				tenantId,
				projectId,
				notebookId,
				"remove-zero-duration",
				"FilterRemoveZeroDurationCases",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				"Remove zero-duration cases",
				dto.BlockDescription,
				dto.InsertAfterBlockId);
		}

		/// <summary>
		/// Replaces an existing remove-zero-duration block; like its POST, it lists no 422
		/// response.
		/// </summary>
		[HttpPut("remove-zero-duration/{blockId:guid}")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveZeroDurationCasesDto>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveZeroDurationCasesDto>>> UpdateRemoveZeroDuration(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromRoute] Guid blockId,
			[FromBody] FilterRemoveZeroDurationCasesDto dto)
		{
			// Same null-body fallback as the POST, so an empty PUT body still reaches
			// ReplaceFilterConfiguration with a default DTO.
			dto ??= new FilterRemoveZeroDurationCasesDto();
			// Passes the same fixed literal text as CreateRemoveZeroDuration.
			return await ReplaceFilterConfiguration(
				tenantId,
				projectId,
				notebookId,
				blockId,
				"remove-zero-duration",
				"FilterRemoveZeroDurationCases",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				"Remove zero-duration cases",
				dto.BlockDescription);
		}

		/// <summary>
		/// Creates a remove-single-event-cases block; it has the same shape as the
		/// remove-zero-duration pair, and it also lists no 422 response.
		/// </summary>
		[HttpPost("remove-single-event-cases")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveSingleEventCasesDto>), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveSingleEventCasesDto>>> CreateRemoveSingleEventCases(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromBody] FilterRemoveSingleEventCasesDto dto)
		{
			// A null body becomes a default FilterRemoveSingleEventCasesDto before any property is
			// read.
			dto ??= new FilterRemoveSingleEventCasesDto();
			// The fixed text "Remove single-event cases" is passed because the DTO supplies no
			// value for the text.
			return await CreateTypedFilter(
				tenantId,
				projectId,
				notebookId,
				"remove-single-event-cases",
				"FilterRemoveSingleEventCases",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				"Remove single-event cases",
				dto.BlockDescription,
				dto.InsertAfterBlockId);
		}

		/// <summary>
		/// Replaces the configuration of an existing remove-single-event-cases block named by
		/// blockId.
		/// </summary>
		[HttpPut("remove-single-event-cases/{blockId:guid}")]
		[ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveSingleEventCasesDto>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveSingleEventCasesDto>>> UpdateRemoveSingleEventCases(
			[FromRoute] Guid tenantId,
			[FromRoute] Guid projectId,
			[FromRoute] Guid notebookId,
			[FromRoute] Guid blockId,
			[FromBody] FilterRemoveSingleEventCasesDto dto)
		{
			// Same null-body fallback as CreateRemoveSingleEventCases; without it, dto.BlockTitle
			// below would throw on an empty body.
			dto ??= new FilterRemoveSingleEventCasesDto();
			// Passes the same fixed literal text as the POST, so a create and a replace agree on
			// it.
			return await ReplaceFilterConfiguration(
				tenantId,
				projectId,
				notebookId,
				blockId,
				"remove-single-event-cases",
				"FilterRemoveSingleEventCases",
				FilterMappers.ToConfiguration(dto),
				dto,
				dto.BlockTitle,
				"Remove single-event cases",
				dto.BlockDescription);
		}
	}
}
