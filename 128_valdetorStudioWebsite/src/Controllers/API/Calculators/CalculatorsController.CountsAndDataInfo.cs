/*
 * Adds POST (create) and PUT (replace) endpoints for six notebook calculator blocks: case count,
 * event count, last extraction date time, activity info, column info and data information. Every
 * endpoint follows the same path. A null body becomes a default DTO, `Mapping.CalculatorMappers`
 * turns it into a configuration, and the result goes to the shared `CreateTypedCalculator` or
 * `ReplaceCalculatorConfiguration` helper. Along with it go the route segment, the engine
 * calculator type name, a fixed display label and the `skipExecute` flag. Two static helpers build
 * (parameter name, value, required) tuples that describe the columns a calculator reads.
 */
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;

namespace valdetor.Studio.Website.Controllers.API.Calculators;

public partial class CalculatorsController : PublicApiControllerBase
{
	/// <summary>
	/// Builds column descriptors from the explicitly listed input columns. When `AutoInput` is true
	/// or `InputColumnNames` is null, it returns an empty array. For example, `AutoInput` false
	/// with names `["a","b"]` yields `("inputColumnNames[0]","a",false)` and
	/// `("inputColumnNames[1]","b",false)`, so each entry's parameter name carries its array index.
	/// </summary>
	private static (string ParameterName, string Value, bool IsRequired)[] CollectCausalAnalysisColumns(CausalAnalysisDto dto)
	{
		var columns = new List<(string ParameterName, string Value, bool IsRequired)>();

		// Explicit names count only when automatic input is off. The null check keeps the loop
		// from dereferencing a missing array.
		if (!dto.AutoInput && dto.InputColumnNames != null)
		{
			for (var i = 0; i < dto.InputColumnNames.Length; i++)
				columns.Add(($"inputColumnNames[{i}]", dto.InputColumnNames[i], false));
		}

		// Every entry is marked not required, so no listed input column is treated as mandatory
		// here.
		return columns.ToArray();
	}

	#region Case Count

	/// <summary>
	/// Creates a case count block in the notebook named by the route's tenant, project and notebook
	/// ids. On success it documents 201. The `skipExecute` query flag defaults to false and is
	/// passed through unchanged.
	/// </summary>
	[HttpPost("case-count")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseCountDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<CaseCountDto>>> CreateCaseCount(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] CaseCountDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// A missing JSON body falls back to a default-constructed DTO. The mapper and the
		// `BlockTitle`, `BlockDescription` and `InsertAfterBlockId` reads therefore never
		// dereference null, and the DTO defaults decide the configuration.
		var request = dto ?? new CaseCountDto();
		// The configuration is mapped before the helper is called, so an exception from the mapper
		// surfaces here. Arguments in order: route ids, route segment, engine type name, mapped
		// configuration, raw request, user title, fixed label, description, insert position and
		// `skipExecute`.
		return CreateTypedCalculator(
			tenantId, projectId, notebookId,
			"case-count",
			"CalculatorCaseCount",
			Mapping.CalculatorMappers.ToCaseCountConfiguration(request),
			request,
			request.BlockTitle,
			"Case Count",
			request.BlockDescription,
			request.InsertAfterBlockId,
			skipExecute);
	}

	/// <summary>
	/// Replaces an existing block's configuration. The `:guid` constraint means a non-GUID
	/// `blockId` does not match this route at all. Unlike create, it documents 200 on success and
	/// 409 as a possible outcome.
	/// </summary>
	[HttpPut("case-count/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseCountDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<CaseCountDto>>> UpdateCaseCount(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] CaseCountDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Same null-body fallback as create, so an empty PUT sends the DTO defaults as the new
		// configuration.
		var request = dto ?? new CaseCountDto();
		// `InsertAfterBlockId` is not forwarded on update, so any value in the body is ignored by
		// this endpoint.
		return ReplaceCalculatorConfiguration(
			tenantId, projectId, notebookId, blockId,
			"case-count",
			"CalculatorCaseCount",
			Mapping.CalculatorMappers.ToCaseCountConfiguration(request),
			request,
			request.BlockTitle,
			"Case Count",
			request.BlockDescription,
			skipExecute);
	}

	#endregion

	#region Event Count

	/// <summary>
	/// Event count creation uses the same pattern as case count, with `"event-count"` as the
	/// segment and `"CalculatorEventCount"` as the engine name.
	/// </summary>
	[HttpPost("event-count")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<EventCountDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<EventCountDto>>> CreateEventCount(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] EventCountDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Null body is replaced by a default DTO before mapping, as in every endpoint here.
		var request = dto ?? new EventCountDto();
		// The engine type name is a string literal here. The compiler therefore does not check it
		// against any class, unlike the `typeof(...).Name` form used further down.
		return CreateTypedCalculator(
			tenantId, projectId, notebookId,
			"event-count",
			"CalculatorEventCount",
			Mapping.CalculatorMappers.ToEventCountConfiguration(request),
			request,
			request.BlockTitle,
			"Event Count",
			request.BlockDescription,
			request.InsertAfterBlockId,
			skipExecute);
	}

	/// <summary>
	/// Replaces an event count block's configuration; `blockId` must be a GUID for the route to
	/// match.
	/// </summary>
	[HttpPut("event-count/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<EventCountDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<EventCountDto>>> UpdateEventCount(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] EventCountDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new EventCountDto();
		// The segment, engine name and label must stay identical to the create call so both
		// endpoints address the same kind of block.
		return ReplaceCalculatorConfiguration(
			tenantId, projectId, notebookId, blockId,
			"event-count",
			"CalculatorEventCount",
			Mapping.CalculatorMappers.ToEventCountConfiguration(request),
			request,
			request.BlockTitle,
			"Event Count",
			request.BlockDescription,
			skipExecute);
	}

	#endregion

	#region Last Extraction Date Time

	/// <summary>
	/// Creates a last extraction date time block; the segment, engine name and label are all string
	/// literals.
	/// </summary>
	[HttpPost("last-extraction-date-time")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<LastExtractionDateTimeDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<LastExtractionDateTimeDto>>> CreateLastExtractionDateTime(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] LastExtractionDateTimeDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// Default DTO on a null body keeps the mapper call and property reads free of null
		// dereferences.
		var request = dto ?? new LastExtractionDateTimeDto();
		return CreateTypedCalculator(
			tenantId, projectId, notebookId,
			"last-extraction-date-time",
			"CalculatorLastExtractionDateTime",
			Mapping.CalculatorMappers.ToLastExtractionDateTimeConfiguration(request),
			request,
			request.BlockTitle,
			"Last Extraction Date Time",
			request.BlockDescription,
			request.InsertAfterBlockId,
			skipExecute);
	}

	/// <summary>
	/// Replace counterpart of the last extraction date time create endpoint; the insert position is
	/// not forwarded.
	/// </summary>
	[HttpPut("last-extraction-date-time/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<LastExtractionDateTimeDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<LastExtractionDateTimeDto>>> UpdateLastExtractionDateTime(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] LastExtractionDateTimeDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new LastExtractionDateTimeDto();
		return ReplaceCalculatorConfiguration(
			tenantId, projectId, notebookId, blockId,
			"last-extraction-date-time",
			"CalculatorLastExtractionDateTime",
			Mapping.CalculatorMappers.ToLastExtractionDateTimeConfiguration(request),
			request,
			request.BlockTitle,
			"Last Extraction Date Time",
			request.BlockDescription,
			skipExecute);
	}

	#endregion

	#region Activity Info

	/// <summary>
	/// Creates an activity info block.
	/// </summary>
	[HttpPost("activity-info")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<ActivityInfoDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<ActivityInfoDto>>> CreateActivityInfo(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] ActivityInfoDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new ActivityInfoDto();
		return CreateTypedCalculator(
			tenantId, projectId, notebookId,
			"activity-info",
			typeof(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorActivityInfo).Name,
			Mapping.CalculatorMappers.ToActivityInfoConfiguration(request),
			request,
			request.BlockTitle,
			"Activity Info",
			request.BlockDescription,
			request.InsertAfterBlockId,
			skipExecute);
	}

	/// <summary>
	/// Replaces an activity info block; it must pass the same type name as create.
	/// </summary>
	[HttpPut("activity-info/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<ActivityInfoDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<ActivityInfoDto>>> UpdateActivityInfo(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] ActivityInfoDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new ActivityInfoDto();
		return ReplaceCalculatorConfiguration(
			tenantId, projectId, notebookId, blockId,
			"activity-info",
			typeof(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorActivityInfo).Name,
			Mapping.CalculatorMappers.ToActivityInfoConfiguration(request),
			request,
			request.BlockTitle,
			"Activity Info",
			request.BlockDescription,
			skipExecute);
	}

	#endregion

	#region Column Info

	/// <summary>
	/// Creates a column info block.
	/// </summary>
	[HttpPost("column-info")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<ColumnInfoDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<ColumnInfoDto>>> CreateColumnInfo(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] ColumnInfoDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new ColumnInfoDto();
		return CreateTypedCalculator(
			tenantId, projectId, notebookId,
			"column-info",
			typeof(valdetor.Engine.FilterAndCalculator.Calculator.Info.CalculatorColumnInfo).Name,
			Mapping.CalculatorMappers.ToColumnInfoConfiguration(request),
			request,
			request.BlockTitle,
			"Column Info",
			request.BlockDescription,
			request.InsertAfterBlockId,
			skipExecute);
	}

	/// <summary>
	/// Replaces a column info block with the same segment, type name and label as create.
	/// </summary>
	[HttpPut("column-info/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<ColumnInfoDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<ColumnInfoDto>>> UpdateColumnInfo(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] ColumnInfoDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new ColumnInfoDto();
		return ReplaceCalculatorConfiguration(
			tenantId, projectId, notebookId, blockId,
			"column-info",
			typeof(valdetor.Engine.FilterAndCalculator.Calculator.Info.CalculatorColumnInfo).Name,
			Mapping.CalculatorMappers.ToColumnInfoConfiguration(request),
			request,
			request.BlockTitle,
			"Column Info",
			request.BlockDescription,
			skipExecute);
	}

	#endregion

	#region Data Information

	/// <summary>
	/// Creates a data information block.
	/// </summary>
	[HttpPost("data-information")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<DataInformationDto>), 201)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<DataInformationDto>>> CreateDataInformation(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromBody] DataInformationDto dto,
		[FromQuery] bool skipExecute = false)
	{
		var request = dto ?? new DataInformationDto();
		return CreateTypedCalculator(
			tenantId, projectId, notebookId,
			"data-information",
			typeof(valdetor.Engine.FilterAndCalculator.Calculators.Info.CalculatorDataInformation).Name,
			Mapping.CalculatorMappers.ToDataInformationConfiguration(request),
			request,
			request.BlockTitle,
			"Data Information",
			request.BlockDescription,
			request.InsertAfterBlockId,
			skipExecute);
	}

	/// <summary>
	/// Replaces a data information block; non-GUID block ids fail route matching before this method
	/// runs.
	/// </summary>
	[HttpPut("data-information/{blockId:guid}")]
	[ProducesResponseType(typeof(CalculatorBlockResponseDto<DataInformationDto>), 200)]
	[ProducesResponseType(typeof(ValidationProblemDetails), 400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(typeof(ProblemDetails), 404)]
	[ProducesResponseType(typeof(ProblemDetails), 409)]
	[ProducesResponseType(typeof(ProblemDetails), 500)]
	public Task<ActionResult<CalculatorBlockResponseDto<DataInformationDto>>> UpdateDataInformation(
		[FromRoute] Guid tenantId,
		[FromRoute] Guid projectId,
		[FromRoute] Guid notebookId,
		[FromRoute] Guid blockId,
		[FromBody] DataInformationDto dto,
		[FromQuery] bool skipExecute = false)
	{
		// An empty body resets the block to the DTO's default configuration instead of failing on
		// null.
		var request = dto ?? new DataInformationDto();
		return ReplaceCalculatorConfiguration(
			tenantId, projectId, notebookId, blockId,
			"data-information",
			typeof(valdetor.Engine.FilterAndCalculator.Calculators.Info.CalculatorDataInformation).Name,
			Mapping.CalculatorMappers.ToDataInformationConfiguration(request),
			request,
			request.BlockTitle,
			"Data Information",
			request.BlockDescription,
			skipExecute);
	}

	#endregion

	/// <summary>
	/// Returns a single descriptor for one attribute column, under the fixed parameter name
	/// `"attributeColumnName"` and marked required. A null `columnName` is stored as-is, without
	/// any check.
	/// </summary>
	private static (string ParameterName, string Value, bool IsRequired)[] CollectAttributeColumn(string columnName) =>
		new[] { ("attributeColumnName", columnName, true) };
}
