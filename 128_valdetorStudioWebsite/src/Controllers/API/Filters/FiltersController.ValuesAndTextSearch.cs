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
                "same-time-activities",
                "FilterSameTimeActivities",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Activities at same time",
                dto.BlockDescription);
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
                "event-attr-same-as-case-attr",
                "FilterEventAttributeSameAsCaseAttribute",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Event '{dto.EventColumnName}' matches case '{dto.CaseColumnName}'",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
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
                "event-attr-same-as-case-attr",
                "FilterEventAttributeSameAsCaseAttribute",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Event '{dto.EventColumnName}' matches case '{dto.CaseColumnName}'",
                dto.BlockDescription);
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
                "value-frequency",
                "FilterValueFrequency",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Value frequency on '{dto.ColumnName}' {dto.CompareMethod} {dto.CompareThreshold}{(dto.ThresholdType == global::valdetor.Engine.FilterAndCalculator.Filter.Frequency.ThresholdTypeEnum.Percent ? "%" : "")}",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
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
                "value-frequency",
                "FilterValueFrequency",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Value frequency on '" + dto.ColumnName + "'",
                dto.BlockDescription);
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
                "remove-date-outliers",
                "FilterRemoveDateOutliers",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Remove date outliers ({dto.Method})",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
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
                "remove-date-outliers",
                "FilterRemoveDateOutliers",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                $"Remove date outliers ({dto.Method})",
                dto.BlockDescription);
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
                "text-search",
                "FilterSuperText",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Full-text search '" + dto.SearchText + "'",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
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
                "text-search",
                "FilterSuperText",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Full-text search '" + dto.SearchText + "'",
                dto.BlockDescription);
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
                "debug",
                "FilterDebug",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Debug filter",
                dto.BlockDescription,
                dto.InsertAfterBlockId);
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
                "debug",
                "FilterDebug",
                FilterMappers.ToConfiguration(dto),
                dto,
                dto.BlockTitle,
                "Debug filter",
                dto.BlockDescription);
        }

    }
}
