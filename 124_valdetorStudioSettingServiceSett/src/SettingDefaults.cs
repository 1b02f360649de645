namespace valdetor.Studio.SettingService.Settings;

/// <summary>
/// Hardcoded default values for server settings.
/// Used as fallback when a setting is not found at either tenant or server level.
/// </summary>
public static class SettingDefaults
{
    /// <summary>
    /// Keys are compared case-sensitively, and values are plain text such as "False" and "30",
    /// which bool.TryParse and int.TryParse accept but JSON deserialization of bool does not.
    /// </summary>
    private static readonly Dictionary<string, string> Defaults = new()
    {
        { ServerSettingKeys.MainTimeZone, "UTC" },
        { ServerSettingKeys.BaseCurrency, "USD" },
        { ServerSettingKeys.TimeoutMinutes, "30" },
        { ServerSettingKeys.ExecuteInBackground, "False" },
        { ServerSettingKeys.SupportChat, "False" },
        { ServerSettingKeys.CopilotExpert, "Level_3" },
        { ServerSettingKeys.CopilotLanguage, "Default" },
        { ServerSettingKeys.EnableMfaByDefault, "False" },
        { TenantSettingDefaultSettingKeys.UILanguage, "en-US" },
        { TenantSettingDefaultSettingKeys.NumberFormat, "en-US" },
    };

    /// <summary>
    /// Returns the hardcoded default value for a server setting, or null if no default exists.
    /// </summary>
    public static string GetDefault(string settingKey)
    {
        // Unknown keys return null; a null key throws ArgumentNullException from the dictionary.
        return Defaults.TryGetValue(settingKey, out var value) ? value : null;
    }

    /// <summary>
    /// Returns the hardcoded default value as a boolean, or the provided fallback.
    /// </summary>
    public static bool GetDefaultBool(string settingKey, bool fallback = false)
    {
        // "False" parses case-insensitively to false; a missing key or a non-boolean default
        // yields the fallback.
        return bool.TryParse(GetDefault(settingKey), out var value) ? value : fallback;
    }

    /// <summary>
    /// Returns the hardcoded default value as an integer, or the provided fallback.
    /// </summary>
    public static int GetDefaultInt(string settingKey, int fallback = 0)
    {
        // "30" parses to 30; "Level_3" or a missing key returns the fallback.
        return int.TryParse(GetDefault(settingKey), out var value) ? value : fallback;
    }
}
