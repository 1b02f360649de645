/*
 * Implements ISettingsDataSource directly over ServerSettingsTableHelper and reads and writes
 * server-level settings with no tenant layer. ShowInheritanceIndicator is false, so editors show
 * no indicator for this source. Reads are synchronous, and the async read wraps the same call in a
 * completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Blazor.Components.Settings;

/// <summary>
/// Settings data source that edits server-level settings.
/// Server settings form the base layer - no inheritance indicators shown.
/// </summary>
public class ServerSettingsDataSource : ISettingsDataSource
{
    public string HeaderTitle => "Server Settings";

    public bool ShowInheritanceIndicator => false;

    public SettingInfo GetSettingInfo(string settingKey)
    {
        return ServerSettingsTableHelper.GetServerSettingInfo(settingKey);
    }

    public Task<SettingInfo> GetSettingInfoAsync(string settingKey)
    {
        var info = ServerSettingsTableHelper.GetServerSettingInfo(settingKey);
        return Task.FromResult(info);
    }

    /// <summary>
    /// Loads the existing row or builds a new String-typed one that takes its name from the key.
    /// Category, description and the encryption flag apply only when a row is created; an existing
    /// row keeps its own and only gets the new value.
    /// </summary>
    public async Task SaveSettingAsync(string settingKey, string value, string category = null, string description = null, bool isEncrypted = false)
    {
        var setting = await ServerSettingsTableHelper.GetServerSettingAsync(settingKey);
        if (setting == null)
        {
            setting = new ServerSetting
            {
                SettingKey = settingKey,
                SettingName = settingKey,
                Category = category ?? "General",
                SettingDescription = description,
                SettingType = "String",
                IsEncrypted = isEncrypted
            };
        }

        setting.SetValueAsString(value);
        await ServerSettingsTableHelper.SaveServerSettingAsync(setting);
    }

    public async Task DeleteSettingAsync(string settingKey)
    {
        await ServerSettingsTableHelper.DeleteServerSettingAsync(settingKey);
    }

    /// <summary>
    /// Lists only keys that exist as server rows and skips null keys. Each is read again through
    /// GetSettingInfo, so there is one lookup per row.
    /// </summary>
    public async Task<List<SettingInfo>> GetAllSettingsAsync()
    {
        var settings = await ServerSettingsTableHelper.GetAllServerSettingsAsync();
        var result = new List<SettingInfo>();

        foreach (var setting in settings)
        {
            if (setting.SettingKey != null)
            {
                result.Add(GetSettingInfo(setting.SettingKey));
            }
        }

        return result;
    }
}
