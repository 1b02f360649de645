using System; // line 1
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc; // line 1
using valdetor.Studio.Api.Controllers; // line 2
using valdetor.Studio.Website.Controllers.API.Calculators.Dto; // line 3
using valdetor.Studio.Website.Controllers.API.Calculators.Mapping; // line 4
namespace valdetor.Studio.Website.Controllers.API.Calculators { // line 5
    public partial class CalculatorsController : PublicApiControllerBase { // line 10
/// <summary>
/// Creates a Case Outcome by Category calculator block.
/// </summary>
[HttpPost("case-outcome-by-category")] // line 13
[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>), StatusCodes.Status201Created)] // line 14
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 15
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 16
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 17
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 18
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 19
public Task<ActionResult<CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>>> // line 20
CreateCaseOutcomeByCategory( // line 21
                [FromRoute] Guid tenantId, // line 22
                [FromRoute] Guid projectId, // line 23
                [FromRoute] Guid notebookId, // line 24
                [FromBody] CaseOutcomeByCategoryDto dto, // line 25
                [FromQuery] bool skipExecute = false) // line 26
{ // line 27
    // The fallback title is built from the attribute name. For example, AttributeName "Region"
    // gives "Case Outcome by Region". The route segment and type name strings must stay identical
    // to the ones in the update endpoint, or the two endpoints will address different calculator
    // kinds. The mapper runs as an argument, so it is evaluated before CreateTypedCalculator
    // starts.
    return CreateTypedCalculator( // line 28
        tenantId, // line 29
        projectId, // line 30
        notebookId, // line 31
        "case-outcome-by-category", // line 32
        "CalculatorCaseOutcomeByCategory", // line 33
        CalculatorMappers.ToCaseOutcomeByCategoryConfiguration(dto), // line 34
        dto, // line 35
        dto.BlockTitle, // line 36
        "Case Outcome by " + dto.AttributeName, // line 37
        dto.BlockDescription, // line 38
        dto.InsertAfterBlockId, // line 39
        skipExecute, // line 40
        new[] { ("attributeName", dto.AttributeName, true) }); // line 41
} // line 42

/// <summary>
/// Updates a Case Outcome by Category calculator block.
/// </summary>
[HttpPut("case-outcome-by-category/{blockId:guid}")] // line 46
[ProducesResponseType(typeof(CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>), StatusCodes.Status200OK)] // line 47
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 48
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 49
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 50
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)] // line 51
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 52
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 53
public Task<ActionResult<CalculatorBlockResponseDto<CaseOutcomeByCategoryDto>>> // line 54
UpdateCaseOutcomeByCategory( // line 55
                [FromRoute] Guid tenantId, // line 56
                [FromRoute] Guid projectId, // line 57
                [FromRoute] Guid notebookId, // line 58
                [FromRoute] Guid blockId, // line 59
                [FromBody] CaseOutcomeByCategoryDto dto, // line 60
                [FromQuery] bool skipExecute = false) // line 61
{ // line 62
    // The route segment, type name and fallback title must match the create endpoint. This call
    // has no InsertAfterBlockId because a replace keeps the block where it is. attributeName is
    // checked with the flag set to true, the same as on create.
    return ReplaceCalculatorConfiguration( // line 63
        tenantId, // line 64
        projectId, // line 65
        notebookId, // line 66
        blockId, // line 67
        "case-outcome-by-category", // line 68
        "CalculatorCaseOutcomeByCategory", // line 69
        CalculatorMappers.ToCaseOutcomeByCategoryConfiguration(dto), // line 70
        dto, // line 71
        dto.BlockTitle, // line 72
        "Case Outcome by " + dto.AttributeName, // line 73
        dto.BlockDescription, // line 74
        skipExecute, // line 75
        new[] { ("attributeName", dto.AttributeName, true) }); // line 76
} // line 77

/// <summary>
/// Creates a Duplicate Cases calculator block.
/// </summary>
[HttpPost("duplicate-cases")] // line 81
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateCasesDto>), StatusCodes.Status201Created)] // line 82
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 83
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 84
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 85
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 86
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateCasesDto>>> // line 87
CreateDuplicateCases( // line 88
                [FromRoute] Guid tenantId, // line 89
                [FromRoute] Guid projectId, // line 90
                [FromRoute] Guid notebookId, // line 91
                [FromBody] DuplicateCasesDto? dto, // line 92
                [FromQuery] bool skipExecute = false) // line 93
{ // line 94
    // A missing or null body is replaced by a default DuplicateCasesDto, so POST with no body
    // still creates a block. The default has no title, description or anchor block, so the helper
    // gets nulls for all three. The fallback title "Duplicate Cases" covers the missing title.
    var parityDto = dto ?? new DuplicateCasesDto(); // line 95
    // The column list is null because this calculator has no column names to check. The 422
    // response is also not declared for this route.
    return CreateTypedCalculator( // line 96
        tenantId, // line 97
        projectId, // line 98
        notebookId, // line 99
        "duplicate-cases", // line 100
        "CalculatorDuplicateCases", // line 101
        CalculatorMappers.ToDuplicateCasesConfiguration(parityDto), // line 102
        parityDto, // line 103
        parityDto.BlockTitle, // line 104
        "Duplicate Cases", // line 105
        parityDto.BlockDescription, // line 106
        parityDto.InsertAfterBlockId, // line 107
        skipExecute, // line 108
        null);
} // line 109

/// <summary>
/// Updates a Duplicate Cases calculator block.
/// </summary>
[HttpPut("duplicate-cases/{blockId:guid}")] // line 113
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateCasesDto>), StatusCodes.Status200OK)] // line 114
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 115
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 116
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 117
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)] // line 118
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 119
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateCasesDto>>> // line 120
UpdateDuplicateCases( // line 121
                [FromRoute] Guid tenantId, // line 122
                [FromRoute] Guid projectId, // line 123
                [FromRoute] Guid notebookId, // line 124
                [FromRoute] Guid blockId, // line 125
                [FromBody] DuplicateCasesDto? dto, // line 126
                [FromQuery] bool skipExecute = false) // line 127
{ // line 128
    // Same null-body default as the create endpoint. An empty PUT therefore resets the block's
    // configuration to the mapper's defaults. The existing settings are not kept.
    var parityDto = dto ?? new DuplicateCasesDto(); // line 129
    // The column list is null because this calculator has no column names to check. The 422
    // response is also not declared for this route.
    return ReplaceCalculatorConfiguration( // line 130
        tenantId, // line 131
        projectId, // line 132
        notebookId, // line 133
        blockId, // line 134
        "duplicate-cases", // line 135
        "CalculatorDuplicateCases", // line 136
        CalculatorMappers.ToDuplicateCasesConfiguration(parityDto), // line 137
        parityDto, // line 138
        parityDto.BlockTitle, // line 139
        "Duplicate Cases", // line 140
        parityDto.BlockDescription, // line 141
        skipExecute, // line 142
        null);
} // line 143

/// <summary>
/// Creates a Duplicate Events calculator block.
/// </summary>
[HttpPost("duplicate-events")] // line 147
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateEventsDto>), StatusCodes.Status201Created)] // line 148
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 149
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 150
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 151
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 152
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateEventsDto>>> // line 153
CreateDuplicateEvents( // line 154
                [FromRoute] Guid tenantId, // line 155
                [FromRoute] Guid projectId, // line 156
                [FromRoute] Guid notebookId, // line 157
                [FromBody] DuplicateEventsDto? dto, // line 158
                [FromQuery] bool skipExecute = false) // line 159
{ // line 160
    // A null body becomes a default DuplicateEventsDto, so POST with no body still creates a
    // block. Title, description and InsertAfterBlockId are then all null.
    var parityDto = dto ?? new DuplicateEventsDto(); // line 161
    // The column list is null because this calculator has no column names to check.
    return CreateTypedCalculator( // line 162
        tenantId, // line 163
        projectId, // line 164
        notebookId, // line 165
        "duplicate-events", // line 166
        "CalculatorDuplicateEvents", // line 167
        CalculatorMappers.ToDuplicateEventsConfiguration(parityDto), // line 168
        parityDto, // line 169
        parityDto.BlockTitle, // line 170
        "Duplicate Events", // line 171
        parityDto.BlockDescription, // line 172
        parityDto.InsertAfterBlockId, // line 173
        skipExecute, // line 174
        null);
} // line 175

/// <summary>
/// Updates a Duplicate Events calculator block.
/// </summary>
[HttpPut("duplicate-events/{blockId:guid}")] // line 179
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateEventsDto>), StatusCodes.Status200OK)] // line 180
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 181
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 182
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 183
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)] // line 184
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 185
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateEventsDto>>> // line 186
UpdateDuplicateEvents( // line 187
                [FromRoute] Guid tenantId, // line 188
                [FromRoute] Guid projectId, // line 189
                [FromRoute] Guid notebookId, // line 190
                [FromRoute] Guid blockId, // line 191
                [FromBody] DuplicateEventsDto? dto, // line 192
                [FromQuery] bool skipExecute = false) // line 193
{ // line 194
    // Same null-body default as the create endpoint. An empty PUT therefore replaces the stored
    // configuration with the defaults. It does not leave the block unchanged.
    var parityDto = dto ?? new DuplicateEventsDto(); // line 195
    // The column list is null because this calculator has no column names to check.
    return ReplaceCalculatorConfiguration( // line 196
        tenantId, // line 197
        projectId, // line 198
        notebookId, // line 199
        blockId, // line 200
        "duplicate-events", // line 201
        "CalculatorDuplicateEvents", // line 202
        CalculatorMappers.ToDuplicateEventsConfiguration(parityDto), // line 203
        parityDto, // line 204
        parityDto.BlockTitle, // line 205
        "Duplicate Events", // line 206
        parityDto.BlockDescription, // line 207
        skipExecute, // line 208
        null);
} // line 209

/// <summary>
/// Creates a 3-Way Match calculator block.
/// </summary>
[HttpPost("3-way-match")] // line 213
[ProducesResponseType(typeof(CalculatorBlockResponseDto<ThreeWayMatchDto>), StatusCodes.Status201Created)] // line 214
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 215
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 216
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 217
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 218
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 219
public Task<ActionResult<CalculatorBlockResponseDto<ThreeWayMatchDto>>> // line 220
CreateThreeWayMatch( // line 221
                [FromRoute] Guid tenantId, // line 222
                [FromRoute] Guid projectId, // line 223
                [FromRoute] Guid notebookId, // line 224
                [FromBody] ThreeWayMatchDto dto, // line 225
                [FromQuery] bool skipExecute = false) // line 226
{ // line 227
    // Both the quantity and value column names are passed with the flag set to true. The check
    // applies to both of them, and the list order sets the order in which they are checked.
    return CreateTypedCalculator( // line 228
        tenantId, // line 229
        projectId, // line 230
        notebookId, // line 231
        "3-way-match", // line 232
        "Calculator3WayMatch", // line 233
        CalculatorMappers.ToThreeWayMatchConfiguration(dto), // line 234
        dto, // line 235
        dto.BlockTitle, // line 236
        "3-Way Match", // line 237
        dto.BlockDescription, // line 238
        dto.InsertAfterBlockId, // line 239
        skipExecute, // line 240
        new[] {
        ("quantityColumnName", dto.QuantityColumnName, true), // line 241
        ("valueColumnName", dto.ValueColumnName, true) }); // line 242
} // line 243

/// <summary>
/// Updates a 3-Way Match calculator block.
/// </summary>
[HttpPut("3-way-match/{blockId:guid}")] // line 247
[ProducesResponseType(typeof(CalculatorBlockResponseDto<ThreeWayMatchDto>), StatusCodes.Status200OK)] // line 248
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 249
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 250
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 251
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)] // line 252
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 253
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 254
public Task<ActionResult<CalculatorBlockResponseDto<ThreeWayMatchDto>>> // line 255
UpdateThreeWayMatch( // line 256
                [FromRoute] Guid tenantId, // line 257
                [FromRoute] Guid projectId, // line 258
                [FromRoute] Guid notebookId, // line 259
                [FromRoute] Guid blockId, // line 260
                [FromBody] ThreeWayMatchDto dto, // line 261
                [FromQuery] bool skipExecute = false) // line 262
{ // line 263
    // This must pass the same "3-way-match" and "Calculator3WayMatch" strings as the create
    // endpoint, and the same column list. Otherwise a block created by POST cannot be updated
    // consistently by PUT.
    return ReplaceCalculatorConfiguration( // line 264
        tenantId, // line 265
        projectId, // line 266
        notebookId, // line 267
        blockId, // line 268
        "3-way-match", // line 269
        "Calculator3WayMatch", // line 270
        CalculatorMappers.ToThreeWayMatchConfiguration(dto), // line 271
        dto, // line 272
        dto.BlockTitle, // line 273
        "3-Way Match", // line 274
        dto.BlockDescription, // line 275
        skipExecute, // line 276
        new[] {
        ("quantityColumnName", dto.QuantityColumnName, true), // line 277
        ("valueColumnName", dto.ValueColumnName, true) }); // line 278
} // line 279

/// <summary>
/// Creates an Outstanding Invoices calculator block.
/// </summary>
[HttpPost("outstanding-invoices")] // line 283
[ProducesResponseType(typeof(CalculatorBlockResponseDto<OutstandingInvoicesDto>), StatusCodes.Status201Created)] // line 284
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 285
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 286
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 287
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 288
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 289
public Task<ActionResult<CalculatorBlockResponseDto<OutstandingInvoicesDto>>> // line 290
CreateOutstandingInvoices( // line 291
                [FromRoute] Guid tenantId, // line 292
                [FromRoute] Guid projectId, // line 293
                [FromRoute] Guid notebookId, // line 294
                [FromBody] OutstandingInvoicesDto dto, // line 295
                [FromQuery] bool skipExecute = false) // line 296
{ // line 297
    // The field names in the tuples are the camel-case JSON names of the DTO properties. They are
    // presumably used to name the failing field in a 422 response, so keep them in step with the
    // DTO if a property is renamed.
    return CreateTypedCalculator( // line 298
        tenantId, // line 299
        projectId, // line 300
        notebookId, // line 301
        "outstanding-invoices", // line 302
        "CalculatorOutstandingInvoices", // line 303
        CalculatorMappers.ToOutstandingInvoicesConfiguration(dto), // line 304
        dto, // line 305
        dto.BlockTitle, // line 306
        "Outstanding Invoices", // line 307
        dto.BlockDescription, // line 308
        dto.InsertAfterBlockId, // line 309
        skipExecute, // line 310
        new[] {
        ("isInvoiceOutstandingAttribute", dto.IsInvoiceOutstandingAttribute, true), // line 311
        ("valueAttribute", dto.ValueAttribute, true) }); // line 312
} // line 313

/// <summary>
/// Updates an Outstanding Invoices calculator block.
/// </summary>
[HttpPut("outstanding-invoices/{blockId:guid}")] // line 317
[ProducesResponseType(typeof(CalculatorBlockResponseDto<OutstandingInvoicesDto>), StatusCodes.Status200OK)] // line 318
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 319
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 320
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 321
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)] // line 322
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 323
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 324
public Task<ActionResult<CalculatorBlockResponseDto<OutstandingInvoicesDto>>> // line 325
UpdateOutstandingInvoices( // line 326
                [FromRoute] Guid tenantId, // line 327
                [FromRoute] Guid projectId, // line 328
                [FromRoute] Guid notebookId, // line 329
                [FromRoute] Guid blockId, // line 330
                [FromBody] OutstandingInvoicesDto dto, // line 331
                [FromQuery] bool skipExecute = false) // line 332
{ // line 333
    // The column list and strings must mirror the create endpoint. Only the create path accepts
    // InsertAfterBlockId, so moving a block is not possible through this PUT.
    return ReplaceCalculatorConfiguration( // line 334
        tenantId, // line 335
        projectId, // line 336
        notebookId, // line 337
        blockId, // line 338
        "outstanding-invoices", // line 339
        "CalculatorOutstandingInvoices", // line 340
        CalculatorMappers.ToOutstandingInvoicesConfiguration(dto), // line 341
        dto, // line 342
        dto.BlockTitle, // line 343
        "Outstanding Invoices", // line 344
        dto.BlockDescription, // line 345
        skipExecute, // line 346
        new[] {
        ("isInvoiceOutstandingAttribute", dto.IsInvoiceOutstandingAttribute, true), // line 347
        ("valueAttribute", dto.ValueAttribute, true) }); // line 348
} // line 349

/// <summary>
/// Creates a Duplicate Invoices calculator block.
/// </summary>
[HttpPost("duplicate-invoices")] // line 353
[ProducesResponseType(typeof(CalculatorBlockResponseDto<DuplicateInvoicesDto>), StatusCodes.Status201Created)] // line 354
[ProducesResponseType(typeof(ValidationProblemDetails), StatusCodes.Status400BadRequest)] // line 355
[ProducesResponseType(StatusCodes.Status401Unauthorized)] // line 356
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)] // line 357
[ProducesResponseType(typeof(CalculatorValidationProblemDto), StatusCodes.Status422UnprocessableEntity)] // line 358
[ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)] // line 359
public Task<ActionResult<CalculatorBlockResponseDto<DuplicateInvoicesDto>>> // line 360
CreateDuplicateInvoices( // line 361
                [FromRoute] Guid tenantId, // line 362
                [FromRoute] Guid projectId, // line 363
                [FromRoute] Guid notebookId, // line 364
                [FromBody] DuplicateInvoicesDto dto, // line 365
                [FromQuery] bool skipExecute = false) // line 366
{ // line 367
    // The type name comes from nameof here, unlike the string literals in the other endpoints.
    // Renaming the engine class then breaks the build instead of silently storing a name that no
    // longer resolves. The route segment just above has no such check.
    return CreateTypedCalculator( // line 368
        tenantId, // line 369
        projectId, // line 370
        notebookId, // line 371
        "duplicate-invoices",
        nameof(valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable.CalculatorDuplicateInvoices), // line 372
        CalculatorMappers.ToDuplicateInvoicesConfiguration(dto), // line 373
        dto, // line 374
        dto.BlockTitle, // line 375
        "Duplicate Invoices", // line 376
        dto.BlockDescription, // line 377
        dto.InsertAfterBlockId, // line 378
        skipExecute, // line 379
        new[] {
        ("invoiceNumberColumnName", dto.InvoiceNumberColumnName, true), // line 380
        ("vendorColumnName", dto.VendorColumnName, true), // line 381
        ("invoiceAmountColumnName", dto.InvoiceAmountColumnName, true), // line 382
        ("invoiceDateColumnName", dto.InvoiceDateColumnName, true), // line 383
        ("dueDateColumnName", dto.DueDateColumnName, false) }); // line 384
} // line 385
    } // line 386
} // line 387
