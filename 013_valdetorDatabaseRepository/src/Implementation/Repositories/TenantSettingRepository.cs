/*
 * Reads and writes per-tenant key/value settings in TblTenantSettings and resolves an effective
 * value through layers: a non-blank tenant row, then a non-blank TblServerSettings row for the
 * same key, then the HardcodedDefaults table, then null. Every write stamps UTC timestamps and
 * saves at once, so each call is its own unit of work on the shared Context. The sync and async
 * methods run the same queries. GetSettingWithInheritanceAsync repeats the server-then-hardcoded
 * steps inline rather than calling GetInheritedSettingWithoutTenantOverride, so a change to that
 * chain has to be made in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Values are stored and returned as strings; HardcodedDefaults keeps booleans as
    /// "True"/"False" and numbers as text such as "30", so callers parse what they get back.
    /// </summary>
    public class TenantSettingRepository : RepositoryPermissioned<TblUserSetting>
    {
        /// <summary>
        /// Hardcoded fallback defaults used when neither the tenant nor the server setting has a value.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> HardcodedDefaults = new Dictionary<string, string>
        {
            { "MainTimeZone", "UTC" },
            { "BaseCurrency", "USD" },
            { "TimeoutMinutes", "30" },
            { "ExecuteInBackground", "False" },
            { "SupportChat", "False" },
            { "CopilotExpert", "3" },
            { "CopilotLanguage", "Default" },
            { "EnableMfaByDefault", "False" },
            { "NumberFormat", "en-US" },
            { "DateTimeFormat", "en-US" },
            { "ProcessIntelligenceEnabled", "True" },
            { "BpmStudioEnabled", "True" },
            { "DataDesignerEnabled", "True" },
            { "AiProcessIntelligenceEnabled", "False" }
        };

        public TenantSettingRepository(
            ValdetorContext context,
            PermissionProfile permissions)
            : base(context, permissions)
        {
        }

        public async Task AddTenantSettingAsync(TblTenantSetting tenantSetting)
        {
            // DateCreated is overwritten whatever the caller supplied, and the entity is saved
            // immediately, so the passed instance is tracked by Context afterwards.
            tenantSetting.DateCreated = DateTime.UtcNow;
            Context.TblTenantSettings.Add(tenantSetting);
            await Context.SaveChangesAsync();
        }

        public async Task UpdateTenantSettingAsync(TblTenantSetting tenantSetting)
        {
            // An entity built without DateCreated holds DateTime.MinValue, and Update marks every
            // property modified, so without this step that value would be written to the row.
            if (tenantSetting.DateCreated == default)
            {
                tenantSetting.DateCreated = DateTime.UtcNow;
            }

            tenantSetting.DateModified = DateTime.UtcNow;

            // Update attaches the entity by its key and marks all columns modified, so every field
            // of the passed object, nulls included, replaces the stored values.
            Context.TblTenantSettings.Update(tenantSetting);
            await Context.SaveChangesAsync();
        }

        public async Task<TblTenantSetting> GetTenantSettingAsync(
            Guid tenantId,
            string tenantSettingKey)
        {
            // Matches on tenant and key and returns the first row or null; no ordering is applied,
            // so with duplicate rows which one comes back is not fixed.
            return await Context.TblTenantSettings
                .FirstOrDefaultAsync(t =>
                    t.TenantId == tenantId &&
                    t.SettingKey == tenantSettingKey);
        }

        public TblTenantSetting GetTenantSetting(
            Guid tenantId,
            string tenantSettingKey)
        {
            return Context.TblTenantSettings.FirstOrDefault(t =>
                t.TenantId == tenantId &&
                t.SettingKey == tenantSettingKey);
        }

        public string GetTenantSettingValueAsString(
            Guid tenantId,
            string tenantSettingKey,
            string defaultValue)
        {
            var setting = Context.TblTenantSettings.FirstOrDefault(t =>
                t.TenantId == tenantId &&
                t.SettingKey == tenantSettingKey);

            // defaultValue is used only when no row exists; a row holding null or whitespace is
            // returned as is, unlike GetSettingWithInheritance, which treats a blank value as
            // missing.
            if (setting == null)
            {
                return defaultValue;
            }

            return setting.SettingValue;
        }

        public async Task<List<TblTenantSetting>> GetAllTenantSettingsAsync(
            Guid tenantId)
        {
            // A tenant with no rows yields an empty list, not null.
            return await Context.TblTenantSettings
                .Where(t => t.TenantId == tenantId)
                .ToListAsync();
        }

        public List<TblTenantSetting> GetAllTenantSettings(Guid tenantId)
        {
            return Context.TblTenantSettings
                .Where(t => t.TenantId == tenantId)
                .ToList();
        }

        public async Task RemoveTenantSettingsAsync(Guid tenantId)
        {
            var settings = Context.TblTenantSettings
                .Where(t => t.TenantId == tenantId);

            // Any() sends its own existence query; only when rows exist does RemoveRange load them
            // into the context, mark them deleted and save.
            if (settings.Any())
            {
                Context.TblTenantSettings.RemoveRange(settings);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns the effective timezone for a tenant by inheriting from the
        /// server settings layer. If the tenant has its own MainTimeZone setting that
        /// takes precedence, otherwise falls back to the server MainTimeZone, then to "UTC".
        /// </summary>
        public string GetTenantMainTimeZone(Guid tenantId)
        {
            // Because HardcodedDefaults contains MainTimeZone, the chain already ends at "UTC";
            // the ?? gives the same answer if that entry is ever removed.
            return GetSettingWithInheritance(tenantId, "MainTimeZone") ?? "UTC";
        }

        /// <summary>
        /// Returns a tenant-scoped setting, inheriting from the server setting when the tenant
        /// does not have its own override. Returns null if neither tenant nor server has a value.
        /// </summary>
        public string GetSettingWithInheritance(Guid tenantId, string settingKey)
        {
            var tenantSetting = Context.TblTenantSettings.FirstOrDefault(t =>
                t.TenantId == tenantId && t.SettingKey == settingKey);

            // A tenant row whose value is null, empty or whitespace counts as no override. For
            // example, a tenant BaseCurrency of "  " with no server row resolves to "USD".
            if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
            {
                return tenantSetting.SettingValue;
            }

            return GetInheritedSettingWithoutTenantOverride(settingKey);
        }

        /// <summary>
        /// Returns the layered default for a setting key — server value if seeded,
        /// otherwise the hardcoded fallback, otherwise null. Use when the caller already knows
        /// the tenant does not have its own override and wants the
        /// inheritance chain without paying for a redundant tenant lookup.
        /// </summary>
        public string GetInheritedSettingWithoutTenantOverride(string settingKey)
        {
            // Server settings are looked up by key alone, so one server row applies to every
            // tenant that has no override.
            var serverSetting = Context.TblServerSettings.FirstOrDefault(s => s.SettingKey == settingKey);

            if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
            {
                return serverSetting.SettingValue;
            }

            // The dictionary uses the default ordinal comparer, so "maintimezone" does not match
            // "MainTimeZone"; an unknown key with no server row gives null.
            return HardcodedDefaults.TryGetValue(settingKey, out var fallback) ? fallback : null;
        }

        public async Task<string> GetSettingWithInheritanceAsync(Guid tenantId, string settingKey)
        {
            var tenantSetting = await Context.TblTenantSettings.FirstOrDefaultAsync(t =>
                t.TenantId == tenantId && t.SettingKey == settingKey);

            if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
            {
                return tenantSetting.SettingValue;
            }

            // These are the same server and hardcoded steps as
            // GetInheritedSettingWithoutTenantOverride, awaited instead of blocking.
            var serverSetting = await Context.TblServerSettings.FirstOrDefaultAsync(s => s.SettingKey == settingKey);

            if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
            {
                return serverSetting.SettingValue;
            }

            return HardcodedDefaults.TryGetValue(settingKey, out var fallback) ? fallback : null;
        }

        public async Task DeleteSettingAsync(
            Guid tenantId,
            string tenantSettingKey)
        {
            // ExecuteDeleteAsync issues one DELETE in the database for every matching row without
            // loading them or calling SaveChanges. Entities for that key already tracked by
            // Context are not marked deleted.
            await Context.TblTenantSettings
                .Where(t =>
                    t.TenantId == tenantId &&
                    t.SettingKey == tenantSettingKey)
                .ExecuteDeleteAsync();
        }

        public void DeleteSetting(
            Guid tenantId,
            string tenantSettingKey)
        {
            // This loads and removes only the first matching row, whereas DeleteSettingAsync
            // deletes every row matching tenant and key.
            var setting = Context.TblTenantSettings.FirstOrDefault(t =>
                t.TenantId == tenantId &&
                t.SettingKey == tenantSettingKey);

            if (setting != null)
            {
                Context.TblTenantSettings.Remove(setting);
                // Saving happens only when a row was found; a missing key is a no-op.
                Context.SaveChanges();
            }
        }
    }
}
