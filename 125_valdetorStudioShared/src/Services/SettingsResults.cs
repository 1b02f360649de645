using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services;

/// <summary>Settings read for a tenant (key to value), or why they could not be read.</summary>
public class SettingsGetResult
{
    public bool Success { get; init; }
    public Dictionary<string, string> Settings { get; init; }
    public string ErrorMessage { get; init; }

    public static SettingsGetResult Ok(Dictionary<string, string> settings) => new() { Success = true, Settings = settings };

    public static SettingsGetResult Fail(string errorMessage) => new() { Success = false, ErrorMessage = errorMessage };
}

/// <summary>Outcome of writing settings: the message and code of the first failure.</summary>
public class SettingsUpdateResult
{
    public bool Success { get; init; }
    public string ErrorMessage { get; init; }
    public string ErrorCode { get; init; }

    public static SettingsUpdateResult Ok() => new() { Success = true };

    public static SettingsUpdateResult Fail(string errorMessage, string errorCode = null) => new() { Success = false, ErrorMessage = errorMessage, ErrorCode = errorCode };
}
