/*
 * Request settings for a process-performance-matrix block: optional conformance-issue and
 * performance attribute names of up to 255 characters each, plus the shared optional title,
 * description and insert position.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class ProcessPerformanceMatrixDto
{
    [StringLength(255)]
    public string? ConformanceIssueAttribute { get; init; }

    [StringLength(255)]
    public string? PerformanceAttributeName { get; init; }

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
