using valdetor.Studio.SettingService.Settings;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Blazor.Components.Settings;

/// <summary>
/// Interface for settings data source implementations
/// </summary>
public interface ISettingsDataSource
{
    /// <summary>
    /// Get the header title for the settings page
    /// </summary>
    string HeaderTitle { get; }

    /// <summary>
    /// Whether to show inheritance indicator (true for project-level, false for global)
    /// </summary>
    bool ShowInheritanceIndicator { get; }

    /// <summary>
    /// Get setting information for a specific setting key (can return null)
    /// </summary>
    /// <param name="settingKey">The setting key</param>
    /// <returns>Setting information or null if not found</returns>
    SettingInfo GetSettingInfo(string settingKey);

    /// <summary>
    /// Get setting information for a specific setting key asynchronously
    /// </summary>
    /// <param name="settingKey">The setting key</param>
    /// <returns>Task with setting information or null if not found</returns>
    Task<SettingInfo> GetSettingInfoAsync(string settingKey);

    /// <summary>
    /// Save a setting value
    /// </summary>
    /// <param name="settingKey">The setting key</param>
    /// <param name="value">The setting value</param>
    /// <param name="category">The setting category</param>
    /// <param name="description">The setting description</param>
    /// <param name="isEncrypted">Whether the setting should be encrypted</param>
    /// <returns>Task</returns>
    Task SaveSettingAsync(string settingKey, string value, string? category = null, string? description = null, bool isEncrypted = false);

    /// <summary>
    /// Delete a setting (reset to default)
    /// </summary>
    /// <param name="settingKey">The setting key to delete</param>
    /// <returns>Task</returns>
    Task DeleteSettingAsync(string settingKey);

    /// <summary>
    /// Get all settings for display
    /// </summary>
    /// <returns>Task with list of all setting information</returns>
    Task<List<SettingInfo>> GetAllSettingsAsync();
}
