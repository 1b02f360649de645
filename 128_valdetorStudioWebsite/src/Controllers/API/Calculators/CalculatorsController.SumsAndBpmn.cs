using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Website.Controllers.API.Calculators.Dto;
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping;
using CalculatorDuplicateInvoices = valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable.CalculatorDuplicateInvoices;

namespace valdetor.Studio.Website.Controllers.API.Calculators;

public partial class CalculatorsController : PublicApiControllerBase
{
    // ---------- Duplicate invoices ----------

    /// <summary>
    /// Replaces the Duplicate Invoices calculator configuration on an existing block.
    /// </summary>
    [HttpPut("duplicate-invoices/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateInvoicesDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<DuplicateInvoicesDto>>> UpdateDuplicateInvoices(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] DuplicateInvoicesDto dto,
        [FromQuery] bool skipExecute = false)
        => ReplaceCalculatorConfiguration<DuplicateInvoicesDto>(
            tenantId, projectId, notebookId, blockId,
            "duplicate-invoices",
            nameof(CalculatorDuplicateInvoices),
            CalculatorMappers.ToDuplicateInvoicesConfiguration(dto),
            dto,
            dto.BlockTitle,
            "Duplicate Invoices",
            dto.BlockDescription,
            skipExecute,
            [
                ("invoiceNumberColumnName", dto.InvoiceNumberColumnName, required: true),
                ("vendorColumnName", dto.VendorColumnName, required: true),
                ("invoiceAmountColumnName", dto.InvoiceAmountColumnName, required: true),
                ("invoiceDateColumnName", dto.InvoiceDateColumnName, required: true),
                ("dueDateColumnName", dto.DueDateColumnName, required: false),
            ]);

    // ---------- Sum Event Column ----------

    /// <summary>
    /// Adds a new Sum Event Column calculator block. Appended at the end of the notebook unless
    /// <c>insertAfterBlockId</c> is supplied.
    /// </summary>
    [HttpPost("sum-event-column")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<SumEventColumnDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<SumEventColumnDto>>> CreateSumEventColumn(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] SumEventColumnDto dto,
        [FromQuery] bool skipExecute = false)
        => CreateTypedCalculator<SumEventColumnDto>(
            tenantId, projectId, notebookId,
            "sum-event-column",
            "CalculatorSumEventColumn",
            CalculatorMappers.ToSumEventColumnConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Sum of {dto.EventColumnName}",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute,
            [
                ("eventColumnName", dto.EventColumnName, required: true),
            ]);

    /// <summary>
    /// Replaces the Sum Event Column calculator configuration on an existing block.
    /// </summary>
    [HttpPut("sum-event-column/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<SumEventColumnDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<SumEventColumnDto>>> UpdateSumEventColumn(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] SumEventColumnDto dto,
        [FromQuery] bool skipExecute = false)
        => ReplaceCalculatorConfiguration<SumEventColumnDto>(
            tenantId, projectId, notebookId, blockId,
            "sum-event-column",
            "CalculatorSumEventColumn",
            CalculatorMappers.ToSumEventColumnConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Sum of {dto.EventColumnName}",
            dto.BlockDescription,
            skipExecute,
            [
                ("eventColumnName", dto.EventColumnName, required: true),
            ]);

    // ---------- Sum Event Column with Value ----------

    /// <summary>
    /// Adds a new Sum Event Column With Value calculator block.
    /// </summary>
    [HttpPost("sum-event-column-with-value")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<SumEventColumnWithValueDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<SumEventColumnWithValueDto>>> CreateSumEventColumnWithValue(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] SumEventColumnWithValueDto dto,
        [FromQuery] bool skipExecute = false)
        => CreateTypedCalculator<SumEventColumnWithValueDto>(
            tenantId, projectId, notebookId,
            "sum-event-column-with-value",
            "CalculatorSumEventColumnWithValue",
            CalculatorMappers.ToSumEventColumnWithValueConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Sum of {dto.EventColumnName} for {dto.ActivityValue}",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute,
            [
                ("eventColumnName", dto.EventColumnName, required: true),
            ]);

    /// <summary>
    /// Replaces the Sum Event Column With Value calculator configuration on an existing block.
    /// </summary>
    [HttpPut("sum-event-column-with-value/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<SumEventColumnWithValueDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<SumEventColumnWithValueDto>>> UpdateSumEventColumnWithValue(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] SumEventColumnWithValueDto dto,
        [FromQuery] bool skipExecute = false)
        => ReplaceCalculatorConfiguration<SumEventColumnWithValueDto>(
            tenantId, projectId, notebookId, blockId,
            "sum-event-column-with-value",
            "CalculatorSumEventColumnWithValue",
            CalculatorMappers.ToSumEventColumnWithValueConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Sum of {dto.EventColumnName} for {dto.ActivityValue}",
            dto.BlockDescription,
            skipExecute,
            [
                ("eventColumnName", dto.EventColumnName, required: true),
            ]);

    // ---------- Value Over Time ----------

    /// <summary>
    /// Adds a new Value Over Time calculator block.
    /// </summary>
    [HttpPost("value-over-time")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ValueOverTimeDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<ValueOverTimeDto>>> CreateValueOverTime(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] ValueOverTimeDto dto,
        [FromQuery] bool skipExecute = false)
        => CreateTypedCalculator<ValueOverTimeDto>(
            tenantId, projectId, notebookId,
            "value-over-time",
            nameof(CalculatorValueOverTime),
            CalculatorMappers.ToValueOverTimeConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Value over {dto.OverTimePeriod}",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute,
            [
                ("dateAttributeName", dto.DateAttributeName, required: true),
            ]);

    /// <summary>
    /// Replaces the Value Over Time calculator configuration on an existing block.
    /// </summary>
    [HttpPut("value-over-time/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<ValueOverTimeDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<ValueOverTimeDto>>> UpdateValueOverTime(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] ValueOverTimeDto dto,
        [FromQuery] bool skipExecute = false)
        => ReplaceCalculatorConfiguration<ValueOverTimeDto>(
            tenantId, projectId, notebookId, blockId,
            "value-over-time",
            nameof(CalculatorValueOverTime),
            CalculatorMappers.ToValueOverTimeConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Value over {dto.OverTimePeriod}",
            dto.BlockDescription,
            skipExecute,
            [
                ("dateAttributeName", dto.DateAttributeName, required: true),
            ]);

    // ---------- Utilization ----------

    /// <summary>
    /// Adds a new Utilization calculator block.
    /// </summary>
    [HttpPost("utilization")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<UtilizationDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<UtilizationDto>>> CreateUtilization(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] UtilizationDto dto,
        [FromQuery] bool skipExecute = false)
        => CreateTypedCalculator<UtilizationDto>(
            tenantId, projectId, notebookId,
            "utilization",
            "CalculatorUtilization",
            CalculatorMappers.ToUtilizationConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Utilization of {dto.AttributeName}",
            dto.BlockDescription,
            dto.InsertAfterBlockId,
            skipExecute,
            [
                ("attributeName", dto.AttributeName, required: true),
            ]);

    /// <summary>
    /// Replaces the Utilization calculator configuration on an existing block.
    /// </summary>
    [HttpPut("utilization/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<UtilizationDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<UtilizationDto>>> UpdateUtilization(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] UtilizationDto dto,
        [FromQuery] bool skipExecute = false)
        => ReplaceCalculatorConfiguration<UtilizationDto>(
            tenantId, projectId, notebookId, blockId,
            "utilization",
            "CalculatorUtilization",
            CalculatorMappers.ToUtilizationConfiguration(dto),
            dto,
            dto.BlockTitle,
            $"Utilization of {dto.AttributeName}",
            dto.BlockDescription,
            skipExecute,
            [
                ("attributeName", dto.AttributeName, required: true),
            ]);

    // ---------- BPMN ----------

    /// <summary>
    /// Adds a new BPMN diagram calculator block. A missing body falls back to default settings.
    /// </summary>
    [HttpPost("bpmn")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<BpmnDto>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<BpmnDto>>> CreateBpmn(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] BpmnDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A request with no body arrives here as a null dto, so a fresh BpmnDto is used in its
        // place. Every later read goes through this object: the mapper input, the echoed DTO, the
        // title, the description and the insert position. The block is then built entirely from
        // BpmnDto's default property values. This null substitution is what lets a BPMN block be
        // added with an empty POST body.
        var effective = dto ?? new BpmnDto();
        // The same effective object is passed both to ToBpmnConfiguration and as the DTO argument,
        // so the stored configuration and the DTO handed back describe the same settings. The
        // title is the fixed string "BPMN Diagram" because this DTO has no column name to build
        // one from. The required-field list is null because, unlike the other calculators here,
        // BPMN names no columns to check.
        return CreateTypedCalculator<BpmnDto>(
            tenantId, projectId, notebookId,
            "bpmn",
            nameof(CalculatorBpmn),
            CalculatorMappers.ToBpmnConfiguration(effective),
            effective,
            effective.BlockTitle,
            "BPMN Diagram",
            effective.BlockDescription,
            effective.InsertAfterBlockId,
            skipExecute,
            null);
    }

    /// <summary>
    /// Replaces the BPMN calculator configuration on an existing block.
    /// </summary>
    [HttpPut("bpmn/{blockId:guid}")]
    [ProducesResponseType(typeof(CalculatorBlockResponseDto<BpmnDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public Task<ActionResult<CalculatorBlockResponseDto<BpmnDto>>> UpdateBpmn(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromRoute] Guid blockId,
        [FromBody] BpmnDto dto,
        [FromQuery] bool skipExecute = false)
    {
        // A missing body is replaced with a default BpmnDto, just as in CreateBpmn. A PUT with no
        // body therefore replaces the block's configuration with the default BPMN settings rather
        // than leaving the existing ones in place.
        var effective = dto ?? new BpmnDto();
        // This mirrors CreateBpmn, except that the block is identified by blockId and there is no
        // insert-after argument. The slug, type name, title string and null field list must stay
        // in step with CreateBpmn so that a block created there can be replaced here.
        return ReplaceCalculatorConfiguration<BpmnDto>(
            tenantId, projectId, notebookId, blockId,
            "bpmn",
            nameof(CalculatorBpmn),
            CalculatorMappers.ToBpmnConfiguration(effective),
            effective,
            effective.BlockTitle,
            "BPMN Diagram",
            effective.BlockDescription,
            skipExecute,
            null);
    }
}
