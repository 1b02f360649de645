using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Service for managing global application settings.
/// Handles reading and updating settings stored in TenantSetting table at tenant level.
/// </summary>
public class SettingsService
{
    private readonly ValdetorDbService _dbService;
    private readonly ILogger<SettingsService> _logger;

    /// <summary>
    /// Constructor to create the object. Called by the Dependency Injection service.
    /// </summary>
    public SettingsService(ValdetorDbService dbService, ILogger<SettingsService> logger)
    {
        _dbService = dbService;
        _logger = logger;
    }

    /// <summary>
    /// Set the Database Repository to run as a root level user. This is for trusted services that require full access.
    /// </summary>
    public void InitializeFullPermissions()
    {
        _dbService.InitFullPermissions();
    }

    #region Category Constants

    /// <summary>
    /// Standard setting categories
    /// </summary>
    public static class Categories
    {
        /// <summary>General application settings</summary>
        public const string General = "General";

        /// <summary>Theme and appearance settings</summary>
        public const string Theme = "Theme";

        /// <summary>Email and SMTP settings</summary>
        public const string Email = "Email";

        /// <summary>Copilot/AI settings</summary>
        public const string Copilot = "Copilot";

        /// <summary>Security settings</summary>
        public const string Security = "Security";

        /// <summary>Localization settings</summary>
        public const string Localization = "Localization";
    }

    #endregion

    #region Setting Keys

    /// <summary>
    /// Standard setting keys
    /// </summary>
    public static class Keys
    {
        // General
        /// <summary>Main timezone setting key</summary>
        public const string MainTimeZone = "MainTimeZone";

        /// <summary>Base currency setting key</summary>
        public const string BaseCurrency = "BaseCurrency";

        /// <summary>Number format setting key</summary>
        public const string NumberFormat = "NumberFormat";

        // Theme
        /// <summary>Primary color setting key</summary>
        public const string PrimaryColor = "PrimaryColor";

        /// <summary>Secondary color setting key</summary>
        public const string SecondaryColor = "SecondaryColor";

        /// <summary>Logo URL setting key</summary>
        public const string LogoUrl = "LogoUrl";

        /// <summary>Theme name setting key</summary>
        public const string ThemeName = "ThemeName";

        // Email
        /// <summary>SMTP server setting key</summary>
        public const string SmtpServer = "SmtpServer";

        /// <summary>SMTP port setting key</summary>
        public const string SmtpPort = "SmtpPort";

        /// <summary>SMTP username setting key</summary>
        public const string SmtpUsername = "SmtpUsername";

        /// <summary>SMTP password setting key (encrypted)</summary>
        public const string SmtpPassword = "SmtpPassword";

        /// <summary>Use Graph API setting key</summary>
        public const string UseGraphApi = "UseGraphApi";

        /// <summary>From address setting key</summary>
        public const string FromAddress = "FromAddress";

        // Copilot
        /// <summary>Copilot enabled setting key</summary>
        public const string CopilotEnabled = "CopilotEnabled";

        /// <summary>Copilot expert mode setting key</summary>
        public const string CopilotExpert = "CopilotExpert";

        /// <summary>Copilot language setting key</summary>
        public const string CopilotLanguage = "CopilotLanguage";

        /// <summary>Default LLM provider setting key</summary>
        public const string DefaultProvider = "DefaultProvider";

        /// <summary>Default LLM model setting key</summary>
        public const string DefaultModel = "DefaultModel";

        /// <summary>Maximum tokens for LLM requests</summary>
        public const string MaxTokens = "MaxTokens";

        // Security
        /// <summary>Default timeout in minutes</summary>
        public const string TimeoutMinutes = "TimeoutMinutes";

        /// <summary>Enable MFA by default</summary>
        public const string EnableMfaByDefault = "EnableMfaByDefault";

        /// <summary>Allowed email domains</summary>
        public const string AllowedDomains = "AllowedDomains";
    }

    #endregion

    #region Get All Settings

    /// <summary>
    /// Gets all settings for a tenant.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <returns>Dictionary of all settings</returns>
    public async Task<SettingsGetResult> GetAllSettingsAsync(Guid tenantId)
    {
        try
        {
            var settings = await _dbService.Database.TenantSettings.GetAllTenantSettingsAsync(tenantId);

            // Keys are expected to be unique per tenant; if the repository ever returned two rows
            // with the same key, ToDictionary would throw and the caller would get the generic
            // failure result.
            var result = settings.ToDictionary(
                s => s.SettingKey,
                s => s.SettingValue
            );

            return SettingsGetResult.Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all settings for tenant {TenantId}", tenantId);
            return SettingsGetResult.Fail("An error occurred while retrieving settings");
        }
    }

    #endregion

    #region Get Settings by Category

    /// <summary>
    /// Gets settings filtered by category.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <param name="category">The category to filter by</param>
    /// <returns>Dictionary of settings in the specified category</returns>
    public async Task<SettingsGetResult> GetSettingsByCategoryAsync(Guid tenantId, string category)
    {
        try
        {
            var settings = await _dbService.Database.TenantSettings.GetAllTenantSettingsAsync(tenantId);

            // The category match ignores case, so "theme" and "Theme" select the same rows. A row
            // with a null Category would throw here and turn the whole call into a failure.
            var result = settings
                .Where(s => s.Category.Equals(category, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(
                    s => s.SettingKey,
                    s => s.SettingValue
                );

            return SettingsGetResult.Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting settings for category {Category} in tenant {TenantId}",
                category, tenantId);
            return SettingsGetResult.Fail("An error occurred while retrieving settings");
        }
    }

    #endregion

    #region Get Single Setting

    /// <summary>
    /// Gets a single setting value with inheritance from parent tenants.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <param name="key">Setting key</param>
    /// <returns>Setting value or null if not found</returns>
    public async Task<string> GetSettingAsync(Guid tenantId, string key)
    {
        try
        {
            // Unlike the dictionary methods, this lookup asks the repository to fall back through
            // parent tenants, so the value returned may not belong to this tenant's own row.
            return await _dbService.Database.TenantSettings.GetSettingWithInheritanceAsync(tenantId, key);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting setting {Key} for tenant {TenantId}", key, tenantId);
            // A null return here means either that no value exists or that the lookup failed.
            // Callers cannot tell the two apart without reading the log.
            return null;
        }
    }

    /// <summary>
    /// Gets a single setting value synchronously.
    /// </summary>
    public string GetSetting(Guid tenantId, string key)
    {
        try
        {
            // This is the blocking twin of GetSettingAsync, with the same inheritance lookup and
            // the same null on error.
            return _dbService.Database.TenantSettings.GetSettingWithInheritance(tenantId, key);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting setting {Key} for tenant {TenantId}", key, tenantId);
            return null;
        }
    }

    #endregion

    #region Update Settings

    /// <summary>
    /// Updates multiple settings at once. Creates missing settings.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <param name="settings">Dictionary of setting keys to values</param>
    /// <param name="userId">User making the update</param>
    /// <returns>Result indicating success or failure</returns>
    public async Task<SettingsUpdateResult> UpdateSettingsAsync(
        Guid tenantId,
        Dictionary<string, string> settings,
        Guid? userId = null)
    {
        try
        {
            // Settings are written one at a time with no surrounding transaction. If the third of
            // five keys fails, the first two stay saved and the rest are never attempted.
            foreach (var setting in settings)
            {
                var result = await SetSettingAsync(tenantId, setting.Key, setting.Value, userId);
                if (!result.Success)
                {
                    // The failure returned is the one produced by SetSettingAsync, so its message
                    // and code reach the caller unchanged.
                    return result; // Return first failure
                }
            }

            _logger.LogInformation("Updated {Count} settings for tenant {TenantId}",
                settings.Count, tenantId);

            return SettingsUpdateResult.Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating settings for tenant {TenantId}", tenantId);
            return SettingsUpdateResult.Fail("An error occurred while updating settings");
        }
    }

    /// <summary>
    /// Updates or creates a single setting.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <param name="key">Setting key</param>
    /// <param name="value">Setting value</param>
    /// <param name="userId">User making the update</param>
    /// <returns>Result indicating success or failure</returns>
    public async Task<SettingsUpdateResult> SetSettingAsync(
        Guid tenantId,
        string key,
        string value,
        Guid? userId = null)
    {
        try
        {
            // Verify tenant exists
            var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
            // Checking the tenant first means an unknown tenant yields the TENANT_NOT_FOUND code
            // instead of whatever error the insert would raise.
            if (tenant == null)
            {
                return SettingsUpdateResult.Fail("Tenant not found", "TENANT_NOT_FOUND");
            }

            // Check if setting exists at this tenant level
            var existing = await _dbService.Database.TenantSettings.GetTenantSettingAsync(tenantId, key);

            // A null value is a request to remove this tenant's own row so the inherited value
            // applies again. When no row exists, nothing is written and the call still succeeds.
            if (value == null)
            {
                // Delete the setting (inherit from parent)
                if (existing != null)
                {
                    await _dbService.Database.TenantSettings.DeleteSettingAsync(tenantId, key);
                    _logger.LogInformation("Deleted setting {Key} for tenant {TenantId}", key, tenantId);
                }
                return SettingsUpdateResult.Ok();
            }

            // Category and IsEncrypted are set only when the row is created. Updating an existing
            // row leaves them as they were stored.
            if (existing != null)
            {
                // Update existing setting
                existing.SettingValue = value;
                existing.ModifiedBy = userId;
                await _dbService.Database.TenantSettings.UpdateTenantSettingAsync(existing);
            }
            else
            {
                // Create new setting
                var newSetting = new TblTenantSetting
                {
                    TenantId = tenantId,
                    SettingKey = key,
                    SettingName = key,
                    SettingValue = value,
                    SettingType = "String",
                    Category = DetermineCategory(key),
                    IsEncrypted = IsEncryptedSetting(key)
                };
                // New rows always get SettingType "String" and use the key as their display name.
                await _dbService.Database.TenantSettings.AddTenantSettingAsync(newSetting);
            }

            _logger.LogInformation("Set setting {Key} for tenant {TenantId}", key, tenantId);
            return SettingsUpdateResult.Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting {Key} for tenant {TenantId}", key, tenantId);
            return SettingsUpdateResult.Fail("An error occurred while updating the setting");
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Keys are matched exactly and with case, so "primarycolor" falls through to General. The
    /// three time zone, currency and number format keys are listed under General in Keys but are
    /// filed under Localization here.
    /// </summary>
    private static string DetermineCategory(string key)
    {
        // Theme settings
        if (key == Keys.PrimaryColor || key == Keys.SecondaryColor ||
            key == Keys.LogoUrl || key == Keys.ThemeName)
        {
            return Categories.Theme;
        }

        // Email settings
        if (key == Keys.SmtpServer || key == Keys.SmtpPort ||
            key == Keys.SmtpUsername || key == Keys.SmtpPassword ||
            key == Keys.UseGraphApi || key == Keys.FromAddress)
        {
            return Categories.Email;
        }

        // Copilot settings
        if (key == Keys.CopilotEnabled || key == Keys.CopilotExpert ||
            key == Keys.CopilotLanguage ||
            key == Keys.DefaultModel || key == Keys.DefaultProvider ||
            key == Keys.MaxTokens)
        {
            return Categories.Copilot;
        }

        // Security settings
        if (key == Keys.TimeoutMinutes || key == Keys.AllowedDomains ||
            key == Keys.EnableMfaByDefault)
        {
            return Categories.Security;
        }

        // Localization settings
        if (key == Keys.MainTimeZone || key == Keys.BaseCurrency ||
            key == Keys.NumberFormat)
        {
            return Categories.Localization;
        }

        // Any key not listed above, including custom keys, is filed under General.
        return Categories.General;
    }

    /// <summary>
    /// SmtpPassword is the only key flagged for encryption. This method only sets the flag on new
    /// rows; it does not encrypt the value itself.
    /// </summary>
    private static bool IsEncryptedSetting(string key)
    {
        // List of settings that should be encrypted
        return key == Keys.SmtpPassword;
    }

    #endregion
}
