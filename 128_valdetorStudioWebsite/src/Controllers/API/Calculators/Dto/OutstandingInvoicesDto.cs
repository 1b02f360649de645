/*
 * Request settings for an outstanding-invoices block. It holds two required attribute names, one
 * for the outstanding flag and one for the value, plus the shared optional title, description and
 * insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class OutstandingInvoicesDto
{
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string IsInvoiceOutstandingAttribute { get; init; } = string.Empty;

    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string ValueAttribute { get; init; } = string.Empty;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
