using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Calculators;

/// <summary>
/// API controller for creating and updating calculator blocks on a notebook.
/// </summary>
public partial class CalculatorsController : PublicApiControllerBase
{
	/// <summary>
	/// Updates an existing Case Frequency By Last Event calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook containing the block.</param>
	/// <param name="blockId">The id of the block to update.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a config save. Defaults to false.</param>
	/// <returns>The Case Frequency By Last Event calculator block.</returns>
	[HttpPut("case-frequency-by-last-event/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseFrequencyByLastEventDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<CaseFrequencyByLastEventDto>>> UpdateCaseFrequencyByLastEvent(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] CaseFrequencyByLastEventDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Unlike the day, duration and period endpoints, this one reads the body without a null
		// fallback, so the body must be present. The derived title and the column check both
		// depend on the event column name, so a missing body cannot be given defaults here.
		var blockTitle = dto.BlockTitle;
		var blockDescription = dto.BlockDescription;
		// The default title is passed alongside the caller's title rather than replacing it. With
		// an event column named "Activity", the derived title is "Case Frequency by Last
		// Activity".
		var derivedTitle = $"Case Frequency by Last {dto.EventColumnName}";
		// The route segment and the block type name are passed together and must stay paired for
		// each calculator kind; the update endpoint for a kind uses the same pair as its create
		// endpoint. The last argument hands over the column under its JSON field name
		// "eventColumnName", so any problem with it can be reported against that request field.
		return ReplaceCalculatorConfiguration<CaseFrequencyByLastEventDto>(
			tenantId,
			projectId,
			notebookId,
			blockId,
			"case-frequency-by-last-event",
			"CalculatorCaseFrequencyByLastEvent",
			CalculatorMappers.ToCaseFrequencyByLastEventConfiguration(dto),
			dto,
			blockTitle,
			derivedTitle,
			blockDescription,
			skipExecute,
			CollectFreqColumn("eventColumnName", dto.EventColumnName));
	}

	/// <summary>
	/// Creates a new Ends With Frequency calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook to add the block to.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a block create or config update. Defaults to false.</param>
	/// <returns>The new Ends With Frequency calculator block.</returns>
	[HttpPost("ends-with-frequency")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<EndsWithFrequencyDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<EndsWithFrequencyDto>>> CreateEndsWithFrequency(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] EndsWithFrequencyDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// This endpoint reads the body directly with no null fallback, so the body must be
		// present. The column name drives both the derived title and the column check passed last.
		var blockTitle = dto.BlockTitle;
		var blockDescription = dto.BlockDescription;
		// The derived title must match the one built by the update endpoint. For example, a column
		// named "Activity" gives "Ends With Frequency on Activity".
		var derivedTitle = $"Ends With Frequency on {dto.ColumnName}";
		// The block is placed after the block named by InsertAfterBlockId, which is read from the
		// body. The column is passed under the JSON field name "columnName", so any problem with
		// it is reported against that request field.
		return CreateTypedCalculator<EndsWithFrequencyDto>(
			tenantId,
			projectId,
			notebookId,
			"ends-with-frequency",
			"CalculatorEndsWithFrequency",
			CalculatorMappers.ToEndsWithFrequencyConfiguration(dto),
			dto,
			blockTitle,
			derivedTitle,
			blockDescription,
			dto.InsertAfterBlockId,
			skipExecute,
			CollectFreqColumn("columnName", dto.ColumnName));
	}

	/// <summary>
	/// Updates an existing Ends With Frequency calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook containing the block.</param>
	/// <param name="blockId">The id of the block to update.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a config save. Defaults to false.</param>
	/// <returns>The Ends With Frequency calculator block.</returns>
	[HttpPut("ends-with-frequency/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<EndsWithFrequencyDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<EndsWithFrequencyDto>>> UpdateEndsWithFrequency(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] EndsWithFrequencyDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// This endpoint reads the body directly with no null fallback, so the body must be
		// present, just as for the create endpoint.
		var blockTitle = dto.BlockTitle;
		var blockDescription = dto.BlockDescription;
		// Kept identical to the create endpoint so a block that is created and later updated with
		// the same column keeps the same derived title.
		var derivedTitle = $"Ends With Frequency on {dto.ColumnName}";
		return ReplaceCalculatorConfiguration<EndsWithFrequencyDto>(
			tenantId,
			projectId,
			notebookId,
			blockId,
			"ends-with-frequency",
			"CalculatorEndsWithFrequency",
			CalculatorMappers.ToEndsWithFrequencyConfiguration(dto),
			dto,
			blockTitle,
			derivedTitle,
			blockDescription,
			skipExecute,
			CollectFreqColumn("columnName", dto.ColumnName));
	}

	/// <summary>
	/// Creates a new Starts With Frequency calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook to add the block to.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a block create or config update. Defaults to false.</param>
	/// <returns>The new Starts With Frequency calculator block.</returns>
	[HttpPost("starts-with-frequency")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<StartsWithFrequencyDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<StartsWithFrequencyDto>>> CreateStartsWithFrequency(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] StartsWithFrequencyDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// This endpoint reads the body directly with no null fallback, so the body must be
		// present. The column name drives both the derived title and the column check passed last.
		var blockTitle = dto.BlockTitle;
		var blockDescription = dto.BlockDescription;
		// For example, a column named "Activity" gives "Starts With Frequency on Activity". This
		// must stay in step with the update endpoint so both derive the same title.
		var derivedTitle = $"Starts With Frequency on {dto.ColumnName}";
		// The column is passed under the JSON field name "columnName", so any problem with it is
		// reported against that request field.
		return CreateTypedCalculator<StartsWithFrequencyDto>(
			tenantId,
			projectId,
			notebookId,
			"starts-with-frequency",
			"CalculatorStartsWithFrequency",
			CalculatorMappers.ToStartsWithFrequencyConfiguration(dto),
			dto,
			blockTitle,
			derivedTitle,
			blockDescription,
			dto.InsertAfterBlockId,
			skipExecute,
			CollectFreqColumn("columnName", dto.ColumnName));
	}

	/// <summary>
	/// Updates an existing Starts With Frequency calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook containing the block.</param>
	/// <param name="blockId">The id of the block to update.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a config save. Defaults to false.</param>
	/// <returns>The Starts With Frequency calculator block.</returns>
	[HttpPut("starts-with-frequency/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<StartsWithFrequencyDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(CalculatorValidationProblemDto), 422)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<StartsWithFrequencyDto>>> UpdateStartsWithFrequency(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] StartsWithFrequencyDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// The body is read directly with no null fallback, so the body must be present, the same
		// as for the create endpoint.
		var blockTitle = dto.BlockTitle;
		var blockDescription = dto.BlockDescription;
		var derivedTitle = $"Starts With Frequency on {dto.ColumnName}";
		return ReplaceCalculatorConfiguration<StartsWithFrequencyDto>(
			tenantId,
			projectId,
			notebookId,
			blockId,
			"starts-with-frequency",
			"CalculatorStartsWithFrequency",
			CalculatorMappers.ToStartsWithFrequencyConfiguration(dto),
			dto,
			blockTitle,
			derivedTitle,
			blockDescription,
			skipExecute,
			CollectFreqColumn("columnName", dto.ColumnName));
	}

	/// <summary>
	/// Creates a new Event Frequency By Day calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook to add the block to.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a block create or config update. Defaults to false.</param>
	/// <returns>The new Event Frequency By Day calculator block.</returns>
	[HttpPost("event-frequency-by-day")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<EventFrequencyByDayDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<EventFrequencyByDayDto>>> CreateEventFrequencyByDay(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] EventFrequencyByDayDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// A missing body falls back to a default-constructed settings object, so the mapper and
		// the title, description and insert-after reads below never see null. This calculator
		// needs no column, so an empty body is a usable request and the block is created with the
		// default settings.
		var effective = dto ?? new EventFrequencyByDayDto();
		const string derivedTitle = "Event Frequency by Day";
		// The block type name and route segment are passed as a pair. No column is checked here,
		// so null is passed as the last argument.
		return CreateTypedCalculator<EventFrequencyByDayDto>(
			tenantId,
			projectId,
			notebookId,
			"event-frequency-by-day",
			"CalculatorEventFrequencyByDay",
			CalculatorMappers.ToEventFrequencyByDayConfiguration(effective),
			effective,
			effective.BlockTitle,
			derivedTitle,
			effective.BlockDescription,
			effective.InsertAfterBlockId,
			skipExecute,
			null);
	}

	/// <summary>
	/// Updates an existing Event Frequency By Day calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook containing the block.</param>
	/// <param name="blockId">The id of the block to update.</param>
	/// <param name="dto">The calculator settings and optional execution controls.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a config save. Defaults to false.</param>
	/// <returns>The Event Frequency By Day calculator block.</returns>
	[HttpPut("event-frequency-by-day/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<EventFrequencyByDayDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<EventFrequencyByDayDto>>> UpdateEventFrequencyByDay(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] EventFrequencyByDayDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Same null fallback as the create endpoint: an empty body replaces the stored
		// configuration with the defaults of a new settings object rather than failing on a null
		// dereference.
		var effective = dto ?? new EventFrequencyByDayDto();
		const string derivedTitle = "Event Frequency by Day";
		return ReplaceCalculatorConfiguration<EventFrequencyByDayDto>(
			tenantId,
			projectId,
			notebookId,
			blockId,
			"event-frequency-by-day",
			"CalculatorEventFrequencyByDay",
			CalculatorMappers.ToEventFrequencyByDayConfiguration(effective),
			effective,
			effective.BlockTitle,
			derivedTitle,
			effective.BlockDescription,
			skipExecute,
			null);
	}

	/// <summary>
	/// Creates a new Case Durations calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook to add the block to.</param>
	/// <param name="dto">The calculator settings.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a block create or config update. Defaults to false.</param>
	/// <returns>The new Case Durations calculator block.</returns>
	[HttpPost("case-durations")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseDurationsDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<CaseDurationsDto>>> CreateCaseDurations(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] CaseDurationsDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// An empty body becomes a default-constructed settings object so the mapper and the
		// property reads below always receive an instance; the block is then created with the
		// default settings.
		var effective = dto ?? new CaseDurationsDto();
		const string derivedTitle = "Case Durations";
		return CreateTypedCalculator<CaseDurationsDto>(
			tenantId,
			projectId,
			notebookId,
			"case-durations",
			"CalculatorCaseDurations",
			CalculatorMappers.ToCaseDurationsConfiguration(effective),
			effective,
			effective.BlockTitle,
			derivedTitle,
			effective.BlockDescription,
			effective.InsertAfterBlockId,
			skipExecute,
			null);
	}

	/// <summary>
	/// Updates an existing Case Durations calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook containing the block.</param>
	/// <param name="blockId">The id of the block to update.</param>
	/// <param name="dto">The calculator settings.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a config save. Defaults to false.</param>
	/// <returns>The Case Durations calculator block.</returns>
	[HttpPut("case-durations/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseDurationsDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<CaseDurationsDto>>> UpdateCaseDurations(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] CaseDurationsDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Null falls back to a default settings object, so an empty update body resets the block's
		// configuration to the defaults instead of failing on a null dereference.
		var effective = dto ?? new CaseDurationsDto();
		const string derivedTitle = "Case Durations";
		return ReplaceCalculatorConfiguration<CaseDurationsDto>(
			tenantId,
			projectId,
			notebookId,
			blockId,
			"case-durations",
			"CalculatorCaseDurations",
			CalculatorMappers.ToCaseDurationsConfiguration(effective),
			effective,
			effective.BlockTitle,
			derivedTitle,
			effective.BlockDescription,
			skipExecute,
			null);
	}

	/// <summary>
	/// Creates a new Activity Count By Period calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook to add the block to.</param>
	/// <param name="dto">The calculator settings.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a block create or config update. Defaults to false.</param>
	/// <returns>The new Activity Count By Period calculator block.</returns>
	[HttpPost("activity-count-by-period")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<ActivityCountByPeriodDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<ActivityCountByPeriodDto>>> CreateActivityCountByPeriod(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] ActivityCountByPeriodDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Falls back to a default settings object when the body is empty. The title derived on the
		// next line then uses whatever the default time span type is on a new settings object.
		var effective = dto ?? new ActivityCountByPeriodDto();
		// The default title follows the chosen time span type, so changing that setting changes
		// the derived title as well. With an empty body the default value of the property is used.
		var derivedTitle = $"Activity Count by {effective.TimeSpanDurationType}";
		return CreateTypedCalculator<ActivityCountByPeriodDto>(
			tenantId,
			projectId,
			notebookId,
			"activity-count-by-period",
			"CalculatorActivityCountByPeriod",
			CalculatorMappers.ToActivityCountByPeriodConfiguration(effective),
			effective,
			effective.BlockTitle,
			derivedTitle,
			effective.BlockDescription,
			effective.InsertAfterBlockId,
			skipExecute,
			null);
	}

	/// <summary>
	/// Updates an existing Activity Count By Period calculator block on a notebook.
	/// </summary>
	/// <param name="tenantId">The id of the tenant.</param>
	/// <param name="projectId">The id of the project.</param>
	/// <param name="notebookId">The id of the notebook containing the block.</param>
	/// <param name="blockId">The id of the block to update.</param>
	/// <param name="dto">The calculator settings.</param>
	/// <param name="skipExecute">When true, skips the automatic block execution that normally follows a config save. Defaults to false.</param>
	/// <returns>The Activity Count By Period calculator block.</returns>
	[HttpPut("activity-count-by-period/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<ActivityCountByPeriodDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<ActivityCountByPeriodDto>>> UpdateActivityCountByPeriod(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] ActivityCountByPeriodDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Same null fallback as the create endpoint, so an empty update body resets the
		// configuration to the defaults and the derived title to the default time span type.
		var effective = dto ?? new ActivityCountByPeriodDto();
		// Kept identical to the create endpoint so a block created and later updated with the same
		// settings derives the same default title.
		var derivedTitle = $"Activity Count by {effective.TimeSpanDurationType}";
		return ReplaceCalculatorConfiguration<ActivityCountByPeriodDto>(
			tenantId,
			projectId,
			notebookId,
			blockId,
			"activity-count-by-period",
			"CalculatorActivityCountByPeriod",
			CalculatorMappers.ToActivityCountByPeriodConfiguration(effective),
			effective,
			effective.BlockTitle,
			derivedTitle,
			effective.BlockDescription,
			skipExecute,
			null);
	}
}
