/*
 * Builds TenantSetting objects for one tenant with a preset category, key, name and description.
 * It then stores the value through a typed setter, so SettingType always matches the way the value
 * was written. Each method returns a new object and none touches storage. Only
 * CreateDefaultBaseCurrency fills the audit fields; the others leave DateCreated at DateTime's
 * default and DateModified and ModifiedBy null.
 */
namespace valdetor.Studio.SettingService.Settings
{
    /// <summary>
    /// Factory class for creating default tenant settings
    /// </summary>
    public static class TenantSettingDefaultsFactory
    {
        /// <summary>
        /// Creates a default BaseCurrency setting for a tenant
        /// </summary>
        public static TenantSetting CreateDefaultBaseCurrency(Guid tenantId, Guid userId, string baseCurrency = "USD")
        {
            // Each date reads the clock separately, and DateModified is pushed five seconds ahead:
            // created at 12:00:00 gives modified about 12:00:05.
            var setting = new TenantSetting
            {
                Category = "Currency",
                IsEncrypted = false,
                SettingDescription = "Currency used to handle other currencies.",
                SettingKey = "BaseCurrency",
                SettingName = "Base Currency",
                TenantId = tenantId,
                DateCreated = DateTime.UtcNow,
                DateModified = DateTime.UtcNow.AddSeconds(5),
                ModifiedBy = userId
            };

            // Keeps the currency text as given and marks SettingType as String; the key literal
            // above matches ServerSettingKeys.BaseCurrency.
            setting.SetValueAsString(baseCurrency);
            return setting;
        }

        /// <summary>
        /// Creates a default ExecuteInBackground setting for a tenant
        /// </summary>
        public static TenantSetting CreateDefaultExecuteInBackground(Guid tenantId, bool executeInBackground = false)
        {
            var setting = new TenantSetting
            {
                Category = "Optimization",
                IsEncrypted = false,
                SettingDescription = "Used to not execute when notebooks are loaded",
                SettingKey = "ExecuteInBackground",
                SettingName = "Execute In Background",
                TenantId = tenantId
            };

            // The boolean setter writes JSON, so false becomes the lowercase text false, which
            // GetValueAsBoolean reads back; SettingDefaults holds "False" capitalised for the same
            // key.
            setting.SetValueAsBoolean(executeInBackground);
            return setting;
        }

        /// <summary>
        /// Creates a default MainTimeZone setting for a tenant
        /// </summary>
        public static TenantSetting CreateDefaultMainTimeZone(Guid tenantId, string mainTimeZone = "UTC")
        {
            var setting = new TenantSetting
            {
                Category = "TimeZone",
                IsEncrypted = false,
                SettingDescription = "Timezone set for the company.",
                SettingKey = "MainTimeZone",
                SettingName = "Main Timezone",
                TenantId = tenantId
            };

            // The default "UTC" equals the MainTimeZone fallback in SettingDefaults.
            setting.SetValueAsString(mainTimeZone);
            return setting;
        }

        /// <summary>
        /// Creates a default Email setting for a tenant
        /// </summary>
        public static TenantSetting CreateDefaultEmail(Guid tenantId, string value)
        {
            var setting = new TenantSetting
            {
                Category = "Email",
                IsEncrypted = true, // Email might contain sensitive SMTP settings
                SettingDescription = "Email Settings",
                SettingKey = "Email",
                SettingName = "Email",
                TenantId = tenantId
            };

            // The value is stored as plain text; IsEncrypted is only a flag on the object, and
            // this method encrypts nothing.
            setting.SetValueAsString(value);
            return setting;
        }

        /// <summary>
        /// Creates a default Timeout setting for a tenant
        /// </summary>
        public static TenantSetting CreateDefaultTimeout(Guid tenantId, string value)
        {
            var setting = new TenantSetting
            {
                Category = "Application",
                IsEncrypted = false,
                SettingDescription = "Tenant application timeout interval in minutes",
                SettingKey = "TimeoutMinutes",
                SettingName = "Timeout Minutes",
                TenantId = tenantId
            };

            // The timeout stays a string, so SettingType is String rather than Int, yet
            // GetValueAsInt on "30" still returns 30 because JSON reads the bare number.
            setting.SetValueAsString(value);
            return setting;
        }
    }
}
