namespace valdetor.Api.Client;

/// <summary>
/// Outcome of a call to the valdetor API. Callers test success under both names, Ok and Success,
/// so they are one value.
/// </summary>
public enum ValdetorApiResult
{
    Ok,
    Error,
    ValidationIssue,
    Success = Ok
}
