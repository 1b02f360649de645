/*
 * Implements ISettingsDataSource for one tenant, fixed when the object is built. Reads go through
 * ServerSettingsTableHelper's tenant lookup, which returns a SettingInfo. Writes and deletes go
 * through TenantSettingsHelper on that tenant's setting rows. ShowInheritanceIndicator is true, so
 * editors show where each value comes from.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Blazor.Components.Settings;

/// <summary>
/// Settings data source that edits tenant-level settings.
/// Tenant settings override server settings - shows inheritance indicators.
/// </summary>
public class TenantSettingsDataSource : ISettingsDataSource
{
    private readonly Guid _tenantId;
    private readonly string _tenantName;

    public TenantSettingsDataSource(Guid tenantId, string tenantName)
    {
        _tenantId = tenantId;
        _tenantName = tenantName;
    }

    /// <summary>
    /// This title is the only place the tenant name is used.
    /// </summary>
    public string HeaderTitle => $"Tenant Settings: {_tenantName}";

    public bool ShowInheritanceIndicator => true;

    public SettingInfo GetSettingInfo(string settingKey)
    {
        return ServerSettingsTableHelper.GetTenantSettingInfo(_tenantId, settingKey);
    }

    public Task<SettingInfo> GetSettingInfoAsync(string settingKey)
    {
        var info = ServerSettingsTableHelper.GetTenantSettingInfo(_tenantId, settingKey);
        return Task.FromResult(info);
    }

    /// <summary>
    /// Adds a new String-typed tenant setting when none exists for the key; otherwise it only
    /// updates the value of the existing one. Category, description and the encryption flag are
    /// used only when a setting is created.
    /// </summary>
    public async Task SaveSettingAsync(string settingKey, string value, string category = null, string description = null, bool isEncrypted = false)
    {
        var existing = await TenantSettingsHelper.GetTenantSettingAsync(_tenantId, settingKey);
        if (existing == null)
        {
            var newSetting = new TenantSetting
            {
                TenantId = _tenantId,
                SettingKey = settingKey,
                SettingName = settingKey,
                Category = category ?? "General",
                SettingDescription = description,
                SettingType = "String",
                IsEncrypted = isEncrypted
            };
            newSetting.SetValueAsString(value);
            await TenantSettingsHelper.AddTenantSettingAsync(_tenantId, newSetting);
        }
        else
        {
            existing.SetValueAsString(value);
            await TenantSettingsHelper.UpdateTenantSettingAsync(existing);
        }
    }

    /// <summary>
    /// Passes the tenant id and key to ClearTenantOverrideAsync. The boolean editor's revert calls
    /// this and then reloads the setting through GetSettingInfo.
    /// </summary>
    public async Task DeleteSettingAsync(string settingKey)
    {
        await TenantSettingsHelper.ClearTenantOverrideAsync(_tenantId, settingKey);
    }

    /// <summary>
    /// Lists only the keys this tenant has rows for, not every server key, and skips null keys.
    /// Each is read again through GetSettingInfo.
    /// </summary>
    public async Task<List<SettingInfo>> GetAllSettingsAsync()
    {
        var overrides = await TenantSettingsHelper.GetAllTenantSettingsAsync(_tenantId);
        var result = new List<SettingInfo>();

        foreach (var o in overrides)
        {
            if (o.SettingKey != null)
            {
                result.Add(GetSettingInfo(o.SettingKey));
            }
        }

        return result;
    }
}
