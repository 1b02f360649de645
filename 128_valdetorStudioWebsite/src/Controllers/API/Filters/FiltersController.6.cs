namespace valdetor.Studio.Website.Controllers.API.Filters
{
    using System;
    using System.Threading.Tasks;
    using global::valdetor.Studio.Api.Controllers;
    using global::valdetor.Studio.Website.Controllers.API.Filters.Dto;
    using global::valdetor.Studio.Website.Controllers.API.Filters.Mapping;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;

    public partial class FiltersController : PublicApiControllerBase
    {
        /// <summary>
        /// Replaces a FilterSameTimeActivities filter and returns the persisted view.
        /// </summary>
        [HttpPut("same-time-activities/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSameTimeActivitiesDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSameTimeActivitiesDto>>> UpdateSameTimeActivities(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterSameTimeActivitiesDto dto)
        {
            dto ??= new FilterSameTimeActivitiesDto();
            return await ReplaceFilterConfiguration<FilterSameTimeActivitiesDto>(
                tenantId, projectId, notebookId, blockId,
                routeSegment: "same-time-activities",
                configurationType: "FilterSameTimeActivities",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: "Activities at same time",
                blockDescription: dto.BlockDescription);
        }

        /// <summary>
        /// Creates a FilterEventAttributeSameAsCaseAttribute filter and returns the persisted view.
        /// </summary>
        [HttpPost("event-attr-same-as-case-attr")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributeSameAsCaseAttributeDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributeSameAsCaseAttributeDto>>> CreateEventAttrSameAsCaseAttr(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterEventAttributeSameAsCaseAttributeDto dto)
        {
            return await CreateTypedFilter<FilterEventAttributeSameAsCaseAttributeDto>(
                tenantId, projectId, notebookId,
                routeSegment: "event-attr-same-as-case-attr",
                configurationType: "FilterEventAttributeSameAsCaseAttribute",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: $"Event '{dto.EventColumnName}' matches case '{dto.CaseColumnName}'",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a FilterEventAttributeSameAsCaseAttribute filter and returns the persisted view.
        /// </summary>
        [HttpPut("event-attr-same-as-case-attr/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributeSameAsCaseAttributeDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributeSameAsCaseAttributeDto>>> UpdateEventAttrSameAsCaseAttr(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterEventAttributeSameAsCaseAttributeDto dto)
        {
            return await ReplaceFilterConfiguration<FilterEventAttributeSameAsCaseAttributeDto>(
                tenantId, projectId, notebookId, blockId,
                routeSegment: "event-attr-same-as-case-attr",
                configurationType: "FilterEventAttributeSameAsCaseAttribute",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: $"Event '{dto.EventColumnName}' matches case '{dto.CaseColumnName}'",
                blockDescription: dto.BlockDescription);
        }

        /// <summary>
        /// Creates a FilterValueFrequency filter and returns the persisted view.
        /// </summary>
        [HttpPost("value-frequency")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterValueFrequencyDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterValueFrequencyDto>>> CreateValueFrequency(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterValueFrequencyDto dto)
        {
            return await CreateTypedFilter<FilterValueFrequencyDto>(
                tenantId, projectId, notebookId,
                routeSegment: "value-frequency",
                configurationType: "FilterValueFrequency",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: $"Value frequency on '{dto.ColumnName}' {dto.CompareMethod} {dto.CompareThreshold}{(dto.ThresholdType == global::valdetor.Engine.FilterAndCalculator.Filter.Frequency.ThresholdTypeEnum.Percent ? "%" : "")}",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a FilterValueFrequency filter and returns the persisted view.
        /// </summary>
        [HttpPut("value-frequency/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterValueFrequencyDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterValueFrequencyDto>>> UpdateValueFrequency(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterValueFrequencyDto dto)
        {
            return await ReplaceFilterConfiguration<FilterValueFrequencyDto>(
                tenantId, projectId, notebookId, blockId,
                routeSegment: "value-frequency",
                configurationType: "FilterValueFrequency",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: "Value frequency on '" + dto.ColumnName + "'",
                blockDescription: dto.BlockDescription);
        }

        /// <summary>
        /// Creates a FilterRemoveDateOutliers filter and returns the persisted view.
        /// </summary>
        [HttpPost("remove-date-outliers")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveDateOutliersDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveDateOutliersDto>>> CreateRemoveDateOutliers(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterRemoveDateOutliersDto dto)
        {
            dto ??= new FilterRemoveDateOutliersDto();
            return await CreateTypedFilter<FilterRemoveDateOutliersDto>(
                tenantId, projectId, notebookId,
                routeSegment: "remove-date-outliers",
                configurationType: "FilterRemoveDateOutliers",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: $"Remove date outliers ({dto.Method})",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a FilterRemoveDateOutliers filter and returns the persisted view.
        /// </summary>
        [HttpPut("remove-date-outliers/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterRemoveDateOutliersDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterRemoveDateOutliersDto>>> UpdateRemoveDateOutliers(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterRemoveDateOutliersDto dto)
        {
            dto ??= new FilterRemoveDateOutliersDto();
            return await ReplaceFilterConfiguration<FilterRemoveDateOutliersDto>(
                tenantId, projectId, notebookId, blockId,
                routeSegment: "remove-date-outliers",
                configurationType: "FilterRemoveDateOutliers",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: $"Remove date outliers ({dto.Method})",
                blockDescription: dto.BlockDescription);
        }

        /// <summary>
        /// Creates a FilterSuperText filter and returns the persisted view.
        /// </summary>
        [HttpPost("text-search")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSuperTextDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSuperTextDto>>> CreateTextSearch(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterSuperTextDto dto)
        {
            return await CreateTypedFilter<FilterSuperTextDto>(
                tenantId, projectId, notebookId,
                routeSegment: "text-search",
                configurationType: "FilterSuperText",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: "Full-text search '" + dto.SearchText + "'",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a FilterSuperText filter and returns the persisted view.
        /// </summary>
        [HttpPut("text-search/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSuperTextDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSuperTextDto>>> UpdateTextSearch(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterSuperTextDto dto)
        {
            return await ReplaceFilterConfiguration<FilterSuperTextDto>(
                tenantId, projectId, notebookId, blockId,
                routeSegment: "text-search",
                configurationType: "FilterSuperText",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: "Full-text search '" + dto.SearchText + "'",
                blockDescription: dto.BlockDescription);
        }

        /// <summary>
        /// Creates a FilterDebug filter and returns the persisted view.
        /// </summary>
        [HttpPost("debug")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDebugDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterDebugDto>>> CreateDebug(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterDebugDto dto)
        {
            dto ??= new FilterDebugDto();
            return await CreateTypedFilter<FilterDebugDto>(
                tenantId, projectId, notebookId,
                routeSegment: "debug",
                configurationType: "FilterDebug",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: "Debug filter",
                blockDescription: dto.BlockDescription,
                insertAfterBlockId: dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a FilterDebug filter and returns the persisted view.
        /// </summary>
        [HttpPut("debug/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterDebugDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterDebugDto>>> UpdateDebug(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterDebugDto dto)
        {
            dto ??= new FilterDebugDto();
            return await ReplaceFilterConfiguration<FilterDebugDto>(
                tenantId, projectId, notebookId, blockId,
                routeSegment: "debug",
                configurationType: "FilterDebug",
                configurationJson: FilterMappers.ToConfiguration(dto),
                response: dto,
                blockTitle: dto.BlockTitle,
                blockBaseTitle: "Debug filter",
                blockDescription: dto.BlockDescription);
        }

    }
}
