/*
 * Exposes HTTP endpoints that create (POST) and replace (PUT) calculator blocks of six kinds
 * inside a notebook, scoped by the tenant, project and notebook ids taken from the route. Each
 * action is a thin adapter. It turns the request DTO into a configuration through a
 * CalculatorMappers method, then passes that configuration to one of two shared helpers on the
 * partial class: CreateTypedCalculator for POST and ReplaceCalculatorConfiguration for PUT. Along
 * with it go the DTO itself, a route slug, a calculator type name, title and description text, and
 * the skipExecute query flag, which is false when omitted. Create calls also pass the DTO's
 * InsertAfterBlockId, and replace calls pass the blockId route value instead. Most actions also
 * pass an array of (name, value, flag) tuples naming DTO fields; the duplicate-cases and
 * duplicate-events actions pass null there.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;
namespace valdetor.Studio.Website.Controllers.API.Calculators {
    public partial class CalculatorsController : PublicApiControllerBase {
/// <summary>
/// Creates a Case Outcome by Category calculator block.
/// </summary>
[HttpPost("case-outcome-by-category")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>), StatusCodes.Status201Created)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>>>
CreateCaseOutcomeByCategory(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromBody] CaseOutcomeByCategoryDto dto,
                [FromQuery] bool skipExecute = false)
{
    // Arguments are evaluated left to right before the helper runs, so
    // ToCaseOutcomeByCategoryConfiguration and every dto property read happen synchronously inside
    // this action. Because the method is not async, an exception from the mapper or from a null
    // dto is thrown straight out of the action instead of being stored in the returned Task. The
    // default title is built by concatenation: an AttributeName of "Region" yields "Case Outcome
    // by Region", and a null AttributeName yields "Case Outcome by ", because C# treats null as an
    // empty string when concatenating.
    return CreateTypedCalculator(
        tenantId,
        projectId,
        notebookId,
        "case-outcome-by-category",
        "CalculatorCaseOutcomeByCategory",
        CalculatorMappers.ToCaseOutcomeByCategoryConfiguration(dto),
        dto,
        dto.BlockTitle,
        "Case Outcome by " + dto.AttributeName,
        dto.BlockDescription,
        dto.InsertAfterBlockId,
        skipExecute,
        new[] { ("attributeName", dto.AttributeName, true) });
}

/// <summary>
/// Updates a Case Outcome by Category calculator block.
/// </summary>
[HttpPut("case-outcome-by-category/{blockId:guid}")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>), StatusCodes.Status200OK)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>>>
UpdateCaseOutcomeByCategory(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromRoute] Guid blockId,
                [FromBody] CaseOutcomeByCategoryDto dto,
                [FromQuery] bool skipExecute = false)
{
    // Takes the same arguments as the create call except InsertAfterBlockId; the block to change
    // is named by the blockId route value instead. The {blockId:guid} constraint means a segment
    // that does not parse as a GUID never matches this route. The slug, the type name and the
    // single attributeName tuple are the same values CreateCaseOutcomeByCategory passes, so both
    // paths describe the block identically.
    return ReplaceCalculatorConfiguration(
        tenantId,
        projectId,
        notebookId,
        blockId,
        "case-outcome-by-category",
        "CalculatorCaseOutcomeByCategory",
        CalculatorMappers.ToCaseOutcomeByCategoryConfiguration(dto),
        dto,
        dto.BlockTitle,
        "Case Outcome by " + dto.AttributeName,
        dto.BlockDescription,
        skipExecute,
        new[] { ("attributeName", dto.AttributeName, true) });
}

/// <summary>
/// Creates a Duplicate Cases calculator block.
/// </summary>
[HttpPost("duplicate-cases")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateCasesDto>), StatusCodes.Status201Created)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateCasesDto>>>
CreateDuplicateCases(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromBody] DuplicateCasesDto? dto,
                [FromQuery] bool skipExecute = false)
{
    // The body parameter is nullable here. When it binds to null, a freshly constructed
    // DuplicateCasesDto takes its place, so the mapper and the BlockTitle, BlockDescription and
    // InsertAfterBlockId reads below never dereference null. Whatever defaults that new instance
    // holds are what the helper receives.
    var parityDto = dto ?? new DuplicateCasesDto();
    // Passes null where other calculators pass their field tuples. The default title is the fixed
    // text "Duplicate Cases" rather than one built from DTO values. The slug argument is the same
    // string as the HttpPost route segment above.
    return CreateTypedCalculator(
        tenantId,
        projectId,
        notebookId,
        "duplicate-cases",
        "CalculatorDuplicateCases",
        CalculatorMappers.ToDuplicateCasesConfiguration(parityDto),
        parityDto,
        parityDto.BlockTitle,
        "Duplicate Cases",
        parityDto.BlockDescription,
        parityDto.InsertAfterBlockId,
        skipExecute,
        null);
}

/// <summary>
/// Updates a Duplicate Cases calculator block.
/// </summary>
[HttpPut("duplicate-cases/{blockId:guid}")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateCasesDto>), StatusCodes.Status200OK)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateCasesDto>>>
UpdateDuplicateCases(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromRoute] Guid blockId,
                [FromBody] DuplicateCasesDto? dto,
                [FromQuery] bool skipExecute = false)
{
    // Applies the same null substitution as CreateDuplicateCases. An update whose body binds to
    // null therefore hands ReplaceCalculatorConfiguration the configuration that
    // ToDuplicateCasesConfiguration makes from a default DuplicateCasesDto.
    var parityDto = dto ?? new DuplicateCasesDto();
    // Matches the create call argument for argument, including the null tuple array. The only
    // differences are that blockId follows notebookId and that InsertAfterBlockId is not passed.
    return ReplaceCalculatorConfiguration(
        tenantId,
        projectId,
        notebookId,
        blockId,
        "duplicate-cases",
        "CalculatorDuplicateCases",
        CalculatorMappers.ToDuplicateCasesConfiguration(parityDto),
        parityDto,
        parityDto.BlockTitle,
        "Duplicate Cases",
        parityDto.BlockDescription,
        skipExecute,
        null);
}

/// <summary>
/// Creates a Duplicate Events calculator block.
/// </summary>
[HttpPost("duplicate-events")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateEventsDto>), StatusCodes.Status201Created)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateEventsDto>>>
CreateDuplicateEvents(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromBody] DuplicateEventsDto? dto,
                [FromQuery] bool skipExecute = false)
{
    // Same fallback as the duplicate-cases actions: a null body is replaced by a new
    // DuplicateEventsDto, so later property reads and the mapper call always have an instance.
    var parityDto = dto ?? new DuplicateEventsDto();
    // Mirrors CreateDuplicateCases with the duplicate-events slug, the CalculatorDuplicateEvents
    // type name and ToDuplicateEventsConfiguration. The fixed default title is "Duplicate Events",
    // and null again stands where the field tuple array goes.
    return CreateTypedCalculator(
        tenantId,
        projectId,
        notebookId,
        "duplicate-events",
        "CalculatorDuplicateEvents",
        CalculatorMappers.ToDuplicateEventsConfiguration(parityDto),
        parityDto,
        parityDto.BlockTitle,
        "Duplicate Events",
        parityDto.BlockDescription,
        parityDto.InsertAfterBlockId,
        skipExecute,
        null);
}

/// <summary>
/// Updates a Duplicate Events calculator block.
/// </summary>
[HttpPut("duplicate-events/{blockId:guid}")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateEventsDto>), StatusCodes.Status200OK)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateEventsDto>>>
UpdateDuplicateEvents(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromRoute] Guid blockId,
                [FromBody] DuplicateEventsDto? dto,
                [FromQuery] bool skipExecute = false)
{
    // With a null body, the update proceeds using the configuration mapped from a default
    // DuplicateEventsDto rather than failing on a null dereference.
    var parityDto = dto ?? new DuplicateEventsDto();
    // Passes the blockId route value and drops InsertAfterBlockId; all other arguments equal those
    // of CreateDuplicateEvents.
    return ReplaceCalculatorConfiguration(
        tenantId,
        projectId,
        notebookId,
        blockId,
        "duplicate-events",
        "CalculatorDuplicateEvents",
        CalculatorMappers.ToDuplicateEventsConfiguration(parityDto),
        parityDto,
        parityDto.BlockTitle,
        "Duplicate Events",
        parityDto.BlockDescription,
        skipExecute,
        null);
}

/// <summary>
/// Creates a 3-Way Match calculator block.
/// </summary>
[HttpPost("3-way-match")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<ThreeWayMatchDto>), StatusCodes.Status201Created)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<ThreeWayMatchDto>>>
CreateThreeWayMatch(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromBody] ThreeWayMatchDto dto,
                [FromQuery] bool skipExecute = false)
{
    // Here dto is non-nullable and is read directly, so a null body would throw while the
    // arguments are evaluated. Two tuples are passed, naming QuantityColumnName and
    // ValueColumnName, each with the flag true. The slug "3-way-match" and the type name
    // "Calculator3WayMatch" spell the number differently, so one cannot be derived from the other
    // by a simple text rule; search for both when renaming.
    return CreateTypedCalculator(
        tenantId,
        projectId,
        notebookId,
        "3-way-match",
        "Calculator3WayMatch",
        CalculatorMappers.ToThreeWayMatchConfiguration(dto),
        dto,
        dto.BlockTitle,
        "3-Way Match",
        dto.BlockDescription,
        dto.InsertAfterBlockId,
        skipExecute,
        new[] {
        ("quantityColumnName", dto.QuantityColumnName, true),
        ("valueColumnName", dto.ValueColumnName, true) });
}

/// <summary>
/// Updates a 3-Way Match calculator block.
/// </summary>
[HttpPut("3-way-match/{blockId:guid}")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<ThreeWayMatchDto>), StatusCodes.Status200OK)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<ThreeWayMatchDto>>>
UpdateThreeWayMatch(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromRoute] Guid blockId,
                [FromBody] ThreeWayMatchDto dto,
                [FromQuery] bool skipExecute = false)
{
    // Sends the same two column tuples and the same fixed "3-Way Match" default title as the
    // create action. The blockId route value takes the place of InsertAfterBlockId in what is
    // sent.
    return ReplaceCalculatorConfiguration(
        tenantId,
        projectId,
        notebookId,
        blockId,
        "3-way-match",
        "Calculator3WayMatch",
        CalculatorMappers.ToThreeWayMatchConfiguration(dto),
        dto,
        dto.BlockTitle,
        "3-Way Match",
        dto.BlockDescription,
        skipExecute,
        new[] {
        ("quantityColumnName", dto.QuantityColumnName, true),
        ("valueColumnName", dto.ValueColumnName, true) });
}

/// <summary>
/// Creates an Outstanding Invoices calculator block.
/// </summary>
[HttpPost("outstanding-invoices")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<OutstandingInvoicesDto>), StatusCodes.Status201Created)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<OutstandingInvoicesDto>>>
CreateOutstandingInvoices(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromBody] OutstandingInvoicesDto dto,
                [FromQuery] bool skipExecute = false)
{
    // Two tuples are passed, naming IsInvoiceOutstandingAttribute and ValueAttribute, both flagged
    // true. The dto is read directly, with no null fallback as in the duplicate-cases and
    // duplicate-events actions.
    return CreateTypedCalculator(
        tenantId,
        projectId,
        notebookId,
        "outstanding-invoices",
        "CalculatorOutstandingInvoices",
        CalculatorMappers.ToOutstandingInvoicesConfiguration(dto),
        dto,
        dto.BlockTitle,
        "Outstanding Invoices",
        dto.BlockDescription,
        dto.InsertAfterBlockId,
        skipExecute,
        new[] {
        ("isInvoiceOutstandingAttribute", dto.IsInvoiceOutstandingAttribute, true),
        ("valueAttribute", dto.ValueAttribute, true) });
}

/// <summary>
/// Updates an Outstanding Invoices calculator block.
/// </summary>
[HttpPut("outstanding-invoices/{blockId:guid}")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<OutstandingInvoicesDto>), StatusCodes.Status200OK)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<OutstandingInvoicesDto>>>
UpdateOutstandingInvoices(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromRoute] Guid blockId,
                [FromBody] OutstandingInvoicesDto dto,
                [FromQuery] bool skipExecute = false)
{
    // Uses the same slug, type name, mapper, default title and tuple list as
    // CreateOutstandingInvoices. The block is addressed by blockId from the route instead of being
    // positioned with InsertAfterBlockId.
    return ReplaceCalculatorConfiguration(
        tenantId,
        projectId,
        notebookId,
        blockId,
        "outstanding-invoices",
        "CalculatorOutstandingInvoices",
        CalculatorMappers.ToOutstandingInvoicesConfiguration(dto),
        dto,
        dto.BlockTitle,
        "Outstanding Invoices",
        dto.BlockDescription,
        skipExecute,
        new[] {
        ("isInvoiceOutstandingAttribute", dto.IsInvoiceOutstandingAttribute, true),
        ("valueAttribute", dto.ValueAttribute, true) });
}

/// <summary>
/// Creates a Duplicate Invoices calculator block.
/// </summary>
[HttpPost("duplicate-invoices")]
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateInvoicesDto>), StatusCodes.Status201Created)]
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateInvoicesDto>>>
CreateDuplicateInvoices(
                [FromRoute] Guid tenantId,
                [FromRoute] Guid projectId,
                [FromRoute] Guid notebookId,
                [FromBody] DuplicateInvoicesDto dto,
                [FromQuery] bool skipExecute = false)
{
    // The type name comes from nameof, which yields only the simple name
    // "CalculatorDuplicateInvoices" without its namespace. That keeps the same form as the string
    // literals in the other actions, while renaming or moving that engine class becomes a compile
    // error here. Five column tuples are passed. dueDateColumnName is the only tuple in this file
    // whose flag is false; every other tuple passes true.
    return CreateTypedCalculator(
        tenantId,
        projectId,
        notebookId,
        "duplicate-invoices",
        nameof(valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable.CalculatorDuplicateInvoices),
        CalculatorMappers.ToDuplicateInvoicesConfiguration(dto),
        dto,
        dto.BlockTitle,
        "Duplicate Invoices",
        dto.BlockDescription,
        dto.InsertAfterBlockId,
        skipExecute,
        new[] {
        ("invoiceNumberColumnName", dto.InvoiceNumberColumnName, true),
        ("vendorColumnName", dto.VendorColumnName, true),
        ("invoiceAmountColumnName", dto.InvoiceAmountColumnName, true),
        ("invoiceDateColumnName", dto.InvoiceDateColumnName, true),
        ("dueDateColumnName", dto.DueDateColumnName, false) });
}
    }
}
