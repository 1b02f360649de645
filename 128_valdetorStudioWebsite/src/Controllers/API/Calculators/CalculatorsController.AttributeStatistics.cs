/*
 * Adds HTTP actions to the partial CalculatorsController that create or replace notebook
 * calculator blocks computing an average, maximum, minimum or median over one attribute column,
 * plus case-frequency blocks keyed on a first or last event column. Each action is a one-line
 * expression body that maps the request body to a configuration object, builds a label such as
 * "Median of Amount", collects the referenced column and passes everything to
 * CreateTypedCalculator for POST or ReplaceCalculatorConfiguration for PUT. Tenant, project and
 * notebook identifiers come from route values. Each action also passes a kebab-case key equal to
 * its own route segment and a calculator type name. Nothing is stored between requests; each
 * action works only from its arguments.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Calculators
{
    /// <summary>
    /// Endpoints for the typed calculator blocks.
    /// </summary>
    public partial class CalculatorsController : PublicApiControllerBase
    {
        /// <summary>
        /// POST handler for "attribute-average", relative to the controller's route, which declares
        /// 201 Created on success. The method is not async and returns the helper's Task directly.
        /// Any exception raised while evaluating the arguments, such as inside the mapping call, is
        /// thrown from this call itself rather than stored in the returned task. Worked example:
        /// with AttributeColumnName "Duration" the interpolated label passed right after
        /// dto.BlockTitle is "Average of Duration". A null column name gives "Average of ".
        /// </summary>
        [HttpPost("attribute-average")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeAverageDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeAverageDto>>> CreateAttributeAverage(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] AttributeAverageDto dto,
            [FromQuery] bool skipExecute = false)
            => CreateTypedCalculator(tenantId, projectId, notebookId, "attribute-average",
                "CalculatorAttributeAverage", dto.ToAttributeAverageConfiguration(), dto,
                dto.BlockTitle, $"Average of {dto.AttributeColumnName}", dto.BlockDescription,
                dto.InsertAfterBlockId, skipExecute,
                CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// PUT handler for an existing average block. The {blockId:guid} constraint means a segment
        /// that is not a GUID never matches this route, so the action does not run for it. Unlike
        /// the POST action it passes blockId and no InsertAfterBlockId, and it declares 200 OK and
        /// an extra 409 Conflict. The label text matches the POST action's exactly, so a block
        /// keeps the same "Average of …" wording whether it was created or replaced.
        /// </summary>
        [HttpPut("attribute-average/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeAverageDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeAverageDto>>> UpdateAttributeAverage(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] AttributeAverageDto dto,
            [FromQuery] bool skipExecute = false)
            => ReplaceCalculatorConfiguration(tenantId, projectId, notebookId, blockId, "attribute-average",
                "CalculatorAttributeAverage", dto.ToAttributeAverageConfiguration(), dto,
                dto.BlockTitle, $"Average of {dto.AttributeColumnName}", dto.BlockDescription,
                skipExecute, CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// POST handler for the maximum statistic, with the same argument order as the average
        /// action. Only the route key, calculator type name, mapper and label prefix differ. When
        /// another per-attribute statistic is added, these five values should change together.
        /// Example: AttributeColumnName "Cost" yields the label "Max of Cost".
        /// </summary>
        [HttpPost("attribute-max")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeMaxDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeMaxDto>>> CreateAttributeMax(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] AttributeMaxDto dto,
            [FromQuery] bool skipExecute = false)
            => CreateTypedCalculator(tenantId, projectId, notebookId, "attribute-max",
                "CalculatorAttributeMax", dto.ToAttributeMaxConfiguration(), dto,
                dto.BlockTitle, $"Max of {dto.AttributeColumnName}", dto.BlockDescription,
                dto.InsertAfterBlockId, skipExecute,
                CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// Replaces the configuration of an existing maximum block. skipExecute is bound from the
        /// query string, for example ?skipExecute=true. When it is omitted the default false is
        /// passed on to ReplaceCalculatorConfiguration unchanged. This action does not interpret
        /// the flag itself.
        /// </summary>
        [HttpPut("attribute-max/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeMaxDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeMaxDto>>> UpdateAttributeMax(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] AttributeMaxDto dto,
            [FromQuery] bool skipExecute = false)
            => ReplaceCalculatorConfiguration(tenantId, projectId, notebookId, blockId, "attribute-max",
                "CalculatorAttributeMax", dto.ToAttributeMaxConfiguration(), dto,
                dto.BlockTitle, $"Max of {dto.AttributeColumnName}", dto.BlockDescription,
                skipExecute, CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// POST handler for the minimum statistic. dto.InsertAfterBlockId is forwarded as given, so
        /// its meaning, including a null value, is decided by CreateTypedCalculator and not here.
        /// Example: AttributeColumnName "Cost" yields "Min of Cost".
        /// </summary>
        [HttpPost("attribute-min")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeMinDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeMinDto>>> CreateAttributeMin(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] AttributeMinDto dto,
            [FromQuery] bool skipExecute = false)
            => CreateTypedCalculator(tenantId, projectId, notebookId, "attribute-min",
                "CalculatorAttributeMin", dto.ToAttributeMinConfiguration(), dto,
                dto.BlockTitle, $"Min of {dto.AttributeColumnName}", dto.BlockDescription,
                dto.InsertAfterBlockId, skipExecute,
                CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// PUT handler for a minimum block. The configuration is rebuilt from the whole request
        /// body through ToAttributeMinConfiguration, not merged field by field, and the original
        /// dto is passed alongside it as well.
        /// </summary>
        [HttpPut("attribute-min/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeMinDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeMinDto>>> UpdateAttributeMin(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] AttributeMinDto dto,
            [FromQuery] bool skipExecute = false)
            => ReplaceCalculatorConfiguration(tenantId, projectId, notebookId, blockId, "attribute-min",
                "CalculatorAttributeMin", dto.ToAttributeMinConfiguration(), dto,
                dto.BlockTitle, $"Min of {dto.AttributeColumnName}", dto.BlockDescription,
                skipExecute, CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// POST handler for the median statistic. CollectAttributeColumn receives only the column
        /// name, whereas the case-frequency actions below supply an explicit field path through
        /// CollectFreqColumn. Example: AttributeColumnName "Amount" yields "Median of Amount".
        /// </summary>
        [HttpPost("attribute-median")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeMedianDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeMedianDto>>> CreateAttributeMedian(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] AttributeMedianDto dto,
            [FromQuery] bool skipExecute = false)
            => CreateTypedCalculator(tenantId, projectId, notebookId, "attribute-median",
                "CalculatorAttributeMedian", dto.ToAttributeMedianConfiguration(), dto,
                dto.BlockTitle, $"Median of {dto.AttributeColumnName}", dto.BlockDescription,
                dto.InsertAfterBlockId, skipExecute,
                CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// PUT handler for a median block, mirroring UpdateAttributeAverage apart from the key,
        /// type name, mapper and "Median of" prefix. Its declared status codes are the same as the
        /// other PUT actions, including 409 Conflict.
        /// </summary>
        [HttpPut("attribute-median/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeMedianDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<AttributeMedianDto>>> UpdateAttributeMedian(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] AttributeMedianDto dto,
            [FromQuery] bool skipExecute = false)
            => ReplaceCalculatorConfiguration(tenantId, projectId, notebookId, blockId, "attribute-median",
                "CalculatorAttributeMedian", dto.ToAttributeMedianConfiguration(), dto,
                dto.BlockTitle, $"Median of {dto.AttributeColumnName}", dto.BlockDescription,
                skipExecute, CollectAttributeColumn(dto.AttributeColumnName));

        /// <summary>
        /// Wraps one event column in a one-element array of (fieldPath, columnName, isPrimitive)
        /// tuples. isPrimitive is always true. Both strings are copied through as given, with no
        /// check for null or empty values. Worked example: ("eventColumnName", "Activity") returns
        /// [("eventColumnName", "Activity", true)]. The field path the callers pass is the
        /// camelCase form of the EventColumnName property.
        /// </summary>
        private static (string fieldPath, string columnName, bool isPrimitive)[] CollectFreqColumn(
            string fieldPath, string columnName)
            => new[] { (fieldPath, columnName, true) };

        /// <summary>
        /// POST handler for case frequency by first event. nameof yields only the simple type name
        /// "CalculatorCaseFrequencyByFirstEvent", the same kind of string the other actions write
        /// as literals. The name is also checked at compile time, so renaming that type breaks the
        /// build instead of silently changing the value. Example: EventColumnName "Activity" gives
        /// "Case Frequency by First Activity".
        /// </summary>
        [HttpPost("case-frequency-by-first-event")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseFrequencyByFirstEventDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<CaseFrequencyByFirstEventDto>>> CreateCaseFrequencyByFirstEvent(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] CaseFrequencyByFirstEventDto dto,
            [FromQuery] bool skipExecute = false)
            => CreateTypedCalculator(tenantId, projectId, notebookId, "case-frequency-by-first-event",
                nameof(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorCaseFrequencyByFirstEvent),
                dto.ToCaseFrequencyByFirstEventConfiguration(), dto,
                dto.BlockTitle, $"Case Frequency by First {dto.EventColumnName}", dto.BlockDescription,
                dto.InsertAfterBlockId, skipExecute,
                CollectFreqColumn("eventColumnName", dto.EventColumnName));

        /// <summary>
        /// PUT handler for a first-event frequency block. It uses the same nameof type name and the
        /// same CollectFreqColumn path as the POST action, so both actions report the event column
        /// under the field path "eventColumnName".
        /// </summary>
        [HttpPut("case-frequency-by-first-event/{blockId:guid}")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseFrequencyByFirstEventDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<CaseFrequencyByFirstEventDto>>> UpdateCaseFrequencyByFirstEvent(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromRoute] Guid blockId,
            [FromBody] CaseFrequencyByFirstEventDto dto,
            [FromQuery] bool skipExecute = false)
            => ReplaceCalculatorConfiguration(tenantId, projectId, notebookId, blockId, "case-frequency-by-first-event",
                nameof(valdetor.Engine.FilterAndCalculator.Calculators.CalculatorCaseFrequencyByFirstEvent),
                dto.ToCaseFrequencyByFirstEventConfiguration(), dto,
                dto.BlockTitle, $"Case Frequency by First {dto.EventColumnName}", dto.BlockDescription,
                skipExecute, CollectFreqColumn("eventColumnName", dto.EventColumnName));

        /// <summary>
        /// POST handler for case frequency by last event. It has the same shape as the first-event
        /// action, but the type name is written as a string literal, so the compiler does not check
        /// it against a type. Example: EventColumnName "Activity" gives "Case Frequency by Last
        /// Activity".
        /// </summary>
        [HttpPost("case-frequency-by-last-event")]
        [ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseFrequencyByLastEventDto>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public Task<ActionResult<CalculatorBlockResponseDto<CaseFrequencyByLastEventDto>>> CreateCaseFrequencyByLastEvent(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid notebookId,
            [FromBody] CaseFrequencyByLastEventDto dto,
            [FromQuery] bool skipExecute = false)
            => CreateTypedCalculator(tenantId, projectId, notebookId, "case-frequency-by-last-event",
                "CalculatorCaseFrequencyByLastEvent",
                dto.ToCaseFrequencyByLastEventConfiguration(), dto,
                dto.BlockTitle, $"Case Frequency by Last {dto.EventColumnName}", dto.BlockDescription,
                dto.InsertAfterBlockId, skipExecute,
                CollectFreqColumn("eventColumnName", dto.EventColumnName));
    }
}
