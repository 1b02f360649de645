/*
 * Maps tenant settings between the TblTenantSetting row and the TenantSetting type used by
 * TenantSettingsHelper, including the TenantId. Neither direction encrypts or decrypts.
 * TenantSettingsHelper encrypts before writing and decrypts after reading, so for encrypted
 * settings the values passing through here are the stored ciphertext.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Studio.Helpers.Translators
{
	/// <summary>
	/// Class that handles translation between two data types within the valdetor Studio application
	/// </summary>
	public static class TenantSettingTranslator
	{
		/// <summary>
		/// Translate an internal TblTenantSetting class to a public TenantSetting class
		/// </summary>
		/// <param name="ts"></param>
		/// <returns></returns>
		public static TenantSetting Translate(TblTenantSetting ts)
		{
			// Plain field copy with no checks, so null fields in the row pass straight through.
			TenantSetting setting = new TenantSetting
			{
				Category = ts.Category,
				DateCreated = ts.DateCreated,
				DateModified = ts.DateModified,
				ModifiedBy = ts.ModifiedBy,
				SettingDescription = ts.SettingDescription,
				SettingSelectedItem = ts.SettingSelectedItem,
				SettingKey = ts.SettingKey,
				SettingName = ts.SettingName,
				SettingType = ts.SettingType,
				SettingValue = ts.SettingValue,
				TenantId = ts.TenantId,
				IsEncrypted = ts.IsEncrypted
			};
			return setting;
		}

		/// <summary>
		/// Translate a public TenantSetting to the internal TblTenantSetting Model
		/// </summary>
		/// <param name="tenantSetting"></param>
		/// <returns></returns>
		public static TblTenantSetting Translate(TenantSetting tenantSetting)
		{
			// The five required fields are checked first; because TenantSettingsHelper encrypts
			// before translating, SettingValue is checked in its stored form.
			ArgumentNullException.ThrowIfNull(tenantSetting.Category, nameof(tenantSetting.Category));
			ArgumentNullException.ThrowIfNull(tenantSetting.SettingKey, nameof(tenantSetting.SettingKey));
			ArgumentNullException.ThrowIfNull(tenantSetting.SettingName, nameof(tenantSetting.SettingName));
			ArgumentNullException.ThrowIfNull(tenantSetting.SettingType, nameof(tenantSetting.SettingType));
			ArgumentNullException.ThrowIfNull(tenantSetting.SettingValue, nameof(tenantSetting.SettingValue));

			// TenantId is copied as given, so callers must set it first; DateModified is replaced
			// with the current UTC time on every write.
			var tblSetting = new TblTenantSetting
			{
				Category = tenantSetting.Category,
				DateCreated = tenantSetting.DateCreated,
				DateModified = DateTime.UtcNow,
				ModifiedBy = tenantSetting.ModifiedBy,
				SettingDescription = tenantSetting.SettingDescription,
				SettingKey = tenantSetting.SettingKey,
				SettingSelectedItem = tenantSetting.SettingSelectedItem,
				SettingName = tenantSetting.SettingName,
				SettingType = tenantSetting.SettingType,
				SettingValue = tenantSetting.SettingValue,
				TenantId = tenantSetting.TenantId,
				IsEncrypted = tenantSetting.IsEncrypted
			};
			return tblSetting;
		}
	}
}
