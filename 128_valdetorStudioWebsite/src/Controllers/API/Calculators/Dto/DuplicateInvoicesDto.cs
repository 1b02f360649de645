/*
 * Request settings for a duplicate-invoices block. It holds four required column names for invoice
 * number, vendor, amount and date, an optional due-date column, and the shared optional title,
 * description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class DuplicateInvoicesDto
{
    /// <summary>
    /// Each of the four required names must have 1 to 255 characters. Required also fails on
    /// whitespace-only text, so the empty defaults never pass validation.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string InvoiceNumberColumnName { get; init; } = string.Empty;

    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string VendorColumnName { get; init; } = string.Empty;

    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string InvoiceAmountColumnName { get; init; } = string.Empty;

    [Required]
    [StringLength(255, MinimumLength = 1)]
    public string InvoiceDateColumnName { get; init; } = string.Empty;

    [StringLength(255)]
    public string? DueDateColumnName { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
