/*
 * Error body for failed semantic validation. It holds the calculator type and a list of issues,
 * and each issue names a field, a code and a message.
 */
namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class CalculatorValidationProblemDto
{
    public string Error { get; init; } = "SemanticValidation";

    public string CalculatorType { get; init; } = string.Empty;

    /// <summary>
    /// Starts as an empty array when no issues are given.
    /// </summary>
    public CalculatorValidationIssue[] Issues { get; init; } = Array.Empty<CalculatorValidationIssue>();
}

public sealed class CalculatorValidationIssue
{
    public string Field { get; init; } = string.Empty;

    public string Code { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;
}
