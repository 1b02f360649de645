/*
 * Reads and writes server-wide settings through ValdetorDatabase, using ServerSettingTranslator to
 * convert between stored rows and ServerSetting objects. Settings flagged IsEncrypted go through
 * EncryptionAesHelper with one static key and IV. They are encrypted just before each write and
 * decrypted right after each read, so values handed back to callers are plaintext. Writes go
 * through an upsert that looks the key up first, then inserts or updates while keeping the stored
 * creation date. Typed helpers parse values as bool or int with a fallback, and the inheritance
 * methods resolve a key by trying the tenant's setting, then the server's, then SettingDefaults.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Studio.Helpers.Translators;
using valdetor.Studio.SettingService.Settings;
using valdetor.Compress;
using valdetor.SecretsVault;
using Serilog;

namespace valdetor.Studio.Helpers
{
    /// <summary>
    /// Holds no state apart from the shared key and IV. Each method creates its own
    /// ValdetorDatabase instance, so a lookup and the write that follows it run through separate
    /// instances.
    /// </summary>
    public static class ServerSettingsTableHelper
    {
        // Placeholder: supply the deployment's encryption key
        private static readonly byte[] EncryptionKey = new byte[] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        // Placeholder: supply the deployment's initialization vector
        private static readonly byte[] EncryptionIv = new byte[] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Gets a server setting by its key
        /// </summary>
        /// <param name="settingKey">The setting key to search for</param>
        /// <returns>The ServerSetting if found, null otherwise</returns>
        public static async Task<ServerSetting?> GetServerSettingAsync(string settingKey)
        {
            // A fresh ValdetorDatabase is created per call and this class keeps no cache of its
            // own, so every read goes back to the stored row.
            var valdetorDatabase = new ValdetorDatabase();
            var tblSetting = await valdetorDatabase.ServerSettings.GetServerSettingAsync(settingKey);
            // A missing key yields null rather than an exception; the upsert methods rely on that
            // null to choose insert over update.
            if (tblSetting == null)
            {
                return null;
            }

            // Translate runs first and decryption then works on the translated ServerSetting, so
            // the object returned holds plaintext for settings flagged IsEncrypted.
            var setting = ServerSettingTranslator.Translate(tblSetting);
            DecryptServerSetting(setting);
            return setting;
        }

        /// <summary>
        /// Gets a server setting by its key (synchronous version)
        /// </summary>
        /// <param name="settingKey">The setting key to search for</param>
        /// <returns>The ServerSetting if found, null otherwise</returns>
        public static ServerSetting? GetServerSetting(string settingKey)
        {
            // Same steps as GetServerSettingAsync but blocking; the synchronous write, value and
            // inheritance methods all read through this one.
            var valdetorDatabase = new ValdetorDatabase();
            var tblSetting = valdetorDatabase.ServerSettings.GetServerSetting(settingKey);
            if (tblSetting == null)
            {
                return null;
            }

            var setting = ServerSettingTranslator.Translate(tblSetting);
            DecryptServerSetting(setting);
            return setting;
        }

        /// <summary>
        /// Gets all server settings
        /// </summary>
        /// <returns>List of all server settings</returns>
        public static async Task<List<ServerSetting>> GetAllServerSettingsAsync()
        {
            var valdetorDatabase = new ValdetorDatabase();
            var tblSettings = await valdetorDatabase.ServerSettings.GetAllServerSettingsAsync();
            // ConvertAll maps each stored row to a ServerSetting in the same order; an empty table
            // gives an empty list.
            var settings = tblSettings.ConvertAll(ServerSettingTranslator.Translate);
            // Each entry is decrypted in place where flagged, so the list comes back with
            // plaintext values just like the single-key read.
            foreach (var setting in settings)
            {
                DecryptServerSetting(setting);
            }
            return settings;
        }

        /// <summary>
        /// Gets all server settings (synchronous version)
        /// </summary>
        /// <returns>List of all server settings</returns>
        public static List<ServerSetting> GetAllServerSettings()
        {
            var valdetorDatabase = new ValdetorDatabase();
            // Blocking twin of GetAllServerSettingsAsync with the same translate-then-decrypt
            // order.
            var tblSettings = valdetorDatabase.ServerSettings.GetAllServerSettings();
            var settings = tblSettings.ConvertAll(ServerSettingTranslator.Translate);
            foreach (var setting in settings)
            {
                DecryptServerSetting(setting);
            }
            return settings;
        }

        /// <summary>
        /// Inserts a new server setting
        /// </summary>
        /// <param name="serverSetting">The server setting to insert</param>
        /// <returns>Task that completes when the insert is done</returns>
        /// <exception cref="InvalidOperationException">Thrown if a setting with the same key already exists</exception>
        public static async Task AddServerSettingAsync(ServerSetting serverSetting)
        {
            // Only the key is checked here. Reading SettingKey from a null serverSetting already
            // throws NullReferenceException before this check can run.
            ArgumentNullException.ThrowIfNull(serverSetting.SettingKey);

            // Check if setting already exists
            var existingSetting = await GetServerSettingAsync(serverSetting.SettingKey);
            // A duplicate key stops the insert before anything is encrypted or written, so
            // serverSetting is left exactly as the caller passed it.
            if (existingSetting != null)
            {
                throw new InvalidOperationException($"Server setting with key '{serverSetting.SettingKey}' already exists. Use UpdateServerSettingAsync instead.");
            }

            // Encrypts serverSetting in place. Translate below must run after this step so the row
            // sent to the database carries ciphertext, and the decrypt after the write puts the
            // plaintext back. If the database call throws, that restore is skipped and
            // serverSetting keeps the encrypted value.
            EncryptServerSetting(serverSetting);

            var valdetorDatabase = new ValdetorDatabase();
            await valdetorDatabase.ServerSettings.AddServerSettingAsync(ServerSettingTranslator.Translate(serverSetting));

            // Restore decrypted value for caller
            DecryptServerSetting(serverSetting);
        }

        /// <summary>
        /// Updates an existing server setting
        /// </summary>
        /// <param name="serverSetting">The server setting to update</param>
        /// <returns>Task that completes when the update is done</returns>
        public static async Task UpdateServerSettingAsync(ServerSetting serverSetting)
        {
            // Unlike AddServerSettingAsync there is no existence check, so handling a key with no
            // stored row is left to the repository's UpdateServerSettingAsync.
            ArgumentNullException.ThrowIfNull(serverSetting.SettingKey);

            // Same encrypt, write and restore sequence as AddServerSettingAsync, with the same
            // effect on serverSetting if the write throws.
            EncryptServerSetting(serverSetting);
            var valdetorDatabase = new ValdetorDatabase();
            await valdetorDatabase.ServerSettings.UpdateServerSettingAsync(ServerSettingTranslator.Translate(serverSetting));

            // Restore decrypted value for caller
            DecryptServerSetting(serverSetting);
        }

        /// <summary>
        /// Inserts or updates a server setting (upsert operation)
        /// </summary>
        /// <param name="serverSetting">The server setting to save</param>
        /// <returns>Task that completes when the save is done</returns>
        public static async Task SaveServerSettingAsync(ServerSetting serverSetting)
        {
            ArgumentNullException.ThrowIfNull(serverSetting.SettingKey);

            // This lookup picks update or insert. For a new key, AddServerSettingAsync repeats the
            // lookup before it inserts.
            var existingSetting = await GetServerSettingAsync(serverSetting.SettingKey);
            if (existingSetting != null)
            {
                serverSetting.DateCreated = existingSetting.DateCreated; // Preserve the original creation date
                await UpdateServerSettingAsync(serverSetting);
            }
            else
            {
                // For a new key, whatever DateCreated the caller set is passed through unchanged.
                await AddServerSettingAsync(serverSetting);
            }
        }

        /// <summary>
        /// Deletes a server setting by its key
        /// </summary>
        /// <param name="settingKey">The setting key to delete</param>
        /// <returns>Task that completes when the deletion is done</returns>
        public static async Task DeleteServerSettingAsync(string settingKey)
        {
            // Deletion is delegated without a prior lookup, so how a missing key is handled
            // depends on the repository's DeleteSettingAsync.
            var valdetorDatabase = new ValdetorDatabase();
            await valdetorDatabase.ServerSettings.DeleteSettingAsync(settingKey);
        }

        /// <summary>
        /// Deletes a server setting by its key (synchronous version)
        /// </summary>
        /// <param name="settingKey">The setting key to delete</param>
        public static void DeleteServerSetting(string settingKey)
        {
            // Blocking twin of DeleteServerSettingAsync with the same behaviour for missing keys.
            var valdetorDatabase = new ValdetorDatabase();
            valdetorDatabase.ServerSettings.DeleteSetting(settingKey);
        }

        /// <summary>
        /// Gets a server setting value by key as string (synchronous version)
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <returns>The setting value as string, or null if not found</returns>
        public static string? GetServerSettingValue(string settingKey)
        {
            // Reads through GetServerSetting, so an encrypted setting is decrypted before
            // GetValueAsString formats it; a missing key gives null.
            var setting = GetServerSetting(settingKey);
            return setting?.GetValueAsString();
        }

        /// <summary>
        /// Gets a server setting value by key as string
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <returns>The setting value as string, or null if not found</returns>
        public static async Task<string?> GetServerSettingValueAsync(string settingKey)
        {
            // Async twin of GetServerSettingValue: decrypted first, null for a missing key.
            var setting = await GetServerSettingAsync(settingKey);
            return setting?.GetValueAsString();
        }

        /// <summary>
        /// Gets a server setting value as boolean with default fallback
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <param name="defaultValue">Default value if setting not found or invalid</param>
        /// <returns>The boolean value or default</returns>
        public static bool GetServerSettingBool(string settingKey, bool defaultValue = false)
        {
            // A missing key gives a null value, bool.TryParse fails on null, and defaultValue is
            // returned. TryParse ignores case and surrounding whitespace, so "True" written by
            // SaveServerSettingBool reads back as true, while "1" or "yes" fall back to
            // defaultValue.
            var value = GetServerSettingValue(settingKey);
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        /// <summary>
        /// Gets a server setting value as int with default fallback
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <param name="defaultValue">Default value if setting not found or invalid</param>
        /// <returns>The int value or default</returns>
        public static int GetServerSettingInt(string settingKey, int defaultValue = 0)
        {
            var value = GetServerSettingValue(settingKey);
            // Example: "42" gives 42, while "4.2", "abc", "3000000000" (beyond Int32) or a missing
            // key all give defaultValue.
            return int.TryParse(value, out int result) ? result : defaultValue;
        }

        /// <summary>
        /// Saves a simple string value as a server setting
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <param name="value">The setting value</param>
        /// <param name="category">Optional category (defaults to "General")</param>
        /// <param name="description">Optional description</param>
        /// <returns>Task that completes when save is done</returns>
        public static async Task SaveServerSettingValueAsync(string settingKey, string value, string? category = null, string? description = null)
        {
            // An existing setting keeps its own name, category, description, type and IsEncrypted
            // flag; category and description are used only when the key is new.
            var existing = await GetServerSettingAsync(settingKey);
            if (existing == null)
            {
                // A new key starts unencrypted with SettingType "String", and its category is
                // "General" unless one is passed in.
                existing = new ServerSetting
                {
                    SettingKey = settingKey,
                    SettingName = settingKey, // Simple name same as key
                    Category = category ?? "General",
                    SettingDescription = description,
                    SettingType = "String",
                    IsEncrypted = false
                };
            }

            // SetValueAsString stores plaintext on the object. If an existing setting is flagged
            // IsEncrypted, the upsert encrypts the value on its way to the database.
            existing.SetValueAsString(value);
            // The upsert looks the key up again, so a new key costs three lookups in total: here,
            // in SaveServerSettingAsync and in AddServerSettingAsync.
            await SaveServerSettingAsync(existing);
        }

        /// <summary>
        /// Saves a boolean value as a server setting
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <param name="value">The boolean value</param>
        /// <param name="category">Optional category (defaults to "General")</param>
        /// <param name="description">Optional description</param>
        /// <returns>Task that completes when save is done</returns>
        public static async Task SaveServerSettingBoolAsync(string settingKey, bool value, string? category = null, string? description = null)
        {
            // bool.ToString() writes "True" or "False", which GetServerSettingBool parses back
            // through bool.TryParse.
            await SaveServerSettingValueAsync(settingKey, value.ToString(), category, description);
        }

        /// <summary>
        /// Saves a simple string value as a server setting (synchronous version)
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <param name="value">The setting value</param>
        /// <param name="category">Optional category (defaults to "General")</param>
        /// <param name="description">Optional description</param>
        public static void SaveServerSettingValue(string settingKey, string value, string? category = null, string? description = null)
        {
            // Blocking twin of SaveServerSettingValueAsync, with the same rules for existing and
            // new keys.
            var existing = GetServerSetting(settingKey);
            if (existing == null)
            {
                existing = new ServerSetting
                {
                    SettingKey = settingKey,
                    SettingName = settingKey, // Simple name same as key
                    Category = category ?? "General",
                    SettingDescription = description,
                    SettingType = "String",
                    IsEncrypted = false
                };
            }

            existing.SetValueAsString(value);
            // Routes through the synchronous upsert SaveServerSetting, which looks the key up
            // again before choosing update or insert.
            SaveServerSetting(existing);
        }

        /// <summary>
        /// Saves a boolean value as a server setting (synchronous version)
        /// </summary>
        /// <param name="settingKey">The setting key</param>
        /// <param name="value">The boolean value</param>
        /// <param name="category">Optional category (defaults to "General")</param>
        /// <param name="description">Optional description</param>
        public static void SaveServerSettingBool(string settingKey, bool value, string? category = null, string? description = null)
        {
            // Stored as "True" or "False" through the string path, the same as the async version.
            SaveServerSettingValue(settingKey, value.ToString(), category, description);
        }

        /// <summary>
        /// Inserts or updates a server setting (synchronous upsert operation)
        /// </summary>
        /// <param name="serverSetting">The server setting to save</param>
        public static void SaveServerSetting(ServerSetting serverSetting)
        {
            // Same rule as the async upsert: a null SettingKey throws ArgumentNullException before
            // any lookup runs.
            ArgumentNullException.ThrowIfNull(serverSetting.SettingKey);

            var existingSetting = GetServerSetting(serverSetting.SettingKey);
            if (existingSetting != null)
            {
                // Preserve the original creation date
                serverSetting.DateCreated = existingSetting.DateCreated;
                // The update runs with the stored DateCreated copied in above, so the creation
                // date survives.
                UpdateServerSetting(serverSetting);
            }
            else
            {
                // AddServerSetting repeats the existence check, so on this path the key is looked
                // up twice.
                AddServerSetting(serverSetting);
            }
        }

        /// <summary>
        /// Inserts a new server setting (synchronous version)
        /// </summary>
        /// <param name="serverSetting">The server setting to insert</param>
        /// <exception cref="InvalidOperationException">Thrown if a setting with the same key already exists</exception>
        public static void AddServerSetting(ServerSetting serverSetting)
        {
            ArgumentNullException.ThrowIfNull(serverSetting.SettingKey);

            // Check if setting already exists
            var existingSetting = GetServerSetting(serverSetting.SettingKey);
            // A duplicate key throws before the setting is encrypted, leaving the caller's object
            // untouched.
            if (existingSetting != null)
            {
                throw new InvalidOperationException($"Server setting with key '{serverSetting.SettingKey}' already exists. Use UpdateServerSetting instead.");
            }

            // Same in-place encrypt, write and decrypt sequence as AddServerSettingAsync;
            // Translate must follow encryption for the stored row to carry ciphertext.
            EncryptServerSetting(serverSetting);

            var valdetorDatabase = new ValdetorDatabase();
            valdetorDatabase.ServerSettings.AddServerSetting(ServerSettingTranslator.Translate(serverSetting));

            // Restore decrypted value for caller
            DecryptServerSetting(serverSetting);
        }

        /// <summary>
        /// Updates an existing server setting (synchronous version)
        /// </summary>
        /// <param name="serverSetting">The server setting to update</param>
        public static void UpdateServerSetting(ServerSetting serverSetting)
        {
            ArgumentNullException.ThrowIfNull(serverSetting.SettingKey);

            // No existence check. The translated copy carries ciphertext, and the caller's object
            // is restored afterwards unless the write throws.
            EncryptServerSetting(serverSetting);
            var valdetorDatabase = new ValdetorDatabase();
            valdetorDatabase.ServerSettings.UpdateServerSetting(ServerSettingTranslator.Translate(serverSetting));

            // Restore decrypted value for caller
            DecryptServerSetting(serverSetting);
        }

        /// <summary>
        /// Encrypts a server setting if it's marked as encrypted
        /// </summary>
        /// <param name="setting">The server setting to encrypt</param>
        private static void EncryptServerSetting(ServerSetting setting)
        {
            // Only settings flagged IsEncrypted with a non-empty SettingValue are encrypted; a
            // null or empty value is stored as is. SettingSelectedItem is handled only inside this
            // branch, so it stays plaintext whenever SettingValue is empty.
            if (setting.IsEncrypted && !string.IsNullOrEmpty(setting.SettingValue))
            {
                // Every setting uses the same static EncryptionKey and EncryptionIv, so stored
                // ciphertext can be read back only with these exact arrays.
                setting.SettingValue = EncryptionAesHelper.EncryptStringToString(setting.SettingValue, EncryptionKey, EncryptionIv);
                if (!string.IsNullOrEmpty(setting.SettingSelectedItem))
                {
                    setting.SettingSelectedItem = EncryptionAesHelper.EncryptStringToString(setting.SettingSelectedItem!, EncryptionKey, EncryptionIv);
                }
            }
        }

        /// <summary>
        /// Decrypts a server setting if it's marked as encrypted
        /// </summary>
        /// <param name="setting">The server setting to decrypt</param>
        private static void DecryptServerSetting(ServerSetting setting)
        {
            // Mirrors the conditions in EncryptServerSetting exactly, so whatever that method
            // encrypted is decrypted here and every other field is left alone.
            if (setting.IsEncrypted && !string.IsNullOrEmpty(setting.SettingValue))
            {
                // Runs on every read and again after every write to undo EncryptServerSetting on
                // the caller's object.
                setting.SettingValue = EncryptionAesHelper.DecryptStringToString(setting.SettingValue, EncryptionKey, EncryptionIv);
                if (!string.IsNullOrEmpty(setting.SettingSelectedItem))
                {
                    setting.SettingSelectedItem = EncryptionAesHelper.DecryptStringToString(setting.SettingSelectedItem!, EncryptionKey, EncryptionIv);
                }
            }
        }

        #region Settings Inheritance Chain Methods

        /// <summary>
        /// Get setting value with inheritance: Tenant -> Server -> Default
        /// </summary>
        public static async Task<string> GetSettingWithInheritanceAsync(Guid? tenantId, string settingKey)
        {
            // 1. Try tenant setting first (if tenantId provided)
            if (tenantId.HasValue)
            {
                // A tenant row wins only when its raw SettingValue has non-whitespace text; a
                // missing, empty or whitespace value falls through to the server level.
                var tenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId.Value, settingKey);
                if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
                {
                    return tenantSetting.GetValueAsString();
                }
            }

            // 2. Try server setting
            var serverSetting = await GetServerSettingAsync(settingKey);
            // The same non-blank rule applies to the server row, which GetServerSettingAsync has
            // already decrypted.
            if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
            {
                // Example: tenant value "  " and server value "25" return "25"; with no usable
                // server value either, SettingDefaults.GetDefault supplies the result.
                return serverSetting.GetValueAsString();
            }

            // 3. Return default
            return SettingDefaults.GetDefault(settingKey);
        }

        /// <summary>
        /// Get setting value with inheritance (sync version)
        /// </summary>
        public static string GetSettingWithInheritance(Guid? tenantId, string settingKey)
        {
            // 1. Try tenant setting first (if tenantId provided)
            if (tenantId.HasValue)
            {
                // Blocking version of the same tenant, server, default chain; the tenant lookup
                // goes through TenantSettingsHelper.GetTenantSetting.
                var tenantSetting = TenantSettingsHelper.GetTenantSetting(tenantId.Value, settingKey);
                if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
                {
                    return tenantSetting.GetValueAsString();
                }
            }

            // 2. Try server setting
            var serverSetting = GetServerSetting(settingKey);
            // A blank server value falls through to the default, just as in the async version.
            if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
            {
                return serverSetting.GetValueAsString();
            }

            // 3. Return default
            return SettingDefaults.GetDefault(settingKey);
        }

        /// <summary>
        /// Get setting value as bool with inheritance
        /// </summary>
        public static bool GetSettingBoolWithInheritance(Guid? tenantId, string settingKey, bool defaultValue = false)
        {
            // Parses the value after the whole chain has resolved, so a tenant "false" overrides a
            // server "true". A result that does not parse, including a default that is not a
            // boolean, gives defaultValue.
            var value = GetSettingWithInheritance(tenantId, settingKey);
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        /// <summary>
        /// Get complete setting information from the inheritance chain
        /// </summary>
        public static SettingInfo GetSettingInfo(Guid? tenantId, string settingKey)
        {
            // With a tenant id all three levels are reported; without one, only the server value
            // and the default are considered.
            if (tenantId.HasValue)
            {
                return GetTenantSettingInfo(tenantId.Value, settingKey);
            }
            else
            {
                return GetServerSettingInfo(settingKey);
            }
        }

        /// <summary>
        /// Get server setting information from the inheritance chain
        /// NOTE: Server-level context - returns server value or default
        /// </summary>
        public static SettingInfo GetServerSettingInfo(string settingKey)
        {
            // The default is fetched even when the server row wins, because it is reported in both
            // outcomes.
            var serverSetting = GetServerSetting(settingKey);
            var defaultValue = SettingDefaults.GetDefault(settingKey);

            // A non-blank server value wins, and InheritedValue then holds the default that it
            // overrides.
            if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
            {
                return new SettingInfo
                {
                    Value = serverSetting.GetValueAsString(),
                    Source = SettingSource.Server,
                    InheritedValue = defaultValue,
                    DefaultValue = defaultValue
                };
            }

            // With no usable server value the default is the answer, and InheritedValue is null
            // because no level lies below it.
            return new SettingInfo
            {
                Value = defaultValue,
                Source = SettingSource.Default,
                InheritedValue = null,
                DefaultValue = defaultValue
            };
        }

        /// <summary>
        /// Get tenant setting information from the inheritance chain
        /// </summary>
        public static SettingInfo GetTenantSettingInfo(Guid tenantId, string settingKey)
        {
            // Check tenant setting first
            var tenantSetting = TenantSettingsHelper.GetTenantSetting(tenantId, settingKey);

            // Check server setting (for inherited value)
            var serverSetting = GetServerSetting(settingKey);

            // Default fallback
            var defaultValue = SettingDefaults.GetDefault(settingKey);

            // Determine final value and source
            string finalValue;
            SettingSource source;
            string? inheritedValue;

            // All three lookups above run on every call, even when the tenant value wins, because
            // the lower levels feed InheritedValue and DefaultValue.
            if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
            {
                finalValue = tenantSetting.GetValueAsString();
                source = SettingSource.Tenant;
                // InheritedValue is what the tenant overrides. It is the server row's value
                // whenever a server row exists; the default is used only when there is no row or
                // GetValueAsString returns null.
                inheritedValue = serverSetting?.GetValueAsString() ?? defaultValue;
            }
            else if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
            {
                finalValue = serverSetting.GetValueAsString();
                source = SettingSource.Server;
                // Here InheritedValue comes from the same server value as finalValue, and falls
                // back to the default only if GetValueAsString returns null.
                inheritedValue = serverSetting.GetValueAsString() ?? defaultValue;
            }
            else
            {
                finalValue = defaultValue;
                source = SettingSource.Default;
                // The default is the bottom of the chain, so nothing is inherited.
                inheritedValue = null;
            }

            // DefaultValue is reported whichever level supplied Value.
            return new SettingInfo
            {
                Value = finalValue,
                Source = source,
                InheritedValue = inheritedValue,
                DefaultValue = defaultValue
            };
        }

        #endregion
    }
}
