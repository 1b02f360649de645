namespace valdetor.Studio.SettingService.Settings
{
    /// <summary>
    /// String constants for tenant setting keys to avoid duplication and ensure consistency
    /// </summary>
    public static class TenantSettingDefaultSettingKeys
    {
        /// <summary>
        /// Base currency setting key
        /// </summary>
        public const string BaseCurrency = "BaseCurrency";

        /// <summary>
        /// Main timezone setting key
        /// </summary>
        public const string MainTimeZone = "MainTimeZone";

        /// <summary>
        /// Email setting key
        /// </summary>
        public const string Email = "Email";

        /// <summary>
        /// Graph Email setting key
        /// </summary>
        public const string GraphEmail = "GraphEmail";

        /// <summary>
        /// CopilotExpert setting key
        /// </summary>
        public const string CopilotExpert = "CopilotExpert";

        /// <summary>
        /// CopilotPython setting key
        /// </summary>
        public const string CopilotPython = "CopilotPython";

        /// <summary>
        /// These keys match ServerSettingKeys where both define them, so tenant and server lookups
        /// meet on the same string.
        /// </summary>
        public const string MicrosoftTeams = "MicrosoftTeams";
        public const string CopilotLanguage = "CopilotLanguage";
        public const string CopilotExtraInstructions = "CopilotExtraInstructions";
        public const string SupportChat = "SupportChat";
        public const string ExecuteInBackground = "ExecuteInBackground";

        /// <summary>
        /// Timeout in minutes setting key
        /// </summary>
        public const string TimeoutMinutes = "TimeoutMinutes";

        /// <summary>
        /// Enable MFA by default for all users
        /// </summary>
        public const string EnableMfaByDefault = "EnableMfaByDefault";
        /// <summary>
        /// UILanguage and NumberFormat have entries in SettingDefaults, both "en-US".
        /// </summary>
        public const string UILanguage = "UILanguage";
        public const string NumberFormat = "NumberFormat";

        /// <summary>
        /// DateTimeFormat has no hardcoded default, so SettingDefaults.GetDefault returns null for
        /// it.
        /// </summary>
        public const string DateTimeFormat = "DateTimeFormat";

        /// <summary>
        /// Enable new/experimental features for visibility testing
        /// </summary>
        public const string EnableNewFeatures = "EnableNewFeatures";
    }

    /// <summary>
    /// String constants for tenant setting types to avoid duplication and ensure consistency
    /// </summary>
    public static class TenantSettingTypes
    {
        /// <summary>
        /// String type setting
        /// </summary>
        public const string String = "String";

        /// <summary>
        /// Boolean type setting
        /// </summary>
        public const string Boolean = "Boolean";

        /// <summary>
        /// List type setting
        /// </summary>
        public const string List = "List";

        /// <summary>
        /// List multi select type setting
        /// </summary>
        public const string ListMultiSelect = "ListMultiSelect";

        /// <summary>
        /// Integer type setting
        /// </summary>
        public const string Int = "Int";

        /// <summary>
        /// Double type setting
        /// </summary>
        public const string Double = "Double";

        /// <summary>
        /// ListKeyValue type setting
        /// </summary>
        public const string ListKeyValue = "ListKeyValue";

        /// <summary>
        /// DateTime type setting
        /// </summary>
        public const string DateTime = "DateTime";

        /// <summary>
        /// DateTimeRange type setting
        /// </summary>
        public const string DateTimeRange = "DateTimeRange";
    }
}
