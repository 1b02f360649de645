/*
 * Response shape for one calculator block. It is generic over the configuration type, so each
 * calculator returns its own settings object alongside the shared status, error, warning and
 * timestamp fields.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class CalculatorBlockResponseDto<TConfig>
    where TConfig : class
{
    public Guid BlockId { get; init; }

    public string CalculatorType { get; init; } = string.Empty;

    public TConfig Config { get; init; }

    public string EnglishText { get; init; }

    public bool OutputAvailable { get; init; }

    public DateTime? LastExecutedUtc { get; init; }

    public bool HasError { get; init; }

    public string? ErrorMessage { get; init; }

    public bool HasWarning { get; init; }

    public string? EngineWarningMessage { get; init; }

    /// <summary>
    /// Starts as an empty array, so a response with no warnings serializes as an empty list and not
    /// as null.
    /// </summary>
    public string[] Warnings { get; init; } = Array.Empty<string>();

    public DateTime DateCreated { get; init; }

    public DateTime? DateModified { get; init; }
}
