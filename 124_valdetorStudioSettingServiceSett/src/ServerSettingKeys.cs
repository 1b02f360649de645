/*
 * Holds the keys for server-level settings as compile-time constants, each equal to its own name.
 * Several, such as BaseCurrency and TimeoutMinutes, share their text with
 * TenantSettingDefaultSettingKeys, so one key string names the same setting at tenant and server
 * level, and SettingDefaults indexes its fallback table with some of these keys.
 */
namespace valdetor.Studio.SettingService.Settings;

/// <summary>
/// String constants for server setting keys to avoid duplication and ensure consistency
/// </summary>
public static class ServerSettingKeys
{
    public const string BaseCurrency = "BaseCurrency";
    public const string MainTimeZone = "MainTimeZone";
    public const string Email = "Email";
    public const string CopilotExpert = "CopilotExpert";
    public const string CopilotLanguage = "CopilotLanguage";
    public const string SupportChat = "SupportChat";
    /// <summary>
    /// SettingDefaults falls back to "False" here, which bool.TryParse in GetDefaultBool turns into
    /// false.
    /// </summary>
    public const string ExecuteInBackground = "ExecuteInBackground";
    /// <summary>
    /// SettingDefaults maps this key to "30", which GetDefaultInt parses to 30.
    /// </summary>
    public const string TimeoutMinutes = "TimeoutMinutes";
    public const string EnableMfaByDefault = "EnableMfaByDefault";
    public const string ApplicationColors = "ApplicationColors";
    public const string ChartColors = "ChartColors";
    public const string TelemetryEnabled = "TelemetryEnabled";
    public const string ServerCopilotDisabled = "ServerCopilotDisabled";
    public const string ServerEmailDisabled = "ServerEmailDisabled";
    public const string AdvanceUploaderDisabled = "AdvanceUploaderDisabled";
    public const string LocalLlmDisabled = "LocalLlmDisabled";
    public const string BraveSearchApiKey = "BraveSearchApiKey";
    public const string TeamsBotAppId = "TeamsBotAppId";
    public const string TeamsBotAppPassword = "TeamsBotAppPassword";
    public const string TeamsBotTenantId = "TeamsBotTenantId";
    public const string EnableNewFeatures = "EnableNewFeatures";
}
