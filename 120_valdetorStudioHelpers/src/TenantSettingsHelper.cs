/*
 * Reads and writes per-tenant settings stored in the tenant settings table, layering them over
 * server-wide settings and built-in defaults. Lookups check the tenant row first, then the server
 * setting, then SettingDefaults, and a value that is null or whitespace counts as absent at each
 * level. Tenant rows marked encrypted hold AES ciphertext under the key and IV stored on the
 * tenant's own row. Reads translate the table row and decrypt it. Writes encrypt the caller's
 * object in place, translate and store it, then decrypt it back. The theme color methods skip that
 * path and store JSON directly in plain rows.
 */
using valdetor.Compress;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Helpers.Translators;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.SettingService.Settings.Exceptions;
using valdetor.Studio.Types;
using System.Text.Json;
using TenantSetting = valdetor.Studio.SettingService.Settings.TenantSetting;

namespace valdetor.Studio.Helpers
{
	/// <summary>
	/// Settings helper for accessing and modifying settings for the valdetor Enterprise from StudioCore and STUDIO.
	/// </summary>
	public static class TenantSettingsHelper
	{
		/// <summary>
		/// Gets a setting value with inheritance support
		/// Lookup order: Tenant Override -> Server Value -> Default
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		/// <param name="defaultValue">Default value if not found anywhere</param>
		/// <returns>The setting value</returns>
		public static async Task<string> GetSettingWithInheritanceAsync(Guid tenantId, string settingKey, string defaultValue = null)
		{
			// Step 1: Check tenant override
			TenantSetting tenantSetting = await GetTenantSettingAsync(tenantId, settingKey);
			// A row whose value is only whitespace is skipped, so a tenant value of "  " with a
			// server value of "true" yields "true"; for encrypted rows this test sees the value
			// already decrypted by GetTenantSettingAsync.
			if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
			{
				return tenantSetting.GetValueAsString();
			}

			// Step 2: Check server value
			ServerSetting serverSetting = await ServerSettingsTableHelper.GetServerSettingAsync(settingKey);
			// Same blank test on the server level; if neither level has a non-blank value, a
			// non-null caller default wins over SettingDefaults.GetDefault.
			if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
			{
				return serverSetting.GetValueAsString();
			}

			// Step 3: Return default
			return defaultValue ?? SettingDefaults.GetDefault(settingKey);
		}

		/// <summary>
		/// Gets a boolean setting value with inheritance support
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		/// <param name="defaultValue">Default value if not found</param>
		/// <returns>The boolean setting value</returns>
		public static async Task<bool> GetSettingBoolWithInheritanceAsync(Guid tenantId, string settingKey, bool defaultValue = false)
		{
			// No default is passed on, so when neither level has a value the string comes from
			// SettingDefaults; the bool defaultValue is used only when that final string fails
			// bool.TryParse, e.g. "yes" or null gives defaultValue while "False" gives false.
			string value = await GetSettingWithInheritanceAsync(tenantId, settingKey);
			return bool.TryParse(value, out bool boolValue) ? boolValue : defaultValue;
		}

		/// <summary>
		/// Gets an integer setting value with inheritance support
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		/// <param name="defaultValue">Default value if not found</param>
		/// <returns>The integer setting value</returns>
		public static async Task<int> GetSettingIntWithInheritanceAsync(Guid tenantId, string settingKey, int defaultValue = 0)
		{
			string value = await GetSettingWithInheritanceAsync(tenantId, settingKey);
			// int.TryParse accepts signed whole numbers only, so "42" gives 42 while "4.2", null
			// or a number beyond Int32 range gives defaultValue.
			return int.TryParse(value, out int intValue) ? intValue : defaultValue;
		}

		/// <summary>
		/// Gets the source of a setting value (Tenant, Server, or Default)
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		/// <returns>The source of the setting value</returns>
		public static async Task<SettingSource> GetSettingSourceAsync(Guid tenantId, string settingKey)
		{
			// Check tenant override
			TenantSetting tenantSetting = await GetTenantSettingAsync(tenantId, settingKey);
			// Uses the same blank tests as GetSettingWithInheritanceAsync, so the source reported
			// matches the level that method reads from.
			if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
			{
				return SettingSource.Tenant;
			}

			// Check server value
			ServerSetting serverSetting = await ServerSettingsTableHelper.GetServerSettingAsync(settingKey);
			if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
			{
				return SettingSource.Server;
			}

			// Default is reported whenever both levels are missing or blank, whatever
			// SettingDefaults holds for the key.
			return SettingSource.Default;
		}

		/// <summary>
		/// Gets the inherited value for a setting (what would be used if tenant override was removed)
		/// </summary>
		/// <param name="settingKey">The setting key name</param>
		/// <returns>The server value or default if no server value exists</returns>
		public static string GetInheritedValue(string settingKey)
		{
			// Check server value
			ServerSetting serverSetting = ServerSettingsTableHelper.GetServerSetting(settingKey);
			// Reads only the server level, synchronously, and ignores any tenant row; this is what
			// a tenant value falls back to once removed.
			if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
			{
				return serverSetting.GetValueAsString();
			}

			return SettingDefaults.GetDefault(settingKey);
		}

		/// <summary>
		/// Removes a tenant override, causing the setting to inherit from server/global
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		public static async Task ClearTenantOverrideAsync(Guid tenantId, string settingKey)
		{
			// Removing the row is enough: with no tenant row the readers above fall through to the
			// server value or the default.
			await DeleteSettingAsync(tenantId, settingKey);
		}

		/// <summary>
		/// Gets information about a setting including its value and source
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		/// <returns>Setting information including value and source</returns>
		public static async Task<SettingInfo> GetSettingInfoAsync(Guid tenantId, string settingKey)
		{
			// Check tenant override
			TenantSetting tenantSetting = await GetTenantSettingAsync(tenantId, settingKey);
			// InheritedValue here comes from GetInheritedValue, which queries the server setting
			// again, synchronously, inside this async method.
			if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
			{
				return new SettingInfo
				{
					Value = tenantSetting.GetValueAsString(),
					Source = SettingSource.Tenant,
					InheritedValue = GetInheritedValue(settingKey),
					DefaultValue = SettingDefaults.GetDefault(settingKey)
				};
			}

			// Check server value
			ServerSetting serverSetting = await ServerSettingsTableHelper.GetServerSettingAsync(settingKey);
			// For a server-sourced value InheritedValue equals Value, and in the default branch
			// below it is null.
			if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
			{
				string serverValue = serverSetting.GetValueAsString();
				return new SettingInfo
				{
					Value = serverValue,
					Source = SettingSource.Server,
					InheritedValue = serverValue, // Same as value for server source
					DefaultValue = SettingDefaults.GetDefault(settingKey)
				};
			}

			// Default
			string defaultValue = SettingDefaults.GetDefault(settingKey);
			return new SettingInfo
			{
				Value = defaultValue,
				Source = SettingSource.Default,
				InheritedValue = null, // No inheritance for defaults
				DefaultValue = defaultValue
			};
		}

		/// <summary>
		/// Gets information about a setting including its value and source (synchronous)
		/// </summary>
		/// <param name="tenantId">The tenant ID</param>
		/// <param name="settingKey">The setting key name</param>
		/// <returns>Setting information including value and source</returns>
		public static SettingInfo GetSettingInfo(Guid tenantId, string settingKey)
		{
			// Check tenant override
			TenantSetting tenantSetting = GetTenantSetting(tenantId, settingKey);
			// Synchronous counterpart of GetSettingInfoAsync with the same three branches and the
			// same blank tests; changes to one need matching changes to the other.
			if (tenantSetting != null && !string.IsNullOrWhiteSpace(tenantSetting.SettingValue))
			{
				return new SettingInfo
				{
					Value = tenantSetting.GetValueAsString(),
					Source = SettingSource.Tenant,
					InheritedValue = GetInheritedValue(settingKey),
					DefaultValue = SettingDefaults.GetDefault(settingKey)
				};
			}

			// Check server value
			ServerSetting serverSetting = ServerSettingsTableHelper.GetServerSetting(settingKey);
			if (serverSetting != null && !string.IsNullOrWhiteSpace(serverSetting.SettingValue))
			{
				string serverValue = serverSetting.GetValueAsString();
				return new SettingInfo
				{
					Value = serverValue,
					Source = SettingSource.Server,
					InheritedValue = serverValue, // Same as value for server source
					DefaultValue = SettingDefaults.GetDefault(settingKey)
				};
			}

			// Default
			string defaultValue = SettingDefaults.GetDefault(settingKey);
			return new SettingInfo
			{
				Value = defaultValue,
				Source = SettingSource.Default,
				InheritedValue = null, // No inheritance for defaults
				DefaultValue = defaultValue
			};
		}

		/// <summary>
		/// Adds a setting for the given tenant. If a setting with the key already exists then
		/// a TenantSettingKeyExistingException error will be thrown. (Use UpdateTenantSettingAsync to change a value for a setting.)
		/// </summary>
		/// <param name="tenantId">the tenant Id</param>
		/// <param name="tenantSetting">the value of the tenant setting to be saved.</param>
		public static async Task AddTenantSettingAsync(Guid tenantId, TenantSetting tenantSetting)
		{
			// Only the key is checked up front; Category, SettingName, SettingType and
			// SettingValue are checked later by TenantSettingTranslator.Translate, after
			// encryption has already run.
			ArgumentNullException.ThrowIfNull(tenantSetting.SettingKey, nameof(tenantSetting.SettingKey));

			// GetTenantSettingAsync also returns null for an unknown tenant, so that case passes
			// this duplicate check and is stopped by the tenant check below.
			if ((await GetTenantSettingAsync(tenantId, tenantSetting.SettingKey)) != null)
			{
				throw new TenantSettingKeyExistingException(tenantSetting.SettingKey);
			}

			ValdetorDatabase valdetorDatabase = new ValdetorDatabase();

			TblTenant? tenant = valdetorDatabase.Tenants.GetTenantById(tenantId);

			ArgumentNullException.ThrowIfNull(tenant, nameof(tenant));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, nameof(tenant.AesEncryptionKey));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, nameof(tenant.AesEncryptionIv));

			// Encrypts the caller's object in place when IsEncrypted is true; the decrypt after
			// the save restores plaintext, but an exception from the save skips that step and
			// leaves the object holding ciphertext.
			EncryptTenantSetting(tenantSetting, tenant.AesEncryptionKey, tenant.AesEncryptionIv);

			// Set before translating because the translator copies TenantId into the stored row.
			tenantSetting.TenantId = tenantId;
			// The translator also stamps DateModified with the current UTC time on the row being
			// added.
			await valdetorDatabase.TenantSettings.AddTenantSettingAsync(TenantSettingTranslator.Translate(tenantSetting));
			DecryptTenantSetting(tenantSetting, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
		}

		/// <summary>
		/// Returns a list of tenant settings for the given tenant.
		/// </summary>
		/// <param name="tenantId">The tenantId</param>
		/// <returns></returns>
		public static async Task<List<TenantSetting>> GetAllTenantSettingsAsync(Guid tenantId)
		{
			ValdetorDatabase valdetorDatabase = new ValdetorDatabase();

			var tenant = valdetorDatabase.Tenants.GetTenantById(tenantId);

			// Unlike GetTenantSettingAsync, an unknown tenant is an error here rather than a null
			// result.
			if (tenant == null)
			{
				throw new NullReferenceException("tenant == null");
			}

			List<TblTenantSetting> tenantSettings = await valdetorDatabase.TenantSettings.GetAllTenantSettingsAsync(tenantId);

			if (tenantSettings == null)
			{
				throw new NullReferenceException("tenantSettings == null");
			}

			// Translate all TenantSettings from each Tenant in the List
			List<TenantSetting>? translatedTenantSettings = tenantSettings.ConvertAll(TenantSettingTranslator.Translate);

			if (translatedTenantSettings == null)
			{
				throw new NullReferenceException("translatedTenantSettings == null");
			}

			// The key and IV checks run per item, so a tenant lacking a key or IV gets an empty
			// list when it has no settings and an ArgumentNullException as soon as it has one.
			translatedTenantSettings.ForEach(t =>
			{
				ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, nameof(tenant.AesEncryptionKey));
				ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, nameof(tenant.AesEncryptionIv));

				DecryptTenantSetting(t, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
			});

			return translatedTenantSettings;
		}

		/// <summary>
		/// Returns a list of tenant settings for the given tenant.
		/// </summary>
		/// <param name="tenantId">The tenantId</param>
		/// <returns></returns>
		public static List<TenantSetting> GetAllTenantSettings(Guid tenantId)
		{
			ValdetorDatabase valdetorDatabase = new ValdetorDatabase();

			var tenant = valdetorDatabase.Tenants.GetTenantById(tenantId);

			// Here even the tenant is checked only inside the loop: an unknown tenant with no
			// settings yields an empty list, and with any setting it throws ArgumentNullException.
			List<TenantSetting> list = valdetorDatabase.TenantSettings
				.GetAllTenantSettings(tenantId)
				.ConvertAll((ts) => TenantSettingTranslator.Translate(ts));
			list.ForEach(t => {
				ArgumentNullException.ThrowIfNull(tenant, nameof(tenant));
				ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, nameof(tenant.AesEncryptionKey));
				ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, nameof(tenant.AesEncryptionIv));

				DecryptTenantSetting(t, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
			});

			return list;
		}

		/// <summary>
		/// Returns a tenant setting for the given tenant and tenantSettingKey. Returns null if the tenant or a setting with
		/// the given tenantSettingKey could not be found. This is only for accessing the tenant settings.
		/// The tenant settings always override global server settings.
		/// </summary>
		/// <param name="tenantId"></param>
		/// <param name="tenantSettingKey"></param>
		/// <returns></returns>
		public static async Task<TenantSetting?> GetTenantSettingAsync(Guid tenantId, string tenantSettingKey)
		{
			ValdetorDatabase valdetorDatabase = new ValdetorDatabase();

			TblTenant? tenant = valdetorDatabase.Tenants.GetTenantById(tenantId);

			// An unknown tenant and a missing key both give null, so callers cannot tell the two
			// apart.
			if (tenant == null)
			{
				return null;
			}

			TblTenantSetting? tenantSetting = await valdetorDatabase.TenantSettings.GetTenantSettingAsync(tenant.TenantId, tenantSettingKey);
			if (tenantSetting == null)
			{
				return null;
			}

			// Key and IV are demanded once a row exists, even for plain rows, because
			// DecryptTenantSetting is called for every row and only then checks IsEncrypted.
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, nameof(tenant.AesEncryptionKey));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, nameof(tenant.AesEncryptionIv));

			var reall = TenantSettingTranslator.Translate(tenantSetting);
			DecryptTenantSetting(reall, tenant.AesEncryptionKey, tenant.AesEncryptionIv);

			return reall;
		}

		/// <summary>
		/// Updates the tenant setting. Throws a NullReferenceException if the tenant setting is null.
		/// </summary>
		/// <param name="tenantSetting">The tenant setting with the key, the value and the tenantId to be updated</param>
		/// <returns></returns>
		public static async Task UpdateTenantSettingAsync(TenantSetting tenantSetting)
		{
			if (tenantSetting == null)
			{
				throw new NullReferenceException("Error tenantSettings == null");
			}

			ValdetorDatabase valdetorDatabase = new ValdetorDatabase();

			// The tenant, and so the key and IV, are found through tenantSetting.TenantId, so the
			// object must carry its tenant before this call.
			TblTenant? tenant = valdetorDatabase.Tenants.GetTenantById(tenantSetting.TenantId);

			ArgumentNullException.ThrowIfNull(tenant, nameof(tenant));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, nameof(tenant.AesEncryptionKey));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, nameof(tenant.AesEncryptionIv));

			// Same in-place encrypt, translate, store, decrypt sequence as AddTenantSettingAsync;
			// no existence check is made before the update.
			EncryptTenantSetting(tenantSetting, tenant.AesEncryptionKey, tenant.AesEncryptionIv);

			await valdetorDatabase.TenantSettings.UpdateTenantSettingAsync(TenantSettingTranslator.Translate(tenantSetting));
			DecryptTenantSetting(tenantSetting, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
		}

		/// <summary>
		/// Encryption and decryption replace fields on the passed object, and any IsEncrypted value
		/// other than true leaves it untouched; when encrypted, SettingValue is always transformed
		/// and SettingSelectedItem only when it is not null.
		/// </summary>
		private static void EncryptTenantSetting(TenantSetting tenantSetting, byte[] key, byte[] iv)
		{
			if (tenantSetting.IsEncrypted == true)
			{
				tenantSetting.SettingValue = EncryptionAesHelper.EncryptStringToString(tenantSetting.SettingValue, key, iv);

				if (tenantSetting.SettingSelectedItem != null)
				{
					tenantSetting.SettingSelectedItem = EncryptionAesHelper.EncryptStringToString(tenantSetting.SettingSelectedItem, key, iv);
				}
			}
		}

		/// <summary>
		/// Inverse of EncryptTenantSetting; it must be given the same key and IV, taken from the
		/// tenant row, that encrypted the stored values.
		/// </summary>
		private static void DecryptTenantSetting(TenantSetting tenantSetting, byte[] key, byte[] iv)
		{
			if (tenantSetting.IsEncrypted == true)
			{
				tenantSetting.SettingValue = EncryptionAesHelper.DecryptStringToString(tenantSetting.SettingValue, key, iv);

				if (tenantSetting.SettingSelectedItem != null)
				{
					tenantSetting.SettingSelectedItem = EncryptionAesHelper.DecryptStringToString(tenantSetting.SettingSelectedItem, key, iv);
				}
			}
		}

		/// <summary>
		/// Returns a tenant setting for the given tenant and tenantSettingKey. Returns null if no setting with
		/// the given tenantSettingKey could be found for the given tenant. This is only for accessing the tenant settings.
		/// The tenant settings always override global server settings.
		/// </summary>
		/// <param name="tenantId"></param>
		/// <param name="tenantSettingKey"></param>
		/// <returns></returns>
		public static TenantSetting? GetTenantSetting(Guid tenantId, string tenantSettingKey)
		{
			ValdetorDatabase valdetorDatabase = new ValdetorDatabase();

			TblTenant? tenant = valdetorDatabase.Tenants.GetTenantById(tenantId);

			// Tenant and setting are both fetched before any check; a missing setting returns null
			// even for an unknown tenant, and the tenant, key and IV are required only when a row
			// exists.
			TblTenantSetting? tenantSetting = valdetorDatabase.TenantSettings.GetTenantSetting(tenantId, tenantSettingKey);

			if (tenantSetting == null)
			{
				return null;
			}

			TenantSetting reall = TenantSettingTranslator.Translate(tenantSetting);
			ArgumentNullException.ThrowIfNull(tenant, nameof(tenant));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, nameof(tenant.AesEncryptionKey));
			ArgumentNullException.ThrowIfNull(tenant.AesEncryptionIv, nameof(tenant.AesEncryptionIv));

			DecryptTenantSetting(reall, tenant.AesEncryptionKey, tenant.AesEncryptionIv);

			return reall;
		}

		/// <summary>
		/// Delete a tenant setting from the database by its SettingKey and TenantId
		/// </summary>
		/// <param name="tenantId">the tenant Id</param>
		/// <param name="tenantSettingKey">the string key name of the setting to delete</param>
		/// <returns></returns>
		public static async Task DeleteSettingAsync(Guid tenantId, string tenantSettingKey)
		{
			var valdetorDatabase = new ValdetorDatabase();
			// Deletes by tenant and key through the repository; whatever that call does for an
			// absent key is what callers see.
			await valdetorDatabase.TenantSettings.DeleteSettingAsync(tenantId, tenantSettingKey);
		}

		/// <summary>
		/// Delete a tenant setting from the database by its SettingKey and TenantId
		/// </summary>
		/// <param name="tenantId">the tenant Id</param>
		/// <param name="tenantSettingKey">the string key name of the setting to delete</param>
		/// <returns></returns>
		public static void DeleteSetting(Guid tenantId, string tenantSettingKey)
		{
			var valdetorDatabase = new ValdetorDatabase();
			valdetorDatabase.TenantSettings.DeleteSetting(tenantId, tenantSettingKey);
		}

		/// <summary>
		/// Save all the application colors to the database
		/// </summary>
		/// <param name="applicationColors">the dictionary of colors for the different elements of the valdetor Studio UI</param>
		/// <param name="tenantId">tenant Guid of the current tenant</param>
		/// <returns></returns>
		public static async Task SaveApplicationColorsSettings(Guid tenantId, Dictionary<string, string> applicationColors)
		{
			if (applicationColors == null)
			{
				throw new ArgumentNullException("Error unable to save application color settings. Null color list.");
			}

			// Save application colors for the current tenant
			string settingKey = "ApplicationColors";
			// Upsert under the fixed key "ApplicationColors": the row is read first, then inserted
			// if absent or overwritten if present.
			var database = new ValdetorDatabase();
			TblTenantSetting? currentSetting = (await database.TenantSettings.GetTenantSettingAsync(tenantId, settingKey));
			// The dictionary is stored as a JSON object, e.g. a single entry Header mapped to
			// #F04E52 becomes {"Header":"#F04E52"}.
			var jsonString = JsonSerializer.Serialize(applicationColors);

			if (currentSetting == null)
			{
				var tenant = database.Tenants.GetTenantById(tenantId);

				// Built directly as a table row, so TenantSettingTranslator and encryption are
				// skipped and IsEncrypted is fixed to false; the loaders depend on that, since
				// they never decrypt.
				TblTenantSetting setting = new TblTenantSetting
				{
					TenantId = tenantId,
					Category = "Theme",
					SettingDescription = "Application Colors",
					SettingKey = settingKey,
					SettingName = "Application Colors",
					SettingType = "String",
					SettingValue = jsonString,
					IsEncrypted = false,
					DateCreated = DateTime.UtcNow
				};

				await database.TenantSettings.AddTenantSettingAsync(setting);
			}
			else
			{
				// Only the value and DateModified change on update; category, name and encryption
				// flag keep what the stored row holds. DateModified is set here because the
				// translator that normally stamps it is not used.
				currentSetting.SettingValue = jsonString;
				currentSetting.DateModified = DateTime.UtcNow;
				await database.TenantSettings.UpdateTenantSettingAsync(currentSetting);
			}
		}

		/// <summary>
		/// Load the application colors for the current tenant.
		/// </summary>
		/// <param name="tenantId">the tenant id</param>
		/// <returns></returns>
		public static async Task<Dictionary<string, string>?> LoadApplicationColorsSettingAsync(Guid tenantId)
		{
			var settingKey = "ApplicationColors";

			var database = new ValdetorDatabase();
			// Reads the raw row without decrypting and deserializes it; a missing row gives null,
			// while malformed JSON makes JsonSerializer throw a JsonException.
			TblTenantSetting? tenantSetting = await database.TenantSettings.GetTenantSettingAsync(tenantId, settingKey);
			if (tenantSetting != null)
			{
				return JsonSerializer.Deserialize<Dictionary<string, string>>(tenantSetting.SettingValue);
			}
			return null;
		}

		/// <summary>
		/// Load the application colors for the current tenant.
		/// </summary>
		/// <param name="tenantId">the tenant id</param>
		/// <returns></returns>
		public static Dictionary<string, string>? LoadApplicationColorsSetting(Guid tenantId)
		{
			var settingKey = "ApplicationColors";

			var database = new ValdetorDatabase();
			// Synchronous counterpart of LoadApplicationColorsSettingAsync with the same null and
			// JSON rules.
			TblTenantSetting? tenantSetting = database.TenantSettings.GetTenantSetting(tenantId, settingKey);
			if (tenantSetting != null)
			{
				return JsonSerializer.Deserialize<Dictionary<string, string>>(tenantSetting.SettingValue);
			}
			return null;
		}

		/// <summary>
		/// Save the Chart Colors 
		/// </summary>
		/// <param name="chartColors">List of chart color values in format "#F04E52".</param>
		/// <param name="tenantId">Tenant Guid of the current tenant</param>
		/// <returns></returns>
		public static async Task SaveApplicationChartColorsSettings(Guid tenantId, List<string> chartColors)
		{
			if (chartColors == null)
			{
				throw new ArgumentNullException("Error unable to save chart color settings. Null color list.");
			}

			// Save chart colors for the current tenant
			string settingKey = "ChartColors";
			var database = new ValdetorDatabase();
			TblTenantSetting? currentSetting = (await database.TenantSettings.GetTenantSettingAsync(tenantId, settingKey));
			// Same upsert pattern as SaveApplicationColorsSettings under the key "ChartColors";
			// the list is stored as a JSON array such as ["#F04E52","#1A2B3C"].
			var jsonString = JsonSerializer.Serialize(chartColors);
			if (currentSetting == null)
			{
				var tenant = database.Tenants.GetTenantById(tenantId);

				TblTenantSetting setting = new TblTenantSetting
				{
					TenantId = tenantId,
					Category = "Theme",
					SettingDescription = "Chart Colors",
					SettingKey = settingKey,
					SettingName = "Chart Colors",
					SettingType = "String",
					SettingValue = jsonString,
					IsEncrypted = false,
					DateCreated = DateTime.UtcNow
				};

				await database.TenantSettings.AddTenantSettingAsync(setting);
			}
			else
			{
				currentSetting.SettingValue = jsonString;
				currentSetting.DateModified = DateTime.UtcNow;
				await database.TenantSettings.UpdateTenantSettingAsync(currentSetting);
			}
		}

		/// <summary>
		/// Load the charting application colors for the current tenant.
		/// </summary>
		/// <param name="tenantId"></param>
		/// <returns></returns>
		public static async Task<List<string>?> LoadChartColorsSetting(Guid tenantId)
		{
			var settingKey = "ChartColors";

			var database = new ValdetorDatabase();
			// Asynchronous despite the name; like the application color loaders it returns null
			// for a missing row and reads the value without decrypting.
			TblTenantSetting? tenantSetting = await database.TenantSettings.GetTenantSettingAsync(tenantId, settingKey);
			if (tenantSetting != null)
			{
				return JsonSerializer.Deserialize<List<string>>(tenantSetting.SettingValue);
			}

			return null;
		}
	}
}
