/*
 * Request settings for an attribute-versus-activity matrix block: a derived-attributes flag, off
 * when omitted, plus the shared optional title, description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class AttributeVsActivityMatrixDto
{
    public bool IncludeDerivedAttributes { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
