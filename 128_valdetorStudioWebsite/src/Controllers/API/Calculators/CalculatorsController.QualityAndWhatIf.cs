/*
 * Exposes POST and PUT endpoints that create or replace five kinds of calculator block in a
 * notebook, each addressed by tenant, project and notebook ids taken from the route. Every action
 * swaps a null body for a default DTO and builds an engine configuration with the matching
 * CalculatorMappers method. It then passes that configuration, the DTO and the request values to
 * the shared CreateTypedCalculator or ReplaceCalculatorConfiguration helper and returns that
 * helper's Task unchanged. The five create/replace pairs differ only in DTO type, route segment,
 * engine type name and display text, so a change to one pair usually belongs in all of them.
 */
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;

namespace valdetor.Studio.Website.Controllers.API.Calculators;

/// <summary>
/// Public API controller for calculator notebook blocks:
/// <c>FindTextInAttributes</c>, <c>TimestampQuality</c>,
/// <c>AttributeVsActivityMatrix</c>, <c>WhatIfRework</c>,
/// <c>WhatIfWorkingCapital</c>.
/// </summary>
public partial class CalculatorsController : PublicApiControllerBase
{
    // ── CalculatorFindTextInAttributes ───────────────────────────

    /// <summary>Create a Find Text In Attributes calculator block.</summary>
    [HttpPost("find-text-in-attributes")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<FindTextInAttributesDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<FindTextInAttributesDto>>> CreateFindTextInAttributes(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] FindTextInAttributesDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // If model binding hands over null, a default DTO is used instead. This means the mapper
        // and the reads of BlockTitle, BlockDescription and InsertAfterBlockId below always get a
        // non-null object rather than throwing a NullReferenceException.
        var block = dto ?? new FindTextInAttributesDto();
        // C# evaluates arguments left to right, so the mapper runs before the helper is entered.
        // The method is not async, so an exception from the mapper leaves this call directly
        // instead of arriving as a faulted Task. nameof yields only the type's simple name, here
        // "CalculatorFindTextInAttributes", and checks it at compile time. The route literal
        // repeats the segment in the HttpPost template, and the fixed "Find Text In Attributes"
        // text is passed beside the caller's BlockTitle.
        return CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "find-text-in-attributes",
            nameof(valdetor.Engine.FilterAndCalculator.Calculator.Info.CalculatorFindTextInAttributes),
            CalculatorMappers.ToFindTextInAttributesConfiguration(block),
            block,
            block.BlockTitle,
            "Find Text In Attributes",
            block.BlockDescription,
            block.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>Replace an existing Find Text In Attributes calculator block's configuration.</summary>
    [HttpPut("find-text-in-attributes/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<FindTextInAttributesDto>), 200)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<FindTextInAttributesDto>>> UpdateFindTextInAttributes(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] FindTextInAttributesDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // The same null fallback as on create applies, so a PUT with no body sends a default
        // configuration to the replace helper rather than failing on a null read.
        var block = dto ?? new FindTextInAttributesDto();
        // The block to replace comes from the route, where the guid constraint keeps a non-GUID
        // segment from matching this action. InsertAfterBlockId is not passed on this path, so a
        // value sent in an update body does not reach the helper.
        return ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "find-text-in-attributes",
            nameof(valdetor.Engine.FilterAndCalculator.Calculator.Info.CalculatorFindTextInAttributes),
            CalculatorMappers.ToFindTextInAttributesConfiguration(block),
            block,
            block.BlockTitle,
            "Find Text In Attributes",
            block.BlockDescription,
            skipExecute);
    }

    // ── CalculatorTimestampQuality ───────────────────────────────

    /// <summary>Create a Timestamp Quality calculator block.</summary>
    [HttpPost("timestamp-quality")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<TimestampQualityDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<TimestampQualityDto>>> CreateTimestampQuality(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] TimestampQualityDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // The null fallback here works as in the create actions above, giving the Timestamp
        // Quality mapper a default DTO.
        var block = dto ?? new TimestampQualityDto();
        // The engine type sits in a DataQuality namespace, but nameof drops the namespace and
        // passes just "CalculatorTimestampQuality". Moving the type to another namespace therefore
        // leaves this string the same, while renaming it changes the string sent to the helper.
        return CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "timestamp-quality",
            nameof(valdetor.Engine.FilterAndCalculator.Calculator.DataQuality.CalculatorTimestampQuality),
            CalculatorMappers.ToTimestampQualityConfiguration(block),
            block,
            block.BlockTitle,
            "Timestamp Quality",
            block.BlockDescription,
            block.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>Replace an existing Timestamp Quality calculator block's configuration.</summary>
    [HttpPut("timestamp-quality/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<TimestampQualityDto>), 200)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<TimestampQualityDto>>> UpdateTimestampQuality(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] TimestampQualityDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A null PUT body is replaced by a default TimestampQualityDto before any property is
        // read.
        var block = dto ?? new TimestampQualityDto();
        // The display text "Timestamp Quality" matches the one in the create action. Both literals
        // must be edited together, or the two paths send different default names for the same
        // calculator.
        return ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "timestamp-quality",
            nameof(valdetor.Engine.FilterAndCalculator.Calculator.DataQuality.CalculatorTimestampQuality),
            CalculatorMappers.ToTimestampQualityConfiguration(block),
            block,
            block.BlockTitle,
            "Timestamp Quality",
            block.BlockDescription,
            skipExecute);
    }

    // ── CalculatorAttributeVsActivityMatrix ──────────────────────

    /// <summary>Create an Attribute vs Activity Matrix calculator block.</summary>
    [HttpPost("attribute-vs-activity-matrix")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeVsActivityMatrixDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<AttributeVsActivityMatrixDto>>> CreateAttributeVsActivityMatrix(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] AttributeVsActivityMatrixDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A default AttributeVsActivityMatrixDto stands in for a null body, as in the other
        // actions.
        var block = dto ?? new AttributeVsActivityMatrixDto();
        // The Process namespace in the nameof expression has no effect on the value passed, which
        // is only "CalculatorAttributeVsActivityMatrix". The route literal equals the HttpPost
        // segment "attribute-vs-activity-matrix".
        return CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "attribute-vs-activity-matrix",
            nameof(valdetor.Engine.FilterAndCalculator.Calculator.Process.CalculatorAttributeVsActivityMatrix),
            CalculatorMappers.ToAttributeVsActivityMatrixConfiguration(block),
            block,
            block.BlockTitle,
            "Attribute vs Activity Matrix",
            block.BlockDescription,
            block.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>Replace an existing Attribute vs Activity Matrix calculator block's configuration.</summary>
    [HttpPut("attribute-vs-activity-matrix/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<AttributeVsActivityMatrixDto>), 200)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<AttributeVsActivityMatrixDto>>> UpdateAttributeVsActivityMatrix(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] AttributeVsActivityMatrixDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A null body falls back to a default DTO, so the mapper call below never receives null.
        var block = dto ?? new AttributeVsActivityMatrixDto();
        // As with the other replace actions, blockId comes from the route and no insert position
        // is forwarded. The display text and type name are the same as in the matching create
        // action.
        return ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "attribute-vs-activity-matrix",
            nameof(valdetor.Engine.FilterAndCalculator.Calculator.Process.CalculatorAttributeVsActivityMatrix),
            CalculatorMappers.ToAttributeVsActivityMatrixConfiguration(block),
            block,
            block.BlockTitle,
            "Attribute vs Activity Matrix",
            block.BlockDescription,
            skipExecute);
    }

    // ── CalculatorWhatIfRework ────────────────────────────────────

    /// <summary>Create a What-If Rework simulator calculator block.</summary>
    [HttpPost("what-if-rework")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<WhatIfReworkDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<WhatIfReworkDto>>> CreateWhatIfRework(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] WhatIfReworkDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A null WhatIfReworkDto body becomes a default instance, so its title, description and
        // insert position are read from that default.
        var block = dto ?? new WhatIfReworkDto();
        // This engine type lives under Calculators.WhatIf, a different namespace root from the
        // Calculator.* types above. nameof still yields only "CalculatorWhatIfRework", so the
        // helper receives a bare type name in the same form as for every other calculator.
        return CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "what-if-rework",
            nameof(valdetor.Engine.FilterAndCalculator.Calculators.WhatIf.CalculatorWhatIfRework),
            CalculatorMappers.ToWhatIfReworkConfiguration(block),
            block,
            block.BlockTitle,
            "What-If Rework",
            block.BlockDescription,
            block.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>Replace an existing What-If Rework calculator block's configuration.</summary>
    [HttpPut("what-if-rework/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<WhatIfReworkDto>), 200)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<WhatIfReworkDto>>> UpdateWhatIfRework(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] WhatIfReworkDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A null PUT body is turned into a default WhatIfReworkDto before mapping.
        var block = dto ?? new WhatIfReworkDto();
        // skipExecute is taken from the query string and defaults to false when it is absent. It
        // is forwarded to the helper unchanged, as in every other action here.
        return ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "what-if-rework",
            nameof(valdetor.Engine.FilterAndCalculator.Calculators.WhatIf.CalculatorWhatIfRework),
            CalculatorMappers.ToWhatIfReworkConfiguration(block),
            block,
            block.BlockTitle,
            "What-If Rework",
            block.BlockDescription,
            skipExecute);
    }

    // ── CalculatorWhatIfWorkingCapital ────────────────────────────

    /// <summary>Create a What-If Working Capital simulator calculator block.</summary>
    [HttpPost("what-if-working-capital")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<WhatIfWorkingCapitalDto>), 201)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<WhatIfWorkingCapitalDto>>> CreateWhatIfWorkingCapital(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] WhatIfWorkingCapitalDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A null body falls back to a default WhatIfWorkingCapitalDto, keeping the property reads
        // below free of null checks.
        var block = dto ?? new WhatIfWorkingCapitalDto();
        // The configuration comes from ToWhatIfWorkingCapitalConfiguration, and the unmapped DTO
        // is passed alongside it. The helper therefore receives both the engine form and the
        // request form of the same input.
        return CreateTypedCalculator(
            tenantId, projectId, notebookId,
            "what-if-working-capital",
            nameof(valdetor.Engine.FilterAndCalculator.Calculators.WhatIf.CalculatorWhatIfWorkingCapital),
            CalculatorMappers.ToWhatIfWorkingCapitalConfiguration(block),
            block,
            block.BlockTitle,
            "What-If Working Capital",
            block.BlockDescription,
            block.InsertAfterBlockId,
            skipExecute);
    }

    /// <summary>Replace an existing What-If Working Capital calculator block's configuration.</summary>
    [HttpPut("what-if-working-capital/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<WhatIfWorkingCapitalDto>), 200)]
    [ProducesResponseType(typeof(ValidationProblemDetails), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [ProducesResponseType(typeof(ProblemDetails), 500)]
    public Task<ActionResult<CalculatorBlockResponseDto<WhatIfWorkingCapitalDto>>> UpdateWhatIfWorkingCapital(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] WhatIfWorkingCapitalDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // The null fallback is repeated here, so an empty PUT body sends a default Working Capital
        // configuration to the helper.
        var block = dto ?? new WhatIfWorkingCapitalDto();
        // The route segment, nameof value and "What-If Working Capital" text mirror the create
        // action exactly, and the returned Task is the helper's own, with no await added.
        return ReplaceCalculatorConfiguration(
            tenantId, projectId, notebookId, blockId,
            "what-if-working-capital",
            nameof(valdetor.Engine.FilterAndCalculator.Calculators.WhatIf.CalculatorWhatIfWorkingCapital),
            CalculatorMappers.ToWhatIfWorkingCapitalConfiguration(block),
            block,
            block.BlockTitle,
            "What-If Working Capital",
            block.BlockDescription,
            skipExecute);
    }
}
