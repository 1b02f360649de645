/*
 * Exposes HTTP create and replace endpoints for several notebook filter kinds, each a thin adapter
 * that maps its request DTO to a configuration and hands everything to the shared helpers
 * CreateTypedFilter and ReplaceFilterConfiguration. A POST passes the tenant, project and notebook
 * ids, a route slug, a type-name string, the mapped configuration, the raw DTO, the DTO's title
 * and description, a generated label and the DTO's InsertAfterBlockId. A PUT passes the same set
 * plus the target blockId, without InsertAfterBlockId. The actions keep no state and contain no
 * branching, and the response-type attributes only describe outcomes for API metadata.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Website.Controllers.API.Filters.Dto;
using valdetor.Studio.Website.Controllers.API.Filters.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Filters
{
    public partial class FiltersController : valdetor.Studio.Api.Controllers.PublicApiControllerBase
    {
        #region Selected variant

        /// <summary>
        /// The route template adds only the slug, so tenantId, projectId and notebookId below are
        /// bound from route values outside this template. The attributes list 201 for a successful
        /// create and describe the API; they perform no checks.
        /// </summary>
        [HttpPost("selected-variant")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSelectedVariantDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSelectedVariantDto>>> CreateSelectedVariant(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterSelectedVariantDto dto)
        {
            // Arguments are evaluated left to right before CreateTypedFilter starts, so
            // FilterMappers.ToConfiguration(dto) runs on every request that reaches this action.
            // The slug matches the HttpPost template above, and "Selected variant" is the only
            // generated label in this file built without DTO values.
            return await CreateTypedFilter(tenantId, projectId, notebookId, "selected-variant", "FilterSelectedVariant",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                "Selected variant", dto.BlockDescription, dto.InsertAfterBlockId);
        }

        /// <summary>
        /// The :guid constraint makes routing skip this action for a non-GUID segment, so such a
        /// request never binds blockId. Unlike the POST, the metadata adds 409 Conflict and lists
        /// 200 rather than 201.
        /// </summary>
        [HttpPut("selected-variant/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterSelectedVariantDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterSelectedVariantDto>>> UpdateSelectedVariant(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterSelectedVariantDto dto)
        {
            // Uses the same slug, type name and label as the create action so both address the
            // same filter kind. InsertAfterBlockId is not forwarded, so block position is not part
            // of what this action passes on.
            return await ReplaceFilterConfiguration(tenantId, projectId, notebookId, blockId,
                "selected-variant", "FilterSelectedVariant",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                "Selected variant", dto.BlockDescription);
        }

        #endregion

        #region Activity loops

        /// <summary>
        /// Same create shape as the selected-variant POST; only the slug, type name, DTO type and
        /// label differ.
        /// </summary>
        [HttpPost("activity-loops")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityLoopsDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterActivityLoopsDto>>> CreateActivityLoops(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterActivityLoopsDto dto)
        {
            // The label interpolates DeduplicationMethod through its string formatting. For
            // example, a value that formats as "First" gives Activity loops (First), and a null
            // value formats as empty, giving Activity loops ().
            return await CreateTypedFilter(tenantId, projectId, notebookId, "activity-loops", "FilterActivityLoops",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Activity loops ({dto.DeduplicationMethod})", dto.BlockDescription, dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces an existing activity-loops block identified by blockId. The route constraint
        /// and response metadata mirror the other PUT actions.
        /// </summary>
        [HttpPut("activity-loops/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterActivityLoopsDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterActivityLoopsDto>>> UpdateActivityLoops(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterActivityLoopsDto dto)
        {
            // The label is rebuilt from the incoming DTO, so it follows the new
            // DeduplicationMethod; nothing stored on the block is read here.
            return await ReplaceFilterConfiguration(tenantId, projectId, notebookId, blockId,
                "activity-loops", "FilterActivityLoops",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Activity loops ({dto.DeduplicationMethod})", dto.BlockDescription);
        }

        #endregion

        #region Event attribute contain

        /// <summary>
        /// Create endpoint for a filter keyed on an event column and a search text, both of which
        /// feed the generated label below.
        /// </summary>
        [HttpPost("event-attribute-contain")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributeContainDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributeContainDto>>> CreateEventAttributeContain(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterEventAttributeContainDto dto)
        {
            // Example: EventColumnName "Status" and SearchForText "approved" yield Event 'Status'
            // contains 'approved'. The single quotes are literal, and a null field renders as
            // empty, as in Event '' contains 'approved'.
            return await CreateTypedFilter(tenantId, projectId, notebookId, "event-attribute-contain", "FilterEventAttributeContain",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Event '{dto.EventColumnName}' contains '{dto.SearchForText}'", dto.BlockDescription, dto.InsertAfterBlockId);
        }

        /// <summary>
        /// PUT counterpart. Keep this slug equal to the one in the HttpPost template so create and
        /// replace share one URL family.
        /// </summary>
        [HttpPut("event-attribute-contain/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributeContainDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributeContainDto>>> UpdateEventAttributeContain(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterEventAttributeContainDto dto)
        {
            // Mirrors the create call except that it adds blockId and omits InsertAfterBlockId.
            // The label uses the same template as the POST, so the two must be edited together to
            // stay consistent.
            return await ReplaceFilterConfiguration(tenantId, projectId, notebookId, blockId,
                "event-attribute-contain", "FilterEventAttributeContain",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Event '{dto.EventColumnName}' contains '{dto.SearchForText}'", dto.BlockDescription);
        }

        #endregion

        #region Case attribute contain

        /// <summary>
        /// Same flow as the event-attribute endpoints, except that the DTO names a case column
        /// through CaseColumnName instead of an event column.
        /// </summary>
        [HttpPost("case-attribute-contain")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCaseAttributeContainDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterCaseAttributeContainDto>>> CreateCaseAttributeContain(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterCaseAttributeContainDto dto)
        {
            // Label example: CaseColumnName "Region" with SearchForText "north" gives Case
            // 'Region' contains 'north'. The type-name string is a separate argument from the
            // slug, and both are passed verbatim.
            return await CreateTypedFilter(tenantId, projectId, notebookId, "case-attribute-contain", "FilterCaseAttributeContain",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Case '{dto.CaseColumnName}' contains '{dto.SearchForText}'", dto.BlockDescription, dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replaces a case-attribute-contain block; blockId must parse as a GUID for the route to
        /// match at all.
        /// </summary>
        [HttpPut("case-attribute-contain/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterCaseAttributeContainDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterCaseAttributeContainDto>>> UpdateCaseAttributeContain(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterCaseAttributeContainDto dto)
        {
            // The slug and type name repeat the POST values exactly. If either string changed in
            // only one action, create and replace would hand the helper different filter kinds.
            return await ReplaceFilterConfiguration(tenantId, projectId, notebookId, blockId,
                "case-attribute-contain", "FilterCaseAttributeContain",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Case '{dto.CaseColumnName}' contains '{dto.SearchForText}'", dto.BlockDescription);
        }

        #endregion

        #region Event attributes all same

        /// <summary>
        /// Create endpoint whose label uses only EventColumnName from the DTO; no search text is
        /// involved.
        /// </summary>
        [HttpPost("event-attrs-all-same")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributesMustAllBeTheSameDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributesMustAllBeTheSameDto>>> CreateEventAttrsAllSame(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterEventAttributesMustAllBeTheSameDto dto)
        {
            // Label example: EventColumnName "Resource" gives All events share 'Resource'. The
            // type name cannot be derived from the slug, which is why the two are passed
            // separately.
            return await CreateTypedFilter(tenantId, projectId, notebookId, "event-attrs-all-same", "FilterEventAttributesMustAllBeTheSame",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"All events share '{dto.EventColumnName}'", dto.BlockDescription, dto.InsertAfterBlockId);
        }

        /// <summary>
        /// Replace endpoint for the same filter kind. Its response metadata matches the other PUT
        /// actions, including 409.
        /// </summary>
        [HttpPut("event-attrs-all-same/{blockId:guid}")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributesMustAllBeTheSameDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributesMustAllBeTheSameDto>>> UpdateEventAttrsAllSame(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] FilterEventAttributesMustAllBeTheSameDto dto)
        {
            // Follows the same argument order as every ReplaceFilterConfiguration call here: ids,
            // blockId, slug, type name, configuration, DTO, title, label, description.
            return await ReplaceFilterConfiguration(tenantId, projectId, notebookId, blockId,
                "event-attrs-all-same", "FilterEventAttributesMustAllBeTheSame",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"All events share '{dto.EventColumnName}'", dto.BlockDescription);
        }

        #endregion

        #region Event attributes NOT all same

        /// <summary>
        /// Create endpoint for the inverse of the all-same filter, with its own slug, type name and
        /// DTO type. Only a POST is declared for it here.
        /// </summary>
        [HttpPost("event-attrs-not-all-same")]
        [ProducesResponseType(typeof(FilterBlockResponseDto<FilterEventAttributesNotAllTheSameDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(FilterValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterBlockResponseDto<FilterEventAttributesNotAllTheSameDto>>> CreateEventAttrsNotAllSame(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] FilterEventAttributesNotAllTheSameDto dto)
        {
            // Label example: EventColumnName "Resource" gives Events vary on 'Resource'. As in
            // every create call here, the DTO's InsertAfterBlockId is the last argument to
            // CreateTypedFilter.
            return await CreateTypedFilter(tenantId, projectId, notebookId, "event-attrs-not-all-same", "FilterEventAttributesNotAllTheSame",
                FilterMappers.ToConfiguration(dto), dto, dto.BlockTitle,
                $"Events vary on '{dto.EventColumnName}'", dto.BlockDescription, dto.InsertAfterBlockId);
        }

        #endregion
    }
}
